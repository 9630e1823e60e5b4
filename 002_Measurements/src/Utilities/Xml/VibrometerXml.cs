/*
 * Saves and restores the state of one Vibrometer application as XML, bound to it through the
 * constructor. A save writes a measurements root holding the common header, a settings element
 * with the RPM, and a measurement element with one data and unit entry per axis point that has
 * values. A full load reads header, settings and measurement data and records the opened file; a
 * template load reads only header and settings. Parsed points are matched to the application's
 * existing positions and axes by number and one-letter axis code, so that layout must already
 * exist before a load.
 */
using System;
using System.IO;
using System.Xml;


using Measurements.Vibrometer;
using Measurements.Common;

namespace Measurements.Utilities.Xml
{
    public class VibrometerXml : XmlUtils
    {
        private Vibrometer.Vibrometer _application;
        /// <summary>
        /// The default file path is this folder, the default name and .xml joined together; the
        /// folder ends in a backslash, so plain concatenation forms the path.
        /// </summary>
        private const string _savePath = @"SD Card\Jaldevo\archive\";
        private const string _defaultSaveName = "default_save_vibrometer";
        private const string string_measurements = "measurements";
        private const string string_header = "header";
        private const string string_unit = "unit";
        private const string string_id = "id";
        private const string string_settings = "settings";
        private const string string_measurement = "measurement";
        private const string string_data = "data";
        private const string string_time = "time";
        private const string string_type = "type";
        private const string string_serial = "serial";
        private const string string_detector_software_version = "detector_software_version";
        private const string string_measuring_point_number = "measuring_point_number";
        private const string string_measuring_point_axis = "measuring_point_axis";
        private const string string_vib_value_hp = "vib_value_hp";
        private const string string_vib_value_lp = "vib_value_lp";
        private const string string_vib_value_g = "vib_value_g";
        private const string string_box_battery_level = "box_battery_level";
        private const string string_box_temperature = "box_temperature";
        private const string string_rpm = "rpm";

        /// <summary>
        /// These flags and the file name are set only after a load completes, so a failed load
        /// leaves the previous values.
        /// </summary>
        private bool _isOpenedFile = false;
        private bool _isOpenedTemplate = false;
        private string _filenameOpenedFile = "";

        public VibrometerXml(Vibrometer.Vibrometer application)
        {
            _application = application;
        }

        public bool IsOpenedFile
        {
            get { return _isOpenedFile; }
        }

        public bool IsOpenedTemplate
        {
            get { return _isOpenedTemplate; }
        }

        public string FileNameOpenedFile
        {
            get { return _filenameOpenedFile; }
        }

        public void SaveToDefaultXml() 
        { 
            this.SaveToXml(_savePath + _defaultSaveName + ".xml");
        }

        /// <summary>
        /// Creates or overwrites the file with four-space indentation; the finally block flushes
        /// and closes the writer even if writing throws, releasing the file.
        /// </summary>
        public void SaveToXml(string filename)
        {
            XmlWriter writer = null;
            XmlWriterSettings settings = null;
            try
            {
                settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("    ");
                writer = XmlWriter.Create(filename, settings);

                this.SaveToXMLWriter(writer);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                    writer = null;
                }
            }
        }

        private void SaveToXMLWriter(XmlWriter writer)
        {
            writer.WriteStartElement(string_measurements);

            // The application is passed as the Measurement whose header fields are written.
            MeasurementXml.WriteHeader(writer, _application);
            this.WriteMeasurementRawData(writer);

            writer.WriteEndElement(); //measurements
        }

