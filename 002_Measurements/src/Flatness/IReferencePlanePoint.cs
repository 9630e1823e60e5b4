/*
 * Describes a read-only point with X, Y, Z coordinates and a measured Value.
 */
namespace Measurements.Flatness
{
    public interface IReferencePlanePoint
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        double Value { get; }
    }
}
