using System.Linq;

namespace Measurements.Common
{
    public static class Detectors
    {
         /// <summary>
        /// Returns a static offset PSD due to a mechanical offset.
        /// The PSD starts measuring from this position.
        /// I.e. a turbine blade measuring for instance is quite different from a nacelle 
        /// displacement measurement. A nacelle measurement will be on the form:
        /// + --------- -
        /// |         |
        /// | PSD     |
        /// |         |
        /// + --------- -
        /// As you can see the PSD is not measuring from the attachement point of the
        /// stud. As a result a mathematical offset needs to be taken into account so that
        /// the displacement may be calculated correctly. MeasurementEventArgs Psd field is
        /// only aware of the PSD itself not the actual setup. Each specific MeasurementEngine
        /// is aware of the mechanical offset and so when generating the DisplacementRaw values
        /// it does the calculation on MeasurementEvtArgs.Psd + (the mechanical offset).
        /// This will hopefully clarify things a little.
        /// </summary>
        public static double PsdFixtureOffset(DetectorTypes type)
        {
            // Line units and LMBT types return 17, the XT types 22 and the lens angle sensor 0;
            // any other type, including Unknown, gets 23.
            switch (type)
            {
                case DetectorTypes.LineUnitStationary4x18:
                case DetectorTypes.LineUnitStationary4x28:
                case DetectorTypes.LineUnitMovable4x18:
                case DetectorTypes.LineUnitMovable4x28:
                case DetectorTypes.LMBT_M_2x18:
                case DetectorTypes.LMBT_S_2x18:
                case DetectorTypes.LMBT_M_2x28:
                case DetectorTypes.LMBT_S_2x28:
                case DetectorTypes.LMBT_M_2x12:
                case DetectorTypes.LMBT_S_2x12:
                    return 17;
                case DetectorTypes.XT40_LM_M_28:
                case DetectorTypes.XT40_LM_S_28:
                case DetectorTypes.XT30_LM_M_18:
                case DetectorTypes.XT30_LM_S_18:
                    return 22;
                case DetectorTypes.E2_LensAngleSensor:
                    return 0;
                default:
                    return 23;
            }
        }
    }
}
