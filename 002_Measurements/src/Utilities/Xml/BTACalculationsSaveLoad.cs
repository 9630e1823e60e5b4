/*
 * Saves a BTA measurement as indented XML and reads one back. Before a save, callers fill the unit
 * and result fields through SetUnitInfo and SetResultsInfo. SaveToXMLWriter then writes a
 * measurements root holding the header, the BTA's settings, one measurement with its unit
 * readings, and the results block. Loading walks the same tree with one method per level, and each
 * method gets a subtree reader for its element. The three PSD readings and three angles collect in
 * shared arrays that LoadFromStream checks once the walk ends. Element names are trimmed and
 * lowercased before matching, so the mixed-case names written on save, such as movable_F1F2, still
 * match movable_f1f2.
 */
using YAXLibCE;
using System;
using System.Xml;
using System.IO;
using Measurements.FlangeFlatness;

namespace Measurements.Utilities.Xml
{
    public class BTACalculationsSaveLoad : XmlUtils
    {
        /// <summary>
        /// SaveToDefaultFile and LoadDefaultFile both join this folder, _defaultSaveName and
        /// ".xml", so the two address the same file.
        /// </summary>
        private const string _savePath = @"SD Card\Jaldevo\archive\";
        private const string _defaultSaveName = "default_save_bta";

        /// <summary>
        /// Holds the timestamp given to the next unit read while loading. The header's time sets it
        /// first, and a later data element's time attribute replaces it, because the reader meets
        /// data after the header.
        /// </summary>
        private DateTime currTime = DateTime.Now;
        /// <summary>
        /// Taken once when the instance is built. Every save from this instance uses it for the
        /// measurement id (its ticks), the data time attribute and the results time, so repeated
        /// saves from one instance repeat the same id.
        /// </summary>
        private DateTime _now = DateTime.Now;

        #region HELPER FUNCTIONS

        public BTACalculationsSaveLoad()
        {
        }

        /// <summary>
        /// Written into the unit element on save and set only by SetUnitInfo. Until that call, the
        /// type is "G", the strings are null and the doubles are zero.
        /// </summary>
        private string _unit_type = "G";
        private string _unit_serial;
        private string _unit_detector_software_version;
        private double _unit_box_battery_level;
        private double _unit_box_temperature;

        public void SetUnitInfo(string type, string serial, string swver, double box_batlev, double box_temp)
        {
            _unit_type = type;
            _unit_serial = serial;
            _unit_detector_software_version = swver;
            _unit_box_battery_level = box_batlev;
            _unit_box_temperature = box_temp;
        }

        /// <summary>
        /// Written only into the results element. LoadMeasurements has no case for results, so
        /// these values are not read back by this class.
        /// </summary>
        private string _results_program;
        private string _results_name;
        private string _results_time;
        private string _results_unit_system_distances;
        private string _results_unit_system_results;
        private string _results_bta_serial;
        private string _results_box_serial;
        private double _results_movable_F1F2;
        private double _results_sheave_thickness_stationary;
        private double _results_sheave_thickness_movable;
        private double _results_vertical_angle_error;
        private double _results_horizontal_angle_error;
        private double _results_offset;
        private double _results_vertical_f1_value;
        private double _results_vertical_f2_value;
        private double _results_horizontal_f1_value;
        private double _results_horizontal_f2_value;

        /// <summary>
        /// A null program keeps the previous program, while every other argument overwrites its
        /// field, even with null. Each foot value goes to F1 or F2 by its flag, and the other field
        /// keeps its earlier value. For example, vertical_foot_value 0.12 with
        /// vertical_foot_value_f1 false sets only the vertical F2 value and leaves vertical F1 at 0
        /// on a fresh instance.
        /// </summary>
        public void SetResultsInfo(string program, string name, string unit_distances, string unit_results,
                                   string bta_serial, string box_serial, double movable_f1f2,
                                   double sheave_stationary, double sheave_movable, 
                                   double vertical_angle_error, double horizontal_angle_error, double offset,
                                   double vertical_foot_value, bool vertical_foot_value_f1, 
                                   double horizontal_foot_value, bool horizontal_foot_value_f1)
        {
            if (program != null) _results_program = program;
            _results_name = name;
            // Uses _now, not the time of this call, so the results time matches the data time
            // attribute written by SaveToXMLWriter.
            _results_time = CreateDateTime(_now, DATETYPE.DATA);
            _results_unit_system_distances = unit_distances;
            _results_unit_system_results = unit_results;
            _results_bta_serial = bta_serial;
            _results_box_serial = box_serial;
            _results_movable_F1F2 = movable_f1f2;
            _results_sheave_thickness_stationary = sheave_stationary;
            _results_sheave_thickness_movable = sheave_movable;
            _results_vertical_angle_error = vertical_angle_error;
            _results_horizontal_angle_error = horizontal_angle_error;
            _results_offset = offset;

            if (vertical_foot_value_f1) _results_vertical_f1_value = vertical_foot_value;
            else _results_vertical_f2_value = vertical_foot_value;

            if (horizontal_foot_value_f1) _results_horizontal_f1_value = horizontal_foot_value;
            else _results_horizontal_f2_value = horizontal_foot_value;
        }

