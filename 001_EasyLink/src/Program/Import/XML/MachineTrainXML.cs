/*
 * Builds the XML for a machine train from the parsed head record. Write stamps a box serial into
 * the header and creates a train-data node. It then fills that node with a leading machine,
 * followed by one coupling and one machine for each entry in MAC.M. AddMachine turns two foot
 * distances and their optional limits into feet with constraint children. AddCoupling converts
 * each coupling's angle and offset values through DCF.GetPsd into three sets of S and M detector
 * readings, at -90, 0 and 90 degrees. The static measureCnt links the two: Write resets it to 1
 * and each AddCoupling call takes the next id, so couplings built outside Write continue from
 * wherever the last run left it.
 */
using System;
using System.Linq;
using System.Xml;


namespace EasyLink.Program.Import.XML
{
    class MachineTrainXML
    {
        /// <summary>
        /// Measurement id counter shared by every call; being static, it keeps its value from one
        /// document to the next until Write resets it.
        /// </summary>
        static int measureCnt = 0;

        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode)
        {
            XmlElement trainDataNode = null;

            try
            {
                // Reset so the first coupling of each train gets measurement id 1, the second gets
                // 2, and so on.
                measureCnt = 1;
                
                // A serial below 1, such as 0 or -1, is written as 1. This header child is added
                // before any check below, so it stays in the header even when Write returns null.
                if (myHead.BoxSerial < 1) DCF.AddXMLChild(xdoc, headerNode, @"box_serial", 1);
                else DCF.AddXMLChild(xdoc, headerNode, @"box_serial", myHead.BoxSerial);
                
                trainDataNode = DCF.CreateTrainDataNode(myHead, xdoc);

                // With no couplings in MAC.M the caller gets null rather than a train node that
                // holds only the first machine.
                if (myHead.MAC.M.Count() < 1)
                {
                    return null;
                }

                // The first machine is type 0, with its first foot at distance 0 and its second at
                // S.F1_F2, and it carries whatever foot limits S holds.
                trainDataNode.AppendChild(AddMachine(myHead, xdoc, 0, 0, myHead.MAC.S.F1_F2, myHead.MAC.S.V_F1, myHead.MAC.S.V_F2, myHead.MAC.S.H_F1, myHead.MAC.S.H_F2));

                for (int n = 0; n < myHead.MAC.M.Count(); n++)
                {
                    // Coupling n is appended before the machine it leads to, so the output
                    // alternates machine, coupling, machine for each entry.
                    trainDataNode.AppendChild(AddCoupling(myHead, xdoc, n, myHead.MAC.M[n]));
                    // Each following machine is type 2, with foot distances taken as differences
                    // of the coupling's positions: _1_M 100, _1_3 250 and _1_4 600 give 150 and
                    // 350. The -30000000 values suppress every constraint.
                    trainDataNode.AppendChild(AddMachine(myHead, xdoc, 2, myHead.MAC.M[n]._1_3 - myHead.MAC.M[n]._1_M, myHead.MAC.M[n]._1_4 - myHead.MAC.M[n]._1_3, -30000000, -30000000, -30000000, -30000000));
                }
            }
            catch(Exception)
            {
                // Any exception from the header, DCF or the loop yields null, and the header's
                // box_serial is left in place.
                return null;
            }

            return trainDataNode;

        }

