/*
 * Lists the adjustment directions for a train measurement: right, left or none.
 */
namespace Measurements.Shaft.Train
{
    public enum MeasurementAdjustment
    {
        AdjustmentToTheRight,
        AdjustmentToTheLeft,
        NoAdjustment
    }
}
