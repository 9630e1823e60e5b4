/*
 * Pairs the stationary and movable ShaftPoint of one alignment measurement.
 */
namespace Measurements.Shaft
{
    public struct ShaftAlignmentMeasurementPoint
    {
        public ShaftPoint Stationary;
        public ShaftPoint Movable;
    }
}
