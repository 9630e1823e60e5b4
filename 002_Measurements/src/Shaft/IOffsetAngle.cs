/*
 * Gives read-only offset and angle results for the vertical and horizontal planes.
 */
namespace Measurements.Shaft
{
    public interface IOffsetAngle
    {
        double VerticalOffset { get; }
        double VerticalAngle { get; }
        double HorizontalOffset { get; }
        double HorizontalAngle { get; }
    }
}
