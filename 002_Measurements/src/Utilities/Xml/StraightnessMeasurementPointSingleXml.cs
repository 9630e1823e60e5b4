/*
 * Converts a straightness-type measurement between XML and a
 * StraightnessMeasurementPointSingleAligment object, in both directions. Loading walks the XML
 * with nested subtree readers: the measurements element is split into header, settings and
 * measurement children, each point element becomes one point object, and each value element inside
 * it becomes one record. Settings values are collected in instance fields during the walk and
 * copied onto the result only after the whole stream has been read, so a single instance should
 * not run two loads at the same time. Saving builds an XmlDocument with the header and one
 * measurement element holding a point per measurement point. SaveFromValue first turns one line of
 * a value measurement into single-record points and then hands the result to Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Measurements.Common;
using Measurements.Straightness;
using Measurements.Values;

namespace Measurements.Utilities.Xml
{
    /// <summary>
    /// This class is used to load a standard straigtness measurement or 
    /// to load a half circle measurementfrom xml and vise versa
    /// </summary>
    public class StraightnessMeasurementPointSingleXml : XmlUtils
    {
        /// <summary>
        /// Set from the settings quickmode element; an element whose value reads as null leaves it
        /// false instead of keeping an earlier value.
        /// </summary>
        private bool quickmode;
        /// <summary>
        /// Set from the settings use_radial_scaling element, with the same rule as quickmode: a
        /// null reading gives false.
        /// </summary>
        private bool UseRadialScaling;
        /// <summary>
        /// These five fields hold settings values for one load: LoadSettings fills them as the
        /// reader passes the settings node, and LoadFromStream copies them onto data.samples after
        /// the walk, so a settings node anywhere inside measurements takes effect.
        /// </summary>
        private double LowerHorizontalTolerance;
        private double UpperHorizontalTolerance;
        private double LowerVerticalTolerance;
        private double UpperVerticalTolerance;
        private double ReferenceDiameter;
        /// <summary>
        /// Holds the id attribute of the last measurement element read; each new measurement
        /// element overwrites it, and LoadFromStream does not reset it between loads.
        /// </summary>
        private string currMeasId = "";

        /// <summary>
        /// Load a measurement from a XML string
        /// </summary>
        /// <param name="str">xml string</param>
        /// <returns>measurement in a StraightnessMeasurement object</returns>
        public StraightnessMeasurementPointSingleAligment LoadFromString(string str)
        {
            // The string is turned into UTF-8 bytes before the XML parser sees it.
            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                // FilePath is left unset here, unlike Load; the memory stream is disposed once
                // LoadFromStream has returned.
                return LoadFromStream(memStream);
            }
        }

        /// <summary>
        /// Load a measurement from a file path
        /// </summary>
        /// <param name="filename">file path</param>
        /// <returns>measurement in a StraightnessMeasurement object</returns>
        public StraightnessMeasurementPointSingleAligment Load(string filename)
        {
            // FileMode.Open throws if the file does not exist, and read-only access lets other
            // readers open the file at the same time.
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                StraightnessMeasurementPointSingleAligment s = LoadFromStream(fileStream);
                // FilePath is set only after parsing succeeds, and the file stream is closed by
                // the using block before the caller gets the object.
                s.FilePath = filename;
                return s;
            }
        }

        /// <summary>
        /// Load a measurement from a stream
        /// </summary>
        /// <param name="stream">stream</param>
        /// <returns>measurement in a StraightnessMeasurement object</returns>
        public StraightnessMeasurementPointSingleAligment LoadFromStream(Stream stream)
        {
            // Every load starts with a fresh object, so points from different files are never
            // merged into one result.
            StraightnessMeasurementPointSingleAligment data = new StraightnessMeasurementPointSingleAligment();
            // The XmlTextReader is not disposed here; the stream stays owned by the caller, who
            // closes it.
            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, external references such as DTDs named in the document are not
            // fetched while it is read.
            reader.XmlResolver = null;

            //the settings node is in the saf digital-file but not in the dcf file so we need them as fallback
            this.LowerHorizontalTolerance = 0;
            // The tolerances and the reference diameter are reset on every load because this
            // instance keeps them in fields; without the reset a file lacking a settings node
            // would inherit the values of the previously loaded file.
            this.UpperHorizontalTolerance = 0;
            this.LowerVerticalTolerance = 0;
            this.UpperVerticalTolerance = 0;
            this.ReferenceDiameter = 0;

            //read all the nodes in the xml file
            while (reader.Read())
            {
                // Only start elements are examined, and names are trimmed and lower-cased, so
                // <Measurements> and <measurements> both match; any other element name at this
                // level is passed over.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string myNode = reader.Name.Trim().ToLower();
                    switch (myNode)
                    {
                        //load the nodes in 'measurements'
                        case "measurements":
                            // The helper gets a subtree reader, which cannot read past the closing
                            // tag of this measurements element; if several measurements elements
                            // appear, all their points land in the same data object.
                            LoadMeasurements(reader.ReadSubtree(), ref data);
                            break;
                    }
                }
            }

            // Copying happens after the walk, so when the file has no settings node the tolerances
            // and reference diameter stay at the zeros set at the start.
            data.samples.Tolerance.LowerHorizontalTolerance = this.LowerHorizontalTolerance;
            data.samples.Tolerance.UpperHorizontalTolerance = this.UpperHorizontalTolerance;
            data.samples.Tolerance.LowerVerticalTolerance = this.LowerVerticalTolerance;
            data.samples.Tolerance.UpperVerticalTolerance = this.UpperVerticalTolerance;
            data.samples.ReferenceDiameter = this.ReferenceDiameter;
            return data;
        }

        /// <summary>
        /// Routes each child of a measurements element by name; names it does not know are ignored.
        /// All three handlers write into the same myData.
        /// </summary>
        private void LoadMeasurements(XmlReader myXmlReader, ref StraightnessMeasurementPointSingleAligment myData)
        {
            //read all the nodes in the measurements node
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string myNode = myXmlReader.Name.Trim().ToLower();
                    switch (myNode)
                    {
                        //load the nodes in 'header'
                        case "header":
                            // Header values are written onto myData by MeasurementXml.ReadHeader
                            // as they are read.
                            MeasurementXml.ReadHeader(myXmlReader.ReadSubtree(), myData);
                            break;

                        //load the nodes in 'settings'
                        case "settings":
                            LoadSettings(myXmlReader.ReadSubtree(), ref myData);
                            break;

                        // Each measurement element appends its points to the same
                        // MeasurementPoints list, so two measurement elements produce one combined
                        // list in document order.
                        case "measurement":
                            // The id attribute is read while the reader still sits on the start
                            // element, before ReadSubtree moves it into the children, where the
                            // attribute would no longer be reachable.
                            currMeasId = XmlUtils.ReadStringAttribute("id", myXmlReader);
                            //load the nodes in 'measurement'
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each known setting element overwrites its field; a repeated element means the last one
        /// wins, and unknown names are ignored.
        /// </summary>
        private void LoadSettings(XmlReader myXmlReader, ref StraightnessMeasurementPointSingleAligment myData)
        {            
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    bool? b;
                    double? d;

                    string myNode = myXmlReader.Name.Trim().ToLower();

                    switch (myNode)
                    {
                        //load the nodes in 'settings'
                        case "quickmode":
                            // The flag is cleared before reading, so an empty or unreadable
                            // quickmode element yields false rather than the value left by a
                            // previous load.
                            quickmode = false;
                            b = ReadBoolNullable(myXmlReader);                            
                            if (b != null)
                            {
                                quickmode = (bool)b;
                            }   
                            break;
                        case "tolerance_vertical_min":
                            // A null reading leaves the field unchanged, which after the reset in
                            // LoadFromStream means 0 unless an earlier element of the same name in
                            // this load set it.
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);                            
                            if (d != null)
                            {
                                LowerVerticalTolerance = (double)d;
                            }
                            break;
                        case "tolerance_vertical_max":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                UpperVerticalTolerance = (double)d;
                            }
                            break;
                        case "tolerance_horizontal_min":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                LowerHorizontalTolerance = (double)d;
                            }
                            break;
                        case "tolerance_horizontal_max":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                UpperHorizontalTolerance = (double)d;
                            }
                            break;
                        // Same rule as the tolerances: an unreadable value keeps the previous
                        // reading, or 0.
                        case "reference_diameter":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                ReferenceDiameter = (double)d;
                            }
                            break;
                        case "use_radial_scaling":
                            // Cleared before reading, like quickmode, so only a readable true sets
                            // it.
                            UseRadialScaling = false;
                            b = ReadBoolNullable(myXmlReader);
                            if (b != null)
                            {
                                UseRadialScaling = (bool)b;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each point element yields at most one point object; bestfit elements are matched and
        /// nothing is read from them.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref StraightnessMeasurementPointSingleAligment myData)
        {            
            //read all the nodes in the measurement node
            while (myXmlReader.Read())
            {                
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string myNode = myXmlReader.Name.Trim().ToLower();
                    switch (myNode)
                    {
                        case "point":
                            //load the nodes in 'point'
                            LoadPoint(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        case "bestfit":
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the point-level fields and one record per value element until the point element
        /// ends, then builds the point object whose shape is chosen by myData.AppId as it stands at
        /// that moment.
        /// </summary>
        private void LoadPoint(XmlReader myXmlReader, ref StraightnessMeasurementPointSingleAligment myData)
        {
            bool referencePoint = false;
            int referencePoint1 = -1;
            int referencePoint2 = -1;
            double? d;
            bool? b;

            // Without a number element the counter stays 1, so a reference index computed from it
            // becomes 0.
            int counter = 1;
            double distance = 0;
            double refOffsetX = 0;
            double refOffSetY = 0;

            List<StraightnessMeasurementRecord> rec = new List<StraightnessMeasurementRecord>();

            //for each point make a new record
            distance = 0;

            refOffsetX = 0;
            refOffSetY = 0;

            //read all the nodes in the node
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string myNode = myXmlReader.Name.Trim().ToLower();
                    switch (myNode)
                    {
                        //load the nodes in 'point'
                        case "number":
                            int? nr = XmlUtils.ReadIntegerNullable(myXmlReader);
                            // A missing or unreadable number gives null and keeps the counter; for
                            // example, <number>5</number> sets the counter to 5.
                            d = nr == null ? d = null : (double?)nr;
                            if (d != null)
                            {
                                counter = (int)d;
                            }
                            break;
                        case "history_number":
                            nr = XmlUtils.ReadIntegerNullable(myXmlReader);
                            d = nr == null ? d = null : (double?)nr;
                            if (d != null)
                            {
                                int i = (int)d;
                            }
                            break;
                        case "distance":
                            // A point without a readable distance is placed at 0.
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                distance = (double)d;
                            }
                            break;
                        case "is_ref":
                            // The flag is cleared before each is_ref element is read, so when a
                            // point holds several is_ref elements only the last one decides
                            // whether the point is marked as a reference.
                            referencePoint = false;
                            b = ReadBoolNullable(myXmlReader);
                            if (b != null)
                            {
                                referencePoint = (bool)b;
                            }
                            if (referencePoint)
                            {
                                if (referencePoint1 < 0)
                                {
                                    // The index is zero-based and comes from the number element
                                    // read so far: number 3 followed by is_ref True gives 2, but
                                    // if is_ref comes before number the counter is still 1 and the
                                    // index is 0.
                                    referencePoint1 = counter - 1;
                                }
                                else if (referencePoint2 < 0)
                                {
                                    referencePoint2 = counter - 1;
                                }
                            }
                            break;
                        case "offset_horizontal":
                            // Offsets default to 0 and are applied to the point only when it ends
                            // up marked as a reference.
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                refOffsetX = (double)d;
                            }
                            break;
                        case "offset_vertical":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                refOffSetY = (double)d;
                            }
                            break;
                        case "value":
                            // Records are kept in document order; the multi-point branches add
                            // them in that order, and the four- and two-record branches sort them
                            // by expected angle instead.
                            rec.Add(this.LoadValue(myXmlReader.ReadSubtree(), ref myData));
                            break;
                    }
                }
            }

            // The point object is built only after its whole element has been read, so every field
            // and record is known before the shape is chosen.
            switch (myData.AppId)
            {
                case DCF_ApplicationID.AppId_Straightness:
                    {
                        // A plain straightness point holds only the first record; a point with no
                        // value elements adds nothing to the list.
                        if (rec.Count > 0)
                        {
                            StraightnessMeasurementPointSingle t = null;
                            t = new StraightnessMeasurementPointSingle(distance, rec[0]);
                            myData.samples.MeasurementPoints.Add(t);

                            // Reference flag and offsets are copied only when the last is_ref read
                            // for this point was true.
                            if (referencePoint)
                            {
                                t.IsReferencePoint = true;
                                t.HorizontalReferenceOffset = refOffsetX;
                                t.VerticalReferenceOffset = refOffSetY;
                            }
                        }
                        break;
                    }
                case DCF_ApplicationID.AppId_StraightnessFourPoints:
                    {
                        // Exactly four records are required; any other count drops the point
                        // silently.
                        if (rec.Count == 4)
                        {
                            StraightnessMeasurementPointFour t = new StraightnessMeasurementPointFour(distance);
                            for (int i = 0; i < 4; i++)
                            {
                                // Slots are chosen by exact equality with the expected angle: 0
                                // goes to Record6, 90 to Record3, 180 to Record12, and -90 or 270
                                // to Record9. A value such as 89.9 matches no slot, and two
                                // records with the same angle leave the later one in the slot.
                                if (rec[i].ExpectedAngle == 0.0)
                                {
                                    t.Record6 = rec[i];
                                }
                                else if (rec[i].ExpectedAngle == 90.0)
                                {
                                    t.Record3 = rec[i];
                                }

                                if (rec[i].ExpectedAngle == 180.0)
                                {
                                    t.Record12 = rec[i];
                                }

                                if (rec[i].ExpectedAngle == -90.0 || rec[i].ExpectedAngle == 270.0)
                                {
                                    t.Record9 = rec[i];
                                }
                            }
                            myData.samples.MeasurementPoints.Add(t);

                            if (referencePoint)
                            {
                                t.IsReferencePoint = true;
                                t.HorizontalReferenceOffset = refOffsetX;
                                t.VerticalReferenceOffset = refOffSetY;
                            }
                        }
                        break;
                    }
                // Multi-point and roundness points take every record, in the order read, with
                // false passed as the second argument.
                case DCF_ApplicationID.AppId_StraightnessMultiPoints:
                case DCF_ApplicationID.AppId_Roundness:
                    {
                        if (rec.Count > 0)
                        {
                            StraightnessMeasurementPointMulti t = new StraightnessMeasurementPointMulti(distance);
                            foreach (StraightnessMeasurementRecord record in rec)
                            {
                                t.AddMeasurementRecord(record, false);
                            }
                            // Position is recalculated once, after all records have been added,
                            // rather than after each one.
                            t.ReCalculatePosition();
                            myData.samples.MeasurementPoints.Add(t);
                            if (referencePoint)
                            {
                                t.IsReferencePoint = true;
                                t.HorizontalReferenceOffset = refOffsetX;
                                t.VerticalReferenceOffset = refOffSetY;
                            }
                        }
                        break;
                    }
                case DCF_ApplicationID.AppId_HalfCircle:
                    {
                        // A half-circle point needs exactly three records, which are added with
                        // true as the second argument; unlike the multi-point branch, no
                        // ReCalculatePosition call follows.
                        if (rec.Count == 3)
                        {
                            StraightnessMeasurementPointMulti t = new StraightnessMeasurementPointMulti(distance);
                            foreach (StraightnessMeasurementRecord record in rec)
                            {
                                t.AddMeasurementRecord(record, true);
                            }
                            myData.samples.MeasurementPoints.Add(t);
                            if (referencePoint)
                            {
                                t.IsReferencePoint = true;
                                t.HorizontalReferenceOffset = refOffsetX;
                                t.VerticalReferenceOffset = refOffSetY;
                            }
                        }
                        break;
                    }
                case DCF_ApplicationID.AppId_CenterOfCircle:
                    {
                        // A center-of-circle point needs exactly two records; expected angle 0
                        // goes to Record6 and 180 to Record12, and any other angle fills neither.
                        if (rec.Count == 2)
                        {
                            StraightnessMeasurementPointTwo t = new StraightnessMeasurementPointTwo(distance);
                            for (int i = 0; i < 2; i++)
                            {
                                if (rec[i].ExpectedAngle == 0.0)
                                {
                                    t.Record6 = rec[i];
                                }

                                if (rec[i].ExpectedAngle == 180.0)
                                {
                                    t.Record12 = rec[i];
                                }
                            }
                            myData.samples.MeasurementPoints.Add(t);

                            if (referencePoint)
                            {
                                t.IsReferencePoint = true;
                                t.HorizontalReferenceOffset = refOffsetX;
                                t.VerticalReferenceOffset = refOffSetY;
                            }
                        }
                        break;
                    }
                // For parallelity and flatness the point element is read but nothing is added; the
                // same holds for any AppId without a case here.
                case DCF_ApplicationID.AppId_Parallelity:
                    {                            
                        break;
                    }
                case DCF_ApplicationID.AppId_Flatness:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one record from a value element; fields whose elements are missing or unreadable
        /// keep the record's defaults.
        /// </summary>
        private StraightnessMeasurementRecord LoadValue(XmlReader myXmlReader, ref StraightnessMeasurementPointSingleAligment myData)
        {
            double? d;

            // Until a time element is read, the record's timestamp comes from myData.Time as it
            // stands when this value is parsed.
            DateTime myDateTime = myData.Time;

            //for each point make a new record
            StraightnessMeasurementRecord rec = null;
            rec = new StraightnessMeasurementRecord();
            rec.TimeStamp = XmlUtils.CreateDateTime(myDateTime, XmlUtils.DATETYPE.DATA);

            //read all the nodes in the node
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    string myNode = myXmlReader.Name.Trim().ToLower();
                    switch (myNode)
                    {
                        //load the nodes in 'value'
                        case "time":
                            myDateTime = XmlUtils.CreateDateTime(myXmlReader);
                            // A time element replaces the default timestamp, and both paths go
                            // through CreateDateTime with the DATA type.
                            rec.TimeStamp = XmlUtils.CreateDateTime(myDateTime, XmlUtils.DATETYPE.DATA);
                            break;
                        case "type":
                            // The detector type is trimmed; "s" or "S" becomes "S", "m" or "M"
                            // becomes "M", and any other text is kept as trimmed, so " s " is
                            // stored as "S" and " xy " as "xy".
                            string str = XmlUtils.ReadString(myXmlReader).Trim();
                            if (str.ToLower().Equals("s"))
                            {
                                rec.DetectorType = "S";
                                // This break leaves the switch case, so the later checks are
                                // skipped once a match is found.
                                break;
                            }
                            if (str.ToLower().Equals("m"))
                            {
                                rec.DetectorType = "M";
                                break;
                            }
                            rec.DetectorType = str;
                            break;
                        case "serial":
                            // The remaining string fields are stored as read, without trimming.
                            rec.DetectorSerialNumber = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "detector_software_version":
                            rec.DetectorVersion = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "x":
                            // Numeric values are applied only when readable; otherwise the record
                            // keeps its default for that field.
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                rec.ValueX = (double)d;
                            }
                            break;
                        case "y":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                rec.ValueY = (double)d;
                            }
                            break;
                        case "angle":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                rec.Angle = (double)d;
                            }
                            break;
                        case "expected_angle":
                            d = XmlUtils.ReadDoubleNullable(myXmlReader);
                            if (d != null)
                            {
                                rec.ExpectedAngle = (double)d;
                            }
                            break;
                        case "box_battery_level":
                            rec.BoxBatteryLevel = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            rec.BoxTemperature = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "detector_battery_level":
                            rec.DetectorBatteryLevel = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "detector_temperature":
                            rec.DetectorTemperature = XmlUtils.ReadString(myXmlReader);
                            break;
                    }
                }
            }
            return rec;
        }
        
        /// <summary>
        /// This method saves a measurement from original data of a value measurement to xml
        /// </summary>
        /// <param name="myOrgData">measurement object with original measurement data</param>
        /// <param name="Line">line id to load</param>
        /// <param name="Offset">offset id to load</param>
        /// <param name="Points">number of points to load</param>
        /// <param name="Distance">the length between points in cm</param>
        /// <param name="fileName"></param>
        public void SaveFromValue(ValuesAligment myOrgData, int Line, int Offset, int Points, double Distance, string fileName)
        {
            bool referencepoint = false;            
            int counter = 0;
            double d = 0;
            double distance = 0;
            double refOffsetX, refOffSetY;

            StraightnessMeasurementPointSingleAligment data = new StraightnessMeasurementPointSingleAligment();
            StraightnessMeasurementPointSingle p = null;
            StraightnessMeasurementRecord rec = null;
            ValuesMeasurementRecord myOrgRec = null;

            // CopyTo runs first, so the AppId and FilePath assigned just after it replace whatever
            // values it copied.
            myOrgData.CopyTo(data);
            data.AppId = DCF_ApplicationID.AppId_Straightness;
            data.FilePath = "";
            
            //count the number of points to make
            counter = myOrgData.samples[Line].OriginalSamples.Count;
            if (Offset + Points < counter)
            {
                counter = Offset + Points;
            }

            //for each point make a new record
            distance = 0;
            // The step is the whole length divided by the requested count, e.g. Distance 100 and
            // Points 10 give a step of 10, with the first point at 0. If the range was cut, the
            // last point falls short of Distance. Points of 0 makes the step infinite or NaN, but
            // the loop then adds nothing.
            d = Distance / Points;

            // The index i is used for both OriginalSamples and MeasurementPoints of the same line,
            // so MeasurementPoints must have at least as many entries as the end index.
            for (int i = Offset; i < counter; i++)
            {
                myOrgRec = myOrgData.samples[Line].OriginalSamples[i];
                // The reference flag comes from the line's measurement point, while the offsets
                // come from the original sample.
                referencepoint = myOrgData.samples[Line].MeasurementPoints[i].IsReferencePoint;
                refOffsetX = myOrgRec.OffsetX;
                refOffSetY = myOrgRec.OffsetY;

                // The record is copied field by field, so the new points do not share record
                // objects with the source measurement.
                rec = new StraightnessMeasurementRecord();
                rec.Angle = myOrgRec.Angle;
                rec.BoxBatteryLevel = myOrgRec.BoxBatteryLevel;
                rec.BoxTemperature = myOrgRec.BoxTemperature;
                rec.DetectorBatteryLevel = myOrgRec.DetectorBatteryLevel;
                rec.DetectorSerialNumber = myOrgRec.DetectorSerialNumber;
                rec.DetectorTemperature = myOrgRec.DetectorTemperature;
                rec.DetectorType = myOrgRec.DetectorType;
                rec.DetectorVersion = myOrgRec.DetectorVersion;
                rec.ExpectedAngle = myOrgRec.ExpectedAngle;
                rec.TimeStamp = myOrgRec.TimeStamp;
                rec.ValueX = myOrgRec.ValueX;
                rec.ValueY = myOrgRec.ValueY;

                if (rec != null)
                {
                    // The first copied sample sits at distance 0 whatever the Offset: with Offset
                    // 10 and a step of 10, sample 10 is at 0 and sample 11 at 10.
                    p = new StraightnessMeasurementPointSingle(distance, rec);
                    data.samples.MeasurementPoints.Add(p);

                    if (referencepoint)
                    {
                        p.IsReferencePoint = true;
                        p.HorizontalReferenceOffset = refOffsetX;
                        p.VerticalReferenceOffset = refOffSetY;
                    }
                }
                distance += d;
            }
            // Save writes the file and sets data.FilePath to fileName.
            Save(data, fileName);
        }        

        /// <summary>
        /// Save a measurement from StraightnessMeasurement object
        /// </summary>
        /// <param name="myData">meassurement data</param>
        /// <param name="fileName">full path to which the file name should be saved</param>
        public void Save(StraightnessMeasurementPointSingleAligment myData, string fileName)
        {
            // Builds the whole document in memory and writes it in one Save call; FilePath is
            // updated only after the write succeeds.
            XmlDocument xdoc = new XmlDocument();

            try
            {
                // The root element comes from GetMeasurementNode with a fixed description and 0,
                // and the header and the measurement element are then appended in that order.
                XmlElement eMeasurements = GetMeasurementNode(xdoc, "Converted from a Value measurement", 0);
                eMeasurements.AppendChild(MeasurementXml.EncodeHeader(xdoc, myData));
                XmlElement eMeasurement = SaveMeasurementToXML(myData, xdoc);
                eMeasurements.AppendChild(eMeasurement);

                // Any exception from writing, such as an invalid path, passes to the caller after
                // the finally block runs, and myData.FilePath keeps its old value.
                xdoc.Save(fileName);
                myData.FilePath = (fileName);
            }
            finally
            {
                if (xdoc != null)
                {
                    // The in-memory tree is cleared whether the save succeeded or failed.
                    xdoc.RemoveAll();
                    xdoc = null;
                }
            }
        }

        public XmlElement SaveMeasurementToXML(StraightnessMeasurementPointSingleAligment myData, XmlDocument xdoc)
        {
            //using the measurement node
            XmlElement eMeasurement = xdoc.CreateElement("measurement");
            // The id is the current tick count, so each save gets a new id rather than the id read
            // when the file was loaded.
            eMeasurement.SetAttribute("id", DateTime.Now.Ticks.ToString());

            for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
            {
                // The list index is passed in and written as number index+1, so saved numbers run
                // 1, 2, 3 and so on in list order, whatever numbers the source file held.
                eMeasurement.AppendChild(SavePointToXML(myData, xdoc, myData.samples.MeasurementPoints[i], i));
            }
            return eMeasurement;
        }

        private XmlElement SavePointToXML(StraightnessMeasurementPointSingleAligment myData, XmlDocument xdoc, IStraightnessMeasurementPoint point, int c)
        {
            XmlElement ePoint = xdoc.CreateElement("point");
            // Loading turns this number back into the counter, so the first point saved as 1 gives
            // reference index 0.
            AddToNode(xdoc, ePoint, "number", (c+1).ToString(), true);
            AddToNode(xdoc, ePoint, "distance", point.Distance);
            if (point.IsReferencePoint)
            {
                // The reference flag is written on every point, as the text True or False.
                AddToNode(xdoc, ePoint, "is_ref", "True", true);
            }
            else
            {
                AddToNode(xdoc, ePoint, "is_ref", "False", true);
            }
            AddToNode(xdoc, ePoint, "offset_horizontal", point.HorizontalReferenceOffset);
            AddToNode(xdoc, ePoint, "offset_vertical", point.VerticalReferenceOffset);
            
            // Each point gets a single value element built from its first record, so every point
            // must hold at least one record.
            ePoint.AppendChild(SaveValueToXML(myData, xdoc, point.MeasurementRecords[0]));

            return ePoint;
        }

        private XmlElement SaveValueToXML(StraightnessMeasurementPointSingleAligment myData, XmlDocument xdoc, StraightnessMeasurementRecord value)
        {
            // The element names written here match the names LoadValue looks for, including the
            // lower-case type and serial elements.
            XmlElement eValue = xdoc.CreateElement("value");
            AddToNode(xdoc, eValue, "time", value.TimeStamp, true);
            AddToNode(xdoc, eValue, "type", value.DetectorType, true);
            AddToNode(xdoc, eValue, "serial", value.DetectorSerialNumber, true);
            AddToNode(xdoc, eValue, "detector_software_version", value.DetectorVersion, false);
            AddToNode(xdoc, eValue, "x", value.ValueX);
            AddToNode(xdoc, eValue, "y", value.ValueY);
            AddToNode(xdoc, eValue, "angle", value.Angle);
            AddToNode(xdoc, eValue, "expected_angle", value.ExpectedAngle);
            AddToNode(xdoc, eValue, "box_battery_level", value.BoxBatteryLevel, false);
            AddToNode(xdoc, eValue, "box_temperature", value.BoxTemperature, false);
            AddToNode(xdoc, eValue, "detector_battery_level", value.DetectorBatteryLevel, false);
            AddToNode(xdoc, eValue, "detector_temperature", value.DetectorTemperature, false);
            return eValue;
        }
    }
}