        /// <summary>
        /// Builds one machine element of the given type with two foot children, at distances F1 and
        /// F2 in that order. A limit is written only when it is above -20000000, so the -30000000
        /// defaults leave a foot with just its distance. On each foot a vertical constraint is
        /// appended before a horizontal one.
        /// </summary>
        public static XmlElement AddMachine(Head myHead, XmlDocument xdoc, int type, double F1, double F2, double foot_V_F1 = -30000000, double foot_V_F2 = -30000000, double foot_H_F1 = -30000000, double foot_H_F2 = -30000000)
        {
            XmlElement machineNode = null;
            XmlElement feetNode = null;
            XmlElement footNode = null;
            XmlElement constraintNode = null;

            machineNode = xdoc.CreateElement(@"machine");
            DCF.AddXMLChild(xdoc, machineNode, @"type", type);
            feetNode = xdoc.CreateElement(@"feet");

            footNode = xdoc.CreateElement(@"foot");
            DCF.SetAttribute(footNode, @"distance", F1);
            if (foot_V_F1 > -20000000)
            {
                // A new constraint element is created for every limit; the variable is reused only
                // as a name.
                constraintNode = xdoc.CreateElement(@"constraint");
                DCF.SetAttribute(constraintNode, @"orientation", @"vertical");
                DCF.SetAttribute(constraintNode, @"limit", foot_V_F1);
                footNode.AppendChild(constraintNode);
            }

            if (foot_H_F1 > -20000000)
            {
                constraintNode = xdoc.CreateElement(@"constraint");
                DCF.SetAttribute(constraintNode, @"orientation", @"horizontal");
                DCF.SetAttribute(constraintNode, @"limit", foot_H_F1);
                footNode.AppendChild(constraintNode);
            }

            feetNode.AppendChild(footNode);

            // The second foot is built the same way from F2 and its two limits.
            footNode = xdoc.CreateElement(@"foot");
            DCF.SetAttribute(footNode, @"distance", F2);
            if (foot_V_F2 > -20000000)
            {
                constraintNode = xdoc.CreateElement(@"constraint");
                DCF.SetAttribute(constraintNode, @"orientation", @"vertical");
                DCF.SetAttribute(constraintNode, @"limit", foot_V_F2);
                footNode.AppendChild(constraintNode);
            }

            if (foot_H_F2 > -20000000)
            {
                constraintNode = xdoc.CreateElement(@"constraint");
                DCF.SetAttribute(constraintNode, @"orientation", @"horizontal");
                DCF.SetAttribute(constraintNode, @"limit", foot_H_F2);
                footNode.AppendChild(constraintNode);
            }
            feetNode.AppendChild(footNode);

            machineNode.AppendChild(feetNode);

            return machineNode;
        }

        /// <summary>
        /// Builds one coupling element: dimensions from the coupling's positions, then one
        /// measurement holding three data entries with S and M readings at -90, 0 and 90 degrees.
        /// The id does not come from n but from the shared counter.
        /// </summary>
        public static XmlElement AddCoupling(Head myHead, XmlDocument xdoc, int n, Head.M_t mt)
        {
            XmlElement couplingNode = null;
            XmlElement dimensionsNode = null;
            XmlElement measurementNode = null;
            XmlElement dataNode = null;
            XmlElement unitNode = null;

            couplingNode = xdoc.CreateElement(@"coupling");
            DCF.AddXMLChild(xdoc, couplingNode, @"type", 0);

            dimensionsNode = xdoc.CreateElement(@"dimensions");
            // fs is the absolute S position, and sc and sm are measured from it: _1_S 100, _1_C
            // 300 and _1_M 700 give fs 100, sc 200 and sm 600.
            DCF.SetAttribute(dimensionsNode, @"fs", mt._1_S);
            DCF.SetAttribute(dimensionsNode, @"sc", mt._1_C - mt._1_S);
            DCF.SetAttribute(dimensionsNode, @"sm", mt._1_M - mt._1_S);
            couplingNode.AppendChild(dimensionsNode);

            measurementNode = xdoc.CreateElement(@"measurement");
            // Post-increment: the current value becomes this id and the counter moves on for the
            // next coupling.
            measurementNode.SetAttribute(@"id", (measureCnt++).ToString());

            double V_S;
            double V_M;
            double H_S;
            double H_M;
            double X;

            // The train file holds detector serials as integers (TrainMeasurementXml parses them
            // as int); a serial that is not a number, or none, is written as 0.
            int serialS, serialM;
            int.TryParse(myHead.GetDetectorSerialNumber(0), out serialS);
            int.TryParse(myHead.GetDetectorSerialNumber(1), out serialM);

            // Turns the coupling's angle and offset values into detector readings; the distances
            // passed are all relative to _1_S, with the last one being M minus C. The vertical
            // pair goes first, so H_S and H_M receive the vertical readings and V_S and V_M the
            // horizontal ones.
            DCF.GetPsd(mt._1_M - mt._1_S, mt._1_C - mt._1_S, mt._1_C - mt._1_S, mt._1_M - mt._1_C, mt.V_ang, mt.V_offset, mt.H_ang, mt.H_offset, out H_S, out H_M, out V_S, out V_M, out X);

            double YS;
            double YM;
            // The train fits each reading as -X sin(angle) + Y cos(angle): at -90 degrees only the
            // horizontal reading counts, so YS = V_S and YM = V_M.
            YS = 0.0 * 0.0 + H_S * 0.0 + V_S * 1.0;
            YM = 0.0 * 0.0 + H_M * 0.0 + V_M * 1.0;
            dataNode = xdoc.CreateElement("data");
            // Every data entry gets the same time from myHead.date, so the three positions cannot
            // be told apart by time.
            DCF.SetAttribute(dataNode, "time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

            unitNode = xdoc.CreateElement("unit");
            // The S unit takes its serial, version text and temperatures from detector 0, and the
            // M unit takes them from detector 1. x, both battery levels and the internal type are
            // fixed values written in every entry.
            DCF.SetAttribute(unitNode, "type", "S");
            DCF.SetAttribute(unitNode, "serial", serialS);
            DCF.SetAttribute(unitNode, "internal_type", 258.ToString());
            // The detector software version field is filled with the serial text the unit sent.
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(0));
            DCF.SetAttribute(unitNode, "angle", -90.0);
            DCF.SetAttribute(unitNode, "y", YS);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            // One detector temperature fills both box_temperature and detector_temperature.
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(0));
            dataNode.AppendChild(unitNode);

