/*
 * Evaluates one cubic Bezier segment at parameter t. The two knots are its end points, and the two
 * control points shape the curve between them.
 */
namespace Measurements.Utilities.Calculations.Interpolation
{
    public class BezierSegment : ISplineSegment
    {
        private PointD cp1;
        private PointD cp2;
        private PointD knotStart;
        private PointD knotEnd;

        public BezierSegment(PointD cp1, PointD cp2, PointD knotStart, PointD knotEnd)
        {
            this.cp1 = cp1;
            this.cp2 = cp2;
            this.knotStart = knotStart;
            this.knotEnd = knotEnd;
        }


        public PointD EvaluateAt(double t)
        {
            // Argument order matters: knotStart is p0, cp1 is p1, cp2 is p2 and knotEnd is p3.
            return GetBezierPoint(t, knotStart, cp1, cp2, knotEnd);
        }

        private PointD GetBezierPoint(double t, PointD p0, PointD p1, PointD p2, PointD p3)
        {
            // (3)
            double a = 3 * (p1.X - p0.X);
            // a, b and e are the power-form coefficients of the Bezier polynomial in X, and c, d
            // and f are the same for Y. At t = 1, x = p0.X + a + b + e, which reduces to p3.X.
            double b = 3 * (p2.X - p1.X) - a;
            double e = p3.X - p0.X - a - b;

            double c = 3 * (p1.Y - p0.Y);
            double d = 3 * (p2.Y - p1.Y) - c;
            double f = p3.Y - p0.Y - c - d;

            double t3 = t * t * t;
            double t2 = t * t;

            double x = e * t3 + b * t2 + a * t + p0.X;
            double y = f * t3 + d * t2 + c * t + p0.Y;

            return new PointD(x, y);
        }
    }
}
