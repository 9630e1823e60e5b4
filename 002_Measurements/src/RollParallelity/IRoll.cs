/*
 * Describes one roll in a parallelity measurement: length, name, index, vertical and horizontal
 * angles with raw forms, measured flags, reference flag and laser reference. It also has methods
 * to copy the roll or clear its measurement.
 */
namespace Measurements.RollParallelity
{
    public interface IRoll
    {
        double Length { get; set; }
        string Name { get; set; }
        int RollIndex { get; }

        double VerticalAngle { get; }
        double VerticalAngleRaw { get; }
        double HorizontalAngle { get; }
        double HorizontalAngleRaw { get; }
        bool IsMeasuredForward { get; set; }
        bool IsRef { get; set; }
        bool IsMeasured { get; }
        bool Is_V_measured { get; }
        bool Is_H_measured { get; }
        LaserReference LaserRef { get; set; }
        IRoll Copy();
        void ClearMeasurement();
    }
}
