/*
 * Fits a closed chain of cubic Bezier segments through a ring of knots. CalculateControlPoints
 * solves one cyclic linear system for X and one for Y to get the first control point after each
 * knot. It then mirrors that point through the knot to get the second control point.
 * GenerateSegments joins each pair of neighbouring knots and adds a last segment from the final
 * knot back to the first.
 */
namespace Measurements.Utilities.Calculations.Interpolation
{
    public class ClosedBezierCurve : ClosedCurveBase
    {
        PointD[] firstControlPoints;
        PointD[] secondControlPoints;

        public ClosedBezierCurve(PointD[] points)
        {
            GenerateSegments(points);
        }

        protected override void GenerateSegments(PointD[] points)
        {
            // Calculate first and second control points
            CalculateControlPoints(points);

            // Fewer than three knots leave both arrays empty, so no segments are added.
            if (firstControlPoints.Length == 0)
            {
                return;
            }

            for (int i = 1; i < firstControlPoints.Length; i++)
            {
                // The segment leaving knot i-1 takes that knot's first control point and the
                // second control point of knot i.
                segments.Add(new BezierSegment(firstControlPoints[i - 1], secondControlPoints[i], points[i - 1], points[i]));
            }

            // This closing segment runs from the last knot back to knot 0, using knot 0's second
            // control point.
            segments.Add(new BezierSegment(firstControlPoints[firstControlPoints.Length - 1], secondControlPoints[0], points[firstControlPoints.Length - 1], points[0]));
        }


        public void CalculateControlPoints(PointD[] knots)
        {
            int n = knots.Length;
            //Calculate first Bezier control points
            //Right hand side vector
            if (n <= 2)
            {
                firstControlPoints = new PointD[0];
                secondControlPoints = new PointD[0];
                return;
            }

            //Set right hand side X values
            double[] a = new double[n];
            double[] b = new double[n];
            double[] c = new double[n];

            for (int i = 0; i < n; i++)
            {
                a[i] = 1;
                b[i] = 4;
                c[i] = 1;
            }


            double[] rhs = new double[n];
            for (int j = 0; j < n; j++)
            {
                // The last row wraps to knot 0. For n = 3, rhs[2] = 4·K[2].X + 2·K[0].X.
                int jIndex = (j == n - 1) ? 0 : j + 1;
                rhs[j] = 4 * knots[j].X + 2 * knots[jIndex].X;
            }

            double[] x = Cyclic.Solve(a, b, c, 1, 1, rhs);

            for (int j = 0; j < n; j++)
            {
                int jIndex = (j == n - 1) ? 0 : j + 1;
                rhs[j] = 4 * knots[j].Y + 2 * knots[jIndex].Y;
            }

            double[] y = Cyclic.Solve(a, b, c, 1, 1, rhs);

            firstControlPoints = new PointD[n];
            secondControlPoints = new PointD[n];
            for (int i = 0; i < n; ++i)
            {
                firstControlPoints[i] = new PointD(x[i], y[i]);
                // The second control point is the first one mirrored through the knot. The handles
                // entering and leaving the knot are therefore collinear and equally long, so the
                // curve has no kink there.
                secondControlPoints[i] = new PointD
                      (
                    2 * knots[i].X - x[i],
                    2 * knots[i].Y - y[i]
                      );
            }
        }
    }
}
