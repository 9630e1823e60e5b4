/*
 * Reads a flange flatness measurement from XML into a FlangeFlatness object in two passes over the
 * same stream. The first pass walks nested elements with one reader method per level: header and
 * flange data fill a FlangeConfig, each unit becomes a TempFlangePoint buffered in points,
 * sections fill sectFlatness, and the view element stores raw reference and taper strings. The
 * stream is then rewound so MeasurementXml can read the general measurement data onto the new
 * object. After that, the buffered points are applied to the circles and the best-fit and taper
 * settings are parsed. Parser state lives in instance fields shared by the loader methods, and
 * only points and sectionPoints are cleared per load, so the other fields keep values from an
 * earlier load on the same instance.
 */
namespace Measurements.Utilities.Xml
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Measurements.FlangeFlatness;
    using Measurements.Flatness;
    using System.Linq;

    public class FlangeFlatnessXml : XmlUtils
    {
        /// <summary>
        /// Read from the box_serial element and assigned to the result after the MeasurementXml
        /// copy, so this value is the one left on the result.
        /// </summary>
        private string BoxSerial = "";
        /// <summary>
        /// Timestamp stamped on every unit's record. Each data element with attributes replaces it,
        /// so a unit takes the time of the latest such data element before it, or this instance's
        /// construction time if there was none.
        /// </summary>
        DateTime currTime = DateTime.Now;
        /// <summary>
        /// Units from the main measurement, kept until the FlangeFlatness exists. The circles they
        /// are written to are created from a config that is only complete once the first pass ends.
        /// </summary>
        List<TempFlangePoint> points = new List<TempFlangePoint>();
        /// <summary>
        /// Units of the section currently being read. They are cleared when each section element
        /// starts.
        /// </summary>
        List<TempFlangePoint> sectionPoints = new List<TempFlangePoint>();
        /// <summary>
        /// Zero means no version was parsed. A parsed value below 8 triggers the start-angle shift
        /// in LoadFlangeData.
        /// </summary>
        private double SoftwareVersion = 0;
        /// <summary>
        /// Created only when number_of_sections is 2 or more, then filled by LoadSections and
        /// copied onto the result.
        /// </summary>
        private SectionedFlangeFlatness sectFlatness;

        /// <summary>
        /// Raw text of view/reference, parsed only after the FlangeFlatness is built, because
        /// applying it needs the circles.
        /// </summary>
        private string reference;
        /// <summary>
        /// Raw text of view/taper, expected as two comma-separated circle numbers.
        /// </summary>
        private string taper;

        /// <summary>
        /// Encodes the text as UTF-8 before XML parsing.
        /// </summary>
        public FlangeFlatness LoadFromString(string str)
        {
            // A MemoryStream is seekable, which LoadFromStream needs because it sets Position back
            // to zero twice.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// Opens with FileShare.Read so other readers can keep the file open. Open or parse
        /// exceptions propagate to the caller, and FilePath is set only after a successful parse.
        /// </summary>
        public FlangeFlatness Load(string filename)
        {
            FlangeFlatness flat;
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                flat = LoadFromStream(stream);
                flat.FilePath = filename;
            }

            return flat;
        }

        /// <summary>
        /// Returns the sectioned data from the most recent load that declared two or more sections.
        /// Because sectFlatness is not reset per load, a later load without sections still returns
        /// the earlier object; with no sectioned load at all, this throws.
        /// </summary>
        public SectionedFlangeFlatness GetSectionedFlangeFlatness()
        {
            if (sectFlatness != null)
                return sectFlatness;

            throw new Exception("No section data contained in this measurement!");
        }

        /// <summary>
        /// Builds the result in order: parse the config and buffer the points, construct the
        /// object, copy the general measurement data, apply the points and sections, then apply the
        /// best-fit reference and the taper. Each later step depends on the object built by the
        /// earlier ones.
        /// </summary>
        public FlangeFlatness LoadFromStream(Stream stream)
        {
            FlangeConfig flangeConfig = new FlangeConfig();
            FlangeFlatness flatness = null;

            // The stream must be seekable, since it is rewound here and again before the
            // MeasurementXml pass.
            stream.Position = 0;
            XmlTextReader textReader = new XmlTextReader(stream);
            // With no resolver, DTDs and external entities referenced by the document are not
            // fetched.
            textReader.XmlResolver = null;

            // Without this, points from a previous load on the same instance would be applied
            // again.
            points.Clear();
            sectionPoints.Clear();

            // Only the measurements element is dispatched here. Its subtree reader hands
            // everything nested below it to LoadMeasurements.
            while (textReader.Read())
            {
                if (textReader.NodeType == XmlNodeType.Element)
                {
                    switch (textReader.Name.Trim().ToLower())
                    {
                        case "measurements":
                            LoadMeasurements(textReader.ReadSubtree(), ref flangeConfig);
                            break;
                    }
                }
            }
            flatness = new FlangeFlatness(flangeConfig);
            // Rewinds the stream so MeasurementXml reads the same document from the start.
            stream.Position = 0;
            MeasurementXml.LoadFromStream(stream).CopyTo(flatness);
            flatness.BoxSerial = this.BoxSerial;

            // point_number is 1-based: a unit with point_number 3 on circle "B" writes
            // PointsRaw[2] of the circle GetCircle returns for "B".
            foreach (TempFlangePoint point in points)
            {
                point.Record.IsInterpolated = point.IsInterpolated;
                flatness.GetCircle(point.Circle).PointsRaw[point.Index - 1].IsInterpolated = point.IsInterpolated;
                // Units that are neither measured nor interpolated keep only their flags. Their
                // record, temperature and detector serial are not carried into the result.
                if (point.IsMeasured || point.IsInterpolated)
                {
                    flatness.GetCircle(point.Circle).PointsRaw[point.Index - 1].Record = point.Record;
                    flatness.AddTemperature(ReadDoubleNullable(point.Record.DetectorTemperature));
                    flatness.AddDetectorSerial(point.Record.DetectorSerialNumber);
                }
                // Set after the record, since the reference plane takes the point's value when it
                // becomes a reference.
                flatness.GetCircle(point.Circle).PointsRaw[point.Index - 1].IsReference = point.IsReference;
            }

            // Uses the same threshold as the one that creates sectFlatness in LoadFlangeData, so
            // below two sections a null or stale sectFlatness is never read here.
            if (flangeConfig.NumberOfSections >= 2)
            {
                flatness.Sections = this.sectFlatness.Sections;
            }


            // Only the two-field form "mode,circle" is applied. One- and three-field values, and
            // any other count, are left without effect. For example, "1,2" casts 1 to BestFitMode
            // and sets BestFitCircle to 2.
            if (reference != null && reference.Length > 0)
            {
                string[] saRef = reference.Split(',');
                switch (saRef.Length)
                {
                    case 1:
                        break;
                    case 3:
                        break;
                    case 2:
                        try
                        {
                            BestFitMode mode = (BestFitMode)int.Parse(saRef[0]);
                            flatness.BestFitCircle = int.Parse(saRef[1]);
                            // A circle number equal to CircleCount applies the best fit to the
                            // whole flatness. Any other value picks that entry of CirclesRaw and
                            // fits only its raw points.
                            if (flatness.BestFitCircle == flangeConfig.CircleCount)
                                flatness.SetBestFit(mode);
                            else
                            {
                                IList<FlangePoint> bestFitPoints = flatness.CirclesRaw[flatness.BestFitCircle].PointsRaw;
                                flatness.ReferenceHandler.SetBestFit(bestFitPoints.ToArray(), mode);
                            }

                        }
                        catch { flatness.BestFitCircle = flangeConfig.CircleCount; }
                        // Any parse or indexing failure above falls back to a BestFitCircle equal
                        // to CircleCount.
                        break;
                }
            }


            // The shortest usable value, such as "0,2", has three characters. A value without a
            // comma fails on saRef[1], and the catch then leaves both taper circles unchanged.
            if (taper != null && taper.Length > 2)
            {
                string[] saRef = taper.Split(',');
                try
                {
                    int t1 = int.Parse(saRef[0]);
                    int t2 = int.Parse(saRef[1]);
                    flatness.FirstTaperCircle = t1;
                    flatness.SecondTaperCircle = t2;
                }
                catch { }
            }

            return flatness;
        }

        /// <summary>
        /// Takes a serial number and returns true if the number is valid. i.e it contains numbers
        /// </summary>
        private bool IsValidSerialNumber(string serial)
        {
            // Any digit anywhere counts, so "X12" passes and "---" fails. The serial must already
            // have been read when this runs.
            Regex r = new Regex(@"(\d+)", RegexOptions.IgnoreCase);
            return r.Match(serial).Success;
        }

        /// <summary>
        /// Parses with the file culture (a dot as decimal separator); on failure returns false
        /// with NaN.
        /// </summary>
        private bool TryParseDouble(string source, out double result)
        {
            try
            {
                result = double.Parse(source, culture);
            }
            catch
            {
                result = double.NaN;
                return false;
            }
            return true;
        }

        #region Loaders

        /// <summary>
        /// Element order matters here. The header must come before measurement, because units read
        /// IsPartialFlange from the config. It must also come before sections, because LoadSections
        /// uses the sectFlatness created while the header is read.
        /// </summary>
        private void LoadMeasurements(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        case "header":

                            LoadHeader(myXmlReader.ReadSubtree(), ref myConfig);

                            break;

                        case "measurement":

                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myConfig);

                            break;

                        case "view":

                            LoadView(myXmlReader.ReadSubtree());

                            break;


                        case "sections":

                            LoadSections(myXmlReader.ReadSubtree(), ref myConfig);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the strings unparsed, because applying them needs the FlangeFlatness that exists
        /// only after this pass.
        /// </summary>
        private void LoadView(XmlReader myXmlReader)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        case "reference":

                            this.reference = ReadString(myXmlReader);
                            break;

                        case "taper":
                            this.taper = ReadString(myXmlReader);
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// software_version has to precede flange_data in the header, or the start-angle shift in
        /// LoadFlangeData sees SoftwareVersion as 0 and is skipped.
        /// </summary>
        private void LoadHeader(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "software_version":
                            string tmpVersion = ReadString(myXmlReader);
                            // For "Version 7.5", groups 3, 4 and 5 are "7", "." and "5", which
                            // gives "7.5" and then 7.5. With no match all groups are empty, the
                            // parse of "" fails, and SoftwareVersion keeps its previous value.
                            Regex r = new Regex(@"(version)(\s+)(\d+)(.)(\d+)", RegexOptions.IgnoreCase);
                            Match m = r.Match(tmpVersion);
                            string groupFormat = "{0}{1}{2}";
                            string versionString = string.Format(groupFormat, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value);
                            double tempD = 0;
                            if (TryParseDouble(versionString, out tempD))
                                SoftwareVersion = tempD;
                            break;

                        case "flange_data":
                            LoadFlangeData(myXmlReader.ReadSubtree(), ref myConfig);
                            break;
                    }
                }
            }
        }

        private void LoadFlangeData(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            bool? tmpbool;
            int? tmpInt;
            double? tmpDouble;
            // Only gates how many diameter entries are accepted. The config's circles come from
            // the AddCircle calls, not from this count.
            int circleCount = 0;

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        case "number_of_sections":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                            {
                                myConfig.NumberOfSections = tmpInt.Value;
                                if (myConfig.NumberOfSections >= 2)
                                    sectFlatness = new SectionedFlangeFlatness(myConfig);
                            }
                            break;

                        case "part_of_flange":
                            // An element that is present but unparsable counts as a full flange.
                            // If the element is absent, the config default is kept.
                            myConfig.IsPartialFlange = false;

                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                myConfig.IsPartialFlange = tmpbool.Value;
                            break;

                        case "overlap_number":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                                myConfig.OverlapNumber = tmpInt.Value;
                            break;

                        case "points_per_circle":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                                myConfig.PointsPerCircle = tmpInt.Value;
                            break;

                        case "number_of_circles":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                                circleCount = tmpInt.Value;

                            break;

                        case "box_serial":
                            BoxSerial = ReadString(myXmlReader);

                            break;

                        case "anti_clockwise":

                            // The stored flag is the inverse of the file's: "true" gives
                            // MeasureClockWise false. An element that is present but unparsable
                            // also yields false.
                            myConfig.MeasureClockWise = false;
                            tmpbool = ReadBoolNullable(myXmlReader);

                            if (tmpbool.HasValue)
                                myConfig.MeasureClockWise = !tmpbool.Value;

                            break;

                        case "start_angle":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                            {
                                double tmpStartAngle = tmpDouble.Value;
                                // Applies only to a known version below 8, which adds 180 degrees
                                // and wraps into 0 to 360. For example, 270 becomes 450 and then
                                // 90. An unparsed version (0) leaves the angle as read.
                                if (SoftwareVersion != 0 && SoftwareVersion < 8)
                                {
                                    tmpStartAngle += 180;
                                    if (tmpStartAngle >= 360) tmpStartAngle -= 360;
                                }
                                myConfig.StartAngle = tmpStartAngle;
                            }

                            break;

                        // number_of_circles must precede the diameters. With a count of 2,
                        // diameter-a and diameter-b are added and c through e are ignored. Circles
                        // are added in the order the diameter elements appear.
                        case "diameter-a":
                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue && circleCount > 0)
                                myConfig.AddCircle(tmpDouble.Value);

                            break;

                        case "diameter-b":
                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue && circleCount > 1)
                                myConfig.AddCircle(tmpDouble.Value);

                            break;

                        case "diameter-c":
                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue && circleCount > 2)
                                myConfig.AddCircle(tmpDouble.Value);

                            break;

                        case "diameter-d":
                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue && circleCount > 3)
                                myConfig.AddCircle(tmpDouble.Value);

                            break;

                        case "diameter-e":
                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue && circleCount > 4)
                                myConfig.AddCircle(tmpDouble.Value);

                            break;

                        case "tolerance_definition":

                            LoadTolerance(myXmlReader.ReadSubtree(), ref myConfig);

                            break;

                        case "order":

                            LoadOrder(myXmlReader.ReadSubtree(), ref myConfig);
                            break;
                    }
                }
            }



        }

        private void LoadMeasurement(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "data":

                            // Updates currTime before this data element's units are read, so they
                            // get its timestamp.
                            if (myXmlReader.HasAttributes)
                                currTime = ReadDateTimeAttribute(myXmlReader);


                            LoadData(myXmlReader.ReadSubtree(), ref myConfig);

                            break;
                    }
                }
            }
        }

        private void LoadData(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            LoadUnit(myXmlReader.ReadSubtree(), ref myConfig);
                            break;
                    }
                }
            }
        }

        private void LoadUnit(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            bool? tmpbool;
            int? tmpInt;
            double? tmpDouble;
            // One buffer per unit element. A missing point_number leaves Index at 0.
            TempFlangePoint point = new TempFlangePoint();
            point.Record.TimeStamp = this.currTime;

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "serial":

                            point.Record.DetectorSerialNumber = ReadString(myXmlReader);
                            break;

                        case "y":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                point.Record.ValueY = tmpDouble;
                            break;

                        case "point_number":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                                point.Index = tmpInt.Value;
                            break;

                        case "circle":

                            point.Circle = ReadString(myXmlReader);
                            break;

                        case "angle":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                point.Record.Angle = tmpDouble;
                            break;

                        case "ref":

                            point.IsReference = false;
                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                point.IsReference = tmpbool.Value;
                            break;

                        case "point_measuered":

                            point.IsMeasured = false;
                            tmpbool = ReadBoolNullable(myXmlReader);

                            if (tmpbool.HasValue)
                            {
                                // On a partial flange, a unit counts as measured only when the
                                // flag is true and its serial contains a digit. A serial of "---"
                                // marks it unmeasured. For this check, serial must come before
                                // point_measuered inside the unit.
                                if (myConfig.IsPartialFlange)
                                    point.IsMeasured = tmpbool.Value && IsValidSerialNumber(point.Record.DetectorSerialNumber);
                                else point.IsMeasured = tmpbool.Value;
                            }

                            break;

                        case "battery_level":

                            point.Record.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "box_temperature":
                            point.Record.BoxTemperature = ReadString(myXmlReader);
                            break;

                        case "box_battery_level":
                            point.Record.BoxBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "detector_temperature":
                            point.Record.DetectorTemperature = ReadString(myXmlReader);
                            break;

                        case "interpolated":

                            point.IsInterpolated = false;
                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                point.IsInterpolated = tmpbool.Value;
                            break;
                    }
                }
            }

            // Added even if fields are missing. Validity is decided only when the point is applied
            // in LoadFromStream.
            this.points.Add(point);

        }

        /// <summary>
        /// Missing or unparsable limits leave the config's existing tolerance values in place.
        /// </summary>
        private void LoadTolerance(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    double? tmpDouble;
                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        case "tapertolerancetype":
                            myConfig.ToleranceDefinition.TaperToleranceType = GetToleranceType(ReadString(myXmlReader));

                            break;

                        case "tolerancetype":

                            myConfig.ToleranceDefinition.ToleranceType = GetToleranceType(ReadString(myXmlReader));

                            break;
                        case "globalmaxlimit":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                myConfig.ToleranceDefinition.GlobalMaxLimit = tmpDouble.Value;
                            break;

                        case "globalminlimit":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                myConfig.ToleranceDefinition.GlobalMinLimit = tmpDouble.Value;
                            break;

                        case "tapermaxlimit":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                myConfig.ToleranceDefinition.TaperMaxLimit = tmpDouble.Value;
                            break;

                        case "taperminlimit":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                myConfig.ToleranceDefinition.TaperMinLimit = tmpDouble.Value;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Matches case-sensitively, and any other text, including "none" or "custom", maps to
        /// None.
        /// </summary>
        private FlangeFlatnessToleranceType GetToleranceType(string s)
        {
            switch (s)
            {
                case "None": return FlangeFlatnessToleranceType.None;
                case "Custom": return FlangeFlatnessToleranceType.Custom;
            }

            return FlangeFlatnessToleranceType.None;
        }

        /// <summary>
        /// The order element wraps a second, nested order element, which holds the value.
        /// </summary>
        private void LoadOrder(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "order":
                            myConfig.Order = GetOrderType(ReadString(myXmlReader));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive names only. Any unrecognised value falls back to ZigZagInnerFirst.
        /// </summary>
        private MeasurementOrder GetOrderType(string s)
        {
            switch (s)
            {
                case "ZigZagInnerFirst": return MeasurementOrder.ZigZagInnerFirst;
                case "ZigZagOuterFirst": return MeasurementOrder.ZigZagOuterFirst;
                case "CircularOuterFirst": return MeasurementOrder.CircularOuterFirst;
                case "CircularInnerFirst": return MeasurementOrder.CircularInnerFirst;
            }

            return MeasurementOrder.ZigZagInnerFirst;
        }
        #endregion

        #region Sections Loaders
        /// <summary>
        /// Sections are matched by position: the nth section element fills Sections[n]. This
        /// requires number_of_sections of at least 2 earlier in the header, otherwise sectFlatness
        /// is null.
        /// </summary>
        private void LoadSections(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            int counter = 0;
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "section":
                            LoadSectionMeasurement(myXmlReader.ReadSubtree(), ref myConfig, counter);
                            counter++;
                            break;
                    }
                }
            }
        }

        private void LoadSectionMeasurement(XmlReader myXmlReader, ref FlangeConfig myConfig, int counter)
        {
            FlangeSection section = sectFlatness.Sections[counter];
            // Cleared once per section, so the apply loop below sees every unit read so far in
            // this section.
            sectionPoints.Clear();
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "section_measurement":
                            LoadSectionData(myXmlReader.ReadSubtree(), ref myConfig, section);

                            foreach (TempFlangePoint point in sectionPoints)
                            {
                                // The circle letter becomes an index: "A" gives 0 and "C" gives 2.
                                // Only the first character is used, and point_number is passed to
                                // GetPoint unchanged.
                                int circleIndex = point.Circle[0] - 'A';
                                FlangePoint fp = section.GetPoint(circleIndex, point.Index);
                                point.Record.IsInterpolated = point.IsInterpolated;
                                // Unlike the main measurement, the record is assigned whatever the
                                // measured flag says.
                                fp.Record = point.Record;
                                fp.IsInterpolated = point.IsInterpolated;
                                fp.IsReference = point.IsReference;
                            }
                            break;
                    }
                }
            }
        }

        private void LoadSectionData(XmlReader myXmlReader, ref FlangeConfig myConfig, FlangeSection section)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "data":

                            // Shares currTime with the main measurement, so a section data element
                            // without attributes keeps the last time read anywhere before it.
                            if (myXmlReader.HasAttributes)
                                currTime = ReadDateTimeAttribute(myXmlReader);

                            LoadData_section(myXmlReader.ReadSubtree(), ref myConfig, section);

                            break;
                    }
                }
            }
        }

        private void LoadData_section(XmlReader myXmlReader, ref FlangeConfig myConfig, FlangeSection section)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            LoadUnit_section(myXmlReader.ReadSubtree(), ref myConfig);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors LoadUnit, but without the partial-flange serial check. The IsMeasured value it
        /// stores is not read when section points are applied.
        /// </summary>
        private void LoadUnit_section(XmlReader myXmlReader, ref FlangeConfig myConfig)
        {
            bool? tmpbool;
            int? tmpInt;
            double? tmpDouble;
            TempFlangePoint point = new TempFlangePoint();
            point.Record.TimeStamp = this.currTime;

            while (myXmlReader.Read())
            {

                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "serial":

                            point.Record.DetectorSerialNumber = ReadString(myXmlReader);
                            break;

                        case "y":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                point.Record.ValueY = tmpDouble;
                            break;

                        case "point_number":

                            tmpInt = ReadIntegerNullable(myXmlReader);
                            if (tmpInt.HasValue)
                                point.Index = tmpInt.Value;
                            break;

                        case "circle":

                            point.Circle = ReadString(myXmlReader);
                            break;

                        case "angle":

                            tmpDouble = ReadDoubleNullable(myXmlReader);
                            if (tmpDouble.HasValue)
                                point.Record.Angle = tmpDouble;
                            break;

                        case "ref":

                            point.IsReference = false;
                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                point.IsReference = tmpbool.Value;
                            break;

                        case "point_measuered":

                            point.IsMeasured = false;
                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                point.IsMeasured = tmpbool.Value;

                            break;

                        case "battery_level":

                            point.Record.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "box_temperature":
                            point.Record.BoxTemperature = ReadString(myXmlReader);
                            break;

                        case "box_battery_level":
                            point.Record.BoxBatteryLevel = ReadString(myXmlReader);
                            break;

                        case "detector_temperature":
                            point.Record.DetectorTemperature = ReadString(myXmlReader);
                            break;

                        case "interpolated":

                            point.IsInterpolated = false;
                            tmpbool = ReadBoolNullable(myXmlReader);
                            if (tmpbool.HasValue)
                                point.IsInterpolated = tmpbool.Value;

                            break;
                    }
                }
            }


            this.sectionPoints.Add(point);
        }
        #endregion

        /// <summary>
        /// Holds one unit's fields until the target object exists. Circle is kept raw: the main
        /// pass hands it to GetCircle, and the section pass uses its first letter.
        /// </summary>
        private class TempFlangePoint
        {
            public bool IsReference;
            public bool IsMeasured;
            public bool IsInterpolated;
            public int Index;
            public string Circle;
            public MeasurementRecord Record = new MeasurementRecord();
        }
    }
}
