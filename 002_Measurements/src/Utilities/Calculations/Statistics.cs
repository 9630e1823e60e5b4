using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    /// <summary>
    /// On an empty array, Max gives -infinity, Min and PeakToPeak give +infinity and -infinity, and
    /// Average and Avdev give NaN. Stddev and RMS return 0.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        ///  Npk
        /// </summary>
        public static double Max(double[] values)
        {
            double max = double.NegativeInfinity;

            for (int i = 0; i < values.Length; i++)
            {
                max = Math.Max(max, values[i]);
            }

            return max;
        }


        /// <summary>
        /// NMin
        /// </summary>
        public static double Min(double[] values)
        {
            double min = double.PositiveInfinity;

            for (int i = 0; i < values.Length; i++)
            {
                min = Math.Min(min, values[i]);
            }

            return min;
        }


        /// <summary>
        /// NSÄ.
        /// </summary>
        public static double PeakToPeak(double[] values)
        {
            double max = double.NegativeInfinity;
            double min = double.PositiveInfinity;

            for (int i = 0; i < values.Length; i++)
            {
                max = Math.Max(max, values[i]);
                min = Math.Min(min, values[i]);
            }

            return max - min;
        }


        /// <summary>
        /// NAqRq
        /// </summary>
        public static double Stddev(double[] values)
        {
            if (values.Length < 2)
            {
                return 0;
            }

            double average = Average(values);

            double sD = 0;

            for (int i = 0; i < values.Length; i++)
            {
                sD += (values[i] - average) * (values[i] - average);
            }

            // Divides by N, not N - 1, so this is the population deviation. For {1, 3}: mean 2,
            // sum of squares 2, result 1.
            return Math.Sqrt(sD / values.Length);
        }


        /// <summary>
        /// NARa
        /// </summary>
        public static double Avdev(double[] values)
        {
            double sum = 0;

            double average = Average(values);

            for (int i = 0; i < values.Length; i++)
            {
                sum += Math.Abs(values[i] - average);
            }

            return sum / values.Length;
        }


        /// <summary>
        /// NMV
        /// </summary>
        public static double Average(double[] values)
        {
            double sum = 0;

            for (int i = 0; i < values.Length; i++)
            {
                sum += values[i];
            }

            sum /= values.Length;

            return sum;
        }

        /// <summary>
        /// Pq
        /// </summary>
        public static double RMS(double[] values)
        {
            if (values.Length < 1)
            {
                return 0;
            }

            double sum = 0;

            for (int i = 0; i < values.Length; i++)
            {
                sum += values[i] * values[i];
            }

            return Math.Sqrt(sum / values.Length);
        }

        public static double Lerp(double first, double second, double by)
        {
            // by = 0 gives first and by = 1 gives second. Values outside 0..1 extrapolate.
            return first * (1 - by) + second * by;
        }

        /// <summary>
        /// W100Gip
        /// Velikost W pro uživatelem specifikovanou délku šířky hřbetu 
        /// </summary>
        public static double[] WavinessPeakToPeak(IList<double> points, int wavinessLength)
        {
            // A window covering the whole ring has the same value at every position.
            if (wavinessLength == points.Count)
            {
                var p2p = PeakToPeak(points.ToArray());
                // if the waviness length encompasses the entire ring, we don't have to do anything special, just calculate total p2p
                var result1 = new double[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    result1[i] = p2p;
                }
                return result1;
            }

            var result = new double[points.Count];
            var heights = new List<double>(wavinessLength);
            // total number of iterations is points.Count, we want to subtract stright line through wavinessLength points, ring is cyclic
            for (int i = 0; i < points.Count; i++)
            {
                // we want even number of points for ring indexed around zero
                // so  --
                // -()--
                // (----
                // --- 
                // given waviness length 6, we need points with -2, -1, 0, 1, 2, 3
                int wavinessStart = (i - (wavinessLength - 1) / 2 + points.Count) % points.Count;
                int wavinessEnd = (i + wavinessLength / 2 + points.Count) % points.Count;

                for (int n = 0; n < wavinessLength; n++)
                {
                    var value = points[(wavinessStart + n) % points.Count];
                    // The fraction runs from 0 at the window start to 1 at its end. Both endpoint
                    // residuals are therefore exactly zero. A length of 1 makes the fraction 0/0;
                    // the angle overload keeps the length at 3 or more.
                    value -= Lerp(points[wavinessStart], points[wavinessEnd], n / (double)(wavinessLength - 1));
                    // substract the linear dependece
                    heights.Add(Math.Abs(value));
                }
                result[i] = wavinessLength > 3 ? heights.Max() - heights.Min() : heights.Max();

                // heights is shared across positions, so it must be emptied before the next
                // window.
                heights.Clear();
            }
            return result;
        }

        /// <summary>
        /// W100Gip
        /// </summary>
        public static double[] WavinessPeakToPeak(IList<double> points, double wavinessAngle)
        {
            // Angle converted to samples and rounded up, with at least 3. Ten degrees over 360
            // points gives 10. One degree over 100 points gives 3.
            int wavinessLength = Math.Max(3, (int)Math.Ceiling(wavinessAngle / 360.0 * points.Count));
            return WavinessPeakToPeak(points, wavinessLength);
        }

        /// <summary>
        /// W100Ge
        /// </summary>
        public static double[] WavinessGE(IList<double> points, int wavinessLength)
        {
            var result = new double[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                // we want even number of points for ring indexed around zero
                // so  --
                // -()--
                // (----
                // --- 
                // given waviness length 6, we need points with -2, -1, 0, 1, 2, 3
                int wavinessStart = i - (wavinessLength - 1) / 2;
                int wavinessEnd = i + wavinessLength / 2;

                double maxima = double.NegativeInfinity;

                for (int k = wavinessStart; k <= wavinessEnd; k++)
                {
                    int index = (k + points.Count) % points.Count;
                    // Deviation is measured from the centre sample, not from a mean. The centre
                    // compares with itself, so the result is never below 0.
                    double diff = Math.Abs(points[i] - points[index]);
                    if (diff > maxima)
                        maxima = diff;
                }

                result[i] = maxima;
            }

            return result;
        }

        /// <summary>
        /// W100Ge
        /// </summary>
        public static double[] WavinessGE(IList<double> points, double wavinessAngle)
        {
            // Truncates before adding 1. Five degrees over 720 points gives 10 + 1 = 11 samples.
            int wavinessLengthGE = Math.Max(2, (int)(wavinessAngle / 360.0 * points.Count) + 1); // waviness specified is given by zonearc from the center of the filter. 1" zone arc actually corresponds to waviness 1" + 1 samples.

            return WavinessGE(points, wavinessLengthGE);
        }

        /// <summary>
        /// W100En
        /// </summary>
        public static double[] WavinessMeltelio(IList<double> points, double wavinessAngle)
        {
            // Rounds instead of truncating, so 5.6 samples becomes 6 + 1 = 7.
            int wavinessLengthMeltelio = Math.Max(2, (int)Math.Round(wavinessAngle / 360.0 * points.Count) + 1);

            return WavinessMeltelio(points, wavinessLengthMeltelio);
        }

        /// <summary>
        /// W100En
        /// </summary>
        public static double[] WavinessMeltelio(IList<double> points, int wavinessLength)
        {
            var result = new double[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                // we want even number of points for ring indexed around zero
                // so  --
                // -()--
                // (----
                // --- 
                // given waviness length 6, we need points with -2, -1, 0, 1, 2, 3
                int wavinessStart = i - (wavinessLength - 1) / 2;
                int wavinessEnd = i + wavinessLength / 2;

                double min = double.PositiveInfinity;
                double max = double.NegativeInfinity;
                for (int k = wavinessStart; k <= wavinessEnd; k++)
                {
                    int index = (k + points.Count) % points.Count;
                    if (points[index] > max)
                        max = points[index];
                    if (points[index] < min)
                        min = points[index];
                }

                // Range of the raw window, with no line removed.
                result[i] = max - min;
            }

            return result;
        }
    }
}