        private void WriteMeasurementRawData(XmlWriter writer)
        {
            // The current tick count becomes the measurement id attribute, so each save gets a new
            // id.
            String ticks = DateTime.Now.Ticks.ToString();

            writer.WriteStartElement(string_settings);
            // RPM is a nullable integer, as ReadSettings assigns it from ReadIntegerNullable, and
            // when it is unset its ToString gives an empty string.
            WriteSingleElement(writer, string_rpm, _application.RPM.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(string_measurement);
            writer.WriteAttributeString(string_id, ticks);
            foreach (VibrometerMeasurementPosition mPos in _application.MeasurementPoints.Positions.Values)
            {
                foreach(VibrometerMeasurementPoint mPoint in mPos.Axis.Values)
                {
                    // Points without values are skipped, so saving an untouched application gives
                    // an empty measurement element.
                    if(mPoint.HasValues)
                    {
                        writer.WriteStartElement(string_data);
                        writer.WriteAttributeString(string_time, mPoint.TimeStamp);

                        writer.WriteStartElement(string_unit);
                        // Null fields are written as empty elements rather than left out, so every
                        // unit carries the same set of elements.
                        WriteSingleElement(writer, string_type, ((mPoint.VibrometerType == null) ? "" : mPoint.VibrometerType));
                        WriteSingleElement(writer, string_serial, ((mPoint.VibrometerSerial == null) ? "" : mPoint.VibrometerSerial.ToString()));
                        WriteSingleElement(writer, string_detector_software_version, ((mPoint.VibrometerSoftwareVersion == null) ? "" : mPoint.VibrometerSoftwareVersion));
                        WriteSingleElement(writer, string_measuring_point_number, ((mPoint.Position == null) ? "" : mPoint.Position.ToString())); // 1-Based
                        WriteSingleElement(writer, string_measuring_point_axis, AxisToString(mPoint.Axis));
                        WriteSingleElement(writer, string_vib_value_hp, ((mPoint.VibrometerValueHPMillimeterS == null) ? "" : mPoint.VibrometerValueHPMillimeterS.ToString()));
                        WriteSingleElement(writer, string_vib_value_lp, ((mPoint.VibrometerValueLPMillimeterS == null) ? "" : mPoint.VibrometerValueLPMillimeterS.ToString()));
                        WriteSingleElement(writer, string_vib_value_g, ((mPoint.VibrometerValueG == null) ? "" : mPoint.VibrometerValueG.ToString()));
                        WriteSingleElement(writer, string_box_battery_level, ((mPoint.BoxBatteryLevel == null) ? "" : mPoint.BoxBatteryLevel));
                        WriteSingleElement(writer, string_box_temperature, ((mPoint.BoxTemperature == null) ? "" : mPoint.BoxTemperature));

                        // Closes the unit element first, then the data element.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement(); //measurement
        }

        public void LoadDefaultFile()
        {
            this.LoadFile(_savePath + _defaultSaveName + ".xml");
        }
        public void LoadDefaultFileAsTemplate()
        {
            this.LoadFileAsTemplate(_savePath + _defaultSaveName + ".xml");
        }
        /// <summary>
        /// The path and the opened flag are set only after LoadFromXMLReader returns; the using
        /// block closes the stream either way.
        /// </summary>
        public void LoadFile(String filename)
        {
            XmlTextReader objXml = null;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                objXml = new XmlTextReader(fs);
                objXml.XmlResolver = null;
                this.LoadFromXMLReader(objXml);
                _application.FilePath = filename;
                _filenameOpenedFile = filename;
                _isOpenedFile = true;
            }
        }

        /// <summary>
        /// XmlTextReader opens the file itself here and is closed in finally; only header and
        /// settings are applied, and only the template flag is set.
        /// </summary>
        public void LoadFileAsTemplate(String filename)
        {
            XmlTextReader objXml = null;
            try
            {
                objXml = new XmlTextReader(filename);
                objXml.XmlResolver = null;
                this.LoadFromXMLReaderAsTemplate(objXml);
                _isOpenedTemplate = true;
            }
            finally
            {
                if (objXml != null)
                    objXml.Close();
            }
        }

        /// <summary>
        /// Dispatches by exact element name and hands each section a ReadSubtree reader, so the
        /// section parser stops at that element's end and the outer loop carries on after it.
        /// </summary>
        private void LoadFromXMLReader(XmlTextReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element)
                    continue;

                if (objXml.Name == string_header)
                {
                    MeasurementXml.ReadHeader(objXml.ReadSubtree(), _application);
                }
                else if (objXml.Name == string_settings)
                {
                    this.ReadSettings(objXml.ReadSubtree());
                }
                else if (objXml.Name == string_measurement)
                {
                    this.ReadMeasurementRawData(objXml.ReadSubtree());
                }
            }
        }

        /// <summary>
        /// Same dispatch as LoadFromXMLReader but without the measurement branch, so stored point
        /// values are not loaded.
        /// </summary>
        private void LoadFromXMLReaderAsTemplate(XmlTextReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element)
                    continue;

                if (objXml.Name == string_header)
                {
                    MeasurementXml.ReadHeader(objXml.ReadSubtree(), _application);
                }
                else if (objXml.Name == string_settings)
                {
                    this.ReadSettings(objXml.ReadSubtree());
                }
            }
        }

        private void ReadSettings(XmlReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element)
                    continue;

                switch (objXml.Name.Trim().ToLower())
                {
                    case string_rpm:
                        // RPM is assigned even when ReadIntegerNullable gives null, so an empty
                        // rpm element sets RPM to null.
                        _application.RPM = ReadIntegerNullable(objXml);
                        break;
                }
            }
        }

        private void ReadMeasurementRawData(XmlReader objXml)
        {
            // Only unit elements are passed on; each one describes one axis point.
            while (objXml.Read())
            {
                if(objXml.NodeType == XmlNodeType.Element)
                {
                    if (objXml.Name == string_unit)
                    {
                        this.ReadMeasurementPoint(objXml.ReadSubtree());
                    }
                }
            }
        }

        /// <summary>
        /// Collects one unit's fields into a temporary point, then calls DeepCopy on it with the
        /// application's point at the parsed position and axis.
        /// </summary>
        private void ReadMeasurementPoint(XmlReader objXml)
        {
            int point = 0;
            String axis = "";
            VibrometerMeasurementPoint mp = new VibrometerMeasurementPoint();

            while (objXml.Read())
            {
                if (objXml.NodeType != XmlNodeType.Element)
                    continue;

                switch (objXml.Name.Trim().ToLower())
                {
                    case string_type:
                        mp.VibrometerType = ReadString(objXml);
                        break;
                    case string_serial:
                        mp.VibrometerSerial = ReadIntegerNullable(objXml);
                        break;
                    case string_detector_software_version:
                        mp.VibrometerSoftwareVersion = ReadString(objXml);
                        break;
                    case string_measuring_point_number:
                        int? pointTmp = ReadIntegerNullable(objXml);
                        // A number that yields no integer skips to the next element, leaving point
                        // at 0.
                        if (pointTmp == null)
                            continue;
                        point = pointTmp.Value; // 1-Based
                        break;
                    case string_measuring_point_axis:
                        axis = ReadString(objXml);
                        break;
                    case string_vib_value_hp:
                        mp.VibrometerValueHPMillimeterS = ReadDoubleNullable(objXml);
                        break;
                    case string_vib_value_lp:
                        mp.VibrometerValueLPMillimeterS = ReadDoubleNullable(objXml);
                        break;
                    case string_vib_value_g:
                        mp.VibrometerValueG = ReadDoubleNullable(objXml);
                        break;
                    case string_box_battery_level:
                        mp.BoxBatteryLevel = ReadString(objXml);
                        break;
                    case string_box_temperature:
                        mp.BoxTemperature = ReadString(objXml);
                        break;
                }
            }

            // The bound check accepts point values from 0 up to the position count; with 4
            // positions, for example, 4 passes and 5 throws.
            if(point > -1 && point - 1 < _application.MeasurementPoints.Positions.Count)
                mp.DeepCopy(_application.MeasurementPoints.Positions[point].Axis[StringToAxis(axis)]);
            else
                throw new Exception("Position in the XML file is greater than " + 
                    _application.MeasurementPoints.Positions.Count.ToString());
        }

        /// <summary>
        /// One-letter codes written to measuring_point_axis, with StringToAxis as the reverse; any
        /// other axis is written as an empty string, which reads back as Unknown.
        /// </summary>
        private String AxisToString(VibrometerPointAxis axis)
        {
            switch (axis)
            {
                case VibrometerPointAxis.Vertical:
                    return "V";
                case VibrometerPointAxis.Horizontal:
                    return "H";
                case VibrometerPointAxis.Axial:
                    return "A";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Matching is case-sensitive, so a lower-case v or an empty string both give Unknown.
        /// </summary>
        private VibrometerPointAxis StringToAxis(String axisString)
        {
            switch (axisString)
            {
                case "V":
                    return VibrometerPointAxis.Vertical;
                case "H":
                    return VibrometerPointAxis.Horizontal;
                case "A":
                    return VibrometerPointAxis.Axial;
                default:
                    return VibrometerPointAxis.Unknown;
            }
        }
    }
}
