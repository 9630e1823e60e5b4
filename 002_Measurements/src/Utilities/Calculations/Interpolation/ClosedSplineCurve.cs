/*
 * Builds a closed cubic spline through a ring of points. CalculateSpline solves one cyclic system
 * per axis for the slope at each point. It then turns each pair of neighbouring points and their
 * slopes into the four coefficients of a SplineSegment. GenerateSegments adds one segment per
 * point, and the last segment closes the ring.
 */
namespace Measurements.Utilities.Calculations.Interpolation
{
    public class ClosedSplineCurve : ClosedCurveBase
    {
        PointD[] a;
        PointD[] b;
        PointD[] c;
        PointD[] d;

        public ClosedSplineCurve(PointD[] points)
        {
            GenerateSegments(points);
        }

        protected override void GenerateSegments(PointD[] points)
        {
            CalculateSpline(points);

            for (int i = 0; i < this.a.Length; i++)
            {
                segments.Add(new SplineSegment(this.a[i], this.b[i], this.c[i], this.d[i]));
            }
        }

        public void CalculateSpline(PointD[] values)
        {
            int n = values.Length;
            // Two or fewer points leave the coefficient arrays empty, so no segments are added.
            if (n <= 2)
            {
                this.a = new PointD[0];
                this.b = new PointD[0];
                this.c = new PointD[0];
                this.d = new PointD[0];
                return;
            }

            //Set right hand side X values
            double[] e = new double[n];
            double[] f = new double[n];
            double[] h = new double[n];
            for (int i = 0; i < n; i++)
            {
                e[i] = 1;
                f[i] = 4;
                h[i] = 1;
            }

            double[] rhsX = new double[n];
            for (int i = 0; i < n; ++i)
            {
                int index = (i == n - 1) ? 0 : i + 1;
                // Neighbours wrap around the ring: at i = 0 the previous point is n - 1, and at i
                // = n - 1 the next point is 0.
                int prev = (i == 0) ? n - 1 : i - 1;
                rhsX[i] = 3 * (values[index].X - values[prev].X);
            }

            double[] xX = Cyclic.Solve(e, f, h, 1, 1, rhsX);

            //Set right hand side Y values
            for (int i = 0; i < n; ++i)
            {
                int index = (i == n - 1) ? 0 : i + 1;
                int prev = (i == 0) ? n - 1 : i - 1;
                // rhsX is refilled with the Y values only after the X solve, so one buffer serves
                // both axes.
                rhsX[i] = 3 * (values[index].Y - values[prev].Y);
            }
            double[] xY = Cyclic.Solve(e, f, h, 1, 1, rhsX);

            //Fill segment coefficients
            a = new PointD[n];
            b = new PointD[n];
            c = new PointD[n];
            d = new PointD[n];
            for (int i = 0; i < n; i++)
            {
                int index = (i == n - 1) ? 0 : i + 1;
                a[i] = new PointD(values[i].X, values[i].Y);
                b[i] = new PointD(xX[i], xY[i]);
                // With b as the start slope, c and d make segment i end exactly at the next point
                // with the next point's slope. At t = 1, a + b + c + d reduces to values[index].
                c[i] = new PointD(3 * (values[index].X - values[i].X) - 2 * xX[i] - xX[index],
                    3 * (values[index].Y - values[i].Y) - 2 * xY[i] - xY[index]);
                d[i] = new PointD(2 * (values[i].X - values[index].X) + xX[i] + xX[index], 2 * (values[i].Y - values[index].Y) + xY[i] + xY[index]);
            }
        }
    }
}
