/*
 * Loads a spindle measurement, first trying the newer serialized format and falling back to an
 * element-by-element XML parse. The new format is deserialized with YAXLib into SpindleFull and
 * recalculated before it is returned. Any exception rewinds the stream and reparses it in the
 * older layout of measurements, measurement and unit. In the older layout every unit writes
 * straight into one Spindle object.
 */
using System;
using System.IO;
using System.Xml;
using Measurements.Common;
using Measurements.Spindle;
using Measurements.Squarness;
namespace Measurements.Utilities.Xml
{
    public class SpindleXml : XmlUtils
    {
        public Spindle.Spindle LoadFromString(string str)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// FilePath is assigned after loading succeeds, whichever format was used.
        /// </summary>
        public Spindle.Spindle Load(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Spindle.Spindle p = LoadFromStream(stream);
                p.FilePath = filename;
                return p;
            }
        }

        public Spindle.Spindle LoadFromStream(Stream stream)
        {
            try
            {
                // The StreamReader is left undisposed. Disposing it would close the stream, and
                // the fallback's Seek would then fail.
                var s = new StreamReader(stream).ReadToEnd();
                SpindleFull data = (SpindleFull)YAXLibSerializerUtils.DeserializeFromString(s, typeof(SpindleFull));
                // Recalc runs before the object is returned, so values derived from the loaded
                // fields are current.
                data.Recalc();
                return data;
            }
            catch
            {
                // Any failure in the block, in deserializing or in Recalc, leads here. The stream
                // must be seekable; the FileStream and MemoryStream from this class are.
                stream.Seek(0, SeekOrigin.Begin);
                return LoadOldFormatFromStream(stream);
            }
        }

        /// <summary>
        /// Parses the older layout. It makes no program id check, so input without a measurements
        /// element yields an empty Spindle.
        /// </summary>
        public Spindle.Spindle LoadOldFormatFromStream(Stream stream)
        {
            Spindle.Spindle myLoadedData = new Spindle.Spindle();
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

        private DateTime currTime = DateTime.Now;

        private void LoadMeasurements(XmlReader myXmlReader, ref Spindle.Spindle myData)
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
                            if (myXmlReader.HasAttributes)
                            {
                                //Get and parse attribute id
                                string attr = myXmlReader.GetAttribute("id");
                                if (attr != null)
                                {
                                    // Only a present id attribute replaces the stored id; the last
                                    // one in the document wins.
                                    myData.MeasurementID = attr;
                                }
                            }
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
        }

        /// <summary>
        /// Units sit directly under measurement here, with no data element and no time attribute.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref Spindle.Spindle myData)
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
        /// Values go straight onto myData, so with several unit elements each field holds the last
        /// value read for it.
        /// </summary>
        private void LoadUnit(XmlReader myXmlReader, ref Spindle.Spindle myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "serial":
                            myData.DetectorSerialNumber = ReadString(myXmlReader);
                            myData.AddDetectorSerial(myData.DetectorSerialNumber);
                            break;
                        case "distance":
                            var rd = ReadDoubleNullable(myXmlReader);
                            if (!rd.HasValue) break;
                            myData.Distance = rd.Value;
                            break;
                        case "angle-h":
                            var rah = ReadDoubleNullable(myXmlReader);
                            if (!rah.HasValue) break;
                            myData.HorizontalAngle = rah.Value;
                            break;
                        case "angle-v":
                            var rav = ReadDoubleNullable(myXmlReader);
                            if (!rav.HasValue) break;
                            myData.VerticalAngle = rav.Value;
                            break;
                        case "detector_software_version":
                            myData.DetectorVersion = ReadString(myXmlReader);
                            break;
                        case "battery_level":
                            myData.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            myData.BoxTemperature = ReadString(myXmlReader);
                            break;
                        case "box_battery_level":
                            myData.BoxBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "detector_temperature":
                            myData.DetectorTemperature = ReadString(myXmlReader);
                            // The temperature text is kept as is, and its parsed form, which may
                            // be empty, goes to AddTemperature.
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
