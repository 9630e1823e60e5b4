/*
 * Keeps one set of header metadata in private fields. It writes them as a fixed sequence of
 * single-value elements inside a header element and reads them back from a reader. The protected
 * Read helpers share one rule: act only when the reader sits on a start element whose name matches
 * exactly (case-sensitive), then advance one node and convert that node's Value. Because they
 * advance the reader, callers loop over Read and offer each node to several helpers. Derived
 * classes use these helpers and the protected setters.
 */
using System;
using Measurements.Common;
using System.Xml;

namespace Measurements.Utilities.Xml
{
    //This class contains all save/load (xml) methods needed by most of the mentioned
    // measurements
    public class SaveLoadXml
    {
        /// <summary>
        /// All fields start empty, and the program id starts as AppId_None, so writing before
        /// SetHeaderMetaData gives empty elements.
        /// </summary>
        private DCF_ApplicationID _appId = DCF_ApplicationID.AppId_None;

        private string _name = "";
        private string _time = "";
        private string _EAN_CODE = "";
        private string _profileName = "";
        private string _companyName = "";
        private string _systemVersion = "";
        private string _boxSerial = "";

        /// <summary>
        /// The same tag names are used for writing and reading, so a header written here is read
        /// back by ReadHeader. The matching is case-sensitive.
        /// </summary>
        private string string_software_version = "software_version";
        private string string_operator = "operator";
        private string string_company = "company";
        private string string_time = "time";
        private string string_program = "program";
        private string string_name = "name";
        private string string_unit_system = "unit_system";
        private string string_barcode = "barcode";
        private string string_box_serial = "box_serial";

        /// <summary>
        /// Sets every header field.
        /// </summary>
        public void SetHeaderMetaData(string name, DCF_ApplicationID appId,
            string EAN_CODE, string systemVersion, string profileName,
            string companyName, string time, string boxSerial)
        {
            _name = name;
            _appId = appId;
            _EAN_CODE = EAN_CODE;
            _systemVersion = systemVersion;
            _profileName = profileName;
            _companyName = companyName;
            _time = time;
            _boxSerial = boxSerial;
        }

        /// <summary>
        /// This overload leaves _boxSerial as it was: an earlier value, or "" on a new instance.
        /// </summary>
        public void SetHeaderMetaData(string name, DCF_ApplicationID appId,
            string EAN_CODE, string systemVersion, string profileName,
            string companyName, string time)
        {
            _name = name;
            _appId = appId;
            _EAN_CODE = EAN_CODE;
            _systemVersion = systemVersion;
            _profileName = profileName;
            _companyName = companyName;
            _time = time;
        }

        public string BoxSerial
        {
            get { return _boxSerial; }
            protected set { _boxSerial = value; }
        }
        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }
        public string EAN_CODE
        {
            get { return _EAN_CODE; }
            protected set
            {
                _EAN_CODE = value;
            }
        }
        /// <summary>
        /// Operator exposes the profile name. The company name has no property and only travels
        /// through WriteHeaderCore and ReadHeader.
        /// </summary>
        public string Operator
        {
            get { return _profileName; }
            protected set { _profileName = value; }
        }
        public string SoftwareVersion
        {
            get { return _systemVersion; }
            protected set { _systemVersion = value; }
        }
        public string Time
        {
            get { return _time; }
            protected set { _time = value; }
        }
        /// <summary>
        /// Read-only outside the class; only SetHeaderMetaData and ReadHeader change it.
        /// </summary>
        public DCF_ApplicationID ProgramId
        {
            get { return _appId; }
        }

