/*
 * Loads a squareness measurement. It first tries YAXLib deserialization into SquarenessFull, and
 * on any failure rewinds the stream and parses the older measurements, measurement and unit XML
 * layout. In the older layout each unit element writes its detector type, distances, angle and
 * detector readings straight into one Squarness object, so later units overwrite earlier values.
 */
using System;
using System.IO;
using System.Xml;
using Measurements.Common;
using Measurements.Squarness;
using Measurements.Utilities.Xml;

namespace Measurements.Utilities.Xml
{
    public class SquarnessXml : XmlUtils
    {
        public Squarness.Squarness LoadFromString(string str)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// FilePath is set after either format loads successfully.
        /// </summary>
        public Squarness.Squarness Load(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Squarness.Squarness p = LoadFromStream(stream);
                p.FilePath = filename;
                return p;
            }
        }

        public Squarness.Squarness LoadFromStream(Stream stream)
        {
            try
            {
                // The StreamReader stays undisposed so the stream remains open for the fallback.
                // Unlike the spindle loader, no Recalc call follows here.
                return (SquarenessFull)YAXLibSerializerUtils.DeserializeFromString(new StreamReader(stream).ReadToEnd(), typeof(SquarenessFull));
            }
            catch
            {
                // Any exception from deserializing leads here. The stream must support Seek to be
                // parsed again from the start.
                stream.Seek(0, SeekOrigin.Begin);
                return LoadOldFormatFromStream(stream);
            }
        }

        /// <summary>
        /// This path makes no program id check, so input without a measurements element gives an
        /// empty object.
        /// </summary>
        public Squarness.Squarness LoadOldFormatFromStream(Stream stream)
        {
            Squarness.Squarness myLoadedData = new Squarness.Squarness();
            XmlTextReader textReader = new XmlTextReader(stream);
            // External DTDs and entities are not resolved.
            textReader.XmlResolver = null;

            // Read until end of file
            while (textReader.Read())
            {
                if (textReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (textReader.Name.Trim().ToLower())
                    {
                        case "measurements":
                            LoadMeasurements(textReader.ReadSubtree(), ref myLoadedData);
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
            return myLoadedData;
        }

        private void LoadMeasurements(XmlReader myXmlReader, ref Squarness.Squarness myData)
        {
            // Read until end of file
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "header":
                            MeasurementXml.ReadHeader(myXmlReader.ReadSubtree(), myData);
                            break;
                        case "measurement":
                            //Read attributes of measurement
                            myData.MeasurementID = ReadStringAttribute("id", myXmlReader);

                            // The id is taken before the subtree is read, and each measurement
                            // element replaces it.
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
        }

        /// <summary>
        /// Units sit directly under measurement; there is no data element or time handling here.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref Squarness.Squarness myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            LoadUnit(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
        }

        /// <summary>
        /// Each recognised element writes straight into myData, so with several units the last
        /// value read for each field remains.
        /// </summary>
        private void LoadUnit(XmlReader myXmlReader, ref Squarness.Squarness myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "type":
                            // Trimmed and compared without case: " s " and "S" give "S", and any
                            // other text, empty included, gives "M".
                            if (ReadString(myXmlReader).Trim().ToLower().Equals("s"))
                                myData.DetectorType = "S";
                            else
                                myData.DetectorType = "M";
                            break;
                        case "serial":
                            myData.DetectorSerialNumber = ReadString(myXmlReader);
                            if (ReadIntegerNullable(myData.DetectorTemperature) == null) break;
                            myData.AddDetectorSerial(myData.DetectorSerialNumber);
                            break;
                        case "distance-v":
                            // The vertical distance is stored in Distance3_4 and the horizontal
                            // one in Distance1_2.
                            var rd3_4 = ReadDoubleNullable(myXmlReader);
                            if (!rd3_4.HasValue) break;
                            myData.Distance3_4 = rd3_4.Value;
                            break;
                        case "distance-h":
                            var rd1_2 = ReadDoubleNullable(myXmlReader);
                            if (!rd1_2.HasValue) break;
                            myData.Distance1_2 = rd1_2.Value;
                            break;
                        case "angle":
                            var ra = ReadDoubleNullable(myXmlReader);
                            if (!ra.HasValue) break;
                            myData.Angle = ra.Value;
                            break;
                        case "detector_software_version":
                            myData.DetectorVersion = ReadString(myXmlReader);
                            break;
                        case "box_battery_level":
                            myData.BoxBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            myData.BoxTemperature = ReadString(myXmlReader);
                            break;
                        // The detector battery element here is named detector_battery_level, not
                        // battery_level as in the spindle and plumbline loaders.
                        case "detector_battery_level":
                            myData.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "detector_temperature":
                            myData.DetectorTemperature = ReadString(myXmlReader);
                            // The raw text is stored, and its parsed form, which may be empty, is
                            // passed to AddTemperature.
                            myData.AddTemperature(ReadDoubleNullable(myData.DetectorTemperature));
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
        }
    }
}
