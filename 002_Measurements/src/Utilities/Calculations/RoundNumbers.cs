using System;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    public static class RoundNumbers
    {


        /// <summary>
        /// Returns the closest number &lt;= value, such that number / factors is a whole integer.  For instance:
        ///
        /// RoundNearestFactor(5.0, out cbLower, out cbUpper) with factors {1, 2, 5} returns cbLower = 5, and cbUpper = 5.
        ///
        /// RoundNearestFactor(3.0, out cbLower, out cbUpper) with factors {1, 2, 5} returns cbLower = 2, and cbUpper = 5.
        /// </summary>
        public static void RoundNearestFactor(double value, out double lower, out double upper)
        {
            double decCount;
            // The default factors 1, 2, 5 give the usual 1-2-5 axis steps per decade.
            RoundNearestFactor(value, out lower, out upper, out decCount, new double[] { 1, 2, 5 });
        }

        public static void RoundNearestFactor(double value, out double lower, out double upper, out double decimalCount)
        {
            RoundNearestFactor(value, out lower, out upper, out decimalCount, new double[] { 1, 2, 5 });
        }


        public static void RoundNearestFactor(double value, out double lower, out double upper, params double[] factors)
        {
            double decCount;
            RoundNearestFactor(value, out lower, out upper, out decCount, factors);
        }


        public static void RoundNearestFactor(double value, out double lower, out double upper, out double decimalCount, params double[] factors)
        {
            double absValue = Math.Abs(value);

            // Values near zero give zeros, because the decade search would never end on them.
            if (absValue < 1E-16)
            {
                lower = 0;
                upper = 0;
                decimalCount = 0;
                return;
            }

            // factors must be ascending and non-empty. An empty array throws here.
            lower = factors[0];
            upper = factors[0];

            double decades = 1;
            bool found = false;

            if (absValue > 1)
            {
                // Searches upward at most 16 decades. For example, 37 with {1,2,5} gives lower 20
                // and upper 50. If nothing is found, the last candidates are kept.
                for (int i = 0; i < 16; i++)
                {
                    for (int j = 0; j < factors.Length; j++)
                    {
                        upper = factors[j] * decades;
                        if (upper > absValue)
                        {
                            found = true;
                            break;
                        }
                        if (upper == absValue)
                        {
                            lower = upper;
                            found = true;
                            break;
                        }
                        lower = upper;
                    }
                    if (found)
                        break;
                    decades *= 10.0;
                }
            }
            else
            {
                // For |value| <= 1, factors are tried from the largest down with shrinking
                // decades. For example, 0.3 gives lower 0.2 and upper 0.5. An exact match sets
                // both bounds to that value.
                for (int i = 0; i < 16; i++)
                {
                    for (int j = 0; j < factors.Length; j++)
                    {
                        lower = factors[factors.Length - (j + 1)] * decades;
                        if (lower < absValue)
                        {
                            found = true;
                            break;
                        }
                        if (lower == absValue)
                        {
                            upper = lower;
                            found = true;
                            break;
                        }
                        upper = lower;
                    }
                    if (found)
                        break;
                    decades /= 10.0;
                }

            }


            // The search runs on the absolute value. The bounds are then negated and swapped, so
            // that lower <= upper still holds: -37 gives -50 and -20.
            if (value < 0)
            {
                lower = -lower;
                upper = -upper;

                double save = lower;
                lower = upper;
                upper = save;
            }


            // The decimal count is taken from |value|, not from the rounded bounds.
            decimalCount = DecimalCount(absValue);
        }



        /// <summary>
        /// This is the number of digits after the point up to the first significant one. For
        /// example, 0.032 gives ceil(1.49) = 2, and values &gt;= 1 give 0.
        /// </summary>
        public static int DecimalCount(double value)
        {
            /// We can calculate the number of digits in the fractional part. Just subtract 1 from the positive base-10 logarithm and then take the 
            /// absolute value of the ceiling of the difference. The absolute value of the ceiling of the negative decimal log of a number gives 
            /// the position of the first significant digit in the fractional part. Subtracting this from the number of digits in the number gives 
            /// the number of digits in the fractional part. For example, the base-10 logarithm of 0.00032 is -3.4949, the first nonzero digit in 
            /// the fractional part is in the 34 position, and the number of digits in the fractional part is 6-3 = 3, as can be verified by the 
            /// original number. Both digit-finding algorithms would require more work if the number is supposed to be trimmed of trailing zeroes. 
            return (int)(Math.Max(0, Math.Ceiling(-Math.Log10(value))));
        }
    }
}
