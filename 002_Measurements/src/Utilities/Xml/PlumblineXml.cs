/*
 * Reads plumbline data from XML text, a file or a stream. It walks measurements, measurement, data
 * and unit, and turns each unit into a PlumblinePoint. Each point carries the current measurement
 * id and the time of its enclosing data element. Detector serials and temperatures are registered
 * as they are read, and points flagged as references are recorded after the point is added. Only
 * after the whole stream is read are the Line93 and Line612 plumblines built from the collected
 * points.
 */
using System;
using System.IO;
using System.Xml;
using Measurements.Common;
using Measurements.Plumbline;

namespace Measurements.Utilities.Xml
{
    public class PlumblineXml : XmlUtils
    {
        public Plumbline.Plumbline LoadFromString(string str)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// FilePath is set only after a successful parse; a missing file throws from the FileStream
        /// constructor.
        /// </summary>
        public Plumbline.Plumbline Load(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Plumbline.Plumbline p = LoadFromStream(stream);
                p.FilePath = filename;
                return p;
            }
        }

        public Plumbline.Plumbline LoadFromStream(Stream stream)
        {
            Plumbline.Plumbline myLoadedData = new Plumbline.Plumbline();
            XmlTextReader textReader = new XmlTextReader(stream);
            // External DTDs and entities are not resolved while parsing.
            textReader.XmlResolver = null;

            // Read until end of file
            while (textReader.Read())
            {
                if (textReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    // Matching ignores case and surrounding spaces. Read descends into unmatched
                    // elements, so measurements is found at any depth.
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

            //Create 93 and 612 plumblines from the lines data
            myLoadedData.Line93.Plumbline();
            myLoadedData.Line612.Plumbline();

            // No program id check is made here, so input without measurements still returns an
            // object, after both line builds have run on it.
            return myLoadedData;
        }

        /// <summary>
        /// Time shared from LoadMeasurement to LoadUnit. It starts at construction time and
        /// persists across loads on this instance, so a data element without attributes inherits
        /// the previous time.
        /// </summary>
        public DateTime currTime = DateTime.Now;

        private void LoadMeasurements(XmlReader myXmlReader, ref Plumbline.Plumbline myData)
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
                            //Read id attribute
                            myData.MeasurementID = XmlUtils.ReadStringAttribute("id", myXmlReader);

                            // The id is stored before the subtree is read because LoadUnit copies
                            // myData.MeasurementID into each new point. A second measurement
                            // element changes the id only for the points read after it.
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        default:
                            break;
                    }//switch

                }//if tag open
            }//while text
        }

        private void LoadMeasurement(XmlReader myXmlReader, ref Plumbline.Plumbline myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "data":
                            // Try to read Measurement time attribute
                            if (myXmlReader.HasAttributes)
                            {
                                currTime = ReadDateTimeAttribute(myXmlReader);
                            }
                            LoadData(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        default:
                            break;
                    }//switch

                }//if tag open
            }//while text
        }

        private void LoadData(XmlReader myXmlReader, ref Plumbline.Plumbline myData)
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

        private void LoadUnit(XmlReader myXmlReader, ref Plumbline.Plumbline myData)
        {
            // Holds the parsed ref flag until the point is added. A reference is then recorded
            // only for units whose last ref element parsed as true.
            bool currBool = false;
            PlumblinePoint newPoint = new PlumblinePoint();
            newPoint.time = currTime;
            // The id is copied now, so this point keeps it even if a later measurement element
            // changes myData.MeasurementID.
            newPoint.MeasurementID = myData.MeasurementID;

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "line":
                            newPoint.line = ReadString(myXmlReader);
                            break;
                        case "point_number":
                            var ret = ReadIntegerNullable(myXmlReader);
                            if (!ret.HasValue) break;
                            newPoint.PointNumber = ret.Value;
                            break;
                        case "distance":
                            var rd = ReadDoubleNullable(myXmlReader);
                            if (!rd.HasValue) break;
                            newPoint.RawDistance = rd.Value;
                            break;
                        case "ref":
                            // Reset before parsing, so an unparsable ref element clears an earlier
                            // true within the same unit.
                            currBool = false;
                            var rb = ReadBoolNullable(myXmlReader);
                            if (!rb.HasValue) break;
                            currBool = rb.Value;
                            break;
                        case "y":
                            var ry = ReadDoubleNullable(myXmlReader);
                            if (!ry.HasValue) break;
                            newPoint.RawY = ry.Value;
                            break;
                        case "serial":
                            newPoint.DetectorSerialNumber = ReadString(myXmlReader);
                            myData.AddDetectorSerial(newPoint.DetectorSerialNumber);
                            break;
                        case "detector_software_version":
                            newPoint.DetectorVersion = ReadString(myXmlReader);
                            break;
                        case "battery_level":
                            newPoint.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            newPoint.BoxTemperature = ReadString(myXmlReader);
                            break;
                        case "box_battery_level":
                            newPoint.BoxBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "detector_temperature":
                            newPoint.DetectorTemperature = ReadString(myXmlReader);
                            // The raw text is kept on the point. The string overload of
                            // ReadDoubleNullable also parses it, and that result, which may be
                            // empty, is passed to AddTemperature.
                            myData.AddTemperature(ReadDoubleNullable(newPoint.DetectorTemperature));
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
            // Every unit adds a point, even one with no recognised children. Its values then stay
            // at their defaults.
            myData.AddPoint(newPoint);
            if (currBool)
            {
                // This runs after AddPoint and uses this unit's line and point number. For
                // example, line "A", point_number 4 and ref true give AddReference("A", 4, true).
                myData.AddReference(newPoint.line, newPoint.PointNumber, currBool);
            }
        }
    }
}
