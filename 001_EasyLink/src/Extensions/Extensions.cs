/*
 * Two numeric helpers. One snaps a double to the nearest step of a 1, 2, 5 series across decades.
 * The other keeps a comparable value inside a range by wrapping an out-of-range value to the
 * opposite end.
 */
using System;

namespace EasyLink.Extensions
{
    public static class Extensions
    {
        static double[] levels = { 1, 2, 5 };

        public static double ConvertToSemiLogDouble(this double value)
        {
            if (Double.IsNaN(value))
                return 0;

            var sign = System.Math.Sign(value);

            // The series starts at 1e-9, so the steps run 1e-9, 2e-9, 5e-9, 1e-8 and so on, with 0
            // as the first lower bound.
            double interval = 0.000000001;
            double bottom;
            double top;

            if (value < 0)
                value = value * -1;

            bottom = 0;
            while (true)
            {
                // Find boundaries between the intervals

                for (int i = 0; i < levels.Length; i++)
                {
                    top = levels[i] * interval;
                    if (value >= bottom && value <= top)
                    {
                        // Ties go to the lower bound. Example: 3.4 lies between 2 and 5, 1.6 from
                        // 5 and 1.4 from 2, so 2 is returned and the sign is put back.
                        return (top - value) < (value - bottom) ? sign * top : sign * bottom;
                    }
                    bottom = top;
                }

                interval = interval * 10;
            }
        }

        public static T ClampWarp<T>(this T source, T start, T end) where T : System.IComparable
        {
            bool isReversed = start.CompareTo(end) > 0;
            T m_start = isReversed ? end : start;
            T m_end = isReversed ? start : end;

            if (source.CompareTo(m_start) == 0)
                return m_start;
            if (source.CompareTo(m_end) == 0)
                return m_end;
            // This wraps instead of clamping: with ends 1 and 10, a value of 0 returns 10 and 11
            // returns 1.
            if (source.CompareTo(m_start) < 0)
                return m_end;
            if (source.CompareTo(m_end) > 0)
                return m_start;
            return source;
        }
    }
}