            unitNode = xdoc.CreateElement("unit");
            DCF.SetAttribute(unitNode, "type", "M");
            DCF.SetAttribute(unitNode, "serial", serialM);
            DCF.SetAttribute(unitNode, "internal_type", 259.ToString());
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(1));
            DCF.SetAttribute(unitNode, "angle", -90.0);
            DCF.SetAttribute(unitNode, "y", YM);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(1));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(1));
            dataNode.AppendChild(unitNode);


            measurementNode.AppendChild(dataNode);


            // At 0 degrees only the vertical reading counts, so YS = H_S.
            YS = 0.0 * 1.0 + H_S * 1.0 + V_S * 0.0;
            YM = 0.0 * 1.0 + H_M * 1.0 + V_M * 0.0;
            // The second entry is identical to the first apart from angle 0 and the readings.
            dataNode = xdoc.CreateElement("data");
            DCF.SetAttribute(dataNode, "time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

            unitNode = xdoc.CreateElement("unit");
            DCF.SetAttribute(unitNode, "type", "S");
            DCF.SetAttribute(unitNode, "serial", serialS);
            DCF.SetAttribute(unitNode, "internal_type", 258.ToString());
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(0));
            DCF.SetAttribute(unitNode, "angle", 0.0);
            DCF.SetAttribute(unitNode, "y", YS);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(0));
            dataNode.AppendChild(unitNode);
            
            unitNode = xdoc.CreateElement("unit");
            DCF.SetAttribute(unitNode, "type", "M");
            DCF.SetAttribute(unitNode, "serial", serialM);
            DCF.SetAttribute(unitNode, "internal_type", 259.ToString());
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(1));
            DCF.SetAttribute(unitNode, "angle", 0.0);
            DCF.SetAttribute(unitNode, "y", YM);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(1));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(1));
            dataNode.AppendChild(unitNode);
            measurementNode.AppendChild(dataNode);


            // At 90 degrees the horizontal reading is negated, so V_S 12 gives YS -12.
            YS = 0.0 * 0.0 + H_S * 0.0 + V_S * -1.0;
            YM = 0.0 * 0.0 + H_M * 0.0 + V_M * -1.0;
            // Third entry, at 90 degrees; after it the whole measurement is attached to the
            // coupling.
            dataNode = xdoc.CreateElement("data");
            DCF.SetAttribute(dataNode, "time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

            unitNode = xdoc.CreateElement("unit");
            DCF.SetAttribute(unitNode, "type", "S");
            DCF.SetAttribute(unitNode, "serial", serialS);
            DCF.SetAttribute(unitNode, "internal_type", 258.ToString());
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(0));
            DCF.SetAttribute(unitNode, "angle", 90.0);
            DCF.SetAttribute(unitNode, "y", YS);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(0));
            dataNode.AppendChild(unitNode);
            unitNode = xdoc.CreateElement("unit");
            DCF.SetAttribute(unitNode, "type", "M");
            DCF.SetAttribute(unitNode, "serial", serialM);
            DCF.SetAttribute(unitNode, "internal_type", 259.ToString());
            DCF.SetAttribute(unitNode, "detector_software_version", myHead.GetDetectorSerialNumber(1));
            DCF.SetAttribute(unitNode, "angle", 90.0);
            DCF.SetAttribute(unitNode, "y", YM);
            DCF.SetAttribute(unitNode, "x", 1000000.ToString());
            DCF.SetAttribute(unitNode, "battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "box_temperature", myHead.GetDetectorTemperature(1));
            DCF.SetAttribute(unitNode, "box_battery_level", 4.ToString());
            DCF.SetAttribute(unitNode, "detector_temperature", myHead.GetDetectorTemperature(1));
            dataNode.AppendChild(unitNode);

            measurementNode.AppendChild(dataNode);

            couplingNode.AppendChild(measurementNode);

            return couplingNode;
        }
    }
}
