using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Straightness
{    
    public static class StraightnessMultiQuality
    {
        /// <summary>
        /// based on sequences of: 0 45 90 135 225 270 315 0
        /// only accept spread values over 0.05
        /// </summary>
        /// <param name="records">List of records to evaluate</param>
        /// <returns>How much inaccuracy in angular spread, 0 if not enough</returns>
        public static double AngularSpreadValueEllipse(IList<StraightnessMeasurementRecord> records)
        {
            double val = CalcSpreadValue(records, 4);
            return val <= 0.05 ? 0 : val;
        }

        /// <summary>
        /// based on sequences of: 0 90 180 270 0
        /// only accept spread values over 0.0006
        /// </summary>
        /// <param name="records">List of records to evaluate</param>
        /// <returns>How much inaccuracy in angular spread</returns>
        public static double AngularSpreadValueCircle(IList<StraightnessMeasurementRecord> records)
        {
            double val = CalcSpreadValue(records, 2);
            return val <= 0.0006 ? 0 : val;
        }

        /// <summary>
        /// based on sequences of: 0 90 180 270 0
        /// only accept spread values over 0.0006
        /// </summary>
        public static bool AngularSpreadEnoughCircle(IList<StraightnessMeasurementRecord> records)
        {
            return (AngularSpreadValueCircle(records) > 0);
        }

        /// <summary>
        /// based on sequences of: 0 45 90 135 225 270 315 0
        /// only accept spread values over 0.05
        /// </summary>
        public static bool AngularSpreadEnoughEllipse(IList<StraightnessMeasurementRecord> records)
        {
            return (AngularSpreadValueEllipse(records) > 0);
        }

        /// <summary>
        /// limit is the number of largest gaps removed from the full circle; fewer than limit+1
        /// records or sectors gives 0.
        /// </summary>
        private static double CalcSpreadValue(IList<StraightnessMeasurementRecord> records, int limit)
        {
            if (records.Count <= limit) return 0;

            double[] sectors = CalcAngleSectors(records);

            if (sectors.Length <= limit) return 0;

            double numerator = 360;
            for (int i = 1; i <= limit; i++)
            {
                // Sectors are sorted ascending, so this subtracts the limit largest gaps from 360.
                numerator -= sectors[sectors.Length - i];
            }

            // Remaining coverage scaled and capped at 1; e.g. limit 2 with gaps 90 and 90 leaves
            // 180, giving 1^4*4 = 4, capped to 1.
            double val = Math.Pow(numerator / 180.0, 4) * limit * limit;
            return val > 1 ? 1 : val;
        }
        
        private static double[] CalcAngleSectors(IList<StraightnessMeasurementRecord> records)
        {
            //Go through each angle to find the difference from a neighbor.
            StraightnessMeasurementRecord[] tmprec = records.ToArray<StraightnessMeasurementRecord>();
            int count = tmprec.Length;
            // Sorting relies on the records' own comparison, expected to order by angle.
            Array.Sort(tmprec);
            double[] angles = new double[count];

            for (int i = 0; i < count-1; i++)
            {
                angles[i] = Math.Abs(tmprec[i + 1].Angle - tmprec[i].Angle);
            }
            //Add also difference between last and first point
            angles[count-1] = Math.Abs(tmprec[0].Angle - tmprec[count-1].Angle + 360);

            Array.Sort(angles);

            //Keep only sectors above 0.05
            angles = angles.Where(x => x > 0.05).ToArray<double>();

            return angles;
        }
       
    }
}