        #endregion

        #region FILENAMES

        public void SaveToDefaultFile(BTA.BTA calculations) 
        {
            SaveToFile(calculations, _savePath + _defaultSaveName + ".xml");
        }

        #endregion

        #region SAVING OPERATIONS

        /// <summary>
        /// The finally block flushes and closes the writer even when SaveToXMLWriter throws, so the
        /// file handle is released while the exception still reaches the caller.
        /// </summary>
        public void SaveToFile(BTA.BTA myData, string filename)
        {
            XmlWriter writer = null;
            XmlWriterSettings settings = null;
            try
            { 
                settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("    ");
                writer = XmlWriter.Create(filename, settings);
                SaveToXMLWriter(myData, writer);
            }
            finally
            {
                if (writer!=null)
                {
                    writer.Flush();
                    writer.Close();
                    writer = null;
                }
            }
        }

        /// <summary>
        /// Element order is what the loader expects. measurements holds header, then settings, then
        /// a measurement (id attribute) whose data element (time attribute) holds the unit, and
        /// finally results.
        /// </summary>
        public void SaveToXMLWriter(BTA.BTA myData, XmlWriter writer)
        {
            writer.WriteStartElement("measurements");
            MeasurementXml.WriteHeader(writer, myData);
            WriteSettings(myData, writer);
            writer.WriteStartElement("measurement");
            writer.WriteAttributeString("id", _now.Ticks.ToString());
            writer.WriteStartElement("data");
            writer.WriteAttributeString("time", CreateDateTime(_now, DATETYPE.DATA));
            WriteMeasurementUnit(myData, writer);
            // Each WriteEndElement closes the innermost open element: this one closes data and the
            // next one closes measurement. As a result, results is opened directly under
            // measurements, as a sibling of measurement.
            writer.WriteEndElement();
            writer.WriteEndElement();
            WriteMeasurementResults(myData, writer);
            writer.WriteEndElement();
        }

        private void WriteMeasurementUnit(BTA.BTA myData, XmlWriter writer)
        {
            writer.WriteStartElement("unit");
            writer.WriteElementString("type", _unit_type);
            writer.WriteElementString("serial", _unit_serial);
            writer.WriteElementString("detector_software_version", _unit_detector_software_version);
            // x1 to x3 and the three angles are the six values LoadFromStream needs to rebuild the
            // BTA through the six-argument SetPSDValues.
            double x1 = 0.0, x2 = 0.0, x3 = 0.0;
            myData.GetPSDValues(out x1, out x2, out x3);
            writer.WriteElementString("x1", x1.ToString(culture));
            writer.WriteElementString("x2", x2.ToString(culture));
            writer.WriteElementString("x3", x3.ToString(culture));
            writer.WriteElementString("xangle", myData.XAngle.ToString(culture));
            writer.WriteElementString("yangle", myData.YAngle.ToString(culture));
            writer.WriteElementString("zangle", myData.ZAngle.ToString(culture));
            writer.WriteElementString("box_battery_level", _unit_box_battery_level.ToString(culture));
            writer.WriteElementString("box_temperature", _unit_box_temperature.ToString(culture));
            writer.WriteEndElement();
        }

        private void WriteMeasurementResults(BTA.BTA myData, XmlWriter writer)
        {
            writer.WriteStartElement("results");
            writer.WriteElementString("program", _results_program);
            writer.WriteElementString("name", _results_name);
            writer.WriteElementString("time", _results_time);
            writer.WriteElementString("unit_system_distances", _results_unit_system_distances);
            writer.WriteElementString("unit_system_results", _results_unit_system_results);
            writer.WriteElementString("bta_serial", _results_bta_serial);
            writer.WriteElementString("box_serial", _results_box_serial);
            writer.WriteElementString("movable_F1F2", _results_movable_F1F2.ToString(culture));
            writer.WriteElementString("sheave_thickness_stationary", _results_sheave_thickness_stationary.ToString(culture));
            writer.WriteElementString("sheave_thickness_movable", _results_sheave_thickness_movable.ToString(culture));
            writer.WriteElementString("vertical_angle_error", _results_vertical_angle_error.ToString(culture));
            writer.WriteElementString("horizontal_angle_error", _results_horizontal_angle_error.ToString(culture));
            writer.WriteElementString("offset", _results_offset.ToString(culture));
            writer.WriteElementString("vertical_f1_value", _results_vertical_f1_value.ToString(culture));
            writer.WriteElementString("vertical_f2_value", _results_vertical_f2_value.ToString(culture));
            writer.WriteElementString("horizontal_f1_value", _results_horizontal_f1_value.ToString(culture));
            writer.WriteElementString("horizontal_f2_value", _results_horizontal_f2_value.ToString(culture));
            writer.WriteEndElement();
        }

