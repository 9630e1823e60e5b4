/*
 * Holds values-alignment data: one measurement with an ID and a distance that starts at 1, and a
 * list of calculation sets. Each set keeps the raw records it came from. The set and record types
 * extend the straightness types with a detector serial, a distance, a rotating-laser flag and x
 * and y offsets. Nothing here computes.
 */
using System.Xml.Serialization;

namespace Measurements.Values
{
    public class ValuesAligment : Measurement
    {

        protected string _measurementID = "";
        public string MeasurementID { set { _measurementID = value; } get { return _measurementID; } }

        protected double _distance = 1;
        public double Distance { set { _distance = value; } get { return _distance; } }

        private System.Collections.Generic.List<ValuesCalculations> _samples = new System.Collections.Generic.List<ValuesCalculations>();

        public ValuesAligment()
        {
            _samples = new System.Collections.Generic.List<ValuesCalculations>();
        }

        /// <summary>
        /// There is no setter, so callers add calculation sets through this live list.
        /// </summary>
        public System.Collections.Generic.List<ValuesCalculations> samples { get { return _samples; } }
    }

    public class ValuesCalculations : Measurements.Straightness.StraightnessCalculations
    {

        private System.Collections.Generic.List<ValuesMeasurementRecord> _OriginalSamples = new System.Collections.Generic.List<ValuesMeasurementRecord>();

        private string _DetectorSerialNumber = "";

        private double _Distance;

        /// <summary>
        /// Exposes the internal list directly, so records are added to it in place.
        /// </summary>
        public System.Collections.Generic.List<ValuesMeasurementRecord> OriginalSamples
        { get { return _OriginalSamples; } }

        public string DetectorSerialNumber
        {
            get { return _DetectorSerialNumber; }
            set
            {
                // Null becomes an empty string, so the getter never returns null.
                if (value == null)
                    value = "";
                _DetectorSerialNumber = value;
            }
        }

        public double Distance
        {
            get { return _Distance; }
            set { _Distance = value; }
        }
    }

    public class ValuesMeasurementRecord : Measurements.Straightness.StraightnessMeasurementRecord
    {
        private bool _RotatingLaser;
        public bool RotatingLaser
        {
            get { return _RotatingLaser; }
            set { _RotatingLaser = value; }
        }

        private double _OffsetY;
        public double OffsetY
        {
            get { return _OffsetY; }
            set { _OffsetY = value; }
        }

        private double _OffsetX;
        public double OffsetX
        {
            get { return _OffsetX; }
            set { _OffsetX = value; }
        }
    }
}
