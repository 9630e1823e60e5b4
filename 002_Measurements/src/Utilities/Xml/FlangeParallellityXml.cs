/*
 * Writes a flange parallelity measurement to an XML file and reads one back. Save writes a header
 * with a flange_data block holding two distances and the box serial, then one measurement element
 * with a data/unit pair for each measured record. Loading first lets MeasurementXml fill the
 * common fields. It then rewinds the stream and walks the same document with nested subtree
 * readers: measurements, then header/flange_data, or measurement/data/unit, where each unit
 * becomes one FlangeMeasurementRecord. The currTime field carries each data element's time down to
 * the unit that reads it, so one instance must not parse two documents at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Measurements.Common;
using Measurements.FlangeParallelity;

namespace Measurements.Utilities.Xml
{
    /// <summary>
    /// Inherits from XmlUtils, which supplies the Read* helpers, CreateDateTime and the culture
    /// used to format numbers.
    /// </summary>
    public class FlangeParallellityXml : XmlUtils
    {

        /// <summary>
        /// Holds the time of the data element being read. LoadMeasurement sets it just before
        /// LoadData runs, and LoadUnit copies it into each new record.
        /// </summary>
        private DateTime currTime = DateTime.Now;

        /// <summary>
        /// Writes back to the path stored on the measurement, which Load fills in with the file
        /// name it read from.
        /// </summary>
        public static void Save(FlangeParallellityMeasurement myData)
        {
            Save(myData, myData.FilePath);
        }

        public static void Save(FlangeParallellityMeasurement myData, string filePath)
        {
            // The indentation only affects layout, because the loaders act on element nodes alone
            // and skip the whitespace.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("    ");

            // XmlWriter.Create creates or overwrites the file at filePath, and the writer is
            // flushed and closed only at the end of this method.
            XmlWriter writer = XmlWriter.Create(filePath, settings);

            writer.WriteStartElement("measurements");

            //Header
            writer.WriteStartElement("header");

            //Software version
            writer.WriteStartElement("software_version");
            writer.WriteString(myData.SoftwareVersion);
            writer.WriteEndElement();

            // Detector software version
            writer.WriteStartElement("detector_software_version");
            // The detector_software_version element gets the first entry of DetectorSerial, or an
            // empty string when no serial has been collected, so the element is always present.
            if (myData.DetectorSerial.Count > 0)
            {
                writer.WriteString(myData.DetectorSerial[0]); ;
            }
            else
            {
                writer.WriteString("");
            }
            writer.WriteEndElement();

            //Operator
            writer.WriteStartElement("operator");
            writer.WriteString(myData.Operator);
            writer.WriteEndElement();

            //Company
            writer.WriteStartElement("company");
            writer.WriteString(myData.Company);
            writer.WriteEndElement();

            //Time
            writer.WriteStartElement("time");
            // The header time uses the HEADER format of CreateDateTime, while each data row below
            // uses the DATA format.
            writer.WriteString(XmlUtils.CreateDateTime(myData.Time, DATETYPE.HEADER));
            writer.WriteEndElement();

            //Program
            writer.WriteStartElement("program"); //Application
            writer.WriteString(myData.AppIdAsString());
            writer.WriteEndElement();

            //Name
            writer.WriteStartElement("name");
            writer.WriteString(myData.MeasurementName);
            writer.WriteEndElement();

            //Unit System
            writer.WriteStartElement("unit_system");
            // Any unit system other than Imperial is written as "millimeter".
            writer.WriteString(myData.UnitConverter.UnitSystem == UnitConverter.UnitSystems.Imperial ? "imperial" : "millimeter");
            writer.WriteEndElement();

            //EAN
            writer.WriteStartElement("barcode");
            writer.WriteString(myData.EAN);
            writer.WriteEndElement();

            // Flange part

            writer.WriteStartElement("flange_data");

            writer.WriteStartElement("Distance_1_2");
            // Numbers are formatted with the inherited culture, and LoadFlangeData reads both
            // distances back through ReadIntegerNullable.
            writer.WriteString(myData.Distance_1_2.ToString(culture));
            writer.WriteEndElement();

            writer.WriteStartElement("Distance_3_4");
            // The Distance_3_4 element takes its value from Distance_3_2, and LoadFlangeData
            // stores distance_3_4 back into Distance_3_2, so the pair round-trips.
            writer.WriteString(myData.Distance_3_2.ToString(culture));
            writer.WriteEndElement();

            writer.WriteStartElement("box_serial");
            // The box serial is trimmed here and again on the measurement attribute below.
            writer.WriteString(myData.BoxSerial.Trim());
            writer.WriteEndElement();

            writer.WriteEndElement(); // flange_data ends

            // Header end
            writer.WriteEndElement();


            //Measurement
            writer.WriteStartElement("measurement");
            // The measurement element is written after the header closes, so on loading the
            // header's box_serial is read first and a non-empty attribute here then replaces it.
            writer.WriteAttributeString("id", myData.MeasurementID);
            writer.WriteAttributeString("box_serial", myData.BoxSerial.Trim());

            foreach (FlangeMeasurementRecord row in myData.Records)
            {
                // Only records with isMeasured set are written, so unmeasured points are dropped
                // from the saved file.
                if (row.isMeasured)
                {
                    writer.WriteStartElement("data");

                    string dateTime = XmlUtils.CreateDateTime(row.timeStamp, DATETYPE.DATA);
                    writer.WriteAttributeString("time", dateTime);

                    writer.WriteStartElement("unit");

                    writer.WriteStartElement("serial");
                    writer.WriteString(row.DetectorSerialNumber);
                    writer.WriteEndElement();

                    writer.WriteStartElement("point_number");
                    writer.WriteString(row.pointNumber.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("y");
                    // ValueY is converted to decimal and rounded to five places with the default
                    // to-even rounding, so 0.1234567 becomes "0.12346". A NaN or infinite value
                    // makes Convert.ToDecimal throw OverflowException, which leaves the file
                    // partly written.
                    writer.WriteString(decimal.Round(Convert.ToDecimal(row.ValueY), 5).ToString(culture));
                    writer.WriteEndElement();

                    writer.WriteStartElement("point_measuered");
                    // This is always "True" because of the isMeasured check above, and the element
                    // name is spelled the way LoadUnit matches it.
                    writer.WriteString(row.isMeasured.ToString(culture));
                    writer.WriteEndElement();

                    // DetectorBatteryLevel
                    writer.WriteStartElement("battery_level");
                    // The battery and temperature values are held on the record as strings and
                    // written unchanged.
                    writer.WriteString(row.DetectorBatteryLevel);
                    writer.WriteEndElement();

                    // BoxTemperature
                    writer.WriteStartElement("box_temperature");
                    writer.WriteString(row.BoxTemperature);
                    writer.WriteEndElement();

                    // BoxBatteryLevel
                    writer.WriteStartElement("box_battery_level");
                    writer.WriteString(row.BoxBatteryLevel);
                    writer.WriteEndElement();

                    // DetectorTemperature
                    writer.WriteStartElement("detector_temperature");
                    writer.WriteString(row.DetectorTemperature);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    // Unit ends

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            //Measurement end

            //Measurements ends
            writer.WriteEndElement();

            // The nested WriteEndElement calls above must balance, since the last one closes the
            // measurements root before the flush.
            writer.Flush();
            writer.Close();
        }


        /// <summary>
        /// Wraps the text in a MemoryStream, which is seekable, as LoadFromStream needs because it
        /// rewinds the stream twice.
        /// </summary>
        public FlangeParallellityMeasurement LoadFromString(string str)
        {
            // The string is encoded as UTF-8 before parsing.
            using (MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(s);
            }
        }

        public FlangeParallellityMeasurement Load(string filename)
        {
            // Opens the file read-only and keeps it open until parsing finishes. The result then
            // remembers filename as FilePath, so Save(myData) writes back to the same file.
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                FlangeParallellityMeasurement returnRecord = LoadFromStream(stream);
                returnRecord.FilePath = filename;
                return returnRecord;
            }
        }

        public FlangeParallellityMeasurement LoadFromStream(Stream stream)
        {
            // Records is cleared so the result holds only the units read from this stream.
            FlangeParallellityMeasurement myData = new FlangeParallellityMeasurement();
            myData.Records.Clear();
            // The stream must be seekable, because it is rewound both before the common parse and
            // before the flange-specific pass.
            stream.Position = 0;
            // MeasurementXml fills the fields shared by measurement types, and CopyTo moves them
            // onto myData. The pass below then adds the flange distances, the box serial, the
            // measurement id and the records.
            MeasurementXml.LoadFromStream(stream).CopyTo(myData);

            stream.Position = 0;

            XmlTextReader xmlReader = new XmlTextReader(stream);
            // With no resolver, the reader does not fetch external DTDs or entities that the
            // document refers to.
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // Only the measurements element is handled here. Its subtree is consumed by
                    // LoadMeasurements, and the outer loop then carries on past its end.
                    switch (xmlReader.Name.Trim().ToLower())
                    {
                        case "measurements":
                            LoadMeasurements(xmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
            return myData;
        }

        private void LoadMeasurements(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "header":
                            LoadHeader(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        case "measurement":
                            // An id attribute replaces MeasurementID whenever it exists, even if
                            // it is empty. A box_serial attribute replaces BoxSerial only when it
                            // is non-empty, so an empty attribute keeps the value read from
                            // flange_data.
                            if (myXmlReader.HasAttributes)
                            {
                                string id = myXmlReader.GetAttribute("id");
                                string box_serial = myXmlReader.GetAttribute("box_serial");
                                if (id != null)
                                {
                                    myData.MeasurementID = id;
                                }
                                if (box_serial != null && box_serial.Length > 0)
                                {
                                    myData.BoxSerial = box_serial;
                                }
                            }
                            // Both attributes are read before ReadSubtree is called, while the
                            // reader still sits on the measurement element itself.
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only flange_data is handled here, and other header elements such as operator or time are
        /// skipped by this pass.
        /// </summary>
        private void LoadHeader(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "flange_data":
                            LoadFlangeData(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        private void LoadFlangeData(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    int? intValue;
                    // Names are trimmed and lower-cased before matching, so the mixed-case names
                    // that Save writes, such as Distance_1_2, still match.
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "distance_1_2":

                            // A missing or unparsable value leaves the distance at whatever the
                            // measurement already holds.
                            intValue = ReadIntegerNullable(myXmlReader);
                            if (!intValue.HasValue)
                                break;
                            myData.Distance_1_2 = intValue.Value;
                            break;

                        case "distance_3_4":

                            intValue = ReadIntegerNullable(myXmlReader);
                            if (!intValue.HasValue)
                                break;
                            myData.Distance_3_2 = intValue.Value;
                            break;

                        case "box_serial":
                            // A non-empty box_serial attribute on the measurement element, which
                            // is read later, can still override this value.
                            myData.BoxSerial = ReadString(myXmlReader);
                            break;
                    }
                }
            }
        }

        private void LoadMeasurement(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "data":
                            // The time attribute is read before ReadSubtree hands the element to
                            // LoadData, and it is kept in currTime so LoadUnit can stamp the
                            // record with it.
                            currTime = ReadDateTimeAttribute(myXmlReader);
                            LoadData(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        private void LoadData(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            // Every unit element becomes its own record, not only the first one.
                            LoadUnit(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        private void LoadUnit(XmlReader myXmlReader, ref FlangeParallellityMeasurement myData)
        {
            // A new record is made for each unit. Fields whose elements are absent or fail to
            // parse keep the record's defaults.
            FlangeMeasurementRecord row = new FlangeMeasurementRecord();
            row.timeStamp = currTime;
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "serial":
                            row.DetectorSerialNumber = ReadString(myXmlReader);
                            // The serial is also passed to AddDetectorSerial, and Save later
                            // writes the first collected serial into the header.
                            myData.AddDetectorSerial(row.DetectorSerialNumber);
                            break;

                        case "y":
                            double? v = ReadDoubleNullable(myXmlReader);
                            if (!v.HasValue)
                                break;

                            row.ValueY = v.Value;
                            break;

                        case "point_measuered":
                            // isMeasured is reset to false before parsing, so an unreadable value
                            // marks the point as not measured. The ref element below works the
                            // same way for isRef.
                            row.isMeasured = false;
                            bool? b = ReadBoolNullable(myXmlReader);
                            if (!b.HasValue)
                                break;
                            row.isMeasured = b.Value;
                            break;

                        case "point_number":
                            int? number = ReadIntegerNullable(myXmlReader);
                            if (!number.HasValue)
                                break;
                            row.pointNumber = number.Value;
                            break;

                        // DetectorBatteryLevel
                        case "battery_level":
                            row.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;

                        // BoxTemperature
                        case "box_temperature":
                            row.BoxTemperature = ReadString(myXmlReader);
                            break;

                        // BoxBatteryLevel
                        case "box_battery_level":
                            row.BoxBatteryLevel = ReadString(myXmlReader);
                            break;

                        // Offset
                        case "offset":
                            // The offset and ref elements are accepted on reading, although Save
                            // does not write them.
                            double? doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            row.offset = doubleValue.Value;
                            break;

                        // Ref
                        case "ref":
                            row.isRef = false;
                            bool? boolValue2 = ReadBoolNullable(myXmlReader);
                            if (!boolValue2.HasValue)
                                break;
                            row.isRef = boolValue2.Value;
                            break;

                        // DetectorTemperature
                        case "detector_temperature":
                            row.DetectorTemperature = ReadString(myXmlReader);
                            // The temperature is kept as its original string. It is also parsed
                            // with the string overload of ReadDoubleNullable, and the nullable
                            // result goes to AddTemperature unchecked.
                            myData.AddTemperature(ReadDoubleNullable(row.DetectorTemperature));
                            break;
                    }
                }
            }
            // The record is added once the unit subtree has been fully read, whether or not the
            // point was measured.
            myData.Records.Add(row);
        }
    }
}
