/*
 * Describes a multipoint straightness point that is fed live records at the 3, 6, 9 and 12
 * positions. It returns horizontal and vertical live records and can clear the live data or
 * everything.
 */
namespace Measurements.Straightness
{
    public interface IStraightnessMeasurementPointMulti
    {
        bool HasValues { get; }
        MultiPointLiveMode LiveMode { get; }
        void SetLiveAt3(StraightnessMeasurementRecord liveRecord);
        void SetLiveAt6(StraightnessMeasurementRecord liveRecord);
        void SetLiveAt9(StraightnessMeasurementRecord liveRecord);
        void SetLiveAt12(StraightnessMeasurementRecord liveRecord);
        StraightnessMeasurementRecord GetHorizontalLiveRecord();
        StraightnessMeasurementRecord GetVerticalLiveRecord();
        void ClearLive();
        void ClearAll();
    }
}
