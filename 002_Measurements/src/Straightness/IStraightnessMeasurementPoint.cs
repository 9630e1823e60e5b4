/*
 * Extends a straightness point with its records, angle, time stamp text, vertical and horizontal
 * tolerance results and an empty-point flag.
 */
using System.Collections.Generic;

namespace Measurements.Straightness
{
    public interface IStraightnessMeasurementPoint : IStraightnessPoint
    {
        IList<StraightnessMeasurementRecord> MeasurementRecords { get; }
        double Angle { get; }
        string TimeStamp { get; }

        ToleranceResult CheckVerticalTolerances {  get; }
        ToleranceResult CheckHorizontalTolerances { get; }
        bool IsEmptyPoint { get; }
    }
}
