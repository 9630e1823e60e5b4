/*
 * Lists the vibrometer point axes: Unknown 0, then vertical, horizontal and axial as 1 to 3.
 */
namespace Measurements.Vibrometer
{
    public enum VibrometerPointAxis
    {
        Unknown = 0,
        Vertical = 1,
        Horizontal = 2,
        Axial = 3,
    }
}
