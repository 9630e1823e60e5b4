using System;
namespace Measurements.Straightness
{
    /// <summary>
    /// Class for straightness measurement single mode
    /// </summary>
    public class StraightnessMeasurementPointSingle : StraightnessMeasurementPointBase
    {

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="distance"></param>
        public StraightnessMeasurementPointSingle(double distance, double vertical, double horizontal)
        {
            // Raw values set by the two-value constructor also become one record, so the point and
            // its record list always agree on the first reading.
            _distance = distance;
            VerticalRawValue = vertical;
            HorizontalRawValue = horizontal;
            _timestamp = DateTime.Now.ToString();
            StraightnessMeasurementRecord record = new StraightnessMeasurementRecord();
            record.ValueX = horizontal;
            record.ValueY = vertical;
            record.TimeStamp = _timestamp;
            _measurementRecords.Add(record);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="distance"></param>
        public StraightnessMeasurementPointSingle(double distance, StraightnessMeasurementRecord record)
        {
            _distance = distance;
            VerticalRawValue = record.ValueY;
            HorizontalRawValue = record.ValueX;
            _timestamp = record.TimeStamp;
            // The angle is only known when built from a record; the two-value constructor leaves
            // it at 0.
            _angle = record.Angle;
            _measurementRecords.Add(record);
        }        

        /// <summary>
        /// Constructor, makes it possible to create an empty point
        /// </summary>
        /// <param name="distance"></param>
        public StraightnessMeasurementPointSingle(double distance)
        {
            // A point made this way has no record yet but still counts as holding values, because
            // IsEmptyPoint is always false for this type.
            _distance = distance;
        }

        /// <summary>
        /// Adds a measurement record to measurement point
        /// </summary>
        /// <param name="record"></param>
        public void AddMeasurementRecord(StraightnessMeasurementRecord record)
        {
            // The newest record sets the point's raw values; earlier records stay in the list but
            // no longer drive them.
            VerticalRawValue = record.ValueY;
            HorizontalRawValue = record.ValueX;
            _timestamp = record.TimeStamp;
            _angle = record.Angle;
            _measurementRecords.Add(record);
        }

        /// <summary>
        /// returns false since it CAN have a measurement
        /// </summary>
        public override bool IsEmptyPoint { get { return false; } }
    }
}
