/*
 * Describes a squareness measurement: it tags the base Measurement with the squareness application
 * ID, zeroes the bore angle and both center distances, and carries descriptive detector and box
 * fields plus a default custom tolerance.
 */
using System;
using Measurements.Common;
using YAXLibCE;
using Measurements.Straightness;

namespace Measurements.Squarness
{
    /// <summary>
    /// YAXLib is set to pick up public properties only, so the public fields line, time and
    /// SavedCustomTolerance fall outside that selection.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class Squarness : Measurement
    {
        public virtual string DetectorType { get; set; }
        public virtual string MeasurementID { get; set; }
        public virtual string DetectorBatteryLevel { get; set; }
        public virtual string DetectorTemperature { get; set; }
        public virtual string DetectorVersion { get; set; }
        public virtual string DetectorSerialNumber { get; set; }
        public virtual string BoxBatteryLevel { get; set; }
        public virtual string BoxTemperature { get; set; }
        bool _measuredWithHyperDetectors = false;
        public bool MeasuredWithHyperDetectors { get { return _measuredWithHyperDetectors; } set { _measuredWithHyperDetectors = value; } }
        public string line = "";
        /// <summary>
        /// Holds the time at which this object was constructed until it is reassigned.
        /// </summary>
        public DateTime time = DateTime.Now;

        /// <summary>
        /// Holds the saved custom tolerance setting
        /// </summary>
        public GeoTolerance SavedCustomTolerance = new GeoTolerance(ToleranceType.Custom, 500, 0.02);

        /// <summary>
        /// Constructor
        /// </summary>
        public Squarness()
            : base()
        {
            // _appId comes from the Measurement base class and marks this measurement as the
            // squareness application.
            _appId = DCF_ApplicationID.AppId_Squareness;
            ////////////////////	INITIALIZE VARIABLES    ////////////////////
            this.Angle = 0; //inital Bore angle
            this.Distance3_4 = 0; //inital center distance
            this.Distance1_2 = 0; //inital center distance
        }

        public double Angle { get; set; } // inital Bore angle
        public virtual double Distance3_4 { get; set; } // center distance
        public virtual double Distance1_2 { get; set; } // center distance

        #region Automatic Methods

        public void Reset()
        {
        }
        #endregion

    }
}
