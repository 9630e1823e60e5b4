using Measurements.Straightness;

namespace Measurements.Meta
{
    /// <summary>
    /// One measurement record together with the point (circle) it belongs to and that circle's
    /// index, as one row of the selected-records grid.
    /// </summary>
    public class MeasurementRecordMetaContainer
    {
        public int Circle { get; set; }
        public StraightnessMeasurementRecord MeasurementRecord { get; set; }
        public StraightnessMeasurementPointMulti Point { get; set; }
    }
}
