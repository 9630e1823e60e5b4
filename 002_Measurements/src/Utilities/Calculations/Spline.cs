/*
 * Interpolates points (x, y), with x ascending, by a cubic spline. The constructor validates the
 * input, indexes x with LookupValue and computes per-segment coefficients. It solves a tridiagonal
 * system for the second derivatives at the interior knots, then sets the two end values according
 * to SplineType. ValueAt finds the segment and evaluates its cubic.
 */
using System;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    /// <summary>
    /// Cubic Spline.
    /// Cubic spline with Stoer's algorithm and modifications for cubic runout.
    /// </summary>
    public class Spline
    {
        #region "Spline Polynomal Coefficients"

        /// <summary>
        /// Segment i is written in powers of (x - x[i+1]). Here a is y at the right knot, b is the
        /// slope there, c is half the second derivative there, and d is the change in the second
        /// derivative divided by 6h.
        /// </summary>
        private double[] a;
        private double[] b;
        private double[] c;
        private double[] d;

        #endregion

        #region "Private Properties"

        private double[] x;
        private double[] y;
        private LookupValue _lookupValue;

        private SplineType _type;
        #endregion
        #region "Public Properties"
        public SplineType Type
        {
            get { return _type; }
        }
        #endregion
        #region "Public Methods"
        public double ValueAt(double xValue)
        {
            int index = _lookupValue.GetClosestIndexBelow(xValue);
            // Segment 0 covers points left of x[0]. The last index is moved back one, so the final
            // segment also extends to the right; for example, five knots turn index 4 into 3.
            if (index >= x.Length - 1)
                index = x.Length - 2;

            return SplineValue(index, xValue);
        }
        #endregion

        #region "Private methods"
        private double SplineValue(int segment, double xValue)
        {
            // Delta is measured from the right knot, so it is zero or negative inside the segment.
            double delta = xValue - x[segment + 1];
            return a[segment] + b[segment] * delta + c[segment] * Math.Pow(delta, 2) + d[segment] * Math.Pow(delta, 3);
        }

        private void CalculateSplineFast()
        {
            double[] deltas = new double[x.Length - 1];

            int i;

            for (i = 0; i < x.Length - 1; i++)
            {
                double delta = x[i + 1] - x[i];
                deltas[i] = delta;
            }

            double[] A = new double[x.Length - 2];
            double[] B = new double[x.Length - 2];
            double[] C = new double[x.Length - 2];

            // Row i is the equation for interior knot i+1. Its diagonal is 2(h_i + h_{i+1}) and
            // its neighbour coefficients are h_{i+1}. B[0] and the last C entry stay zero because
            // they fall outside the matrix.
            for (i = 0; i < A.Length; i++)
                A[i] = 2.0 * (deltas[i + 1] + deltas[i]);

            for (i = 0; i < B.Length - 1; i++)
            {
                // We are using a 1 based range from (2:n-1) that corresponds to a zero based range from (1:n-1)
                B[i + 1] = 1.0 * deltas[i + 1];
                C[i] = 1.0 * deltas[i + 1];
            }

            // different behavior on edges depending on what kind of spline we are calculating
            i = A.Length - 1;
            // Only the first and last rows change with the end condition; NaturalCubic keeps the
            // plain rows.
            switch (_type)
            {
                case SplineType.CubicRunout:
                    A[0] = 6 * deltas[0];
                    C[0] = 0;
                    A[i] = 6 * deltas[i];
                    B[i - 1 + 1] = 0;

                    break;
                case SplineType.ParabolicRunout:
                    A[0] = 5 * deltas[0];
                    A[i] = 5 * deltas[i];
                    break;
                case SplineType.NaturalCubic:
                    break;
            }

            double[] rhs = new double[x.Length - 2];
            for (i = 0; i < rhs.Length; i++)
            {
                double delta = x[i + 1] - x[i];
                double delta1 = x[i + 2] - x[i + 1];

                double deltay = y[i + 1] - y[i];
                double deltay1 = y[i + 2] - y[i + 1];

                // For example, with points (0,0), (1,1), (2,0), rhs is 6*(-1 - 1) = -12. With the
                // natural diagonal 2*(1+1) = 4, the middle second derivative is -3.
                rhs[i] = 6 * ((deltay1) / (delta1) - (deltay) / (delta));
            }

            double[] m = new double[x.Length - 2];
            // TridiagonalSolve overwrites C and rhs in place, so they are not valid afterwards.
            TridiagonalSolve(B, A, C, rhs, m);

            double[] _m = new double[x.Length];

            // Interior second derivatives fill _m[1..n-2]. The two end values are then set by
            // type: extrapolated linearly for CubicRunout, copied from the neighbour for
            // ParabolicRunout, and zero for NaturalCubic.
            for( i = 0; i < m.Length; i++)
                _m[i + 1] = m[i];

            i = _m.Length - 1;
            switch (_type)
            {
                case SplineType.CubicRunout:
                    
                    _m[0] = 2 * _m[1] - _m[2];
                    _m[i] = 2 * _m[i - 1] - _m[i - 2];
                    break;
                case SplineType.ParabolicRunout:
                    _m[0] = _m[1];
                    _m[i] = _m[i - 1];
                    break;
                default:
                case SplineType.NaturalCubic:

                    _m[0] = 0;
                    _m[i] = 0;
                    break;
            }

            a = new double[x.Length - 1];
            b = new double[x.Length - 1];
            c = new double[x.Length - 1];
            d = new double[x.Length - 1];

            for (i = 0; i < a.Length; i++)
            {
                double delta = x[i + 1] - x[i];
                double deltay = y[i + 1] - y[i];
                double dm = _m[i + 1] - _m[i];

                a[i] = y[i + 1];
                b[i] = deltay / delta + delta * (2 * _m[i + 1] + _m[i]) / 6.0;
                c[i] = _m[i + 1] / 2.0;
                d[i] = dm / (6.0 * delta);
            }
        }

        public Spline(double[] x, double[] y)
            : this(x, y, SplineType.NaturalCubic)
        {
        }

        public Spline(double[] x, double[] y, SplineType type)
        {
            if (x.Length != y.Length)
                throw new IndexOutOfRangeException("Lengths input parameters x, y does not match.");

            if (x.Length < 3)
                throw new IndexOutOfRangeException("Must have at least three measurement points to create spline.");

            // CubicRunout reads _m three knots deep at each end, so it needs four points.
            if (x.Length < 4 && type == SplineType.CubicRunout)
                throw new IndexOutOfRangeException("Must have at least four measurement points to create cubic runout spline.");
                        
            _type = type;
            // The arrays are kept by reference, so changing them after construction leaves the
            // coefficients stale.
            this.x = x;
            this.y = y;

            _lookupValue = new LookupValue(x);

            CalculateSplineFast();
        }
        #endregion

        /// <summary>
        /// Solves the tridiagonal equation.
        /// http://en.wikipedia.org/wiki/Tridiagonal_matrix_algorithm
        /// </summary>
        private void TridiagonalSolve(double[] a, double[] b, double[] c, double[] d, double[] x)
        {
            // Thomas algorithm: a is the subdiagonal, b the diagonal, c the superdiagonal and d
            // the right-hand side. The size comes from x, and the forward sweep scales c and d in
            // place before back substitution.
            int n = x.Length;
            /* initializations */
            c[0] = c[0] / b[0];
            d[0] = d[0] / b[0];
            int i;
            for (i = 1; i < n; i++)
            {
                double m = 1.0 / (b[i] - c[i - 1] * a[i]);
                c[i] = c[i] * m;
                d[i] = (d[i] - d[i - 1] * a[i]) * m;
            }

            x[n - 1] = d[n - 1];
            for (i = n - 2; i >= 0; i--)
            {
                x[i] = d[i] - c[i] * x[i + 1];
            }
        }

    }
}
