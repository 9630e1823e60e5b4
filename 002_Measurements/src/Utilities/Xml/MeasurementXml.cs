/*
 * Reads and writes the header block shared by the measurement XML files, mapping ten child
 * elements onto a Measurement and its unit converter. Loading scans a stream for the first header
 * element and parses its subtree through the XmlReader overload of ReadHeader. An XmlNode overload
 * does the same mapping over a DOM node. Writing comes in three forms: a bare element list for a
 * caller that already opened the header element, a wrapped header element, and a detached DOM
 * element built on an XmlDocument. Reader and writers share one set of name constants, and a
 * private pair of helpers turns the unit system into text and back.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Measurements.Common;

namespace Measurements.Utilities.Xml
{
    /// <summary>
    /// Read and write the common header of the measurement xml files.
    /// </summary>
    public class MeasurementXml : XmlUtils
    {
        /// <summary>
        /// The readers trim and lower-case element names before the switch, so these values must
        /// stay lower case to match; the writers use them exactly as they are.
        /// </summary>
        private const string string_software_version = "software_version";
        private const string string_operator = "operator";
        private const string string_company = "company";
        private const string string_time = "time";
        private const string string_program = "program";
        private const string string_name = "name";
        private const string string_unit_system = "unit_system";
        private const string string_barcode = "barcode";
        private const string string_box_serial = "box_serial";
        private const string string_unit_resolution = "resolution";

        /// <summary>
        /// The string is encoded as UTF-8 before parsing.
        /// </summary>
        public static Measurement LoadFromString(string str)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(ms);
            }
        }

        /// <summary>
        /// Opens the file read-only and parses it first, recording the path only afterwards, so a
        /// file that fails to parse throws before FilePath is set; the using block closes the
        /// stream on both paths.
        /// </summary>
        public static Measurement Load(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Measurement m = LoadFromStream(fs);
                m.FilePath = filename;
                return m;
            }
        }

        public static Measurement LoadFromStream(Stream stream)
        {
            Measurement measurement = new Measurement();
            // Stops the reader from resolving external resources such as DTDs while it scans.
            XmlTextReader objXml = new XmlTextReader(stream);
            objXml.XmlResolver = null;

            // Elements are visited in document order, and the first header or isexpanded element,
            // by trimmed lower-cased name, decides the result; nothing after it is read.
            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element) continue;

                if(objXml.Name.Trim().ToLower().Equals("header"))
                {
                    // ReadSubtree limits the header parser to this element, so it cannot read past
                    // the closing header tag.
                    ReadHeader(objXml.ReadSubtree(), measurement);
                    return measurement;
                }
                else if(objXml.Name.Trim().ToLower().Equals("isexpanded"))
                {
                    // A file that reaches an isexpanded element before any header yields a
                    // Measurement that holds only its constructor defaults.
                    return measurement;
                }
            }

            // Reached when the stream ends without a header or isexpanded element.
            throw new Exception("Not a valid jaldevo measurement .xml-file");
        }

        /// <summary>
        /// Walks only the direct children of the given node and matches each trimmed, lower-cased
        /// name against the constants; unknown elements are ignored, and a repeated element
        /// overwrites the earlier value.
        /// </summary>
        public static void ReadHeader(XmlNode header, Measurement measurement)
        {
            int? intVal;
            double? dblVal;
            XmlNode node = null;

            for (int i = 0; i < header.ChildNodes.Count; i++)
            {
                node = header.ChildNodes[i];
                switch (node.Name.Trim().ToLower())
                {
                    case string_software_version:
                        measurement.SoftwareVersion = ReadString(node);
                        break;
                    case string_operator:
                        measurement.Operator = ReadString(node);
                        break;
                    case string_company:
                        measurement.Company = ReadString(node);
                        break;
                    case string_time:
                        measurement.Time = CreateDateTime(ReadString(node));
                        break;
                    case string_program:
                        // AppId is reset before reading, so a program element that yields no
                        // integer leaves AppId_None instead of an earlier value; a text of 3, for
                        // example, becomes enum value 3.
                        measurement.AppId = DCF_ApplicationID.AppId_None;
                        intVal = ReadIntegerNullable(node);
                        if (!intVal.HasValue) break;
                        measurement.AppId = (DCF_ApplicationID)intVal.Value;
                        break;
                    case string_name:
                        measurement.MeasurementName = ReadString(node);
                        break;
                    case string_barcode:
                        measurement.EAN = ReadString(node);
                        break;
                    case string_box_serial:
                        measurement.BoxSerial = ReadString(node);
                        break;
                    case string_unit_system:
                        // The boolean result is ignored, so an unrecognised unit text leaves the
                        // converter's current system unchanged.
                        SetUnitSystem(ReadString(node), measurement.UnitConverter);
                        break;
                    case string_unit_resolution:
                        // Resolution is overwritten only when a number is read; otherwise the
                        // converter keeps its previous value.
                        dblVal = ReadDoubleNullable(node);
                        if (dblVal.HasValue)
                            measurement.UnitConverter.Resolution = dblVal.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Streaming counterpart of the node overload with the same mapping, but it matches
        /// elements at any depth and reads until the given reader ends; callers pass a ReadSubtree
        /// reader so it stops at the end of the header.
        /// </summary>
        public static void ReadHeader(XmlReader objXml, Measurement measurement)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element)
                    continue;

                switch (objXml.Name.Trim().ToLower())
                {
                    case string_software_version:
                        measurement.SoftwareVersion = ReadString(objXml);
                        break;
                    case string_operator:
                        measurement.Operator = ReadString(objXml);
                        break;
                    case string_company:
                        measurement.Company = ReadString(objXml);
                        break;
                    case string_time:
                        measurement.Time = CreateDateTime(ReadString(objXml));
                        break;
                    case string_program:
                        measurement.AppId = DCF_ApplicationID.AppId_None;
                        int? intVal = ReadIntegerNullable(objXml);
                        if (!intVal.HasValue) break;
                        measurement.AppId = (DCF_ApplicationID)intVal.Value;
                        break;
                    case string_name:
                        measurement.MeasurementName = ReadString(objXml);
                        break;
                    case string_barcode:
                        measurement.EAN = ReadString(objXml);
                        break;
                    case string_box_serial:
                        measurement.BoxSerial = ReadString(objXml);
                        break;
                    case string_unit_system:
                        SetUnitSystem(ReadString(objXml), measurement.UnitConverter);
                        break;
                    case string_unit_resolution:
                        double? dblVal = ReadDoubleNullable(objXml);
                        if (dblVal.HasValue)
                            measurement.UnitConverter.Resolution = dblVal.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Only Imperial is written as imperial; every other unit system, Metric included, is
        /// written as millimeter.
        /// </summary>
        private static String GetUnitSystem(UnitConverter converter)
        {
            if (converter.UnitSystem == UnitConverter.UnitSystems.Imperial)
                return "imperial";
            else
                return "millimeter";
        }

        /// <summary>
        /// Matching is exact and case-sensitive: mm or millimeter give Metric, inch, mils or
        /// imperial give Imperial, and anything else, such as MM, returns false without touching
        /// the converter. Both strings that GetUnitSystem writes are accepted, so a written header
        /// reads back to the same system.
        /// </summary>
        private static bool SetUnitSystem(string unitSystem, UnitConverter converter)
        {
            if (unitSystem == "mm" || unitSystem == "millimeter")
            {
                converter.UnitSystem = UnitConverter.UnitSystems.Metric;
                return true;
            }
            else if (unitSystem == "inch" || unitSystem == "mils" || unitSystem == "imperial")
            {
                converter.UnitSystem = UnitConverter.UnitSystems.Imperial;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the ten header elements into whatever element the writer has open, with no
        /// wrapper; WriteHeader adds the header element. AppId is written as its integer value,
        /// which the readers cast back to the enum.
        /// </summary>
        public static void WriteHeaderNoGuard(XmlWriter writer, Measurement measurement)
        {
            WriteSingleElement(writer, string_software_version, measurement.SoftwareVersion);
            WriteSingleElement(writer, string_operator, measurement.Operator);
            WriteSingleElement(writer, string_company, measurement.Company);
            // The time is formatted with the HEADER date type, and the readers parse it back with
            // the single-argument CreateDateTime.
            WriteSingleElement(writer, string_time, CreateDateTime(measurement.Time, DATETYPE.HEADER));
            WriteSingleElement(writer, string_program, ((int)measurement.AppId).ToString());
            WriteSingleElement(writer, string_name, measurement.MeasurementName);
            WriteSingleElement(writer, string_unit_system, GetUnitSystem(measurement.UnitConverter));
            WriteSingleElement(writer, string_barcode, measurement.EAN);
            WriteSingleElement(writer, string_box_serial, measurement.BoxSerial);
            WriteSingleElement(writer, string_unit_resolution, measurement.UnitConverter.Resolution.ToString());
        }

        /// <summary>
        /// Wraps the element list in the header element that LoadFromStream looks for when the file
        /// is read back.
        /// </summary>
        public static void WriteHeader(XmlWriter writer, Measurement measurement)
        {
            writer.WriteStartElement("header");
            WriteHeaderNoGuard(writer, measurement);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds the header as a DOM element owned by doc but not yet appended, so the caller must
        /// insert the returned element. Each chained AppendChild returns the new child element,
        /// which places the text node inside it.
        /// </summary>
        public static System.Xml.XmlElement EncodeHeader(System.Xml.XmlDocument doc, Measurement measurement)
        {
            System.Xml.XmlElement header = doc.CreateElement("header");
            header.AppendChild(doc.CreateElement(string_software_version)).AppendChild(doc.CreateTextNode(measurement.SoftwareVersion));
            header.AppendChild(doc.CreateElement(string_operator)).AppendChild(doc.CreateTextNode(measurement.Operator));
            header.AppendChild(doc.CreateElement(string_company)).AppendChild(doc.CreateTextNode(measurement.Company));
            header.AppendChild(doc.CreateElement(string_time)).AppendChild(doc.CreateTextNode(CreateDateTime(measurement.Time, DATETYPE.HEADER)));
            header.AppendChild(doc.CreateElement(string_program)).AppendChild(doc.CreateTextNode(((int)measurement.AppId).ToString()));
            header.AppendChild(doc.CreateElement(string_name)).AppendChild(doc.CreateTextNode(measurement.MeasurementName));
            // The unit system is written from the converter; anything that is not Imperial is written as millimeter.
            header.AppendChild(doc.CreateElement(string_unit_system)).AppendChild(doc.CreateTextNode(GetUnitSystem(measurement.UnitConverter)));
            header.AppendChild(doc.CreateElement(string_barcode)).AppendChild(doc.CreateTextNode(measurement.EAN));
            header.AppendChild(doc.CreateElement(string_box_serial)).AppendChild(doc.CreateTextNode(measurement.BoxSerial));

            // Unlike WriteHeaderNoGuard, this leaves out resolution for these two shaft
            // application ids; reading such a header then leaves the converter's resolution
            // untouched.
            if (measurement.AppId != DCF_ApplicationID.AppId_ShaftMachineTrain && measurement.AppId != DCF_ApplicationID.AppId_ShaftHorizontal_AX3)
            {
                header.AppendChild(doc.CreateElement(string_unit_resolution)).AppendChild(doc.CreateTextNode(measurement.UnitConverter.Resolution.ToString()));
            }

            return header;
        }
    }
}
