/*
 * Loads a vertical shaft alignment measurement from XML into a
 * QUABETRO_ShaftAlignmentFlangeMounted. The stream is read twice. First, MeasurementXml parses the
 * common header, which is copied onto the result. Then the stream is rewound and every element is
 * scanned by exact name for flange geometry, per-detector readings and live compensation values.
 * Readings are gathered into records and paired into samples of one stationary and one movable
 * record; only after the scan ends are the pairs pushed into the model in file order, followed by
 * up to two live compensations.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;


using Measurements.Shaft;
using Measurements.Shaft.Cardan;
using Measurements.Shaft.Vertical;
using Measurements.Common;

namespace Measurements.Utilities.Xml
{
    public class VerticalShaftXml : XmlUtils
    {
        /// <summary>
        /// The string is encoded as UTF-8 before parsing.
        /// </summary>
        public static QUABETRO_ShaftAlignmentFlangeMounted LoadFromString(string str)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(ms);
            }
        }

        /// <summary>
        /// FilePath is set only after a successful parse, and the using block closes the file
        /// either way.
        /// </summary>
        public static QUABETRO_ShaftAlignmentFlangeMounted Load(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                QUABETRO_ShaftAlignmentFlangeMounted m = LoadFromStream(fs);
                m.FilePath = filename;
                return m;
            }
        }

        /// <summary>
        /// The stream must support seeking, because it is read once for the header and again from
        /// position 0 for the shaft data.
        /// </summary>
        public static QUABETRO_ShaftAlignmentFlangeMounted LoadFromStream(Stream stream)
        {
            QUABETRO_ShaftAlignmentFlangeMounted template = new QUABETRO_ShaftAlignmentFlangeMounted();

            // MeasurementXml.LoadFromStream creates a Measurement but we need a 
            // QUABETRO_ShaftAlignmentFlangeMounted
            MeasurementXml.LoadFromStream(stream).CopyTo(template);

            // Rewinds for the second pass; without it the reader would start wherever the header
            // parse stopped.
            stream.Position = 0;

            // data is the sample being filled and record the reading being filled; both are
            // replaced as measurement, unit and detector_temperature elements arrive.
            DataSample data = null;

            XmlTextReader reader = new XmlTextReader(stream);
            reader.XmlResolver = null;
            List<DataSample> cacheData = new List<DataSample>();

            // Counts the readings added to the current sample; reaching 2 closes the sample.
            int nSavedMeasurements = 0;
            // Time attribute of the most recent data element, stamped on each sample when it
            // closes.
            string cTimeSaved = "";

            ShaftMeasurementRecord record = null;
            bool isLoadingTemplate = false;
            // Live Measurement
            int liveMeasurementsDone = 0;
            // Two sets of live values, each with an S reading, an M reading and an angle. They
            // stay 0.0 unless the file supplies them and are applied only when livepoints says
            // enough sets were taken.
            double axialLiveAngleS1 = 0.0;
            double axialLiveS1 = 0.0;
            double axialLiveS2 = 0.0;
            double axialLiveAngleS2 = 0.0;
            double axialLiveM1 = 0.0;
            double axialLiveM2 = 0.0;

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                // Names are compared exactly and case-sensitively here, unlike in the header
                // reader.
                if (reader.Name == "data")
                    cTimeSaved = Convert.ToString(reader.GetAttribute("time"));

                else if (reader.Name == "Distance_SM")
                {
                    // Each of these branches steps to the next node and takes its Value, which
                    // assumes the element's text follows its start tag directly; numbers are
                    // parsed with the culture from the base class.
                    reader.Read();
                    template.DistanceSM = Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "Distance_SC")
                {
                    reader.Read();
                    template.DistanceSC = Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "Diameter_coupling")
                {
                    reader.Read();
                    template.DiameterCoupling = Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "Diameter_flange")
                {
                    reader.Read();
                    // The file holds a diameter, and the model keeps the radius: 200 becomes 100.
                    template.FlangeRadius = Convert.ToSingle(reader.Value, culture) / 2;
                }
                else if (reader.Name == "Number_of_bolts")
                {
                    reader.Read();
                    // Parsed as a 16-bit integer, without the culture argument.
                    template.FlangeBolts = Convert.ToInt16(reader.Value);
                }
                else if (reader.Name == "angleS")
                {
                    reader.Read();
                    Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "liveS")
                {
                    reader.Read();
                    Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "liveM")
                {
                    reader.Read();
                    Convert.ToSingle(reader.Value, culture);
                }
                else if (reader.Name == "using_9123.")
                {
                    reader.Read();
                    if (reader.Value == "true") continue;
                }
                else if (reader.Name == "box_serial")
                {
                    reader.Read();
                    Convert.ToString(reader.Value);
                }
                else if (reader.Name == "Tolerance_at_speed")
                {
                    reader.Read();
                    if (reader.Value != "Not set")
                    { string dummy2 = reader.Value; }
                }
                else if (reader.Name == "Tolerance_angle")
                {
                    reader.Read();
                    if (reader.Value != "Not set")
                    { double dummy2 = Convert.ToSingle(reader.Value, culture); }
                }
                else if (reader.Name == "Tolerance_offset")
                {
                    reader.Read();
                    if (reader.Value != "Not set")
                    { double dummy2 = Convert.ToSingle(reader.Value, culture); }
                }
                else if (reader.Name == "measurement")
                {
                    // A sample that is still open when a new measurement element starts is queued
                    // only if it holds a pair; an unpaired reading is left out, as at the end.
                    if (data != null && data.measuringPoints.Count == 2)
                        cacheData.Add(data);
                    data = new DataSample();
                    nSavedMeasurements = 0;
                    record = new ShaftMeasurementRecord();
                } 
                else if (reader.Name == "unit")
                {
                    // Each unit element starts a fresh record, so any field a unit omits keeps the
                    // record default, such as an empty type string.
                    record = new ShaftMeasurementRecord();
                }
                else if(reader.Name == "serial")
                {
                    reader.Read();
                    string serialNumber = reader.Value;
                    if(record != null)
                        record.serialNumber = serialNumber;
                }
                else if (reader.Name == "y")
                {
                    reader.Read();
                    string cSampleData = reader.Value;
                    if (record != null)
                        record.rawDatavalue = Convert.ToDouble(cSampleData, culture);
                }
                else if (reader.Name == "type")
                {
                    reader.Read();
                    string type = reader.Value;
                    if (record != null)
                        record.type = Convert.ToString(type);
                }
                else if (reader.Name == "detector_type_movable" || reader.Name == "detector_type_stationary")
                {
                    reader.Read();
                    string type = reader.Value;
                    if (record != null)
                        record.detectorType  = (DetectorTypes)Convert.ToInt32(type);
                }
                else if (reader.Name == "detector_software_version")
                {
                    reader.Read();
                    string versionStr = reader.Value;
                    if (record != null)
                        record.detectorVersion  = Convert.ToString(versionStr);
                }
                else if (reader.Name == "point_number")
                {
                    reader.Read();
                    string cMPoint = reader.Value;
                    if (record != null)
                        record.pointNumber = Convert.ToInt16(cMPoint);
                }
                else if (reader.Name == "angle")
                {
                    reader.Read();
                    string cAngleData = reader.Value;
                    if (record != null)
                    {
                        record.angle = Convert.ToDouble(cAngleData, culture);
                    }
                } 
                else if (reader.Name == "battery_level")
                {
                    reader.Read();
                    string cBattery = reader.Value;
                    if (record != null)
                        record.batteryLevel = cBattery;
                }
                else if (reader.Name == "box_temperature")
                {
                    reader.Read();
                    string temp = reader.Value;
                    if (record != null)
                        record.boxTemperature = temp;
                }
                else if (reader.Name == "box_battery_level")
                {
                    reader.Read();
                    string value = reader.Value;
                    if (record != null)
                        record.boxBatteryLevel = value;
                }
                else if (reader.Name == "detector_temperature")
                {
                    // detector_temperature is treated as the last field of a unit: reading it
                    // closes the record and adds it to the current sample.
                    reader.Read();
                    string cTemp = reader.Value;
                    if (record != null)
                        record.temp = cTemp;
                    nSavedMeasurements++;
                    // If Stationary we need to add to the list in the opposite order
                    if (record.type.ToUpper() == "S")
                        data.measuringPoints.Insert(0, record);
                    else
                        data.measuringPoints.Add(record);

                    // Example: a movable unit followed by a stationary unit gives [S, M] after the
                    // insert. The second reading brings the count to 2, so the pair is stamped,
                    // queued, and a fresh sample is started for the next pair.
                    if (nSavedMeasurements == 2)
                    {
                        data.timeStamp = cTimeSaved;
                        cacheData.Add(data);
                        data = new DataSample();
                        nSavedMeasurements = 0;
                    }
                }
                else if (reader.Name == "livepoints")
                {
                    // Number of live compensation sets taken; 0, or no value, leaves both sets
                    // unused.
                    int? i = ReadIntegerNullable(reader);
                    if (i.HasValue)
                        liveMeasurementsDone = i.Value;
                }
                else if (reader.Name == "liveAngleS1")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveAngleS1 = d.Value;
                }
                else if (reader.Name == "liveS1")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveS1 = d.Value;
                }
                else if (reader.Name == "liveS2")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveS2 = d.Value;
                }
                else if (reader.Name == "liveAngleS2")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveAngleS2 = d.Value;
                }
                else if (reader.Name == "liveM1")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveM1 = d.Value;
                }
                else if (reader.Name == "liveM2")
                {
                    double? d = ReadDoubleNullable(reader);
                    if (d.HasValue)
                        axialLiveM2 = d.Value;
                }

            }

            // The reader is closed before the model is updated, since the loop has already
            // gathered everything it needs.
            reader.Close();

            if(!isLoadingTemplate)
            {
                // Pairs go to the model in the order they appeared in the file.
                foreach (DataSample v in cacheData)
                {
                    // Index 0 is the stationary record and index 1 the movable one, because of the
                    // Insert(0) above. Only samples holding a pair are queued.
                    double stationaryAngle = v.measuringPoints[0].angle;
                    // Don't reset the angles to zero 
                    template.PushMeasurementPoint(
                        stationaryAngle,
                        v.measuringPoints[0].rawDatavalue, v.measuringPoints[1].rawDatavalue);
                }

                // Set 1 is applied when at least one live point was taken, and set 2 as well when
                // two or more were; livepoints 1, for example, applies only the S1 and M1 values.
                if(liveMeasurementsDone > 0)
                    template.CompensateLive(axialLiveAngleS1, axialLiveS1, axialLiveM1);
                if (liveMeasurementsDone > 1)
                    template.CompensateLive(axialLiveAngleS2, axialLiveS2, axialLiveM2);
            }

            return template;
        }

        /// <summary>
        /// One stationary and movable pair of readings, plus the data time in force when the pair
        /// closed.
        /// </summary>
        class DataSample
        {
            public string timeStamp;
            // Each Datasample should have two records (Stationary and Movable)
            public List<ShaftMeasurementRecord> measuringPoints = new List<ShaftMeasurementRecord>();
        }

        /// <summary>
        /// Parsed fields of one detector reading. The loader fills pointNumber, type, the detector
        /// fields, angle, rawDatavalue, serialNumber and the battery, box and temperature strings,
        /// while the other fields keep their initial values.
        /// </summary>
        class ShaftMeasurementRecord : IShaftMeasurementRecord
        {
            public int pointNumber;
            public double offset;
            public bool isRef;
            public bool isMeasured;
            private double _rawDatavalue;
            private double _angle;
            public double rawDatavalueX = -1000000;
            public string circlename = "";
            public string batteryLevel = "";
            public string temp = "";
            public string timeStamp = "";
            public string serialNumber = "";
            public string boxBatteryLevel = "";
            public string boxTemperature = "";
            public string type = "";
            public string detectorVersion = "";
            public DetectorTypes detectorType = DetectorTypes.Unknown;

            /// <summary>
            /// Plain wrapper over the backing field with no checks; angle below works the same way.
            /// </summary>
            public double rawDatavalue
            {
                get
                {
                    return this._rawDatavalue;
                }
                set
                {
                    this._rawDatavalue = value;
                }
            }

            public double angle
            {
                get
                {
                    return this._angle;
                }
                set
                {
                    this._angle = value;
                }
            }
        }
    }
}
