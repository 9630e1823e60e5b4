/*
 * Holds one reading from a measuring unit and pairs two such readings. DetectorValue is mapped to
 * XML by YAXLib: only members marked YAXSerializableField are written, most as attributes of a
 * data/unit element and the time as an attribute of data. Flags, limits and derived values stay in
 * memory only. UnitPair groups an SUnit and an MUnit reading under one time string and derives the
 * angle between them. It can be enumerated as those two readings.
 */
using Measurements.Common;
using Measurements.Utilities.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using YAXLibCE;

namespace Measurements.Shaft.Train {
    /// <summary>
    /// Only attributed members are serialized. So angle180, timeStamp, the offset-dependent values,
    /// the flags and the min/max limits come back with their defaults after an XML round trip.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class DetectorValue {

        [YAXSerializeAs("serial"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public int serialNumber;

        [YAXSerializeAs("detector_software_version"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public string detectorSoftwareVersion;

        /// <summary>
        /// Exposes detectorType to XML as its enum number. Setting it casts any int back to
        /// DetectorTypes without checking that the value names a defined member.
        /// </summary>
        [YAXSerializeAs("internal_type"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public int internal_type {
            get {
                return (int)this.detectorType;
            }
            set {
                this.detectorType = (DetectorTypes)value;
            }
        }

        [YAXSerializeAs("angle"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double angle;

        [YAXSerializeAs("inc_angle"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double inc_angle;

        public double angle180;

        [YAXSerializeAs("y"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double vertical;

        [YAXSerializeAs("x"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double horizontal;

        /// <summary>
        /// Text form of timeStamp, using the shared data date format under the invariant culture.
        /// The setter uses ParseExact, so a string in any other layout throws FormatException.
        /// </summary>
        [YAXSerializeAs("time"), YAXAttributeFor("data"), YAXSerializableField]
        public string timeStampString {
            get {
                return (timeStamp.ToString(XmlUtils.data_datetime_format, CultureInfo.InvariantCulture));
            }
            set {
                timeStamp = DateTime.ParseExact(value, XmlUtils.data_datetime_format, CultureInfo.InvariantCulture);
            }
        }

        public DateTime timeStamp;

        [YAXSerializeAs("battery_level"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double batteryLevel;

        [YAXSerializeAs("box_temperature"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double boxTemperature;

        [YAXSerializeAs("box_battery_level"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double boxBatteryLevel;

        [YAXSerializeAs("detector_temperature"), YAXAttributeFor("data/unit"), YAXSerializableField]
        public double temperature;

        public double vertical_offsetDepending;
        public double horizontal_offsetDepending;

        public bool hasValue;
        public bool isRotating;
        public bool isLine;
        public bool hasCalibratedInclinometer;
        public object borderWarning; // a border warning, left or right or up or down
        /// <summary>
        /// Stays SUnit20x20 until it is assigned directly or through internal_type.
        /// </summary>
        public DetectorTypes detectorType = DetectorTypes.SUnit20x20;
        public double PsdFixtureOffset = 23;

        public double maxY;
        public double maxX;
        public double minY;
        public double minX;

        public DetectorValue() {

        }

        /// <summary>
        /// Field-by-field copy. borderWarning is an object reference, so the copy shares the same
        /// instance.
        /// </summary>
        public DetectorValue Copy() {
            return new DetectorValue() {
                angle = this.angle,
                inc_angle = this.inc_angle,
                angle180 = this.angle180,
                batteryLevel = this.batteryLevel,
                borderWarning = this.borderWarning,
                boxBatteryLevel = this.boxBatteryLevel,
                boxTemperature = this.boxTemperature,
                detectorSoftwareVersion = this.detectorSoftwareVersion,
                detectorType = this.detectorType,
                hasCalibratedInclinometer = this.hasCalibratedInclinometer,
                hasValue = this.hasValue,
                horizontal = this.horizontal,
                horizontal_offsetDepending = this.horizontal_offsetDepending,
                isLine = this.isLine,
                isRotating = this.isRotating,
                maxX = this.maxX,
                maxY = this.maxY,
                minX = this.minX,
                minY = this.minY,
                PsdFixtureOffset = this.PsdFixtureOffset,
                serialNumber = this.serialNumber,
                temperature = this.temperature,
                timeStamp = this.timeStamp,
                vertical = this.vertical,
                vertical_offsetDepending = this.vertical_offsetDepending
            };
        }
    }

    public class UnitPair : IEnumerable {
        public string Time { get; set; }

        /// <summary>
        /// Null unless both readings are present; otherwise the SUnit angle minus the MUnit angle,
        /// wrapped into the circle.
        /// </summary>
        public double? angleOffset {
            get {
                if (SUnit == null || MUnit == null) {
                    return null;
                }
                return AngleOffset(SUnit.angle, MUnit.angle);
            }
        }

        /// <summary>
        /// Adding 360 before the remainder wraps a negative difference. a1 = 10, a2 = 350 gives (10
        /// - 350 + 360) % 360 = 20, while a1 = 350, a2 = 10 gives 700 % 360 = 340. For inputs in 0
        /// to 360 the result lies in 0 to 360, but C# % keeps the dividend's sign, so a difference
        /// below -360 gives a negative result.
        /// </summary>
        public static double AngleOffset(double a1, double a2) {
            return (a1 - a2 + 360) % 360;
        }

        public double? angleDiff {
            get {
                if (SUnit == null || MUnit == null) {
                    return null;
                }
                return AngleDiff(SUnit.angle, MUnit.angle);
            }
        }

        /// <summary>
        /// Folds the directed offset onto the shorter way round, giving 0 to 180 for in-range
        /// angles. The 340 from the second AngleOffset example becomes 360 - 340 = 20.
        /// </summary>
        public static double AngleDiff(double a1, double a2) {
            var offset = AngleOffset(a1, a2);
            if (offset > 180) {
                return 360 - offset;
            }
            return offset;
        }

        public DetectorValue SUnit { get; set; }
        public DetectorValue MUnit { get; set; }

        public UnitPair() {
        }

        public UnitPair(DetectorValue SUnit, DetectorValue MUnit, string time) {
            this.SUnit = SUnit;
            this.MUnit = MUnit;
            this.Time = time;
        }

        /// <summary>
        /// Copies both readings through DetectorValue.Copy, so SUnit and MUnit must both be set.
        /// </summary>
        public UnitPair Copy() {
            return new UnitPair(SUnit.Copy(), MUnit.Copy(), Time);
        }

        #region global::System.Collections.IEnumerable Members

        /// <summary>
        /// Yields SUnit then MUnit, including either one even when it is null.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator() {
            return (new DetectorValue[] { SUnit, MUnit }).GetEnumerator();
        }

        #endregion
    }
}
