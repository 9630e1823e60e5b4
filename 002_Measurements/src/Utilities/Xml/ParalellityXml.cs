/*
 * Reads a parallelity alignment from XML text, a file or a stream. The reader walks the elements
 * measurements, measurement, data and unit, giving each level a subtree reader. Each unit becomes
 * one measure point stamped with the most recent data time. Serials are registered as they appear.
 * The currTime field carries that time from LoadMeasurement into LoadUnit, so these loaders must
 * run in document order on one instance. After parsing, the result is rejected with an exception
 * unless its AppId is the parallelity id.
 */
using System;
using System.IO;
using System.Xml;
using Measurements.Common;
using Measurements.Parallelity;

namespace Measurements.Utilities.Xml
{
    public class ParalellityXml : XmlUtils
    {
        /// <summary>
        /// Parses XML already held in memory; FilePath stays unset, unlike Load.
        /// </summary>
        public ParalellityAligment LoadFromString(string str)
        {
            // UTF-8 encoding keeps every character of the input, so non-ASCII text in names or
            // serials survives this path.
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// FileMode.Open throws if the file is absent. FilePath is set only after LoadFromStream
        /// returns, so a failed parse leaves no partly filled object behind.
        /// </summary>
        public ParalellityAligment Load(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                ParalellityAligment p = LoadFromStream(stream);
                p.FilePath = filename;
                return p;
            }
        }

        public ParalellityAligment LoadFromStream(Stream stream)
        {
            ParalellityAligment myLoadedData = new ParalellityAligment();
            XmlTextReader textReader = new XmlTextReader(stream);
            // With no resolver, external DTDs and entities are never fetched while parsing.
            textReader.XmlResolver = null;

            // Read until end of file
            while (textReader.Read())
            {
                if (textReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    // Names are trimmed and lower-cased, so "Measurements" matches too. Unmatched
                    // elements are not skipped as a block: Read steps into their children, so a
                    // measurements element is found at any depth.
                    switch (textReader.Name.Trim().ToLower())
                    {
                        case "measurements":
                            // ReadSubtree limits the nested loop to this element and its children.
                            // The outer loop then carries on after it.
                            LoadMeasurements(textReader.ReadSubtree(), ref myLoadedData);
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text

            // AppId is never assigned in this file, so it must be set while the measurements are
            // parsed, for example by the header reader. Without it, even a well-formed file throws
            // a plain Exception.
            if (myLoadedData.AppId != DCF_ApplicationID.AppId_Parallelity)
            {
                throw new Exception("No Parallelity Measurement Data Found");
            }

            return myLoadedData;
        }

        /// <summary>
        /// Holds the time taken from the last data element. It starts as the construction time and
        /// is kept across loads on the same instance, so a data element without attributes reuses
        /// the previous time.
        /// </summary>
        private DateTime currTime = DateTime.Now;

        private void LoadMeasurements(XmlReader myXmlReader, ref ParalellityAligment myData)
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
                                    // A later measurement element with an id overwrites this, so
                                    // the last id in the document wins. A measurement without an
                                    // id leaves the earlier value.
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

        private void LoadMeasurement(XmlReader myXmlReader, ref ParalellityAligment myData)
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
                                // Every unit under this data element gets this time, because
                                // LoadUnit copies currTime when it creates each point.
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

        private void LoadData(XmlReader myXmlReader, ref ParalellityAligment myData)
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

        private void LoadUnit(XmlReader myXmlReader, ref ParalellityAligment myData)
        {
            // One point is built per unit element and added at the end even if it has no children.
            // Missing or unparsable values keep the point's defaults.
            ParalellityAligment.MeasurePoint data = new ParalellityAligment.MeasurePoint();
            data.time = currTime;
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element) // if a tag open (like <AOH_Data>)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "serial":
                            data.serial = ReadString(myXmlReader);
                            // The serial is registered as soon as it is read, whether or not the
                            // point has other values.
                            myData.AddDetectorSerial(data.serial);
                            break;
                        case "point_number":
                            var ret = ReadIntegerNullable(myXmlReader);
                            if (!ret.HasValue) break;
                            data.pointNr = ret.Value;
                            break;
                        case "name":
                            data.name = ReadString(myXmlReader);
                            break;
                        case "ref":
                            // Reset first so that a later ref element with an unparsable value
                            // sets false. It does not keep an earlier true: ref "True" followed by
                            // ref "x" gives false.
                            data.reference = false;
                            var reb = ReadBoolNullable(myXmlReader);
                            if (reb.HasValue)
                                data.reference = reb.Value;
                            break;
                        case "width":
                            var res = ReadDoubleNullable(myXmlReader);
                            if (!res.HasValue) break;
                            data.width = res.Value;
                            break;
                        case "y":
                            var ry = ReadDoubleNullable(myXmlReader);
                            if (!ry.HasValue) break;
                            data.y = ry.Value;
                            break;
                        default:
                            break;
                    }//switch
                }//if tag open
            }//while text
            myData.AddPoint(data);
        }



    }
}
