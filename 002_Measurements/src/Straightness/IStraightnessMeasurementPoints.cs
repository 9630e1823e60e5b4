/*
 * Describes an indexed straightness point collection. It returns distances with values and the
 * horizontal and vertical values, both adjusted and raw, as arrays.
 */
namespace Measurements.Straightness
{
    public interface IStraightnessMeasurementPoints<T> where T : class, IStraightnessPoint
    {
        double[] DistancesWithValues { get; }
        double[] HorizontalValues { get; }
        double[] VerticalValues { get; }
        double[] HorizontalRawValues { get; }
        double[] VerticalRawValues { get; }
        T this[int i] { get; }
    }
}
