/*
 * Wraps the YAXLib serializer for string and file use. SerializeToString turns the object into an
 * XDocument and copies it into an XmlDocument so a namespace declaration can be added to the root.
 * It then writes indented text headed by an xml declaration naming UTF-8. The file methods pass
 * text through FileUtils around the string methods.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using YAXLibCE;
using System;

namespace Measurements.Utilities.Xml
{
    public class YAXLibSerializerUtils
    {
        public static string SerializeToString(object objectToSerialize, string nameSpacePrefix, string xmlNamespace)
        {
            YAXSerializer serializer = new YAXSerializer(objectToSerialize.GetType());
            XDocument doc = serializer.SerializeToXDocument(objectToSerialize);
            XmlDocument xmlDocument = new XmlDocument();

            using (XmlReader reader = doc.CreateReader())
            {
                xmlDocument.Load(reader);
            }

            xmlDocument.DocumentElement.SetAttribute("xmlns:" + nameSpacePrefix, xmlNamespace);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xmlTextWriter = XmlWriter.Create(sw, settings))
                {
                    xmlTextWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    xmlDocument.WriteTo(xmlTextWriter);
                    // Flush runs before the builder is read, so buffered text is included.
                    // Returning inside both using blocks still disposes the writers.
                    xmlTextWriter.Flush();
                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        public static bool SerializeToFile(object objectToSerialize, string namespacePrefix, string xmlNamespace, string filePath)
        {
            string serializedString = SerializeToString(objectToSerialize, namespacePrefix, xmlNamespace);
            return FileUtils.WriteAllText(filePath, serializedString);
        }

        public static object DeserializeFromString(string xml, Type objectType)
        {
            // The serializer is built for objectType, and the result comes back as object for the
            // caller to cast.
            YAXSerializer serializer = new YAXSerializer(objectType);
            return serializer.Deserialize(xml);
        }

        public static object DeserializeFromFile(string filePath, Type objectType)
        {
            return DeserializeFromString(FileUtils.ReadAllText(filePath), objectType);
        }
    }
}
