using System;
using System.Linq;
using Measurements.Common;

namespace Measurements.Flatness
{
    /// <summary>
    /// Models deflection around the origin as A + B·sin2θ + C·cos2θ + D·sinθ + E·cosθ, with θ the
    /// polar angle of the point.
    /// </summary>
    public class GravityCurve<T> where T: class, IReferencePlanePoint
    {
        double A;
        double B;
        double C;
        double D;
        double E;

        /// <summary>
        /// Gets the standard error of the gravity curve calculation.
        /// </summary>
        public double StdError { get; private set; }

        public GravityCurve(double a, double b, double c, double d, double e, double stdError)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            StdError = stdError;
        }

        /// <summary>
        /// Returns the gravity compensation for the point as calulated from this gravity curve.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public double CalculateGravityCompensatedPoint(T point)
        {
            // Atan2 measures θ from the X axis; the point at (0,0) gets θ = 0.
            double theta = Math.Atan2(point.Y, point.X);
            return (A +
                    B * Math.Sin(2 * theta) +
                    C * Math.Cos(2 * theta) +
                    D * Math.Sin(theta) +
                    E * Math.Cos(theta));
        }

        /// <summary>
        /// The peak to peak compensation.
        /// </summary>
        public double PeakToPeakCompensation
        {
            get
            {
                // The two-theta term has amplitude √(B²+C²), so its peak-to-peak value is twice
                // that; with B = 3 and C = 4 it is 10.
                return 2 * Math.Sqrt(Math.Pow(B,2) + Math.Pow(C, 2));
            }
        }

        public double Phase
        {
            get
            {
                // The angle of the two-theta minimum: π is added to the term's phase, then the sum
                // is halved because the term has a 2θ argument.
                return (Math.PI + Math.Atan2(B, C))/2;
            }
        }
    }
}
