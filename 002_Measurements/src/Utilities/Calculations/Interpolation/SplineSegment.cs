/*
 * Evaluates a cubic with power coefficients per axis, a + b·t + c·t² + d·t³. t = 0 returns a, and
 * t = 1 returns a + b + c + d.
 */
namespace Measurements.Utilities.Calculations.Interpolation
{
    public class SplineSegment : ISplineSegment
    {
        PointD a;
        PointD b;
        PointD c;
        PointD d;

        public SplineSegment(PointD a, PointD b, PointD c, PointD d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public PointD EvaluateAt(double t)
        {
            return new PointD(a.X + b.X * t + c.X * t * t + d.X * t * t * t,
                a.Y + b.Y * t + c.Y * t * t + d.Y * t * t * t);
        }
    }
}
