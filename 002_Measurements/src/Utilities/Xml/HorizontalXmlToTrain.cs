/*
 * Reads a horizontal shaft alignment XML file into a TrainMeasurementXml that holds a two-machine
 * MachineTrain. After MeasurementXml supplies the common fields, nested subtree readers walk the
 * header (machine data, locked feet, thermal growth) and then the measurement/data/unit elements.
 * Each data element becomes one UnitPair, and all of them are added as a single measurement. Some
 * header values are kept in instance fields and used only later, either when units are built or
 * after the whole document is read: the mirrored view, the detector types and the manual position.
 * Static Load uses a fresh instance for each file because these fields are never reset.
 */
using System;
using Measurements.Shaft.Train;
using Measurements.Common;
using System.Xml;
using System.Collections.Generic;
using Measurements.Shaft;

namespace Measurements.Utilities.Xml
{
    public class HorizontalXmlToTrain : XmlUtils
    {

        /// <summary>
        /// Starts as the header time copied from MeasurementXml and is replaced by each data
        /// element's time attribute whenever one is present.
        /// </summary>
        private DateTime currTime = DateTime.Now;
        /// <summary>
        /// Set from mirrored_view in the header and applied through MirrorSetup only after the
        /// whole document has been parsed.
        /// </summary>
        private bool MirrorView = false;

        /// <summary>
        /// These detector types are held as raw integers and cast to DetectorTypes in LoadUnit.
        /// They only reach units that are read after machine_data, so the header has to come before
        /// the measurement.
        /// </summary>
        private int? detector_type_stationary = null;
        private int? detector_type_movable = null;


        /// <summary>
        /// Filled piece by piece from the sref, s3_horz., s12_vert., mref, m3_horz. and m12_vert.
        /// elements, then assigned to machine 0 once parsing ends.
        /// </summary>
        private ShaftAlignmentPosition manualPosition;

