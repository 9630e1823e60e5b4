using System;
using System.Linq;
using System.Xml.Serialization;

namespace Measurements.Straightness
{
    /// <summary>
    /// Represents a single straightness measurement
    /// </summary>
    public class StraightnessMeasurementRecord : IComparable
    {
        /// <summary>
        /// Measurement values in mm
        /// </summary>
        public double ValueX{get; set;}
        public double ValueY { get; set; }

        /// <summary>
        /// The measurement in microradians from which ValueX and ValueY was calculated
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Angle PSD code expects this measurement to have. This value is stored with the record so that if it is different,
        /// the detector can be rotated back to this original position.
        /// </summary>
        public double ExpectedAngle { get; set; }

        /// <summary>
        /// Timestamp for when this measurement was performed
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// The battery level of the detector at the time this record was made
        /// </summary>
        public string DetectorBatteryLevel { get; set; }

        /// <summary>
        /// The temperature of the detector at the time this record was made
        /// </summary>
        public string DetectorTemperature { get; set; }

        /// <summary>
        /// The serial number of the detector at the time this record was made
        /// </summary>
        public string DetectorSerialNumber { get; set; }

        /// <summary>
        /// The type of the detector at the time this record was made
        /// </summary>
        public string DetectorType { get; set; }
        /// <summary>
        /// The version of the detector at the time this record was made
        /// </summary>
        public string DetectorVersion { get; set; }

        /// <summary>
        /// The battery level of the box at the time this record was made
        /// </summary>
        public string BoxBatteryLevel { get; set; }

        /// <summary>
        /// The temperature of the box at the time this record was made
        /// </summary>
        public string BoxTemperature { get; set; }

        #region IComparable Members

        /// <summary>
        /// Creates a comparison of the current instance and another instance.
        /// </summary>
        /// <param name="obj">The object to compare to the current instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. 
        /// The return value has these meanings: Value Meaning Less than zero:
        /// This instance is less than <paramref name="obj"/>.
        /// Zero:
        /// This instance is equal to <paramref name="obj"/>.
        /// Greater than zero This instance is greater than <paramref name="obj"/>. 
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// If <paramref name="obj"/> is not the same type as this instance. 
        /// </exception>
        public int CompareTo(object obj)
        {
            // Records order by Angle alone; a null sorts before any record, and another type
            // throws.
            if (obj == null)
                return 1;

            StraightnessMeasurementRecord other = obj as StraightnessMeasurementRecord;
            if(other != null)
                return this.Angle.CompareTo(other.Angle);
            else
                throw new ArgumentException("Object is not a StraightnessMeasurementRecord");
        }

        #endregion
    }
}
