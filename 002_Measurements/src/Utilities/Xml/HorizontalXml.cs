/*
 * Builds a HorizontalShaftAlignment from XML by reading the stream twice. MeasurementXml first
 * fills the shared measurement fields; then, after a rewind, an XmlTextReader walks the
 * measurements element and hands each section to a chain of private loaders (header, machine data,
 * locked feet, thermal, measurement, data, unit), each working on a subtree reader. Raw distances,
 * manual positions, locked-foot choices and the point being built are kept in instance fields
 * while parsing. LoadFromStream turns them into foot positions, manual offsets and foot locks only
 * after the whole document has been read, and the string and file entry points both end in
 * LoadFromStream.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Measurements;
using Measurements.Common;
using Measurements.Shaft;
using Measurements.Shaft.Horizontal;
using Measurements.Utilities.Xml;

namespace Measurements.Utilities.Xml
{
    /// <summary>
    /// Inherits the static parse helpers of XmlUtils, so ReadDoubleNullable, ReadString,
    /// ReadStringAttribute and the others are called unqualified below.
    /// </summary>
    public class HorizontalXml : XmlUtils
    {
        #region Public methods
        /// <summary>
        /// The string is encoded as UTF-8 before parsing.
        /// </summary>
        public HorizontalShaftAlignment LoadFromString(string str)
        {
            // Wraps the bytes in a MemoryStream, which is seekable, as LoadFromStream needs to
            // rewind to position 0 for its second pass.
            using (MemoryStream fs = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(fs);
            }
        }

        /// <summary>
        /// Opens the file read-only, parses it and records the path on the result; the stream is
        /// closed when the using block ends, after the result has been built.
        /// </summary>
        public HorizontalShaftAlignment Load(string filename)
        {
            using (FileStream fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                HorizontalShaftAlignment h = LoadFromStream(fs);
                h.FilePath = filename;
                return h;
            }
        }

        /// <summary>
        /// Needs a readable, seekable stream positioned at the start of the document, since it is
        /// read once by MeasurementXml and again after rewinding. The private loaders write partly
        /// straight into the result and partly into instance fields that the code after the read
        /// loop converts.
        /// </summary>
        public HorizontalShaftAlignment LoadFromStream(Stream stream)
        {
            HorizontalShaftAlignment HorizontalMeasurementData = new HorizontalShaftAlignment();
            Measurement m = null;

            // First pass: base measurement data, copied onto the result before the
            // horizontal-specific parsing adds to it.
            m = MeasurementXml.LoadFromStream(stream);
            // Rewinds so the XmlTextReader below starts again from the first byte; without it, the
            // reader would begin wherever MeasurementXml stopped.
            stream.Position = 0;

            m.CopyTo(HorizontalMeasurementData);


            // Default time for points; each data element with a time attribute replaces it in
            // LoadMeasurement.
            currTime = m.Time;
            
            XmlTextReader readerStart = new XmlTextReader(stream);
            // A null resolver stops the reader from fetching external DTDs or entities referenced
            // by the document.
            readerStart.XmlResolver = null;
            while (readerStart.Read())
            {
                switch (readerStart.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element names are trimmed and lower-cased here and in every loader, so
                        // tag matching ignores case.
                        switch (readerStart.Name.Trim().ToLower())
                        {
                           
                            case "measurements":
                                // ReadSubtree limits the loader to this element and its
                                // descendants; other top-level elements are passed over.
                                LoadMeasurements(readerStart.ReadSubtree(), ref HorizontalMeasurementData);
                                break;
                        }
                        break;
                }
            }
            // Compensation for difference in naming
            HorizontalMeasurementData.OffsetAngle.ManualPosition = manualPosition;

            // Distance compensation
            HorizontalMeasurementData.Distances.DistanceS = -distances.Distance_SC;
            // Positions are measured from the coupling: the stationary side is the negative of SC,
            // the movable side is SM minus SC. Example: SC 100 and SM 500 give DistanceS -100 and
            // DistanceM 400.
            HorizontalMeasurementData.Distances.DistanceM = (distances.Distance_SM - distances.Distance_SC);
            // Movable feet are added one after another from DistanceM, each at a cumulative sum of
            // the gaps, and the chain stops at the first zero gap. Example: DistanceM 400, MF1
            // 200, F1F2 300, F2F3 0 gives feet at 600 and 900 only.
            if (distances.Distance_MMF1 != 0)
            {
                HorizontalMeasurementData.Distances.AddMovableFoot(HorizontalMeasurementData.Distances.DistanceM + distances.Distance_MMF1);
                if (distances.Distance_MF1F2 != 0)
                {
                    HorizontalMeasurementData.Distances.AddMovableFoot(HorizontalMeasurementData.Distances.DistanceM + distances.Distance_MMF1 + distances.Distance_MF1F2);
                    if (distances.Distance_MF2F3 != 0)
                    {
                        HorizontalMeasurementData.Distances.AddMovableFoot(HorizontalMeasurementData.Distances.DistanceM + distances.Distance_MMF1 + distances.Distance_MF1F2 + distances.Distance_MF2F3);
                    }
                }
            }
            // Stationary feet go the other way, starting at the negative of Distances.DistanceSC
            // and subtracting each gap; a zero gap ends the chain and later gaps are ignored. With
            // DistanceSC 100 and SF1 150, the first stationary foot is at -250.
            if (distances.Distance_SSF1 != 0)
            {
                HorizontalMeasurementData.Distances.AddStationaryFoot(-HorizontalMeasurementData.Distances.DistanceSC - distances.Distance_SSF1);
                if (distances.Distance_SF1F2 != 0)
                {
                    HorizontalMeasurementData.Distances.AddStationaryFoot(-HorizontalMeasurementData.Distances.DistanceSC - distances.Distance_SSF1 - distances.Distance_SF1F2);
                    if (distances.Distance_SF2F3 != 0)
                    {
                        HorizontalMeasurementData.Distances.AddStationaryFoot(-HorizontalMeasurementData.Distances.DistanceSC - distances.Distance_SSF1 - distances.Distance_SF1F2 - distances.Distance_SF2F3);
                    }
                }
            }

            // Foot indices are zero-based positions in the StationaryFeet or MovableFeet lists
            // built just above, so locking has to come after the feet are added. With only one
            // locked_foot entry, the second slot keeps its defaults, index 0 on the movable side.
            if (hasLockedFeet)
            {
                Foot fix0 = lockedFootStationary[0] ? HorizontalMeasurementData.Distances.StationaryFeet[lockedFoot[0]] : HorizontalMeasurementData.Distances.MovableFeet[lockedFoot[0]];
                Foot fix1 = lockedFootStationary[1] ? HorizontalMeasurementData.Distances.StationaryFeet[lockedFoot[1]] : HorizontalMeasurementData.Distances.MovableFeet[lockedFoot[1]];

                HorizontalMeasurementData.Feet.LockFeet(fix0, fix1);
            }
           

            return HorizontalMeasurementData;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Walks the measurements element: a header goes to LoadHeader, and each measurement
        /// element supplies its id attribute, if present, and then its data points. With several
        /// measurement elements, the last id seen is kept and the points from all of them are
        /// appended.
        /// </summary>
        private void LoadMeasurements(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "header":
                                LoadHeader(myXmlReader.ReadSubtree(), ref myData);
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
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the header flags and delegates the nested sections. A boolean flag is only set
        /// when its text parses, so a missing or unrecognised value leaves the value already on
        /// myData in place; has_three_feet is accepted but not stored.
        /// </summary>
        private void LoadHeader(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            bool? tempBool;

            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "has_three_feet":
                                break;

                            case "mirrored_view":
                                tempBool = ReadBoolNullable(myXmlReader);
                                if (tempBool != null)
                                {
                                    myData.MirrorView = (bool)tempBool;
                                }
                                break;

                            case "softfoot_performed":
                                tempBool = ReadBoolNullable(myXmlReader);
                                if (tempBool != null)
                                {
                                    myData.SoftFoot = (bool)tempBool;
                                }
                                break;

                            case "flange_data":
                            // Both element names share one loader and write the same fields, so if
                            // both appear, values read later override earlier ones.
                            case "machine_data":
                                LoadMachineData(myXmlReader.ReadSubtree(), ref myData);
                                break;

                            case "locked_feet":
                                LoadLockedFeet(myXmlReader.ReadSubtree(), ref myData);
                                break;

                            case "thermal":
                                LoadThermal(myXmlReader.ReadSubtree(), ref myData);
                                break;

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Most values go into the distances and manualPosition fields rather than straight into
        /// myData, and LoadFromStream converts them after the whole document is read. Inside this
        /// switch, continue moves the loop to the reader's next node when a value does not parse,
        /// leaving the stored field as it was.
        /// </summary>
        private void LoadMachineData(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            double? tempDouble;

            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "distance_sm":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_SM = (double)tempDouble;
                                break;
                            case "distance_sc":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_SC = (double)tempDouble;

                                break;
                            // The plain f1, f2 and f3 names fill the movable machine's foot gaps;
                            // the stationary feet use the stationary_ prefixed names below.
                            case "distance_mf1":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_MMF1 = (double)tempDouble;
                                break;
                            case "distance_f1f2":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_MF1F2 = (double)tempDouble;
                                break;
                            case "distance_f2f3":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_MF2F3 = (double)tempDouble;
                                break;
                            case "diameter_coupling":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                myData.Distances.DiameterCoupling = (double)tempDouble;
                                break;
                            case "stationary_distance_sf1":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_SSF1 = (double)tempDouble;
                                break;
                            case "stationary_distance_f1f2":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_SF1F2 = (double)tempDouble;
                                break;
                            case "stationary_distance_f2f3":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                distances.Distance_SF2F3 = (double)tempDouble;
                                break;
                            case "sref":                         // Stationary distance!
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                manualPosition.StationaryDr = (double)tempDouble;
                                break;
                            case "s3_horz.":                      // Stationary x offset
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                manualPosition.StationaryX = (double)tempDouble;
                                break;
                            case "s12_vert.":                     // Stationary y offset
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                manualPosition.StationaryY = (double)tempDouble;
                                break;
                            // Movable counterparts of sref, s3_horz. and s12_vert.; the trailing
                            // dots are part of the element names as matched.
                            case "mref":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;
                                manualPosition.MovableDr = (double)tempDouble;
                                break;
                            case "m3_horz.":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                manualPosition.MovableX = (double)tempDouble;
                                break;
                            case "m12_vert.":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                manualPosition.MovableY = (double)tempDouble;
                                break;
                            // The stored value is the file value divided by 100, so 5 in the file
                            // becomes 0.05.
                            case "tolerance_angle":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                myData.Tolerances.Tolerances.AngularTolerance = (double)tempDouble / 100.0; // Convert from mm/metr
                                break;
                            case "tolerance_offset":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                // The offset tolerance is stored without any conversion.
                                myData.Tolerances.Tolerances.OffsetTolerance = (double)tempDouble;
                                
                                break;
                            case "box_serial":
                                // ReadString advances the reader one node and returns that node's
                                // value, the element's text.
                                myData.BoxSerial = ReadString(myXmlReader);

                                break;
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Records up to two locked feet from the foot and machine attributes, skipping entries
        /// where either is missing or the foot is not an integer. The first valid entry fills slot
        /// 0 and sets hasLockedFeet; every later one writes slot 1, so with three entries the third
        /// replaces the second.
        /// </summary>
        private void LoadLockedFeet(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            int? tempInt;
            string id;

            // Only support two locked feet.
            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "footcompensations_before":
                                break;

                            case "locked_foot":
                                tempInt = ReadIntegerNullable(ReadStringAttribute("foot", myXmlReader));
                                id = ReadStringAttribute("machine", myXmlReader);

                                if (tempInt == null || id == null)
                                    continue;

                                tempInt = --tempInt;                // 4.2 change to 0 based indexing

                                // Machine s marks a stationary foot; any other value selects the
                                // movable side. Example: foot 2 with machine S gives index 1 on
                                // the stationary side.
                                bool isStationary = id.Trim().ToLower().Equals("s");
                                if (!hasLockedFeet)
                                {
                                    hasLockedFeet = true;
                                    lockedFoot[0] = (int)tempInt;
                                    lockedFootStationary[0] = isStationary;
                                }
                                else
                                {
                                    lockedFoot[1] = (int)tempInt;
                                    lockedFootStationary[1] = isStationary;
                                }
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads thermal growth entries, one per machine and direction. The clockposition attribute
        /// picks which attribute pair holds the angle and offset, and entries whose machine is not
        /// m or s, or whose position is neither vertical nor horizontal, change nothing.
        /// </summary>
        private void LoadThermal(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            string id, position;
            double? tempDouble;

            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "thermal_growth":
                                id = ReadStringAttribute("machine", myXmlReader);
                                position = ReadStringAttribute("clockposition", myXmlReader);
                                // The zeros stand when an attribute is absent or does not parse:
                                // ReadStringAttribute then returns an empty string, which
                                // ReadDoubleNullable maps to null.
                                double offset = 0, angle = 0;
                                if (position.Trim().ToLower().Equals("vertical"))
                                {
                                    tempDouble = XmlUtils.ReadDoubleNullable(ReadStringAttribute("vAngle", myXmlReader));
                                    if (tempDouble != null)
                                    {
                                        angle = (double)tempDouble;
                                    }
                                    tempDouble = XmlUtils.ReadDoubleNullable(ReadStringAttribute("vOffset", myXmlReader));
                                    if (tempDouble != null)
                                    {
                                        offset = (double)tempDouble;
                                    }
                                }
                                else if (position.Trim().ToLower().Equals("horizontal"))
                                {
                                    tempDouble = XmlUtils.ReadDoubleNullable(ReadStringAttribute("hAngle", myXmlReader));
                                    if (tempDouble != null)
                                    {
                                        angle = (double)tempDouble;
                                    }
                                    tempDouble = XmlUtils.ReadDoubleNullable(ReadStringAttribute("hOffset", myXmlReader));
                                    if (tempDouble != null)
                                    {
                                        offset = (double)tempDouble;
                                    }
                                }

                                // The four machine and position pairs each send the values into
                                // their own compensation slot.
                                if (id.Trim().ToLower().Equals("m") && position.Trim().ToLower().Equals("horizontal"))
                                {
                                    myData.ThermalCompensation.MovableHorizontal.Offset = offset;
                                    myData.ThermalCompensation.MovableHorizontal.Angle = angle;
                                }
                                else if (id.Trim().ToLower().Equals("m") && position.Trim().ToLower().Equals("vertical"))
                                {
                                    myData.ThermalCompensation.MovableVertical.Offset = offset;
                                    myData.ThermalCompensation.MovableVertical.Angle = angle;
                                }
                                else if (id.Trim().ToLower().Equals("s") && position.Trim().ToLower().Equals("horizontal"))
                                {
                                    myData.ThermalCompensation.StationaryHorizontal.Offset = offset;
                                    myData.ThermalCompensation.StationaryHorizontal.Angle = angle;
                                }
                                else if (id.Trim().ToLower().Equals("s") && position.Trim().ToLower().Equals("vertical"))
                                {
                                    myData.ThermalCompensation.StationaryVertical.Offset = offset;
                                    myData.ThermalCompensation.StationaryVertical.Angle = angle;
                                }
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For each data element, reads its time, fills the shared point field through LoadData and
        /// LoadUnit, then hands the point to OffsetAngle. The field is replaced right after, so the
        /// next data element does not write into a point that has already been added.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "data":
                                string time = myXmlReader.GetAttribute("time");  // Read as attribute
                                if (time != null)
                                {
                                    // Text that does not parse becomes the current clock time
                                    // inside CreateDateTime.
                                    currTime = XmlUtils.CreateDateTime(time);
                                }
                                
                                LoadData(myXmlReader.ReadSubtree(), ref myData);
                                myData.OffsetAngle.AddMeasurementPoint(point);
                                point = new ShaftAlignmentMeasurementPoint();
                                break;
                        }
                        break;
                }
            }
			
        }
        
        /// <summary>
        /// Passes each unit element to LoadUnit; other children are skipped.
        /// </summary>
        private void LoadData(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "unit":
                                LoadUnit(myXmlReader.ReadSubtree(), ref myData);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads one detector unit into a new ShaftPoint and stores it as the stationary or movable
        /// half of the shared point; readings that are missing or do not parse keep the ShaftPoint
        /// defaults. A type of s selects stationary, and anything else, including no type element,
        /// selects movable. A second unit of the same side in one data element replaces the first.
        /// </summary>
        private void LoadUnit(XmlReader myXmlReader, ref HorizontalShaftAlignment myData)
        {
            double? tempDouble;

            string id = "";                             // Type of detector
            ShaftPoint sp = new ShaftPoint();

            while (myXmlReader.Read())
            {
                switch (myXmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "type":
                                id = ReadString(myXmlReader);               // Type of detector
                                break;
                            case "serial":
                                // Each serial and each temperature is added as it is read, one per
                                // unit element.
                                myData.AddDetectorSerial(ReadString(myXmlReader));  // Serialnumber detector

                                break;
                            case "angle":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                sp.Angle = (double)tempDouble;
                                break;
                            case "y":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                sp.PsdY = (double)tempDouble;
                                break;
                            case "x":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble == null)
                                    continue;

                                sp.PsdX = (double)tempDouble;
                                break;
                            case "detector_temperature":
                                // The temperature passed on is null when the text is empty, not
                                // set or not a number.
                                myData.AddTemperature(ReadDoubleNullable(ReadString(myXmlReader)));

                                break;
                        }
                        break;
                }
            }
            if (id.Trim().ToLower().Equals("s"))
            {
                point.Stationary = sp;
            }
            else
            {
                point.Movable = sp;
            }

        }

        #endregion

        /// <summary>
        /// Time used when the file gives none; set from the base measurement in LoadFromStream and
        /// then from data time attributes.
        /// </summary>
        private DateTime currTime = System.DateTime.Now; // For compatibility with older versions where no time is given

        
        /// <summary>
        /// Zero-based foot index for each of the two lock slots, filled by LoadLockedFeet.
        /// </summary>
        private int[] lockedFoot = new int[2]; // Support max two locked feet!
        /// <summary>
        /// Whether the matching lockedFoot slot refers to a stationary foot rather than a movable
        /// one.
        /// </summary>
        private bool[] lockedFootStationary = new bool[2]; // Support max two locked feet!
        /// <summary>
        /// Raw gaps from machine_data, turned into foot positions at the end of LoadFromStream.
        /// </summary>
        private FeetDistances distances = new FeetDistances();
        /// <summary>
        /// Set by the first valid locked_foot entry; tells LoadFromStream to lock the feet.
        /// </summary>
        private bool hasLockedFeet = false;

        /// <summary>
        /// Manual positions from sref, mref and the offset elements, assigned to OffsetAngle at the
        /// end of LoadFromStream.
        /// </summary>
        private ShaftAlignmentPosition manualPosition = new ShaftAlignmentPosition();
        /// <summary>
        /// The point LoadUnit is filling; added to OffsetAngle and replaced once per data element.
        /// </summary>
        private ShaftAlignmentMeasurementPoint point = new ShaftAlignmentMeasurementPoint();
    }

}
