/*
 * A rolling mill whose rolls are RollPrism instances sharing one LaserReference, each roll holding
 * a close detector, a far detector and a level reading. Rolls_Prism is the typed list the
 * serializer reads and writes. Horizontal angles, stored or computed from live close or far
 * detector values, are given relative to the reference roll.
 */
using System;
using Measurements.Common;
using System.Collections.Generic;
using System.Linq;
using YAXLibCE;

namespace Measurements.RollParallelity
{
    [YAXSerializeAs("measurements")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class RollingMillPrism : RollingMillBase
    {
        #region Inits

        
        /// <summary>
        /// Leaves the roll list empty; AddRoll or the Rolls_Prism setter fills it.
        /// </summary>
        public RollingMillPrism()
        {
        }

        public RollingMillPrism(int numberOfRolls)
            : base(numberOfRolls)
        {
            LaserReference laser = new LaserReference();
            for (int i = 0; i < numberOfRolls; i++)
            {
                RollPrism roll = new RollPrism(i,laser);
                _rolls.Add(roll);
            }
        }
                
        public override List<string> DetectorSerial
        {
            get
            {
                // Checks the close detector, far detector and level of each roll and keeps
                // distinct serials in the order first met. A roll that is not a RollPrism throws
                // InvalidCastException in the foreach.
                List<string> l = new List<string>(1);
                foreach (RollPrism r in Rolls)
                {
                    if (r.CloseDetectorValue != null) if (!l.Contains(r.CloseDetectorValue.serialNumber.ToString())) l.Add(r.CloseDetectorValue.serialNumber.ToString());
                    if (r.FarDetectorValue != null) if (!l.Contains(r.FarDetectorValue.serialNumber.ToString())) l.Add(r.FarDetectorValue.serialNumber.ToString());
                    if (r.LevelValue != null) if (!l.Contains(r.LevelValue.serialNumber.ToString())) l.Add(r.LevelValue.serialNumber.ToString());
                }

                return l;
            }
        }
        public override List<double> Temperature
        {
            get
            {
                // Every non-null reading adds its temperature, repeats included, before the sort.
                List<double> l = new List<double>();
                foreach (RollPrism r in Rolls)
                {
                    if (r.CloseDetectorValue != null)
                        l.Add(r.CloseDetectorValue.temperature);
                    if (r.FarDetectorValue != null)
                        l.Add(r.FarDetectorValue.temperature);
                    if (r.LevelValue != null)
                        l.Add(r.LevelValue.temperature);
                }
                l.Sort();
                return l;
            }
        }

        #endregion

        [YAXSerializableField]
        [YAXOrder(20)]
        [YAXSerializeAs("rolls")]
        public List<RollPrism> Rolls_Prism
        {
            get
            {
                // Builds a new list per read; rolls that are not RollPrism appear as null.
                List<RollPrism> list = new List<RollPrism>();
                foreach (IRoll r in _rolls)
                    list.Add(r as RollPrism);
                return list;
            }
            set
            {
                List<IRoll> rolls = new List<IRoll>();
                foreach (RollPrism l in value)
                    rolls.Add(l);
                _rolls = rolls;
            }
        }

        #region Variables

        #endregion

        public override IRoll AddRoll()
        {
            LaserReference laser;
            // The new roll gets the last roll's laser, or a new one for the first roll, and the
            // current count as its index.
            if (_rolls.Count == 0)
                laser = new LaserReference();
            else
                laser = _rolls.Last().LaserRef;
            RollPrism roll = new RollPrism(Rolls.Count,laser);
            _rolls.Add(roll);
            return roll;
        }

        public override IRoll AddRoll(double length, string name)
        {
            IRoll roll = AddRoll();
            if (roll is RollPrism)
            {
                (roll as RollPrism).Name = name;
                (roll as RollPrism).Length = length;
            }
            return roll;
        }

        public IRoll AddRoll(double detectorDistance, double length, string name)
        {
            // Uses the two-argument overload to name and size the roll, then sets the detector
            // distance.
            IRoll roll = AddRoll(length, name);
            if (roll is RollPrism)
                (roll as RollPrism).DetectorDistance = detectorDistance;
            return roll;
        }

        #region Reference Roll logic

        public double GetHorizontalLiveAngleClose(RollPrism roll, GeoDetectorValue PSDclose_live)
        {
            double rollValue = roll.GetLiveAngle_PSDcloseLive(PSDclose_live);

            // With no reference the live angle is returned unchanged; a NaN reference angle is not
            // replaced by 0 here, so the result is NaN.
            if (ReferenceRoll == null)
                return rollValue;

            return rollValue - ReferenceRoll.HorizontalAngle;
        }

        public double GetHorizontalLiveAngleFar(RollPrism roll, GeoDetectorValue PSDfar_live)
        {
            double rollValue = roll.GetLiveAngle_PSDfarLive(PSDfar_live);

            if (ReferenceRoll == null)
                return rollValue;

            return rollValue - ReferenceRoll.HorizontalAngle;
        }
        public override double GetHorizontalAngle(IRoll roll)
        {
            // A missing or NaN reference angle counts as 0; for example, a roll at 1.5 with a
            // reference at 0.5 gives 1.0.
            double refValue = 0;
            if (ReferenceRoll != null)
                refValue = ReferenceRoll.HorizontalAngle;

            if (double.IsNaN(refValue))
                refValue = 0;

            return roll.HorizontalAngle - refValue;
        }
        #endregion
    }

}
