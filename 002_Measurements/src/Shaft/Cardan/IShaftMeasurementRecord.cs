/*
 * Describes one cardan shaft reading: a settable raw data value and an angle.
 */
namespace Measurements.Shaft.Cardan
{
    public interface IShaftMeasurementRecord
    {
        double rawDatavalue { get; set; }
        double angle { get; set; }
    }
}