        /// <summary>
        /// A new instance per call keeps the state of one file from leaking into the next. The
        /// newly opened stream starts at position 0, which the first parse in LoadFromStream reads
        /// from.
        /// </summary>
        public static TrainMeasurementXml Load(string filename, ITrainFactory f)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                HorizontalXmlToTrain instance = new HorizontalXmlToTrain();
                TrainMeasurementXml record = instance.LoadFromStream(stream, f);
                record.FilePath = filename;
                return record;
            }

        }

        public TrainMeasurementXml LoadFromStream(System.IO.Stream stream, ITrainFactory f)
        {
            // The factory supplies the concrete measurement object and is stored on it. The train
            // starts with two machines, so the parsers below can index Train[0] and Train[1].
            TrainMeasurementXml myData = f.CreateTrainMeasurementXml();
            myData.Train = new MachineTrain();
            myData.Factory = f;
            myData.Train.AddMachine(1, 2);
            myData.Train.AddMachine(0, 2);

            Measurement mdata = null;
            // The common parse reads from the stream's current position, and the stream is then
            // rewound for the second pass, so it must be seekable.
            mdata = MeasurementXml.LoadFromStream(stream);
            stream.Position = 0;
            mdata.CopyTo(myData);
            currTime = mdata.Time;
            XmlTextReader xmlReader = new XmlTextReader(stream);
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {

                if (xmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (xmlReader.Name.Trim().ToLower())
                    {
                        case "measurements":
                            LoadMeasurements(xmlReader.ReadSubtree(), myData);
                            break;
                    }
                }
            }

            // Mirroring runs only after all distances, feet, locks and compensations are in place.
            if (MirrorView)
                myData.Train.MirrorSetup();

            myData.Train[0].ManualPosition = manualPosition;

            // The application id is fixed here and replaces whatever CopyTo brought in from the
            // file.
            myData.AppId = global::Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3;
            // AllFeetActive is recomputed for both machines from the distances actually loaded.
            // This replaces the true values set while the feet distances were parsed.
            myData.Train[0].AllFeetActive = TrainValidator.MachineHasAllDistances(myData.Train[0], true, false);
            myData.Train[1].AllFeetActive = TrainValidator.MachineHasAllDistances(myData.Train[1], false, true);
            return myData;

        }

        private void LoadMeasurements(XmlReader myXmlReader, TrainMeasurementXml myData)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "header":
                            LoadHeader(myXmlReader.ReadSubtree(), myData);
                            break;
                        case "measurement":
                            LoadMeasurement(myXmlReader.ReadSubtree(), myData);
                            break;
                    }
                }
            }
        }

        private void LoadHeader(XmlReader myXmlReader, TrainMeasurementXml myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    bool? boolValue;
                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        // has_three_feet is recognised but ignored. A third foot pair on machine 1
                        // is detected from a positive distance_f2f3 instead.
                        case "has_three_feet":
                            break;

                        case "mirrored_view":
                            boolValue = ReadBoolNullable(myXmlReader);
                            if (!boolValue.HasValue)
                                break;
                            MirrorView = boolValue.Value;
                            break;

                        case "softfoot_performed":
                            boolValue = ReadBoolNullable(myXmlReader);
                            if (!boolValue.HasValue)
                                break;
                            myData.Train[1].SoftfootIsDone = boolValue.Value;
                            break;

                        // Both element names go to the same parser, so files with either block are
                        // read the same way.
                        case "machine_data":
                        case "flange_data":
                            LoadMachineData(myXmlReader.ReadSubtree(), myData);
                            break;

                        case "locked_feet":
                            LoadLockedFeet(myXmlReader.ReadSubtree(), myData);
                            break;

                        case "thermal":
                            LoadThermal(myXmlReader.ReadSubtree(), myData);
                            break;
                    }
                }
            }
        }

        private void LoadMachineData(XmlReader myXmlReader, TrainMeasurementXml myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())

                    {
                        case "detector_type_stationary":
                            // The result is stored even when it is null, and in that case LoadUnit
                            // leaves the unit's detector type at its default.
                            detector_type_stationary = ReadIntegerNullable(myXmlReader);
                            break;
                        case "detector_type_movable":
                            detector_type_movable = ReadIntegerNullable(myXmlReader);
                            break;

                        case "distance_sm":
                            double? doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            myData.Train[0].SM = doubleValue.Value;
                            break;

                        case "distance_sc":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            myData.Train[0].SC = doubleValue.Value;

                            break;

                        // A zero or missing distance is skipped, but a negative one is accepted,
                        // unlike the feet distances below, which must be positive.
                        case "distance_mf1":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value == 0)
                                break;
                            myData.Train[1].SetFeet(0, doubleValue.Value);
                            break;

                        case "distance_f1f2":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value <= 0)
                                break;
                            myData.Train[1].SetFeet(1, doubleValue.Value);
                            break;

                        case "distance_f2f3":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value <= 0)
                                break;
                            // A positive third distance switches machine 1 to three foot pairs
                            // before the third foot is set.
                            myData.Train[1].TotalFeetpair = 3;
                            myData.Train[1].AllFeetActive = true;
                            myData.Train[1].SetFeet(2, doubleValue.Value);
                            break;

                        case "diameter_coupling":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value <= 0)
                                break;

                            myData.Train[0].Diameter = doubleValue.Value;
                            break;

                        case "stationary_distance_sf1":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value == 0)
                                break;
                            // Any non-zero stationary foot distance marks machine 0 as having all
                            // feet active, though LoadFromStream recomputes this flag at the end.
                            myData.Train[0].AllFeetActive = true;
                            myData.Train[0].FS = doubleValue.Value;
                            break;

                        case "stationary_distance_f1f2":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue || doubleValue.Value <= 0)
                                break;
                            myData.Train[0].AllFeetActive = true;
                            myData.Train[0].SetFeet(1, doubleValue.Value);
                            break;

                        case "sref":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.StationaryDr = doubleValue.Value;
                            break;
                        // These element names include the trailing period, and the name must match
                        // it exactly after trimming and lower-casing.
                        case "s3_horz.":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.StationaryX = doubleValue.Value;
                            break;
                        case "s12_vert.":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.StationaryY = doubleValue.Value;
                            break;

                        case "mref":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.MovableDr = doubleValue.Value;
                            break;
                        case "m3_horz.":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.MovableX = doubleValue.Value;
                            break;
                        case "m12_vert.":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            manualPosition.MovableY = doubleValue.Value;
                            break;

                        case "tolerance_angle":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            // The file stores the tolerance angle scaled by 100, so 5 is passed on
                            // as 0.05. The tolerance offset below is passed on unscaled.
                            myData.Train.SetToleranceAngle(0, doubleValue.Value / 100);
                            break;
                        case "tolerance_offset":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            myData.Train.SetToleranceOffset(0, doubleValue.Value);
                            break;


                        case "box_serial":
                            // The header's box serial replaces whatever CopyTo brought in.
                            myData.BoxSerial = ReadString(myXmlReader);
                            break;

                    }
                }
            }
        }

        private void LoadLockedFeet(XmlReader myXmlReader, TrainMeasurementXml myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        // footcompensations_before is recognised but ignored.
                        case "footcompensations_before":
                            break;
                        case "locked_foot":
                            // A missing or non-numeric foot attribute, or a missing machine
                            // attribute, skips the element.
                            int? lockedIndex = ReadIntegerNullable(ReadStringAttribute("foot", myXmlReader));
                            string machine = ReadStringAttribute("machine", myXmlReader);
                            if (!lockedIndex.HasValue || machine == null)
                                break;
                            // For machine "s", the 1-based foot number is counted from the far end
                            // using machine 0's current TotalFeetpair: with 2 pairs, foot 1 locks
                            // index 1 and foot 2 locks index 0. Any other machine value, including
                            // "m", locks index foot - 1 on machine 1, so foot 1 locks index 0.
                            if (machine.Trim().ToLower().Equals("s"))
                            {
                                myData.Train.SetLock(0, myData.Train[0].TotalFeetpair - lockedIndex.Value);
                            }
                            else
                            {
                                myData.Train.SetLock(1, lockedIndex.Value - 1);
                            }

                            break;
                    }
                }
            }
        }


        private void LoadThermal(XmlReader myXmlReader, TrainMeasurementXml myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    double? doubleValue;
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "thermal_growth":

                            String machine = ReadStringAttribute("machine", myXmlReader);
                            String position = ReadStringAttribute("clockposition", myXmlReader);

                            double offset = 0;
                            double angle = 0;

                            string clockPosition = position.Trim().ToLower();
                            string machineId = machine.Trim().ToLower();
                            // Only the vertical and horizontal positions read values, from the v*
                            // or h* attributes respectively. Any other position leaves both the
                            // offset and the angle at 0.
                            switch (clockPosition)
                            {
                                case "vertical":
                                    doubleValue = ReadDoubleNullable(ReadStringAttribute("vAngle", myXmlReader));
                                    if (doubleValue.HasValue) angle = doubleValue.Value;
                                    doubleValue = ReadDoubleNullable(ReadStringAttribute("vOffset", myXmlReader));
                                    if (doubleValue.HasValue) offset = doubleValue.Value;
                                    break;
                                case "horizontal":
                                    doubleValue = ReadDoubleNullable(ReadStringAttribute("hAngle", myXmlReader));
                                    if (doubleValue.HasValue) angle = doubleValue.Value;
                                    doubleValue = ReadDoubleNullable(ReadStringAttribute("hOffset", myXmlReader));
                                    if (doubleValue.HasValue) offset = doubleValue.Value;
                                    break;
                            }

                            // Both values are stored negated, so vOffset 0.02 and vAngle 0.01 give
                            // ThermalCompensation(-0.02, -0.01).
                            ThermalCompensation th = new ThermalCompensation(-offset, -angle);


                            const string MachineMovable = "m";
                            const string MachineStationary = "s";

                            // All four combinations go into machine 0's Compensation under a key
                            // that names the machine and the direction. Any other machine or
                            // position value is read and then discarded.
                            if (machineId.Equals(MachineMovable) && clockPosition.Equals("horizontal"))
                            {
                                myData.Train[0].Compensation.Add(KindOFCompensation.Mhorizontal, th);
                            }
                            else if (machineId.Equals(MachineMovable) && clockPosition.Equals("vertical"))
                            {
                                myData.Train[0].Compensation.Add(KindOFCompensation.Mvertical, th);
                            }
                            else if (machineId.Equals(MachineStationary) && clockPosition.Equals("horizontal"))
                            {
                                myData.Train[0].Compensation.Add(KindOFCompensation.Shorizontal, th);
                            }
                            else if (machineId.Equals(MachineStationary) && clockPosition.Equals("vertical"))
                            {
                                myData.Train[0].Compensation.Add(KindOFCompensation.Svertical, th);
                            }
                            break;
                    }
                }
            }
        }

        private void LoadMeasurement(XmlReader myXmlReader, TrainMeasurementXml myData)
        {
            // The capacity of 3 is only a starting size, and any number of data elements is
            // collected.
            List<UnitPair> ups = new List<UnitPair>(3);
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "data":
                            // The raw time string is kept on the UnitPair. Only a present
                            // attribute updates currTime, so a data element without a time keeps
                            // the previous value.
                            String s = myXmlReader.GetAttribute("time");

                            if (s != null)
                            {
                                currTime = XmlUtils.CreateDateTime(s);
                            }
                            UnitPair unitPair = new UnitPair();
                            unitPair.Time = s;
                            LoadData(myXmlReader.ReadSubtree(), unitPair);
                            ups.Add(unitPair);
                            break;
                    }
                }
            }
            // All pairs from one measurement element go into a single AddMeasurement call, and a
            // file with several measurement elements makes one call for each.
            myData.Train.AddMeasurement(0, MeasurementAdjustment.NoAdjustment, ups.ToArray(), Measuringmethod.auto); // Auto : Two DETECTORS;
        }

        private void LoadData(XmlReader myXmlReader, UnitPair p)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            // Every unit of one data element writes into the same UnitPair, so a
                            // second unit of the same type replaces the first.
                            LoadUnit(myXmlReader.ReadSubtree(), p);
                            break;
                    }
                }
            }
        }

        private void LoadUnit(XmlReader myXmlReader, UnitPair myData)
        {
            // Values for absent or unparsable elements keep DetectorValue's defaults.
            DetectorValue value = new DetectorValue();

            double? doubleValue;
            // With this empty default, a unit without a type element is treated as movable below.
            String type = "";
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {

                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "type":
                            type = ReadString(myXmlReader);
                            break;

                        case "serial":
                            // Only FormatException is caught, which leaves serialNumber at its
                            // default for non-numeric text. Other exceptions from int.Parse, such
                            // as OverflowException for numbers that are too large, propagate.
                            try
                            {
                                value.serialNumber = int.Parse(ReadString(myXmlReader));
                            }
                            catch (FormatException)
                            {
                            }

                            break;

                        case "detector_software_version":
                            value.detectorSoftwareVersion = ReadString(myXmlReader);
                            break;

                        case "angle":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.angle = doubleValue.Value;
                            break;

                        case "y":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.vertical = doubleValue.Value;
                            break;

                        case "x":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.horizontal = doubleValue.Value;
                            break;

                        // DetectorBatteryLevel
                        case "battery_level":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.batteryLevel = doubleValue.Value;
                            break;

                        // BoxTemperature
                        case "box_temperature":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.boxTemperature = doubleValue.Value;
                            break;

                        // BoxBatteryLevel
                        case "box_battery_level":
                            doubleValue = ReadDoubleNullable(myXmlReader);
                            if (!doubleValue.HasValue)
                                break;
                            value.boxBatteryLevel = doubleValue.Value;
                            break;

                        // DetectorTemperature
                        case "detector_temperature":
                            // The temperature is read as text and converted with the string
                            // overload of ReadDoubleNullable, and an unusable value leaves
                            // temperature unchanged.
                            double? tempValue = ReadDoubleNullable(ReadString(myXmlReader));
                            if (tempValue.HasValue)
                                value.temperature = tempValue.Value;
                            break;

                    }
                }
            }

            // A type of "s" (trimmed, any case) makes this the stationary unit, and everything
            // else becomes the movable unit. In both cases the matching header detector type, if
            // one was read, overrides the default.
            if (type.Trim().ToLower().Equals("s"))
            {
                if (detector_type_stationary.HasValue)
                {
                    value.detectorType = (DetectorTypes)detector_type_stationary.Value;
                }
                myData.SUnit = value;
            }
            else
            {
                if (detector_type_movable.HasValue)
                {
                    value.detectorType = (DetectorTypes)detector_type_movable.Value;
                }
                myData.MUnit = value;
            }
        }
    }
}
