/*
 * Describes a spline piece that returns the PointD at parameter t.
 */
namespace Measurements.Utilities.Calculations.Interpolation {
    public interface ISplineSegment {
        PointD EvaluateAt(double t);
    }
}