        private void WriteSettings(BTA.BTA myData, XmlWriter writer)
        {
            writer.WriteStartElement("settings");
            // Settings come from the BTA itself, not from SetResultsInfo, so a loaded file
            // restores them. The results block also repeats movable_F1F2 and the sheave
            // thicknesses.
            writer.WriteElementString("movable_F1F2", myData.DistanceFeets.ToString(culture));
            writer.WriteElementString("sheave_thickness_stationary", myData.DiscThicknessS.ToString(culture));
            writer.WriteElementString("sheave_thickness_movable", myData.DiscThicknessM.ToString(culture));
            writer.WriteElementString("tolerance_angle", myData.ToleranceAngle.ToString(culture));
            // A bool is written as True or False. LoadSettings reads it back through
            // ReadBoolNullable.
            writer.WriteElementString("movable_is_left_of_stationary", myData.MovableIsLeftOfStationary.ToString(culture));

            writer.WriteEndElement();
        }
        #endregion

        #region READING FROM FILE

        public BTA.BTA LoadDefaultFile()
        {
            return LoadFile(_savePath + _defaultSaveName + ".xml");
        }

        /// <summary>
        /// The string is encoded as UTF-8 before parsing.
        /// </summary>
        public BTA.BTA LoadFromString(string str)
        {
            BTA.BTA myData = null;
            using (MemoryStream MyStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                myData = LoadFromStream(MyStream);
            }
            return myData;
        }

        /// <summary>
        /// FilePath is recorded only after LoadFromStream returns, so a file without PSD data
        /// throws before any BTA is returned. The using block still closes the stream.
        /// </summary>
        public BTA.BTA LoadFile(string FilePath)
        {
            BTA.BTA myData = null;
            using (FileStream MyStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                myData = LoadFromStream(MyStream);
                myData.FilePath = FilePath;
            }
            return myData;
        }

        /// <summary>
        /// Shared between LoadFromStream and LoadUnit. A null entry means the matching element was
        /// not seen in the current load.
        /// </summary>
        private double?[] psd = new double?[3];
        private double?[] angle = new double?[3];

