/*
 * Reads and writes a machine-train alignment measurement as XML that is checked against a schema
 * embedded as a resource. On load, LoadFromFile or LoadTemplateFromFile sets the static
 * _loadTemplate flag and then calls LoadFromXML. LoadFromXML builds the instance, checks the root
 * namespace and validates the document unless a template is being loaded. It then decodes the
 * header, the optional reference lines, the machines and the couplings, in that order, each
 * addressed by its position in the train. On save, SaveAsXML builds the same structure, adds a
 * coaxiality_result element, validates and writes it. Both directions format and parse numbers
 * with "." as the decimal separator.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Collections.Generic;
using Measurements.Common;
using Measurements.Properties;
using Measurements.Shaft;
using Measurements.Shaft.Train;
using Measurements.Utilities.Calculations;

namespace Measurements.Utilities.Xml
{
    /// <summary>
    /// Holds one MachineTrain and converts it to and from XML. Loading goes through the static
    /// methods only, because the constructor is protected and is reached through LoadFromXML or a
    /// factory.
    /// </summary>
    public class TrainMeasurementXml : Measurement
    {
        /// <summary>
        /// Namespace of the root element. LoadFromXML rejects any other namespace, SaveAsXML
        /// creates the root in it, and AddSchema registers the embedded schema under it.
        /// </summary>
        public const string XmlSchemaURI = "http://www.vendor.example/machinetrain";
        public const string XmlSchemaResource = "machine_train.xsd";

        /// <summary>
        /// Set by LoadFromXML to the factory it was given, so it is null when the instance was
        /// built without one.
        /// </summary>
        public ITrainFactory Factory;

        /// <summary>
        /// Static, so every instance and every load shares it. LoadFromFile and
        /// LoadTemplateFromFile set it just before calling LoadFromXML, which reads it to decide
        /// whether to skip schema validation. A direct call to LoadFromXML uses whatever value the
        /// last file load left.
        /// </summary>
        private static bool _loadTemplate;
        /// <summary>
        /// Holds the method of the coupling measurement currently being read or written.
        /// EncodeCoupling sets it before encoding that measurement's pairs so that EncodeUnit can
        /// decide how to write inc_angle.
        /// </summary>
        private Measuringmethod method;

        /// <summary>
        /// Sets the default application id. LoadHeader later assigns _appId from the file's program
        /// element.
        /// </summary>
        protected TrainMeasurementXml()
        {
            AppId = DCF_ApplicationID.AppId_ShaftMachineTrain;
        }

        public MachineTrain Train { get; set; }

        /// <summary>
        /// True when every machine has AllFeetActive set, and also true for a train with no
        /// machines. Train must be set before this is read.
        /// </summary>
        public bool IsCompletelyDimensioned
        {
            get
            {
                for (int m = 0; m < Train.Count; m++)
                {
                    if (!Train.Machines[m].AllFeetActive)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clears the template flag so the document is schema-validated. The whole file is read
        /// into a string before parsing, and the path is stored only after a successful load.
        /// </summary>
        public static TrainMeasurementXml LoadFromFile(string fileToOpen, ITrainFactory f)
        {
            _loadTemplate = false;
            using (StreamReader sr = File.OpenText(fileToOpen))
            {
                TrainMeasurementXml tm = LoadFromXML(sr.ReadToEnd(), f);
                tm.FilePath = fileToOpen;
                return tm;
            }
        }

        #region Static
        /// <summary>
        /// Same as LoadFromFile, except that schema validation is skipped. The namespace check and
        /// all decoding still run, so missing required elements still throw.
        /// </summary>
        public static TrainMeasurementXml LoadTemplateFromFile(string fileToOpen, ITrainFactory f)
        {
            _loadTemplate = true;
            using (StreamReader sr = File.OpenText(fileToOpen))
            {
                TrainMeasurementXml tm = LoadFromXML(sr.ReadToEnd(), f);
                tm.FilePath = fileToOpen;
                return tm;
            }
        }

        /// <summary>
        /// Collects the messages of validation errors in document order, each prefixed with a tab.
        /// Warnings are ignored, so a document that only has warnings counts as valid.
        /// </summary>
        private class ValidatorCallback
        {
            public List<string> errors = new List<string>();

            public void ValidationCallBack(object sender, ValidationEventArgs args)
            {
                if (args.Severity != XmlSeverityType.Warning)
                {
                    errors.Add("\tValidation error: " + args.Message);
                }
            }
        }

        /// <summary>
        /// Throws if the XML is malformed, if the root namespace differs from XmlSchemaURI, if
        /// validation fails (when not loading a template), or if a required element or attribute is
        /// missing. The NumberFormatInfo with "." as the separator keeps parsing independent of the
        /// current culture.
        /// </summary>
        public static TrainMeasurementXml LoadFromXML(string XML, ITrainFactory f)
        {
            XmlDocument saveXML = new XmlDocument();
            NumberFormatInfo format = new NumberFormatInfo();
            format.NumberDecimalSeparator = ".";

            TrainMeasurementXml doc;
            // When a factory is given it decides the concrete type, which can be a subclass that
            // overrides PSDFixureOffset.
            if (f == null)
            {
                doc = new TrainMeasurementXml();
            }
            else
            {
                doc = f.CreateTrainMeasurementXml();
            }

            doc.Train = new MachineTrain();
            doc.Factory = f;
            // The schema has to be in the document's schema set before Validate is called, because
            // Validate checks the document against that set.
            doc.AddSchema(saveXML);
            saveXML.LoadXml(XML);
            XmlNode rootNode = saveXML.DocumentElement;

            // For an empty string, LoadXml throws before this line is reached, because there is no
            // root element.
            if (rootNode.NamespaceURI != XmlSchemaURI)
            {
                throw new Exception("wrong namespace URI");
            }

            // All error messages are joined with CRLF into one exception, so the caller sees every
            // problem at once instead of only the first.
            if (!_loadTemplate)
            {
                ValidatorCallback vc = new ValidatorCallback();
                saveXML.Validate(vc.ValidationCallBack);
                if (vc.errors.Count > 0)
                {
                    throw new Exception("XML not valid: " + String.Join("\r\n", vc.errors.ToArray()));
                }
            }
            
            // These XPath expressions have no prefix and no namespace manager, so they match only
            // child elements that have no namespace. SaveAsXML creates train_data and its children
            // that way, even though the root itself is in XmlSchemaURI.
            XmlNode header = rootNode.SelectSingleNode("header");
            doc.LoadHeader(header);

            XmlNode ReferenceLinesNode = rootNode.SelectSingleNode("train_data/CustomReferenceLines");
            // The reference lines are optional. Their points are loaded in any case, but the lines
            // are enabled only when CustomRefLinesOk accepts them.
            if (ReferenceLinesNode != null)
            {
                doc.Train.CustomVerticalReferenceLineP1 = doc.DecodePointD(ReferenceLinesNode.SelectSingleNode("VerticalP1"));
                doc.Train.CustomVerticalReferenceLineP2 = doc.DecodePointD(ReferenceLinesNode.SelectSingleNode("VerticalP2"));
                doc.Train.CustomHorizontalReferenceLineP1 = doc.DecodePointD(ReferenceLinesNode.SelectSingleNode("HorizontalP1"));
                doc.Train.CustomHorizontalReferenceLineP2 = doc.DecodePointD(ReferenceLinesNode.SelectSingleNode("HorizontalP2"));
                doc.Train.CustomReferenceLinesEnabled = CustomRefLinesOk(doc.Train);
            }

            // Machines are decoded in document order. DecodeMachine appends each one through
            // AddMachine and then addresses it as machineTrain[i], so i must equal the machine's
            // new position.
            XmlNodeList machineList = rootNode.SelectNodes("train_data/machine");
            int i = 0;
            foreach (XmlNode machine in machineList)
            {
                doc.DecodeMachine(doc.Train, i, machine, format);
                ++i;
            }

            // Couplings are read after all machines, because LoadCoupling stores coupling i's data
            // through index-based setters and EncodeCoupling reads the same data back from
            // Train[i].
            XmlNodeList couplingList = rootNode.SelectNodes("train_data/coupling");
            i = 0;
            foreach (XmlNode coupling in couplingList)
            {
                doc.LoadCoupling(doc.Train, i, coupling, format);
                ++i;
            }

            // For these two application ids only machines 0 and 1 are checked, with machine 0
            // treated as the first and machine 1 as the last. The train must therefore contain at
            // least two machines.
            if (doc.AppId == DCF_ApplicationID.AppId_ShaftHorizontal_AX3 || doc.AppId == DCF_ApplicationID.AppID_Softfoot)
            {
                doc.Train[0].AllFeetActive = TrainValidator.MachineHasAllDistances(doc.Train[0], true, false);
                doc.Train[1].AllFeetActive = TrainValidator.MachineHasAllDistances(doc.Train[1], false, true);
            }
            else
            {
                // Each machine is checked with its own first and last flags. In a one-machine
                // train, machine 0 is passed true for both.
                for (int j = 0; j < doc.Train.Count; j++)
                {
                    doc.Train[j].AllFeetActive = TrainValidator.MachineHasAllDistances(doc.Train[j], j == 0, j == doc.Train.Count - 1);
                }
            }

            return doc;
        }

        /// <summary>
        /// A line counts as set when at least one of its two points has both coordinates nonzero,
        /// and both lines must be set. Example: vertical P1=(0,5) and P2=(3,4) pass through P2, but
        /// horizontal P1=(2,0) and P2=(0,0) fail, so the result is false.
        /// </summary>
        private static bool CustomRefLinesOk(MachineTrain mt)
        {
            bool horizOk = false;
            bool vertOk = (mt.CustomVerticalReferenceLineP1.X != 0 && mt.CustomVerticalReferenceLineP1.Y != 0) |
                          (mt.CustomVerticalReferenceLineP2.X != 0 && mt.CustomVerticalReferenceLineP2.Y != 0);

            horizOk = mt.CustomHorizontalReferenceLineP1.X != 0 && mt.CustomHorizontalReferenceLineP1.Y != 0;
            horizOk |= mt.CustomHorizontalReferenceLineP2.X != 0 && mt.CustomHorizontalReferenceLineP2.Y != 0;

            return vertOk && horizOk;
        }

        /// <summary>
        /// Each of these header children must exist, because a missing one makes the element
        /// indexer return null and the InnerText access throws. program is parsed as an integer and
        /// cast to DCF_ApplicationID without a range check.
        /// </summary>
        private void LoadHeader(XmlNode header)
        {
            _software_version = header["software_version"].InnerText;
            _operator = header["operator"].InnerText;
            _company = header["company"].InnerText;
            _appId = (DCF_ApplicationID)Convert.ToInt32(header["program"].InnerText);
            _boxserial = header["box_serial"].InnerText;
            _EAN = header["barcode"].InnerText;
            _measurementName = header["name"].InnerText;
            _time = XmlUtils.CreateDateTime(header["time"].InnerText);
        }

        /// <summary>
        /// Reads coupling index. The dimensions element is required, but each of its attributes is
        /// optional and is only applied when present. The tolerance element is optional as a whole.
        /// </summary>
        private void LoadCoupling(MachineTrain machineTrain, int index, XmlNode node, IFormatProvider format)
        {
            // Dimensions
            XmlNode dimensions = node.SelectSingleNode("dimensions");
            XmlAttribute dim = dimensions.Attributes["fs"];

            if (null != dim)
                machineTrain.SetCouplingFS(index, double.Parse(dim.Value, format));

            dim = dimensions.Attributes["sm"];

            if (null != dim)
                machineTrain.SetCouplingSM(index, double.Parse(dim.Value, format));

            dim = dimensions.Attributes["sc"];

            if (null != dim)
                machineTrain.SetCouplingSC(index, double.Parse(dim.Value, format));

            dim = dimensions.Attributes["d"];

            if (null != dim)
                machineTrain.SetCouplingDiameter(index, double.Parse(dim.Value, format));

            // Tolerance
            XmlNode tolerance = node.SelectSingleNode("tolerance");
            if (tolerance != null)
            {
                XmlAttribute t = tolerance.Attributes["angle"];
                if (null != t)
                    machineTrain.SetToleranceAngle(index, double.Parse(t.Value, format));

                t = tolerance.Attributes["offset"];
                if (null != t)
                    machineTrain.SetToleranceOffset(index, double.Parse(t.Value, format));
                t = tolerance.Attributes["name"];
                if (null != t)
                    machineTrain.SetToleranceName(index, t.Value);
            }

            // Compensations
            XmlNodeList compensations = node.SelectNodes("compensation");
            // The side is lowercased but the direction is not, so side "S" with direction
            // "vertical" gives "svertical", while direction "Vertical" matches no case.
            foreach (XmlNode compensation in compensations)
            {
                XmlAttribute dir = compensation.Attributes["direction"];
                XmlAttribute side = compensation.Attributes["side"];
                XmlAttribute angle = compensation.Attributes["angle"];
                XmlAttribute offset = compensation.Attributes["offset"];

                ThermalCompensation res = new ThermalCompensation();
                res.Angle = double.Parse(angle.Value, format);
                res.Offset = double.Parse(offset.Value, format);

                KindOFCompensation what;
                if (null != angle)
                {
                    // This string is the reverse of EncodeCoupling, which writes the first letter
                    // of the enum name as the side and the rest as the direction. For example,
                    // Mhorizontal is written as side "m" and direction "horizontal", and is read
                    // back as "mhorizontal".
                    switch ((side.Value.ToLower() + dir.Value))
                    {
                        case "svertical":
                            what = KindOFCompensation.Svertical;
                            break;
                        case "shorizontal":
                            what = KindOFCompensation.Shorizontal;
                            break;
                        case "mvertical":
                            what = KindOFCompensation.Mvertical;
                            break;
                        case "mhorizontal":
                            what = KindOFCompensation.Mhorizontal;
                            break;
                        default:
                            // An unknown combination skips only this compensation entry, and the
                            // loop goes on with the next one.
                            continue;
                    }

                    machineTrain.SetCompensation(index, what, res);
                }
            }

            // Measurements
            XmlNodeList measurements = node.SelectNodes("measurement");
            // Each measurement element becomes one CouplingMeasurement added to coupling index in
            // document order. The id attribute is required. A missing comp attribute, or an
            // unrecognised value, leaves the adjustment at AdjustmentToTheRight.
            foreach (XmlNode measurement in measurements)
            {
                string measurementId = measurement.Attributes["id"].Value;
                MeasurementAdjustment adjust = MeasurementAdjustment.AdjustmentToTheRight;

                XmlAttribute adjustm = measurement.Attributes["comp"];
                if (null != adjustm)
                {
                    switch (adjustm.Value)
                    {
                        case "AdjustmentToTheLeft":
                            adjust = MeasurementAdjustment.AdjustmentToTheLeft;
                            break;
                        case "AdjustmentToTheRight":
                            adjust = MeasurementAdjustment.AdjustmentToTheRight;
                            break;
                        case "NoAdjustment":
                            adjust = MeasurementAdjustment.NoAdjustment;
                            break;
                    }
                }

                // Each data element becomes one UnitPair, in document order. Its time attribute is
                // required and is copied onto the pair after LoadData builds it.
                XmlNodeList dataList = measurement.SelectNodes("data");
                UnitPair[] pairs = new UnitPair[dataList.Count];

                for (int i = 0; i < dataList.Count; i++)
                {
                    string time = dataList[i].Attributes["time"].Value;
                    pairs[i] = LoadData(dataList[i], format);
                    pairs[i].Time = time;
                }

                try
                {
                    // The method name is matched case-insensitively. A missing or unknown value
                    // falls back to auto. The result is stored in the field "method" and passed to
                    // the measurement.
                    method = (Measurements.Shaft.Train.Measuringmethod)Enum.Parse(typeof(Measurements.Shaft.Train.Measuringmethod), measurement.Attributes["method"].Value, true);
                }
                catch
                {
                    method = Measurements.Shaft.Train.Measuringmethod.auto;
                }
                // If the attribute is missing, the indexer returns null and the Value access
                // throws. The catch turns that into an empty note.
                string note;
                try
                {
                    note = measurement.Attributes["note"].Value;
                }
                catch
                {
                    note = "";
                }

                // The id is parsed with the current culture and throws on a non-integer value.
                CouplingMeasurement cm = new CouplingMeasurement(int.Parse(measurementId), adjust, pairs, method);
                cm.Note = note;

                machineTrain.AddMeasurement(index, cm);
            }
            
            // All six numeric attributes of live are required. If any is missing, the
            // NullReferenceException is caught and the whole manual position is dropped. A value
            // that is present but cannot be parsed still throws a FormatException to the caller.
            XmlNode manual = node.SelectSingleNode("live");
            if (manual != null)
            {
                try
                {
                    ShaftAlignmentPosition manualAlignment = new ShaftAlignmentPosition();
                    manualAlignment.MovableDr = Double.Parse(manual.Attributes["MovableDr"].Value, format);
                    manualAlignment.MovableX = Double.Parse(manual.Attributes["MovableX"].Value, format);
                    manualAlignment.MovableY = Double.Parse(manual.Attributes["MovableY"].Value, format);
                    manualAlignment.StationaryDr = Double.Parse(manual.Attributes["StationaryDr"].Value, format);
                    manualAlignment.StationaryX = Double.Parse(manual.Attributes["StationaryX"].Value, format);
                    manualAlignment.StationaryY = Double.Parse(manual.Attributes["StationaryY"].Value, format);

                    try
                    {
                        manualAlignment.Note = manual.Attributes["note"].Value;
                    }
                    catch 
                    {
                        manualAlignment.Note = "";
                    }

                    machineTrain.SetManualPosition(index, manualAlignment);
                }
                catch (NullReferenceException) { }
            }
        }

        /// <summary>
        /// Builds one M/S pair from the unit children. Only the first unit of type "M" and the
        /// first of type "S" are kept; later duplicates and other types are parsed but discarded. A
        /// pair can therefore end up with a null unit.
        /// </summary>
        private UnitPair LoadData(XmlNode data, IFormatProvider format)
        {
            UnitPair pair = new UnitPair();
            XmlNodeList unitNodes = data.SelectNodes("unit");
            foreach (XmlNode unitNode in unitNodes)
            {
                DetectorValue unit = new DetectorValue();
                unit.detectorType = (DetectorTypes)Convert.ToInt32(unitNode.Attributes["internal_type"].Value);
                // Goes through the virtual PSDFixureOffset, so a subclass created by the factory
                // can supply its own offset for each detector type.
                unit.PsdFixtureOffset = this.PSDFixureOffset(unit.detectorType);
                string unitType = unitNode.Attributes["type"].Value;
                unit.serialNumber = int.Parse(unitNode.Attributes["serial"].Value, format);
                unit.detectorSoftwareVersion = unitNode.Attributes["detector_software_version"].Value;
                unit.angle = double.Parse(unitNode.Attributes["angle"].Value, format);

                // this one is unique for CLOCK measurements
                // this is for support for legacy files (2.0.1)
                XmlAttribute angle = unitNode.Attributes["inc_angle"];

                // EncodeUnit writes the text "NaN" for non-clock measurements. The default
                // NumberFormatInfo uses "NaN" as its NaN symbol, so parsing that text gives
                // double.NaN back and the value round-trips.
                if (angle != null) { unit.inc_angle = double.Parse(angle.Value, format); }
                else { unit.inc_angle = double.NaN; }

                unit.vertical = double.Parse(unitNode.Attributes["y"].Value, format);
                
                // this one is unique for TRIM measurements
                XmlAttribute horizontal = unitNode.Attributes["x"];
                
                // EncodeUnit writes x in every case, so this default appears only for files
                // without that attribute.
                if (horizontal != null)
                    unit.horizontal = double.Parse(horizontal.Value, format);
                else
                    unit.horizontal = 1000000;

                unit.batteryLevel = double.Parse(unitNode.Attributes["battery_level"].Value, format);
                unit.boxTemperature = double.Parse(unitNode.Attributes["box_temperature"].Value, format);
                unit.boxBatteryLevel = double.Parse(unitNode.Attributes["box_battery_level"].Value, format);
                unit.temperature = double.Parse(unitNode.Attributes["detector_temperature"].Value, format);

                // Any type other than "M" or "S" falls through both branches and is ignored.
                if (unitType == "M" && pair.MUnit == null)
                {
                    pair.MUnit = unit;
                }
                else if (unitType == "S" && pair.SUnit == null)
                {
                    pair.SUnit = unit;
                }
            }
            return pair;
        }
        #endregion

        /// <summary>
        /// Overwrites the file and uses a UTF8Encoding without a byte order mark. FilePath is
        /// updated before writing starts, so it holds the new path even if writing then fails.
        /// </summary>
        public void SaveAsXML(string fileTag, string filePath, string fileMeasurementName)
        {
            FilePath = filePath;

            using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding()))
            {
                SaveAsXML(sw, fileTag, fileMeasurementName);
            }
        }

        /// <summary>
        /// Same as the overload above, but AppId is replaced before encoding, so the saved document
        /// is built with the given application id.
        /// </summary>
        public void SaveAsXML(string fileTag, string filePath, string fileMeasurementName,Measurements.Common.DCF_ApplicationID applicationID)
        {
            FilePath = filePath;
            AppId = applicationID;

            using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding()))
            {
                SaveAsXML(sw, fileTag, fileMeasurementName);
            }
        }

        /// <summary>
        /// Changes this object's TimeString, Time (set to the current time) and MeasurementName
        /// before encoding, so these values end up both in the saved header and in the instance.
        /// Validation runs against the embedded schema just before the document is written to w.
        /// </summary>
        public void SaveAsXML(TextWriter w, string fileTag, string fileMeasurementName)
        {
            NumberFormatInfo format = new NumberFormatInfo();
            format.NumberDecimalSeparator = ".";
            TimeString = fileTag;
            Time = DateTime.Now;
            this.MeasurementName = fileMeasurementName;
            XmlDocument doc = new XmlDocument();

            AddSchema(doc);

            // define the root element and it's namespace.
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(dec);
            // The root uses the prefix mt in XmlSchemaURI, which is the namespace LoadFromXML
            // checks. Its children are created without a namespace.
            XmlElement root = doc.CreateElement("mt", "measurements", XmlSchemaURI);

            // append the measurement header information.
            XmlElement header = EncodeHeader(doc);
            root.AppendChild(header);

            // create an element to store the advanced data in.
            XmlElement trainData = doc.CreateElement("train_data");
            root.AppendChild(trainData);

            if (Train.CustomReferenceLinesEnabled)
            {
                XmlElement tmpEl = doc.CreateElement("CustomReferenceLines");

                XmlElement verticalP1 = EncodePointD(doc, "VerticalP1", Train.CustomVerticalReferenceLineP1, format);
                XmlElement verticalP2 = EncodePointD(doc, "VerticalP2", Train.CustomVerticalReferenceLineP2, format);
                XmlElement horizontalP1 = EncodePointD(doc, "HorizontalP1", Train.CustomHorizontalReferenceLineP1, format);
                XmlElement horizontalP2 = EncodePointD(doc, "HorizontalP2", Train.CustomHorizontalReferenceLineP2, format);
                tmpEl.AppendChild(verticalP1);
                tmpEl.AppendChild(verticalP2);
                tmpEl.AppendChild(horizontalP1);
                tmpEl.AppendChild(horizontalP2);

                trainData.AppendChild(tmpEl);
            }

            // Machines and couplings are interleaved, and there is one coupling fewer than
            // machines. For three machines the order is machine 0, coupling 0, machine 1, coupling
            // 1, machine 2.
            for (int i = 0; i < Train.Count; i++)
            {
                XmlElement machineNode = EncodeMachine(doc, Train, i, format);
                trainData.AppendChild(machineNode);

                if (i < Train.Count - 1)
                {
                    machineNode = EncodeCoupling(doc, Train, i, format);
                    trainData.AppendChild(machineNode);
                }
            }

            // The root must be attached before AppendResultTag, which appends to DocumentElement.
            doc.AppendChild(root);

            AppendResultTag(doc, format);

            ValidatorCallback vc = new ValidatorCallback();
            doc.Validate(vc.ValidationCallBack);

            doc.Save(w);
        }

        /// <summary>
        /// Builds a calculation object from the train and writes the vertical and horizontal offset
        /// and angle of its first coupling. This needs at least one coupling, that is, at least two
        /// machines.
        /// </summary>
        private void AppendResultTag(XmlDocument d, IFormatProvider format)
        {
            IOffsetAngle c1 = Train.PopulateCalcObject(false).Couplings[0].CouplingOffsetAngle;

            XmlElement result = d.CreateElement("coaxiality_result");
            XmlElement vertical = d.CreateElement("vertical");
            vertical.Attributes.Append(d.CreateAttribute("offset")).Value = c1.VerticalOffset.ToString(format);
            vertical.Attributes.Append(d.CreateAttribute("angle")).Value = c1.VerticalAngle.ToString(format);

            XmlElement horizontal = d.CreateElement("horizontal");
            horizontal.Attributes.Append(d.CreateAttribute("offset")).Value = c1.HorizontalOffset.ToString(format);
            horizontal.Attributes.Append(d.CreateAttribute("angle")).Value = c1.HorizontalAngle.ToString(format);

            d.DocumentElement.AppendChild(result);
            result.AppendChild(vertical);
            result.AppendChild(horizontal);
        }

        /// <summary>
        /// Reads the schema text from the machine_train resource, registers it under XmlSchemaURI
        /// and compiles the set. Both LoadFromXML and SaveAsXML call this before Validate.
        /// </summary>
        private void AddSchema(XmlDocument d)
        {
            TextReader textReader = new StringReader(Properties.Resources.machine_train);
            d.Schemas.Add(XmlSchemaURI, XmlReader.Create(textReader));
            d.Schemas.Compile();
        }

        /// <summary>
        /// Writes the point as an element with X and Y attributes, formatted with the given
        /// provider. DecodePointD reads it back.
        /// </summary>
        private XmlElement EncodePointD(XmlDocument doc, string name, PointD point, IFormatProvider format)
        {
            XmlElement element = doc.CreateElement(name);

            XmlAttribute xAttr = doc.CreateAttribute("X");
            xAttr.Value = point.X.ToString(format);
            
            XmlAttribute yAttr = doc.CreateAttribute("Y");
            yAttr.Value = point.Y.ToString(format);
            
            element.Attributes.Append(xAttr);
            element.Attributes.Append(yAttr);
            return element;
        }

        /// <summary>
        /// Parses with the invariant culture rather than the "." format used elsewhere, and both
        /// accept "."-decimal text. A missing element or attribute throws a NullReferenceException.
        /// </summary>
        private PointD DecodePointD(XmlNode pointNode)
        {
            PointD p;

            XmlAttribute xAttr = pointNode.Attributes["X"];
            p.X = double.Parse(xAttr.Value, CultureInfo.InvariantCulture);

            XmlAttribute yAttr = pointNode.Attributes["Y"];
            p.Y = double.Parse(yAttr.Value, CultureInfo.InvariantCulture);

            return p;
        }

        /// <summary>
        /// Writes coupling i from data stored on machine i. The order is type (always "0"),
        /// tolerance, compensations, dimensions, measurements and live. LoadCoupling looks these up
        /// by name, so their order is not what matters when reading back.
        /// </summary>
        private XmlElement EncodeCoupling(XmlDocument doc, MachineTrain Train, int i, IFormatProvider format)
        {
            XmlElement element = doc.CreateElement("coupling");

            // add to _Type_ field
            XmlElement type = doc.CreateElement("type");
            type.AppendChild(doc.CreateTextNode("0"));
            element.AppendChild(type);

            // tolerance
            {
                double? tolerance_offset = Train.GetToleranceOffset(i);
                double? tolerance_angle = Train.GetToleranceAngle(i);
                string tolerance_name = Train.GetToleranceName(i);

                // The tolerance element is written only when there is an offset or an angle, so a
                // name without either is not saved.
                if (tolerance_offset.HasValue || tolerance_angle.HasValue)
                {
                    XmlNode tolerance = element.AppendChild(doc.CreateElement("tolerance"));

                    if (tolerance_offset.HasValue)
                        tolerance.Attributes.Append(doc.CreateAttribute("offset")).Value = tolerance_offset.Value.ToString(format);
                    if (tolerance_angle.HasValue)
                        tolerance.Attributes.Append(doc.CreateAttribute("angle")).Value = tolerance_angle.Value.ToString(format);
                    if (tolerance_name != string.Empty)
                        tolerance.Attributes.Append(doc.CreateAttribute("name")).Value = tolerance_name;

                }
            }

            // kompensationer
            foreach (KeyValuePair<KindOFCompensation, ThermalCompensation> p in Train[i].Compensation)
            {
                XmlNode compensation = element.AppendChild(doc.CreateElement("compensation"));

                // Splits the enum name after its first character. For example, Svertical gives
                // direction "vertical" and side "s", which LoadCoupling joins back into
                // "svertical".
                string dir = p.Key.ToString().Substring(1);
                string side = p.Key.ToString().Substring(0, 1).ToLower();

                compensation.Attributes.Append(doc.CreateAttribute("direction")).Value = dir;
                compensation.Attributes.Append(doc.CreateAttribute("side")).Value = side;
                compensation.Attributes.Append(doc.CreateAttribute("angle")).Value = p.Value.Angle.ToString(format);
                compensation.Attributes.Append(doc.CreateAttribute("offset")).Value = p.Value.Offset.ToString(format);
            }


            XmlNode dimensions = element.AppendChild(doc.CreateElement("dimensions"));
            // The dimensions element is always written, even with no attributes, because
            // LoadCoupling requires it to exist.
            if (Train[i].HaveFS)
                dimensions.Attributes.Append(doc.CreateAttribute("fs")).Value = Train[i].FS.ToString(format);
            if (Train[i].HaveSC)
                dimensions.Attributes.Append(doc.CreateAttribute("sc")).Value = Train[i].SC.ToString(format);

            if (Train[i].HaveSM)
                dimensions.Attributes.Append(doc.CreateAttribute("sm")).Value = Train[i].SM.ToString(format);
            if (Train[i].HaveDiameter)
                dimensions.Attributes.Append(doc.CreateAttribute("d")).Value = Train[i].Diameter.ToString(format);

            Machine m = Train[i];
            foreach (CouplingMeasurement cm in m.measurements)
            {
                XmlElement measurement = doc.CreateElement("measurement");
                measurement.Attributes.Append(doc.CreateAttribute("id")).Value = cm.Id.ToString();
                measurement.Attributes.Append(doc.CreateAttribute("comp")).Value = cm.Adjustment.ToString();
                measurement.Attributes.Append(doc.CreateAttribute("method")).Value = cm.Method.ToString();
                // Set before this measurement's pairs are encoded, so that EncodeUnit sees the
                // method of the measurement it belongs to.
                method = cm.Method;
                if (!string.IsNullOrEmpty(cm.Note))
                {
                    measurement.Attributes.Append(doc.CreateAttribute("note")).Value = cm.Note;
                }

                foreach (UnitPair up in cm.Pairs)
                {
                    XmlElement data = EncodeData(doc, format, up);

                    measurement.AppendChild(data);
                }
                element.AppendChild(measurement);
            }

            // The manual position is nullable, and live is written only when it has a value. Its
            // six numeric attributes are always written together, which matches what LoadCoupling
            // requires.
            if (m.ManualPosition != null) 
            {
                ShaftAlignmentPosition ml = m.ManualPosition.Value;
                XmlElement manual = doc.CreateElement("live");
                element.AppendChild(manual);

                manual.Attributes.Append(doc.CreateAttribute("MovableDr")).Value = ml.MovableDr.ToString(format);
                manual.Attributes.Append(doc.CreateAttribute("MovableX")).Value = ml.MovableX.ToString(format);
                manual.Attributes.Append(doc.CreateAttribute("MovableY")).Value = ml.MovableY.ToString(format);
                manual.Attributes.Append(doc.CreateAttribute("StationaryDr")).Value = ml.StationaryDr.ToString(format);
                manual.Attributes.Append(doc.CreateAttribute("StationaryX")).Value = ml.StationaryX.ToString(format);
                manual.Attributes.Append(doc.CreateAttribute("StationaryY")).Value = ml.StationaryY.ToString(format);
                if (!string.IsNullOrEmpty(ml.Note))
                {
                    manual.Attributes.Append(doc.CreateAttribute("note")).Value = ml.Note;
                }
            }

            return element;
        }

        /// <summary>
        /// Writes the master unit before the slave unit, tagged "M" and "S", which are the types
        /// LoadData uses to fill the pair back in.
        /// </summary>
        private XmlElement EncodeData(XmlDocument doc, IFormatProvider format, UnitPair up)
        {
            XmlElement data = doc.CreateElement("data");

            // add the time attribute to the data element

            data.Attributes.Append(doc.CreateAttribute("time")).Value = up.Time;

            // add the master unit
            data.AppendChild(EncodeUnit(doc, up.MUnit, "M", format));

            // add the slave unit
            data.AppendChild(EncodeUnit(doc, up.SUnit, "S", format));

            return data;
        }

        /// <summary>
        /// Writes every attribute that LoadData requires. inc_angle is always present: it holds the
        /// value only when the current method's name is "clock" and the value is not NaN, otherwise
        /// it holds "NaN".
        /// </summary>
        private XmlNode EncodeUnit(XmlDocument doc, DetectorValue detectorValue, string type, IFormatProvider format)
        {
            XmlElement unit = doc.CreateElement("unit");
            unit.Attributes.Append(doc.CreateAttribute("type")).Value = type;
            unit.Attributes.Append(doc.CreateAttribute("internal_type")).Value = ((int)detectorValue.detectorType).ToString(format);
            unit.Attributes.Append(doc.CreateAttribute("serial")).Value = detectorValue.serialNumber.ToString(format);
            unit.Attributes.Append(doc.CreateAttribute("detector_software_version")).Value = detectorValue.detectorSoftwareVersion;
            unit.Attributes.Append(doc.CreateAttribute("angle")).Value = detectorValue.angle.ToString(format);

            // this one is unique for CLOCK measurements
            if (method.ToString().Equals("clock") && !double.IsNaN(detectorValue.inc_angle))
                unit.Attributes.Append(doc.CreateAttribute("inc_angle")).Value = detectorValue.inc_angle.ToString(format);
            else
                unit.Attributes.Append(doc.CreateAttribute("inc_angle")).Value = "NaN";

            unit.Attributes.Append(doc.CreateAttribute("y")).Value = detectorValue.vertical.ToString(format);

            // this one is unique for TRIM measurements
            unit.Attributes.Append(doc.CreateAttribute("x")).Value = detectorValue.horizontal.ToString(format);

            // F2 rounds to two decimals, so a battery level of 3.14159 is stored as "3.14" and
            // does not round-trip exactly.
            unit.Attributes.Append(doc.CreateAttribute("battery_level")).Value = detectorValue.batteryLevel.ToString("F2", format);
            unit.Attributes.Append(doc.CreateAttribute("box_temperature")).Value = detectorValue.boxTemperature.ToString("F2", format);
            unit.Attributes.Append(doc.CreateAttribute("box_battery_level")).Value = detectorValue.boxBatteryLevel.ToString("F2", format);
            unit.Attributes.Append(doc.CreateAttribute("detector_temperature")).Value = detectorValue.temperature.ToString("F2", format);
            return unit;
        }

        /// <summary>
        /// Writes one foot element per result, indexed from 0 in list order. Peak-to-peak uses five
        /// decimals and min/max use six, so for example a min of 0.0123456789 is stored as
        /// "0.012346".
        /// </summary>
        private XmlElement EncodeSoftfootResults(XmlDocument doc, SoftfootResultModel softfootResult, IFormatProvider format)
        {
            XmlElement result_node = doc.CreateElement("softfoot_result");
            
            int indexCount = 0;
            foreach(SoftfootFootResult feetResult in softfootResult.Feet)
            {
                XmlElement footResult = doc.CreateElement("foot");
                result_node.AppendChild(footResult);
                footResult.Attributes.Append(doc.CreateAttribute("index")).Value = indexCount.ToString(format);
                footResult.Attributes.Append(doc.CreateAttribute("peak_to_peak")).Value = feetResult.PeakToPeak.ToString("F5",format);
                footResult.Attributes.Append(doc.CreateAttribute("min")).Value = feetResult.Min.ToString("F6", format);
                footResult.Attributes.Append(doc.CreateAttribute("max")).Value = feetResult.Max.ToString("F6", format);

                indexCount++;
            }
            return result_node;
        }

        /// <summary>
        /// Every child node is read as a foot result in document order. The index attribute is not
        /// read, so a foot's position in the list comes from its order in the file. All three
        /// attributes are required.
        /// </summary>
        private Measurements.Shaft.Train.SoftfootResultModel DecodeSoftFootResults(XmlNode node, IFormatProvider format)
        {
            Measurements.Shaft.Train.SoftfootResultModel FinalResult = new Measurements.Shaft.Train.SoftfootResultModel();

            foreach (XmlNode result in node.ChildNodes)
            {
                Measurements.Shaft.Train.SoftfootFootResult resultModel = new Measurements.Shaft.Train.SoftfootFootResult();
                resultModel.PeakToPeak = double.Parse(result.Attributes["peak_to_peak"].Value, format);
                resultModel.Min = double.Parse(result.Attributes["min"].Value, format);
                resultModel.Max = double.Parse(result.Attributes["max"].Value, format);

                FinalResult.Feet.Add(resultModel);
            }

            return FinalResult;
        }

        /// <summary>
        /// The type attribute and the type child element are different. The attribute marks the
        /// stationary machine, and any other value is ignored. The element's text is the machine
        /// type passed to AddMachine. The feet element is required, and its number of children sets
        /// the foot count.
        /// </summary>
        private void DecodeMachine(MachineTrain machineTrain, int index, XmlNode node, IFormatProvider format)
        {
            // get the machine index
            XmlAttribute attrType = node.Attributes["type"];
            if (null != attrType)
            {
                switch (attrType.Value)
                {
                    case "stationary":
                        machineTrain.sIndex = index;
                        break;
                    default:
                        break;
                }
            }

            int type = int.Parse(node["type"].FirstChild.Value);

            // get the proper number of feet.
            XmlNodeList feetList = node["feet"].ChildNodes;
            int feetCount = feetList.Count;

            // AddMachine must run before any machineTrain[index] access below, because it creates
            // the machine at that index.
            machineTrain.AddMachine(type, feetCount);

            // load softfoot data if there
            machineTrain[index].SoftfootIsDone = node["softfoot_is_done"] != null ? bool.Parse(node["softfoot_is_done"].FirstChild.Value) : false;

            if (node["softfoot_result"] != null)
            {
                machineTrain[index].SoftfootResults = DecodeSoftFootResults(node["softfoot_result"], format);
            }

            XmlNode nameNode = node["name"];
            if (nameNode != null && nameNode.FirstChild != null)
            {
                machineTrain[index].GivenName = nameNode.FirstChild.Value;
            }

            // for all the feet, get the proper feet info
            for (int j = 0; j < feetCount; j++)
            {
                XmlNode foot = feetList[j];
                XmlAttribute dist = foot.Attributes["distance"];

                if (null != dist)
                {
                    double dis = double.Parse(dist.Value, format);
                    machineTrain.SetFeetDeltaDistance(index, j, dis);
                }

                FootConstraint fc = new FootConstraint();

                // now go thru the constraints (if any) and set accordingly
                foreach (XmlNode constraint in foot.ChildNodes)
                {
                    XmlAttribute limit = constraint.Attributes["limit"];
                    XmlAttribute orientation = constraint.Attributes["orientation"];

                    double l = double.Parse(limit.Value, format);
                    switch (orientation.Value)
                    {
                        case "both":
                            fc.hLimit = fc.vLimit = l;
                            break;
                        case "vertical":
                            fc.vLimit = l;
                            break;
                        case "horizontal":
                            fc.hLimit = l;
                            break;
                        default:
                            break;
                    }
                }

                // An entry keyed by the foot index is added only when at least one limit was set,
                // so feet without constraints get no entry.
                if (fc.hLimit.HasValue || fc.vLimit.HasValue)
                {
                    machineTrain[index].FootConstraints.Add(j, fc);
                }
            }
        }

        /// <summary>
        /// The type attribute is written only when _appId is not the machine-train id. Children are
        /// written in this order: softfoot_is_done, softfoot_result (only when softfoot is done),
        /// name (only when non-empty), type and feet.
        /// </summary>
        private XmlElement EncodeMachine(XmlDocument doc, MachineTrain Train, int i, IFormatProvider format)
        {
            XmlElement machine = doc.CreateElement("machine");

            if (_appId != Measurements.Common.DCF_ApplicationID.AppId_ShaftMachineTrain)
            {
                machine.Attributes.Append(doc.CreateAttribute("type")).Value = (Train.sIndex == i) ? "stationary" : "movable";
            }

            // softfoot done
            {
                XmlElement step = doc.CreateElement("softfoot_is_done");
                step.AppendChild(doc.CreateTextNode(Train[i].SoftfootIsDone.ToString().ToLower()));
                machine.AppendChild(step);
            }

            // Softfoot
            if (Train[i].SoftfootIsDone == true)
            {
                machine.AppendChild(EncodeSoftfootResults(doc, Train[i].SoftfootResults, format));
            }

            if (Train[i].GivenName != null && Train[i].GivenName.Length > 0)
            {
                XmlElement ename = doc.CreateElement("name");
                ename.AppendChild(doc.CreateTextNode(Train[i].GivenName));
                machine.AppendChild(ename);
            }

            // machine type
            {
                XmlElement type = doc.CreateElement("type");
                type.AppendChild(doc.CreateTextNode(Train[i]._machineindex.ToString()));
                machine.AppendChild(type);
            }

            // feet
            {
                XmlElement feet = doc.CreateElement("feet");
                machine.AppendChild(feet);

                // Each foot gets its distance only when one is set. Vertical constraints are
                // written before horizontal ones, so a foot loaded with a "both" constraint is
                // saved back as two separate constraints with the same limit.
                for (int j = 0; j < Train[i].TotalFeetpair; j++)
                {
                    XmlElement foot = doc.CreateElement("foot");

                    if (Train[i].HaveFeetValue(j))
                        foot.Attributes.Append(doc.CreateAttribute("distance")).Value = Train[i].Feet(j).ToString(format);

                    // constraints
                    {
                        FootConstraint fc = Train.GetFootContraint(i, j);

                        if (fc.vLimit.HasValue)
                        {
                            XmlElement constraint = doc.CreateElement("constraint");
                            constraint.Attributes.Append(doc.CreateAttribute("orientation")).Value = "vertical";
                            constraint.Attributes.Append(doc.CreateAttribute("limit")).Value = fc.vLimit.Value.ToString(format);
                            foot.AppendChild(constraint);
                        }

                        if (fc.hLimit.HasValue)
                        {
                            XmlElement constraint = doc.CreateElement("constraint");
                            constraint.Attributes.Append(doc.CreateAttribute("orientation")).Value = "horizontal";
                            constraint.Attributes.Append(doc.CreateAttribute("limit")).Value = fc.hLimit.Value.ToString(format);
                            foot.AppendChild(constraint);
                        }
                    }
                    feet.AppendChild(foot);
                }
            }

            return machine;
        }
        #region Measurement
        protected XmlElement EncodeHeader(XmlDocument doc)
        {
            return MeasurementXml.EncodeHeader(doc, this);
        }
        #endregion

        /// <summary>
        /// Virtual so that a subclass created by the factory can replace the fixture offset.
        /// LoadData calls it once for each unit.
        /// </summary>
        protected virtual double PSDFixureOffset(Measurements.Common.DetectorTypes type)
        {
            return Measurements.Common.Detectors.PsdFixtureOffset(type);
        }

        /// <summary>
        /// Converts each serial from Train.DetectorSerials to text, keeping their order. A new list
        /// is built on every read.
        /// </summary>
        public override List<string> DetectorSerial
        {
            get
            {
                var t = Train.DetectorSerials;
                var ret = new List<string>(t.Count);
                foreach (var v in t)
                {
                    ret.Add(v.ToString());
                }
                return ret;
            }
        }
    }
}
