/*
 * Holds one detector reading together with detector and box status strings, attached to a
 * FlangePoint through its Record property.
 */
using System;
using Measurements.Common;

namespace Measurements.FlangeFlatness
{
    public class MeasurementRecord
    {
        public double? Angle = null;
        public double? ValueX = null;
        /// <summary>
        /// FlangePoint.RawValue reads ValueY.Value, so a record assigned to a point needs this set.
        /// </summary>
        public double? ValueY = null;
        public DateTime TimeStamp;
        public DetectorTypes DetectorType = DetectorTypes.Unknown;
        public string DetectorBatteryLevel;
        public string DetectorTemperature;
        public string DetectorVersion;
        public string BoxTemperature;
        public string BoxBatteryLevel;
        public string DetectorSerialNumber;
        /// <summary>
        /// When true, assigning the record to a point leaves the point's interpolated flag
        /// unchanged instead of clearing it.
        /// </summary>
        public bool IsInterpolated = false;
        public bool SkipInSplicing = false;

        public MeasurementRecord Copy()
        {
            // Copies each field into a new record, so later assignments to the copy's fields do
            // not affect the original.
            MeasurementRecord record = new MeasurementRecord
            {
                Angle = this.Angle,
                ValueX = this.ValueX,
                ValueY = this.ValueY,
                TimeStamp = this.TimeStamp,
                DetectorBatteryLevel = this.DetectorBatteryLevel,
                DetectorTemperature = this.DetectorTemperature,
                DetectorType = this.DetectorType,
                DetectorVersion = this.DetectorVersion,
                BoxTemperature = this.BoxTemperature,
                BoxBatteryLevel = this.BoxBatteryLevel,
                DetectorSerialNumber = this.DetectorSerialNumber,
                IsInterpolated = this.IsInterpolated,
                SkipInSplicing = this.SkipInSplicing
            };
            return record;
        }
    }
}