        /// <summary>
        /// Writes the elements in a fixed order. The program is written as the enum's integer
        /// value, so an id whose value is 3 becomes "3". unit_system is always "millimeter",
        /// whatever the data.
        /// </summary>
        protected void WriteHeaderCore(XmlWriter writer)
        {
            WriteSingleElement(writer, string_software_version, _systemVersion);
            WriteSingleElement(writer, string_operator, _profileName);
            WriteSingleElement(writer, string_company, _companyName);
            WriteSingleElement(writer, string_time, _time);
            WriteSingleElement(writer, string_program, ((int)_appId).ToString() ?? "");
            WriteSingleElement(writer, string_name, _name);
            WriteSingleElement(writer, string_unit_system, "millimeter");
            WriteSingleElement(writer, string_barcode, _EAN_CODE);
            WriteSingleElement(writer, string_box_serial, _boxSerial);
        }
        protected void WriteHeader(XmlWriter writer)
        {
            //Write Header - Always write WriteStartElement and WriteEndElement!!! Even if 
            //there is no value to set inside the open/close tags
            writer.WriteStartElement("header");
            WriteHeaderCore(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Consumes the whole reader, so it should be given a subtree. Each node is offered to
        /// every ReadValue call. After one matches, the reader stands on the text node, so the
        /// remaining calls in that pass do not match. Tags that are absent leave their fields
        /// unchanged.
        /// </summary>
        protected void ReadHeader(XmlReader objXml)
        {
            int pId = 0;
            while (objXml.Read())
            {
                ReadValue(objXml, string_software_version, ref _systemVersion);
                ReadValue(objXml, string_operator, ref _profileName);
                ReadValue(objXml, string_company, ref _companyName);
                ReadValue(objXml, string_time, ref _time);
                ReadIntegerValue(objXml, string_program, ref pId);  

                ReadValue(objXml, string_name, ref _name);
                ReadValue(objXml, string_barcode, ref _EAN_CODE);
                ReadValue(objXml, string_box_serial, ref _boxSerial);
            }
            // If there is no program element, pId stays 0 and the id becomes the enum value 0. The
            // cast accepts any integer, named member or not.
            _appId = (DCF_ApplicationID)pId;
        }

        protected void WriteSingleElement(XmlWriter writer, string element_name, string element_value)
        {
            writer.WriteStartElement(element_name);
            writer.WriteString(element_value);
            writer.WriteEndElement();
        }

        protected void ReadDoubleValue(XmlReader objXml, string element_name, ref double value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                        value = Convert.ToDouble(objXml.Value);
        }

        /// <summary>
        /// The default is returned only when the node does not match or Read returns false. A
        /// matched element is always converted.
        /// </summary>
        protected double ReadDoubleValue(XmlReader objXml, string element_name, double defaultValue)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                        return Convert.ToDouble(objXml.Value);
            return defaultValue;
        }

        /// <summary>
        /// Blank text, empty or spaces only, gives null. "2.5" gives 2.5 under a culture that uses
        /// '.' as the decimal point.
        /// </summary>
        protected void ReadNullableDoubleValue(XmlReader objXml, string element_name, ref double? value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                    {
                        if (objXml.Value.Trim().Equals(""))
                            value = null;
                        else
                            value = Convert.ToDouble(objXml.Value);
                    }
        }

        /// <summary>
        /// Takes the Value of the node after the start element. For &lt;name&gt;&lt;/name&gt; that
        /// node is the end element, so value becomes "".
        /// </summary>
        protected void ReadValue(XmlReader objXml, string element_name, ref string value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
            {
                if (objXml.Name == element_name)
                {
                    if (objXml.Read())
                        value = objXml.Value;
                }
            }
        }

        protected string ReadValue(XmlReader objXml, string element_name, string defaultValue)
        {
            if (objXml.NodeType == XmlNodeType.Element)
            {
                if (objXml.Name == element_name)
                {
                    if (objXml.Read())
                        return objXml.Value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Only the exact text "True" gives true. "true", "1" and "TRUE" all give false.
        /// </summary>
        protected void ReadBoolValue(XmlReader objXml, string element_name, ref bool value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                        value = objXml.Value.Equals("True");
        }

        protected bool ReadBoolValue(XmlReader objXml, string element_name, bool defaultValue)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                        return objXml.Value.Equals("True");
            return defaultValue;
        }

        /// <summary>
        /// Only exactly "" gives null. Text such as " 5 " parses to 5, but text of spaces only
        /// throws FormatException.
        /// </summary>
        protected void ReadNullableIntegerValue(XmlReader objXml, string element_name, ref int? value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                    {
                        if (objXml.Value.Equals(""))
                            value = null;
                        else
                            value = Convert.ToInt32(objXml.Value);
                    }
        }
        /// <summary>
        /// Like the nullable variant, except that empty text gives 0.
        /// </summary>
        protected void ReadIntegerValue(XmlReader objXml, string element_name, ref int value)
        {
            if (objXml.NodeType == XmlNodeType.Element)
                if (objXml.Name == element_name)
                    if (objXml.Read())
                    {
                        if (objXml.Value.Equals(""))
                            value = 0;
                        else
                            value = Convert.ToInt32(objXml.Value);
                    }
        }
    }
}
