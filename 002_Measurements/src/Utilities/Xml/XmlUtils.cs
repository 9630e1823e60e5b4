/*
 * Static helpers shared by the XML loaders and writers: they write single text elements, parse
 * text into nullable bool, int, float and double values, convert dates in three fixed formats,
 * read attributes, and read or replace one tag in a file on disk. Numbers are written and parsed
 * with the en-US culture, so the decimal separator is a dot. The reader-based overloads first
 * advance the reader by one node, so they expect to be called on an element's start tag and return
 * its text content. The parse helpers give null rather than an exception when the text is empty,
 * not set or not valid.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace Measurements.Utilities.Xml
{
    public class XmlUtils
    {
        /// <summary>
        /// LCID 1033 selects the en-US culture used for all number text here.
        /// </summary>
        private const int locale_en_US = 1033;

        public static CultureInfo culture = new CultureInfo(locale_en_US); 

        /// <summary>
        /// The compact data format has no separators, the header format uses dots and colons, and
        /// the neutral format uses dashes only; CreateDateTime(string) tells them apart by those
        /// characters.
        /// </summary>
        public static string data_datetime_format = "yyyyMMddHHmmss";
        public static string header_datetime_format = "yyyy.MM.dd HH:mm:ss";
        public static string neutral_datetime_format = "yyyy-MM-dd HH-mm-ss";

        /// <summary>
        /// Selects the output format in CreateDateTime(DateTime, DATETYPE).
        /// </summary>
        public enum DATETYPE
        {
            DATA,
            HEADER,
            NEUTRAL
        }; 

        #region Utilities

        public static void WriteSingleElement(XmlWriter writer, string element_name, string element_value)
        {
            writer.WriteStartElement(element_name);
            writer.WriteString(element_value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A null tag is written as an empty element; the result is always true.
        /// </summary>
        public static bool WriteXMLChild(System.Xml.XmlWriter writer, string id, string tag)
        {
            if(tag == null)
                tag = "";
			writer.WriteStartElement(id);
			writer.WriteString(tag);
			writer.WriteEndElement();

			return true;
        }

        /// <summary>
        /// Writes the number with the en-US culture, so it parses back through ReadDoubleNullable
        /// whatever the machine's locale.
        /// </summary>
        public static bool WriteXMLChild(System.Xml.XmlWriter writer, string id, double tag)
        {
            string str = tag.ToString(culture);

            writer.WriteStartElement(id);
            writer.WriteString(str);
            writer.WriteEndElement();
            
            return true;
        }
        /// <summary>
        /// Writes True or False, which ReadBoolNullable reads back case-insensitively.
        /// </summary>
        public static bool WriteXMLChild(System.Xml.XmlWriter writer, string id, bool tag)
        {
            string str = "False";
            if (tag)
                str = "True";

            writer.WriteStartElement(id);
            writer.WriteString(str);
            writer.WriteEndElement();
            
            return true;
        }

        public static string ReadString(XmlNode node)
        {
            if (node.InnerText == null)
                return "";
            return node.InnerText;
        }
        /// <summary>
        /// Expects the reader on a start tag; after advancing one node it returns that node's
        /// value, which for an element with text is the text itself.
        /// </summary>
        public static string ReadString(XmlReader objXml)
        {
            objXml.Read();                  // Get string between tags <> </> v1.85

            if (objXml.Value == null)
                return "";
            return objXml.Value;
        }

        /// <summary>
        /// Adds an XML declaration and a measurements root element to the document and returns the
        /// root. Mode 1 creates the element in the TrainMeasurementXml.XmlSchemaURI namespace with
        /// prefix mt, and any other mode gives an unqualified element. A non-empty Comment adds a
        /// fixed comment node; the Comment text itself is not written.
        /// </summary>
        public static XmlElement GetMeasurementNode(XmlDocument xdoc, String Comment, int Mode)
        {
            XmlElement mtMeasurements = null;
            XmlDeclaration myDeclaration = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xdoc.InsertBefore(myDeclaration, xdoc.DocumentElement);
            if (Mode == 1)
                mtMeasurements = xdoc.CreateElement("mt", "measurements", TrainMeasurementXml.XmlSchemaURI);
            else
                mtMeasurements = xdoc.CreateElement("measurements");
            xdoc.AppendChild(mtMeasurements);
            if (Comment != null && Comment.Length > 0)
            {
                mtMeasurements.AppendChild(xdoc.CreateComment(" Converted from a Value measurement "));
            }
            return (mtMeasurements);

        }

        /// <summary>
        /// A null value with AddEvenIfEmpty writes Not set, which ReadBoolNullable reads back as
        /// false; a null value without the flag adds nothing.
        /// </summary>
        public static void AddToNode(XmlDocument xdoc, XmlElement parentNode, string id, bool? value, bool AddEvenIfEmpty)
        {
            XmlElement tempEl = null;
            XmlText tempText = null;
            
            if (AddEvenIfEmpty && value == null)
                tempText = xdoc.CreateTextNode("Not set");
            else if(value != null)
            {
                if ((bool)value)
                    tempText = xdoc.CreateTextNode("True");
                else
                    tempText = xdoc.CreateTextNode("False");
            }
            
            if (tempText != null)
            {
                tempEl = xdoc.CreateElement(id);
                parentNode.AppendChild(tempEl).AppendChild(tempText);
            }
        }

        /// <summary>
        /// Without AddEvenIfEmpty, a null or empty value adds nothing; with it, null is written as
        /// an empty element.
        /// </summary>
        public static void AddToNode(XmlDocument xdoc, XmlElement parentNode, string id, string value, bool AddEvenIfEmpty)
        {
            XmlElement tempEl = null;
            XmlText tempText = null;

            if (AddEvenIfEmpty == false)
            {
                if (value == null)
                    return;
                if (value.Length < 1)
                    return;
            }

            if (value == null)
                value = "";
            tempText = xdoc.CreateTextNode(value);

            tempEl = xdoc.CreateElement(id);
            parentNode.AppendChild(tempEl).AppendChild(tempText);
        }

        /// <summary>
        /// Writes the number using the en-US culture, like the double WriteXMLChild.
        /// </summary>
        public static void AddToNode(XmlDocument xdoc, XmlElement parentNode, string id, double value)
        {
            XmlElement tempEl = null;
            XmlText tempText = null;
            tempText = xdoc.CreateTextNode(value.ToString(culture));
            
            tempEl = xdoc.CreateElement(id);
            parentNode.AppendChild(tempEl).AppendChild(tempText);
        }

        /// <summary>
        /// Matches case-insensitively after trimming: false, not set and no give false; true, set
        /// and yes give true; null, empty or any other text gives null.
        /// </summary>
        public static bool? ReadBoolNullable(string s)
        {
            if (s == null)
                return null;

            s = s.Trim();
            if (s.Length < 1)
                return null;

            if (s.ToLower().Equals("false") || s.ToLower().Equals("not set") || s.ToLower().Equals("no"))
            {
                return false;
            }
            else if (s.ToLower().Equals("true") || s.ToLower().Equals("set") || s.ToLower().Equals("yes"))
                return true;

            return null; // No match
        }
        public static bool? ReadBoolNullable(XmlNode node)
        {
            return ReadBoolNullable(node.InnerText);
        }
        public static bool? ReadBoolNullable(XmlReader objXml)
        {
            objXml.Read();                  // Get string between tags <> </> v1.85

            return ReadBoolNullable(objXml.Value);
        }

        /// <summary>
        /// Null, empty or not set text gives null, and so does text that Int32.Parse rejects,
        /// because the exception is swallowed. Example: a padded 12 gives 12, while 1.5 gives null.
        /// </summary>
        public static int? ReadIntegerNullable(string s)
        {
            int? value = null;
            if (s == null)
                return null;
            s = s.Trim();
            if (s.Length < 1 || s.ToLower().Equals("not set"))
                return null;
            try
            {
                value = Int32.Parse(s,culture);
            }
            catch { }

            return value;
        }
        public static int? ReadIntegerNullable(XmlNode node)
        {
            return ReadIntegerNullable(node.InnerText);
        }
        public static int? ReadIntegerNullable(XmlReader objXml)
        {
            objXml.Read();                  // Get string between tags <> </> v1.85

            return ReadIntegerNullable(objXml.Value);
        }

        public static float? ReadFloatNullable(string s)
        {
            float? value = null;
            if (s == null)
                return null;
            s = s.Trim();
            if (s.Length < 1 || s.ToLower().Equals("not set"))
                return null;
            try
            {
                // Commas become dots before parsing, so 1,5 and 1.5 both read as 1.5.
                s = s.Replace(',', '.');

                value = float.Parse(s, culture);

            }
            catch { }

            return value;
        }
        public static float? ReadFloatNullable(XmlNode node)
        {
            return ReadFloatNullable(node.InnerText);
        }
        public static float? ReadFloatNullable(XmlReader objXml)
        {
            objXml.Read();                  // Get string between tags <> </> v1.85

            return ReadFloatNullable(objXml.Value);
        }

        /// <summary>
        /// Same rules as ReadFloatNullable, returning a double.
        /// </summary>
        public static double? ReadDoubleNullable(string s)
        {
            double? value = null;
            if (s == null)
                return null;
            s = s.Trim();
            if (s.Length < 1 || s.ToLower().Equals("not set"))
                return null;
            try
            {
                s = s.Replace(',', '.');

                value = Double.Parse(s, culture);

            }
            catch { }

            return value;
        }
        public static double? ReadDoubleNullable(XmlNode node)
        {
            return ReadDoubleNullable(node.InnerText);
        }
        public static double? ReadDoubleNullable(XmlReader objXml)
        {
            objXml.Read();                  // Get string between tags <> </> v1.85

            return ReadDoubleNullable(objXml.Value);
        }

        /// <summary>
        /// Formats with the invariant culture; NEUTRAL and any other value use the dash format.
        /// </summary>
        public static string CreateDateTime(DateTime time, DATETYPE myDateType)
        {
            switch (myDateType)
            {
                case DATETYPE.DATA:
                    return time.ToString(data_datetime_format, CultureInfo.InvariantCulture);
                case DATETYPE.HEADER:
                    return time.ToString(header_datetime_format, CultureInfo.InvariantCulture);
                default:
                    return time.ToString(neutral_datetime_format, CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Chooses the format by separator: a colon after the first character means the header
        /// format, otherwise a dash there means the neutral format, otherwise the compact data
        /// format. Text that does not match, and null, which throws inside the try, both fall back
        /// to the current time.
        /// </summary>
        public static DateTime CreateDateTime(string time)
        {
            DateTime currTime = System.DateTime.Now;
            try
            {
                if (time.IndexOf(':') > 0)
                    currTime = DateTime.ParseExact(time, header_datetime_format, CultureInfo.InvariantCulture);
                else if (time.IndexOf('-') > 0)
                    currTime = DateTime.ParseExact(time, neutral_datetime_format, CultureInfo.InvariantCulture);
                else
                    currTime = DateTime.ParseExact(time, data_datetime_format, CultureInfo.InvariantCulture);
            }
            catch
            {
                currTime = System.DateTime.Now;
            }
            return currTime;
        }
        /// <summary>
        /// Reads the element's text and converts it with CreateDateTime; missing or blank text
        /// gives the current time.
        /// </summary>
        public static DateTime CreateDateTime(XmlReader objXml)
        {
            DateTime currTime = System.DateTime.Now;
            
            
            objXml.Read();                  // Get string between tags <> </> v1.85

            string time = objXml.Value;

            if (time != null)
            {
                time = time.Trim();
                if (time.Length > 0)
                    currTime =  CreateDateTime(time);
            }

            return currTime;
        }
        /// <summary>
        /// Uses the time attribute of the current element, or the current time when there is none.
        /// </summary>
        public static DateTime ReadDateTimeAttribute(XmlReader objXml)
        {
            DateTime currTime = System.DateTime.Now;

            if (objXml.HasAttributes)
            {
                string time = objXml.GetAttribute("time");
                if (time != null)
                {
                    currTime = CreateDateTime(time);
                }
            }


            return currTime;
        }

        /// <summary>
        /// Returns an empty string when the element has no attributes or lacks this one, so callers
        /// can trim and compare the result without a null check.
        /// </summary>
        public static string ReadStringAttribute(string id, XmlReader objXml)
        {
            string str = "";

            if (objXml.HasAttributes)
            {
                str = Convert.ToString(objXml.GetAttribute(id));

                if (str == null)
                    return("");
            }

            return str;
        }

        /// <summary>
        /// Finds the first manifest resource in the executing assembly whose name ends with the
        /// given text and is longer than it, then returns its content. No match, or an error while
        /// reading, gives an empty string.
        /// </summary>
        public static string ReadEmbededResource(string resource)
        {
            string str = "";
            string[] AllResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            for (int i = 0; i < AllResources.Length; i++)
            {
                if (AllResources[i].Length > resource.Length)
                    if (AllResources[i].Substring(AllResources[i].Length - resource.Length).Equals(resource))
                    {
                        str = AllResources[i];
                        break;
                    }

            }
            if (str.Length > 0)
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(str))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return (reader.ReadToEnd());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ("");
        }

        /// <summary>
        /// Loads the file and returns the inner text of the first node matching the XPath tag,
        /// relative to the root element. Returns null when the node is missing or loading fails.
        /// </summary>
        public static string ReadTag(string fileName, string tag)
        {
            string oldTag = null;
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xmlDoc.XmlResolver = null;

            try
            {
                XmlNode nodeTag = null;

                xmlDoc.Load(fileName);
                nodeTag = xmlDoc.DocumentElement.SelectSingleNode(tag);

                if (nodeTag != null)
                {
                    oldTag = nodeTag.InnerText;
                    if (oldTag == null)
                        oldTag = "";
                }
            }
            catch
            {  }

            xmlDoc.RemoveAll();
            xmlDoc = null;

            return oldTag;
        }

        /// <summary>
        /// Replaces the text of the first node matching the XPath tag and saves the file, returning
        /// the previous text. Nothing is saved when the node is missing; null is returned then, and
        /// also when loading, selecting or saving throws.
        /// </summary>
        public static string SaveTag(string fileName, string tag, string value)
        {
            string oldTag = null;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                XmlNode nodeTag = null;
                XmlNode root = null;

                xmlDoc.Load(fileName);

                root = xmlDoc.DocumentElement;

                if (root != null)
                {
                    nodeTag = root.SelectSingleNode(tag);
                    if (nodeTag != null)
                    {
                        oldTag = nodeTag.InnerText;
                        if (oldTag == null)
                            oldTag = "";

                        nodeTag.InnerText = value;
                        xmlDoc.Save(fileName);
                    }
                }
            }
            catch
            { oldTag = null; }

            xmlDoc.RemoveAll();
            xmlDoc = null;

            return oldTag;
        }

        #endregion
    }
}
