/*
 * Holds an angle, two PSD coordinates and a temperature as one value type.
 */
namespace Measurements.Shaft
{
    public struct ShaftPoint
    {
        public double Angle;
        public double PsdX;
        public double PsdY;
        public double Temperature;
    }
}
