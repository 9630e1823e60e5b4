using System;

namespace EasyLink.Extra
{
    public static class Misc
    {
        /// <summary>
        /// Picks a tidy chart scale for values from min to max: step is 1, 2 or 5 times a power
        /// of ten, near delta / steps; top and bottom are the multiples of step around max and
        /// min, and steps becomes the number of steps between them. The step is never zero and
        /// top is always above bottom.
        /// </summary>
        public static void CalculateScale(double min, double max, double delta, ref double step, ref int steps, ref double top, ref double bottom)
        {
            if (double.IsNaN(min) || double.IsInfinity(min) || double.IsNaN(max) || double.IsInfinity(max) || max < min)
            {
                min = 0.0;
                max = 0.0;
            }
            if (double.IsNaN(delta) || double.IsInfinity(delta) || delta <= 0.0) delta = Math.Max(Math.Abs(max), 1.0);
            if (steps < 1) steps = 5;
            double raw = delta / steps;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double fraction = raw / magnitude;
            step = (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
            top = Math.Ceiling(max / step) * step;
            bottom = Math.Floor(min / step) * step;
            if (top <= bottom) top = bottom + step;
            steps = (int)Math.Round((top - bottom) / step);
        }
    }
}