        public BTA.BTA LoadFromStream(Stream stream)
        {
            BTA.BTA myData = new BTA.BTA();

            // Clearing all six slots before each load keeps values from an earlier file from
            // counting as present.
            for (int i = 0; i < 3; i++)
            {
                psd[i] = null;
                angle[i] = null;
            }

            // Only a measurements element is acted on, wherever the reader meets it. Everything
            // else at this level is passed over.
            XmlTextReader myXmlReader = new XmlTextReader(stream);
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {
                        case "measurements":
                            LoadMeasurements(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }

            // Six values call the angled SetPSDValues, three PSD values alone call the
            // three-argument form, and fewer than three PSD values throw. For example, a unit with
            // x1, x2, x3 and xangle but no yangle or zangle takes the second branch, and xangle is
            // not used.
            if (angle[0].HasValue && angle[1].HasValue && angle[2].HasValue && psd[0].HasValue && psd[1].HasValue && psd[2].HasValue)
            {
                myData.SetPSDValues(psd[0].Value, psd[1].Value, psd[2].Value, angle[0].Value, angle[1].Value, angle[2].Value);
            }
            else if (psd[0].HasValue && psd[1].HasValue && psd[2].HasValue)
            {
                myData.SetPSDValues(psd[0].Value, psd[1].Value, psd[2].Value);
            }
            else
            {
                throw new Exception("No BTA Measurement Data Found");
            }
            return myData;
        }

        /// <summary>
        /// Returns the serial given to SetUnitInfo, not one read from a file. LoadUnit passes file
        /// serials to the BTA instead.
        /// </summary>
        public string GetSavedBTASerial()
        {
            return _unit_serial;
        }

        /// <summary>
        /// The header also copies the BTA's Time into currTime, and settings go to LoadSettings.
        /// Each measurement's id attribute replaces MeasurementID before its body is read, so when
        /// there are several measurement elements the last id stays.
        /// </summary>
        private void LoadMeasurements(XmlReader myXmlReader, ref BTA.BTA myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {
                        case "header":
                            MeasurementXml.ReadHeader(myXmlReader.ReadSubtree(), myData);
                            currTime = myData.Time;
                            break;
                        case "settings":
                            LoadSettings(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        case "measurement":
                            if (myXmlReader.HasAttributes)
                            {
                                string id = myXmlReader.GetAttribute("id");
                                if (id != null)
                                {
                                    myData.MeasurementID = id;
                                }
                            }
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each numeric setting changes the BTA only when ReadDoubleNullable returns a value, so a
        /// missing or empty element keeps the BTA's current setting.
        /// </summary>
        private void LoadSettings(XmlReader myXmlReader, ref BTA.BTA myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    double? res;
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {
                        case "movable_f1f2":
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null)
                            {
                                myData.DistanceFeets = (double)res;
                            }
                            break;

                        case "sheave_thickness_stationary":
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null)
                            {
                                myData.DiscThicknessS = (double)res;
                            }
                            break;

                        case "sheave_thickness_movable":
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null)
                            {
                                myData.DiscThicknessM = (double)res;
                            }
                            break;

                        case "tolerance_angle":
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null)
                            {
                                myData.ToleranceAngle = (double)res;
                            }
                            break;

                        case "movable_is_left_of_stationary":
                            // Set to false before reading, so a present element that yields no
                            // bool leaves false instead of the earlier setting.
                            myData.MovableIsLeftOfStationary = false;
                            bool? bres = ReadBoolNullable(myXmlReader);
                            if (bres != null)
                            {
                                myData.MovableIsLeftOfStationary = (bool)bres;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A data element's time attribute, when present, replaces currTime before its unit is
        /// read, so that unit's record is stamped with the data time rather than the header time.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref BTA.BTA myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {

                        case "data":
                            if (myXmlReader.HasAttributes)
                            {
                                currTime = ReadDateTimeAttribute(myXmlReader);
                            }
                            LoadData(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        private void LoadData(XmlReader myXmlReader, ref BTA.BTA myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {
                        case "unit":
                            LoadUnit(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one unit element. PSD values and angles go into the shared arrays, the serial and
        /// the detector temperature go to the BTA, and the other strings fill the record r, which
        /// is stamped with currTime.
        /// </summary>
        private void LoadUnit(XmlReader myXmlReader, ref BTA.BTA myData)
        {
            double? res;
            MeasurementRecord r = new MeasurementRecord();

            r.TimeStamp = currTime;
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string NodeName = myXmlReader.Name.Trim().ToLower();
                    switch (NodeName)
                    {
                        case "serial":
                            r.DetectorSerialNumber = ReadString(myXmlReader);
                            myData.AddDetectorSerial(r.DetectorSerialNumber);
                            break;

                        case "x1":
                            // A present element marks its slot with 0 before reading, so an empty
                            // or unreadable x1 still counts as found and gives 0 in the final
                            // SetPSDValues call. The same holds for x2, x3 and the three angles
                            // below.
                            psd[0] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) psd[0] = (double)res;
                            break;

                        case "x2":
                            psd[1] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) psd[1] = (double)res;
                            break;

                        case "x3":
                            psd[2] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) psd[2] = (double)res;
                            break;

                        case "xangle":
                            angle[0] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) angle[0] = (double)res;
                            break;

                        case "yangle":
                            angle[1] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) angle[1] = (double)res;
                            break;

                        case "zangle":
                            angle[2] = 0;
                            res = ReadDoubleNullable(myXmlReader);
                            if (res != null) angle[2] = (double)res;
                            break;

                        // Both battery_level and box_battery_level are accepted here, while
                        // WriteMeasurementUnit writes only box_battery_level.
                        case "battery_level":
                            r.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "box_battery_level":
                            r.BoxBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "box_temperature":
                            r.BoxTemperature = ReadString(myXmlReader);
                            break;

                        case "detector_software_version":
                            r.DetectorVersion = ReadString(myXmlReader);
                            break;

                        case "detector_temperature":
                            r.DetectorTemperature = ReadString(myXmlReader);
                            // The temperature is kept as text in the record and also converted to
                            // a nullable double for AddTemperature.
                            myData.AddTemperature(ReadDoubleNullable(r.DetectorTemperature));
                            break;
                    }
                }
            }
        }
        #endregion        
    }
}
