/*
 * Builds a cardan shaft alignment object from XML by reading the same stream twice. The shared
 * measurement reader first fills the common fields; a second reader then walks the measurements
 * element and hands machine data, locked feet and measurement blocks to nested loaders, each given
 * a subtree reader. Unit records inside each data block are paired into one S reading and one M
 * reading and pushed onto the result. Instance fields carry state between the loaders during a
 * load: the time stamp given to each record, the locked-foot flags (cleared at the start of each
 * load) and the live settings read from machine data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using Measurements.Shaft.Cardan;

namespace Measurements.Utilities.Xml
{
        public class CardanShaftXml : XmlUtils
        {
            /// <summary>
            /// Time stamp copied onto each unit record. It starts as the measurement's time from
            /// the common header and is replaced whenever a data element carries attributes, so
            /// each record takes the time of the data block that contains it.
            /// </summary>
            DateTime currTime = DateTime.Now;
            /// <summary>
            /// Four flags indexed (foot - 1) * 2 + machine, where machine is 1 for an "s" machine
            /// and 0 otherwise: foot 1 uses slots 0 and 1, and foot 2 uses slots 2 and 3.
            /// </summary>
            private bool[] lockedFoot = new bool[4] { false, false, false, false };

            /// <summary>
            /// Filled by LoadMachineData from the has_live_horizontal, liveangles_horizontal,
            /// lives_horizontal and livem_horizontal elements; an element that is missing or does
            /// not read as a value leaves the previous value in place.
            /// </summary>
            private bool hasLive_Horizontal = false;
            private double liveAngleS_Horizontal;
            private double liveS_Horizontal;
            private double liveM_Horizontal;

            /// <summary>
            /// Filled the same way from the matching *_vertical elements.
            /// </summary>
            private bool hasLive_Vertical = false;
            private double liveAngleS_Vertical;
            private double liveS_Vertical;
            private double liveM_Vertical;


            public class CardanMeasurement
            {
                public ShaftAlignmentCardan.CardanMeasurementRecord rs;
                public ShaftAlignmentCardan.CardanMeasurementRecord rm;
            }

            /// <summary>
            /// Wraps the text as UTF-8 bytes in a memory stream, which can seek as LoadFromStream's
            /// two passes need; FilePath is left unset.
            /// </summary>
            public ShaftAlignmentCardan LoadFromString(string str)
            {
                using (MemoryStream myMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
                {
                    return LoadFromStream(myMemoryStream);
                }
            }


            /// <summary>
            /// Opens the file read-only and sets the result's path only after parsing has
            /// succeeded; the using block closes the stream in either case.
            /// </summary>
            public ShaftAlignmentCardan Load(string filename)
            {
                using (FileStream myFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    ShaftAlignmentCardan myData = LoadFromStream(myFileStream);
                    myData.FilePath = filename;
                    return myData;
                }
            }

            public ShaftAlignmentCardan LoadFromStream(Stream stream)
            {
                string time = DateTime.Now.Ticks.ToString();

                ShaftAlignmentCardan sd = new ShaftAlignmentCardan();
                Measurement tempMeasurement = null;
                XmlTextReader myXmlReader;

                //Reset foot lock
                for (int i = 0; i < lockedFoot.Length; i++)
                    lockedFoot[i] = false;


                // First pass: the shared measurement reader parses the common header fields, which
                // are copied onto the new cardan object before the cardan-specific pass.
                tempMeasurement = MeasurementXml.LoadFromStream(stream);
                // Rewinds for the second pass, so the stream must support seeking; the file and
                // memory streams from Load and LoadFromString both do.
                stream.Position = 0;

                tempMeasurement.CopyTo(sd);
                currTime = tempMeasurement.Time;

                myXmlReader = new XmlTextReader(stream);
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched.
                myXmlReader.XmlResolver = null;

                while (myXmlReader.Read())
                {
                    if (myXmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Element names are trimmed and lower-cased here and in every nested
                        // loader, so <Measurements> and <measurements> both match; unknown
                        // elements are passed over by the loop.
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "measurements":
                                // ReadSubtree gives the nested loader a reader bounded by this
                                // element, so its loop ends at the element's end tag and this loop
                                // resumes after it.
                                LoadMeasurements(myXmlReader.ReadSubtree(), ref sd);
                                break;
                    
                        }
                    }
                }
                // Only slot 2 is used: foot 2 on a machine whose attribute is not "s". Example:
                // <locked_foot foot="2" machine="m"/> sets slot (2-1)*2+0 = 2 and so Foot2Locked,
                // while machine="s" sets slot 3, which is not copied.
                if (lockedFoot[2])
                    sd.Foot2Locked = true;

                return sd;
            }


            /// <summary>
            /// Dispatches the children of the measurements element. With several measurement
            /// elements, the records of each are added, and the id of the last one carrying an id
            /// attribute becomes MeasurementID.
            /// </summary>
            private void LoadMeasurements(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "machine_data":
                            LoadMachineData(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        case "locked_feet":
                            LoadLockedFeet(myXmlReader.ReadSubtree(), ref myData);
                            break;
                        case "measurement":
                            if (myXmlReader.HasAttributes)
                            {
                                string tempS = myXmlReader.GetAttribute("id");
                                if (tempS != null)
                                {
                                    myData.MeasurementID = tempS;
                                }
                            }
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
                            break;
                    }
                }
            }
        }

            /// <summary>
            /// Reads machine geometry and settings. Each numeric value is applied only when it
            /// reads as a value, so an absent or empty element leaves the existing target value
            /// untouched; box_serial is taken as text with no such check.
            /// </summary>
            private void LoadMachineData(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
            {
                while (myXmlReader.Read())
                {
                    if (myXmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch (myXmlReader.Name.Trim().ToLower())
                        {
                            case "distance_sm":
                                double? tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    myData.DistanceSM = (double)tempDouble;
                                break;
                            case "distance_f1f2":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    myData.DistanceF1F2 = (double)tempDouble;
                                break;
                            case "diameter_coupling":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    myData.ShaftDiameterM = (double)tempDouble;
                                break;
                            case "has_live_horizontal":
                                bool? tempBool = ReadBoolNullable(myXmlReader);
                                if (tempBool != null)
                                    hasLive_Horizontal = (bool)tempBool;
                                break;
                            case "liveangles_horizontal":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveAngleS_Horizontal = (double)tempDouble;
                                break;
                            case "lives_horizontal":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveS_Horizontal = (double)tempDouble;
                                break;
                            case "livem_horizontal":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveM_Horizontal = (double)tempDouble;
                                break;
                            case "has_live_vertical":
                                tempBool = ReadBoolNullable(myXmlReader);
                                if (tempBool != null)
                                    hasLive_Vertical = (bool)tempBool;
                                break;
                            case "liveangles_vertical":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveAngleS_Vertical = (double)tempDouble;
                                break;
                            case "lives_vertical":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveS_Vertical = (double)tempDouble;
                                break;
                            case "livem_vertical":
                                tempDouble = ReadDoubleNullable(myXmlReader);
                                if (tempDouble != null)
                                    liveM_Vertical = (double)tempDouble;
                                break;

                            case "box_serial":
                                myData.BoxSerial = ReadString(myXmlReader);
                                break;

                        }
                    }
                }
            }


        private void LoadLockedFeet(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
        {
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "locked_foot":
                            // A missing or non-integer foot attribute makes int.Parse throw, and
                            // that exception ends the whole load.
                            int foot = int.Parse(myXmlReader.GetAttribute("foot"));
                            // Any machine value other than "s" (trimmed, any case) counts as
                            // machine index 0.
                            int machine = (myXmlReader.GetAttribute("machine").Trim().ToLower() == "s" ? 1 : 0);
                            // Feet are numbered 1 and 2; any other foot number is ignored.
                            if (foot > 0 && foot <= lockedFoot.Length / 2)
                                lockedFoot[(foot - 1) * 2 + machine] = true;

                            break;
                    }
                }
            }

        }


        /// <summary>
        /// When a data element has any attributes, ReadDateTimeAttribute's result replaces currTime
        /// before its units are read, so all records in that block share that time stamp.
        /// </summary>
        private void LoadMeasurement(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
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

        /// <summary>
        /// Pairs unit records into an S record and an M record and pushes each complete pair.
        /// Example: units S, M, M, S push (S1, M1) and then (S2, M2); units S, S, M push (S2, M)
        /// because the second S replaces the first. A last record without a partner is dropped when
        /// the element ends.
        /// </summary>
        private void LoadData(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
        {
            ShaftAlignmentCardan.CardanMeasurementRecord tempMR = null;
            ShaftAlignmentCardan.CardanMeasurementRecord tempMR_0 = null;
            ShaftAlignmentCardan.CardanMeasurementRecord tempMR_180 = null;

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "unit":
                            tempMR = LoadUnit(myXmlReader.ReadSubtree(), ref myData);

                            if (tempMR != null)
                            {
                                // Anything other than "s" is filed as the M reading.
                                if (tempMR.type.Trim().ToLower().Equals("s"))
                                    tempMR_0   = tempMR;
                                else
                                    tempMR_180 = tempMR;
                            }

                            if (tempMR_0 != null && tempMR_180 != null)
                            {
                                myData.PushMeasurementRecords(tempMR_0, tempMR_180);
                                tempMR_0 = null;
                                tempMR_180 = null;
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Builds one record from a unit element, stamped with currTime. Fields whose elements are
        /// missing keep the record's defaults, and serials and temperatures are also reported to
        /// the cardan object as they are read.
        /// </summary>
        private ShaftAlignmentCardan.CardanMeasurementRecord LoadUnit(XmlReader myXmlReader, ref ShaftAlignmentCardan myData)
        {
            ShaftAlignmentCardan.CardanMeasurementRecord tempMR = new ShaftAlignmentCardan.CardanMeasurementRecord();
            tempMR.time = currTime;

            double? tempDouble;
            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "type":
                            if (XmlUtils.ReadString(myXmlReader).Trim().ToLower().Equals("s"))
                                tempMR.type = "S";
                            else
                                tempMR.type = "M";
                            break;
                        case "detector_type_movable":
                            tempMR.detectorType = XmlUtils.ReadString(myXmlReader);
                            break;
                        case "serial":
                            tempMR.DetectorSerialNumber = XmlUtils.ReadString(myXmlReader);
                            myData.AddDetectorSerial(tempMR.DetectorSerialNumber);
                            break;
                        case "detector_software_version":
                            tempMR.DetectorVersion = XmlUtils.ReadString(myXmlReader);
                            break;

                        case "angle":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                tempMR.angle = (double)tempDouble;
                            break;
                        case "x":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                tempMR.x = (double)tempDouble;
                            break;
                        case "y":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            // The y element is stored as the record's raw data value.
                            if (tempDouble != null)
                                tempMR.rawDatavalue = (double)tempDouble;
                            break;


                        case "battery_level":
                            tempMR.DetectorBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            tempMR.BoxTemperature = ReadString(myXmlReader);
                            break;
                        case "box_battery_level":
                            tempMR.BoxBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "detector_temperature":
                            tempMR.DetectorTemperature = ReadString(myXmlReader);
                            // The temperature text is kept as read and is also parsed with
                            // ReadDoubleNullable; the nullable result goes to AddTemperature.
                            myData.AddTemperature(ReadDoubleNullable(tempMR.DetectorTemperature));
                            break;

                    }
                }
            }

            return tempMR;
        }


    }
}
