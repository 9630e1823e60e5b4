/*
 * Describes a straightness point with a distance, raw and adjusted values for each axis, a
 * settable reference flag and horizontal and vertical reference offsets.
 */
namespace Measurements.Straightness
{
    public interface IStraightnessPoint
    {
        double VerticalRawValue { get; }
        double HorizontalRawValue { get; }
        double VerticalValue { get; }
        double HorizontalValue { get; }
        double Distance { get; }
        bool IsReferencePoint { get; set; }
        double HorizontalReferenceOffset { get; set; }
        double VerticalReferenceOffset { get; set; }
    }
}
