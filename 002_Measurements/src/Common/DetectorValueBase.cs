/*
 * Holds the readout fields shared by the detector value classes and maps them through YAXLib
 * attributes onto XML attributes of a data element and its unit child. Some properties convert
 * between saved text or numbers and the typed fields: the time through a fixed format, the type
 * through its enum number, and the version through System.Version. Subclasses copy themselves by
 * passing a new instance to the protected Copy, and values sort by time stamp.
 */
using System;
using System.Globalization;
using Measurements.Utilities.Xml;
using YAXLibCE;

namespace Measurements.Common {
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields), YAXSerializeAs("geo_detector_value")]
    public abstract class DetectorValueBase : IComparable<DetectorValueBase> {
        /// <summary>
        /// Stays SUnit20x20, number 258, until a load or an assignment changes it.
        /// </summary>
        public DetectorTypes detectorType = DetectorTypes.SUnit20x20;
        public Version detectorSoftwareVersion;
        public DateTime timeStamp;

        /// <summary>
        /// Uses XmlUtils.data_datetime_format with the invariant culture both ways. ParseExact
        /// throws a FormatException when the saved text does not match that format exactly.
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeFor("data")]
        [YAXSerializeAs("time")]
        public string timeStampString {
            get { return timeStamp.ToString(XmlUtils.data_datetime_format, CultureInfo.InvariantCulture); }
            set {
               timeStamp = DateTime.ParseExact(value, XmlUtils.data_datetime_format, CultureInfo.InvariantCulture);
            }
        }

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("internal_type")]
        public int internal_type {
            get { return (int)detectorType; }
            set { detectorType = (DetectorTypes)value; }
        }

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("detector_software_version")]
        public string detectorSoftwareVersionString {
            get {
                // ToString(2) keeps only major and minor, so 1.4.7 is saved as "1.4". A null
                // version is saved as "0.0".
                return detectorSoftwareVersion != null ? detectorSoftwareVersion.ToString(2) : "0.0";
            }
            // new Version throws on text it cannot parse, such as a single number without a dot.
            set { detectorSoftwareVersion = new Version(value); }
        }

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("serial")]
        public int serialNumber;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("battery_level")]
        [YAXFormat("F2")]
        public double batteryLevel;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("box_temperature")]
        [YAXFormat("F2")]
        public double boxTemperature;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("box_battery_level")]
        [YAXFormat("F2")]
        public double boxBatteryLevel;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("detector_temperature")]
        [YAXFormat("F2")]
        public double temperature;

        /// <summary>
        /// A missing filter attribute is ignored on load, so the field keeps 0.
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("filter")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public int filter;

        /// <summary>
        /// A field added to this class must also be set here, or copies will lose it.
        /// </summary>
        protected void Copy(DetectorValueBase myCopy) {
            myCopy.batteryLevel = batteryLevel;
            myCopy.boxBatteryLevel = boxBatteryLevel;
            myCopy.boxTemperature = boxTemperature;
            myCopy.detectorSoftwareVersion = detectorSoftwareVersion;
            myCopy.detectorType = detectorType;
            myCopy.serialNumber = serialNumber;
            myCopy.temperature = temperature;
            myCopy.timeStamp = timeStamp;
            myCopy.filter = filter;
        }

        /// <summary>
        /// Orders by time stamp only. A null argument sorts before this value, and equal stamps
        /// compare as 0 whatever the other fields hold.
        /// </summary>
        public int CompareTo(DetectorValueBase g) {
            if (g == null) return 1;
            if (timeStamp < g.timeStamp) return -1;
            if (timeStamp > g.timeStamp) return 1;
            return 0;
        }
    }
}
