/*
 * Searches an array that must be sorted ascending for the index of the largest entry at or below a
 * value. Values outside the array's range are clamped to the first or last index. Spline uses it
 * to find which segment a point falls in.
 */
namespace Measurements.Utilities.Calculations
{
    internal class LookupValue
    {
        public LookupValue(double[] values)
        {
            this.values = values;
        }
        private double[] values;
        public double[] Values
        {
            get
            {
                return values;
            }
        }
        public double GetClosestValueBelow(double value)
        {
            return values[GetClosestIndexBelow(value)];
        }

        public int GetClosestIndexBelow(double value)
        {
            int lowerBound = 0;
            int upperBound = values.Length - 1;

            // A value below the first entry still returns index 0, and a value above the last
            // returns the last index. An empty array throws on the first access.
            if (value <= values[lowerBound])
            {
                return lowerBound;
            }
            else if (value >= values[upperBound])
            {
                return upperBound;
            }
            return GetClosestIndexBelow(value, lowerBound, upperBound);
        }

        private int GetClosestIndexBelow(double value, int lowerBound, int upperBound)
        {
            // Each call keeps values[lowerBound] <= value < values[upperBound] and halves the gap.
            // For example, searching {0, 1, 2, 3} for 1.5 narrows (0,3) to (1,3) to (1,2) and
            // returns 1.
            int mid = (upperBound + lowerBound) / 2;
            double midValue = values[mid];

            // Not possible to subdivide further; return the lower bound
            if ((upperBound - lowerBound) < 2)
            {
                // If equal to upper bound, return upper bound
                if (value == values[upperBound])
                    return upperBound;
                return lowerBound;
            }

            if (midValue <= value)
                return GetClosestIndexBelow(value, mid, upperBound);
            else
                return GetClosestIndexBelow(value, lowerBound, mid);
        }
    }
}
