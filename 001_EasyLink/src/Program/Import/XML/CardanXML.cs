/*
 * Writes a record's shaft angle data as XML: a machine_data element with the distances and fixed
 * zero or false values goes into headerNode, and three data entries go into the measurements node
 * that is returned. Write turns the stored vertical and horizontal angles into offsets at two
 * distances. DataNode and UnitNode then wrap each pair into S and M units at angles -90, 0 and 90.
 * After an exception it returns the measurements node as built so far, or null if that node was
 * not yet created.
 */
using System;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class CardanXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementsNode = null;

            try
            {
                double M2S, C2S, YSS, YSM, YMS, YMM, ang;
                XmlElement mainNode = null;

                mainNode = xdoc.CreateElement("machine_data");
                DCF.AddXMLChild(xdoc, mainNode, "Distance_SM", myHead.SM);
                DCF.AddXMLChild(xdoc, mainNode, "Distance_F1F2", myHead.F1F2);
                DCF.AddXMLChild(xdoc, mainNode, "Diameter_coupling", 0);

                DCF.AddXMLChild(xdoc, mainNode, "Has_Live_Horizontal", false);
                DCF.AddXMLChild(xdoc, mainNode, "LiveAngleS_Horizontal", 0);
                DCF.AddXMLChild(xdoc, mainNode, "LiveS_Horizontal", 0);
                DCF.AddXMLChild(xdoc, mainNode, "LiveM_Horizontal", 0);

                DCF.AddXMLChild(xdoc, mainNode, "Has_Live_Vertical", false);
                DCF.AddXMLChild(xdoc, mainNode, "LiveAngleS_Vertical", 0);
                DCF.AddXMLChild(xdoc, mainNode, "LiveS_Vertical", 0);
                DCF.AddXMLChild(xdoc, mainNode, "LiveM_Vertical", 0);

                headerNode.AppendChild(mainNode);

                measurementsNode = DCF.CreateMeasurementNode(myHead, xdoc); 

                // Both distances are shortened by fixed amounts before use: SC by 23 and SM by 46.
                M2S = myHead.SM;
                C2S = myHead.SC;
                C2S -= 23;
                M2S -= 46;

                // Each axis gives y = -ang·C2S at S, and M adds M2S·ang to that. For example,
                // V_ang 0.01, SC 123 and SM 246 give C2S 100 and M2S 200, so YSS = -1 and YMS = 1.
                YSS = 0;
                ang = myHead.CAR.V_ang;
                YSS = YSS - ang * C2S;
                YMS = YSS + M2S * ang;

                YSM = 0;
                ang = myHead.CAR.H_ang;
                YSM = YSM - ang * C2S;
                YMM = YSM + M2S * ang;

                double a;
                double h;

                // The weights pick one axis for each position: horizontal values at -90, vertical
                // values at 0, and horizontal values negated at 90.
                a = 0 + YSS * 0 + YSM * 1;
                h = 0 + YMS * 0 + YMM * 1;
                measurementsNode.AppendChild(DataNode(myHead, xdoc, 1, -90, a, h));

                a = 0 + YSS * 1 + YSM * 0;
                h = 0 + YMS * 1 + YMM * 0;
                measurementsNode.AppendChild(DataNode(myHead, xdoc, 2, 00, a, h));

                a = 0 + YSS * 0 + YSM * -1;
                h = 0 + YMS * 0 + YMM * -1;
                measurementsNode.AppendChild(DataNode(myHead, xdoc, 3, 90, a, h));
            }
            catch (Exception)
            {
            }
            return measurementsNode;
        }

        /// <summary>
        /// Builds one data element, stamped with the record's date, that holds an S unit with Ys
        /// and an M unit with Ym at the same angle.
        /// </summary>
        public static XmlElement DataNode(Head myHead, XmlDocument xdoc, int p, double ang, double Ys, double Ym)
        {
            XmlElement measurementNode = null;
            
            measurementNode = xdoc.CreateElement("data");
            measurementNode.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

            measurementNode.AppendChild(UnitNode(myHead, xdoc, p, "S", ang, Ys));

            measurementNode.AppendChild(UnitNode(myHead, xdoc, p, "M", ang, Ym));

            return measurementNode;
        }

        public static XmlElement UnitNode(Head myHead, XmlDocument xdoc, int p, string type, double ang, double Y)
        {
            XmlElement unitNode = null;

            unitNode = xdoc.CreateElement("unit");

            DCF.AddXMLChild(xdoc, unitNode, "type", type);

            // Both units take the first detector serial, and at most two temperatures are written,
            // in the same way as the other writers.
            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(0));

            DCF.AddXMLChild(xdoc, unitNode, "angle", ang);

            DCF.AddXMLChild(xdoc, unitNode, "y", Y);

            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            }
            if (myHead.NrOfTemperature() > 1)
            {
                DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(1));
            }
            return unitNode;
        }

    }
}
