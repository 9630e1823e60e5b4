/*
 * Writes a plumbline measurement from the PLU lines of the head record. Write adds the box serial
 * to the header and creates the measurement node. For each line whose trimmed id is 9-3 or 6-12,
 * it adds two data elements. The first labels every point with the first number and uses Pos_1;
 * the second labels them with the second number and uses Pos_2. Addunit builds each point's unit
 * from the line label and the point's number, reference flag, rounded distance and y value.
 */
using System;
using System.Linq;
using System.Xml;

using Measurements;

namespace EasyLink.Program.Import.XML
{
    public class PlumblineXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode)
        {
            XmlElement measurementNode = null;

            try
            {
                int m;
                int p;
                string line;
                // The box serial is written as it stands here, with no replacement for values
                // below 1 as in MachineTrainXML.
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                measurementNode = DCF.CreateMeasurementNode(myHead, xdoc);

                XmlElement unitNode;

                for (m = 0; m < myHead.PLU.P.Count(); m++)
                {
                    // Ids are compared after trimming, so " 9-3 " matches. An empty or all-space
                    // id is skipped, and any id other than these two exact strings adds nothing.
                    line = myHead.PLU.P[m].id.Trim();

                    if (line.Length > 0)
                    {

                        if (line.Equals("9-3"))
                        {
                            XmlElement dataNode9 = null;
                            dataNode9 = xdoc.CreateElement("data");
                            dataNode9.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

                            for (p = 0; p < myHead.PLU.P[m].nrOfPoint; p++)
                            {
                                unitNode = Addunit(myHead, xdoc, "9", myHead.PLU.P[m].Point[p].number, myHead.PLU.P[m].Point[p].isRef, myHead.PLU.P[m].Point[p].Distance, myHead.PLU.P[m].Point[p].Pos_1);
                                if (unitNode != null)
                                {
                                    dataNode9.AppendChild(unitNode);
                                }
                            }
                            measurementNode.AppendChild(dataNode9);

                            // A new data element covers the same points, now labelled 3 and read
                            // from Pos_2.
                            dataNode9 = xdoc.CreateElement("data");
                            dataNode9.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));
                            for (p = 0; p < myHead.PLU.P[m].nrOfPoint; p++)
                            {
                                unitNode = Addunit(myHead, xdoc, "3", myHead.PLU.P[m].Point[p].number, myHead.PLU.P[m].Point[p].isRef, myHead.PLU.P[m].Point[p].Distance, myHead.PLU.P[m].Point[p].Pos_2);
                                if (unitNode != null)
                                {
                                    dataNode9.AppendChild(unitNode);
                                }
                            }
                            measurementNode.AppendChild(dataNode9);
                        }

                        if (line.Equals("6-12"))
                        {
                            XmlElement dataNode6 = null;
                            dataNode6 = xdoc.CreateElement("data");
                            dataNode6.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

                            for (p = 0; p < myHead.PLU.P[m].nrOfPoint; p++)
                            {
                                // Same pattern as 9-3: Pos_1 under label 6, then Pos_2 under label
                                // 12.
                                unitNode = Addunit(myHead, xdoc, "6", myHead.PLU.P[m].Point[p].number, myHead.PLU.P[m].Point[p].isRef, myHead.PLU.P[m].Point[p].Distance, myHead.PLU.P[m].Point[p].Pos_1);
                                if (unitNode != null)
                                {
                                    dataNode6.AppendChild(unitNode);
                                }
                            }
                            measurementNode.AppendChild(dataNode6);

                            dataNode6 = xdoc.CreateElement("data");
                            dataNode6.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));
                            for (p = 0; p < myHead.PLU.P[m].nrOfPoint; p++)
                            {
                                unitNode = Addunit(myHead, xdoc, "12", myHead.PLU.P[m].Point[p].number, myHead.PLU.P[m].Point[p].isRef, myHead.PLU.P[m].Point[p].Distance, myHead.PLU.P[m].Point[p].Pos_2);
                                if (unitNode != null)
                                {
                                    dataNode6.AppendChild(unitNode);
                                }
                            }
                            measurementNode.AppendChild(dataNode6);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception discards the measurement and returns null, while the box_serial
                // child already added to the header stays.
                return null;
            }

            return measurementNode;
        }

        // Takes the line ID as a string instead of an index.
        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, string id, int p, bool isRef, double distance, double y)
        {
            // The serial always comes from detector 0, whatever the point. Math.Round on a double
            // rounds halves to the nearest even number, so 2.5 becomes 2 and 3.5 becomes 4.
            XmlElement unitNode = null;

            unitNode = xdoc.CreateElement("unit");
            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(0));			//serial number of box
            DCF.AddXMLChild(xdoc, unitNode, "line", id);
            DCF.AddXMLChild(xdoc, unitNode, "point_number", p);     //1-based point number
            DCF.AddXMLChild(xdoc, unitNode, "ref", isRef);				//reference point ID (true/false)
            DCF.AddXMLChild(xdoc, unitNode, "distance", Math.Round(distance));			//distaNce between points, in microns
            DCF.AddXMLChild(xdoc, unitNode, "y", y);
            // Here p is the point's own number, not a loop index. Point number 1 therefore reads
            // detector temperature index 2, and only when at least three temperatures exist.
            if (myHead.NrOfTemperature() > 0) DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            if (myHead.NrOfTemperature() > p + 1) DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(p + 1));

            return unitNode;
        }
    }
}
