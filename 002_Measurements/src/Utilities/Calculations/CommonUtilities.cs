/*
 * Finds the smallest and largest value in a list of doubles. The nullable version skips nulls and
 * returns a null pair when no value is left, and the plain version throws on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    class CommonUtilities
    {
        public static void GetNullableDoubleArrayRange(List<double?> values, out double? min, out double? max)
        {
            // The SortedList is keyed by value, so it orders the distinct non-null values, and its
            // first and last entries are the minimum and maximum. The ContainsKey check skips
            // repeats, because Add would throw on a duplicate key. For example, {3, null, 1, 3}
            // keeps keys 1 and 3, giving min 1 and max 3.
            SortedList<double, double> temp = new SortedList<double, double>();
            foreach (double? value in values)
            {
                if (value.HasValue && !temp.ContainsKey(value.Value))
                    temp.Add(value.Value, value.Value);
            }

            // An empty list or an all-null list leaves no keys, so both outputs are null.
            if (temp.Count > 0)
            {
                min = temp.Values[0];
                max = temp.Values[temp.Count - 1];
            }
            else
            {
                min = null;
                max = null;
            }

        }

        public static void GetDoubleArrayRange(List<double> values, out double min, out double max)
        {
            if (values.Count <= 0)
                throw new Exception("Empty array provided to GetDoubleArrayRange");

            // Seeding both results with the first element lets the loop start at index 1 and lets
            // a one-element list return that element twice.
            min = values[0];
            max = values[0];

            for (int i = 1; i < values.Count; i++)
            {
                min = Math.Min(values[i], min);
                max = Math.Max(values[i], max);
            }

        }



    }
}
