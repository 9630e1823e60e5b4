/*
 * Writes a vertical shaft alignment. Write records fixed and measured machine data in the header
 * and converts the 6-12 and 3-9 angle and offset values through DCF.GetPsd into S and M readings.
 * It then adds three data entries at -90, 0 and 90 degrees. DataNode pairs an S and an M unit for
 * one position, and UnitNode builds each unit from detector p's serial and temperatures.
 */
using System;
using System.Xml;


namespace EasyLink.Program.Import.XML
{
    class ShaftVerticalXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementNode = null;

            try
            {
                Measurements.UnitConverter converter;

                converter = new Measurements.UnitConverter();
                converter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;

                DCF.AddXMLChild(xdoc, headerNode, "using_9123", true);

                XmlElement machineDataNode = xdoc.CreateElement("machine_data");
                DCF.AddXMLChild(xdoc, machineDataNode, "Distance_SM", myHead.SM);
                DCF.AddXMLChild(xdoc, machineDataNode, "Distance_SC", myHead.SC);
                DCF.AddXMLChild(xdoc, machineDataNode, "Diameter_coupling", 0);
                // The flange diameter comes from diameter 0 and the bolt count from BoltS; the
                // coupling diameter is fixed at 0.
                DCF.AddXMLChild(xdoc, machineDataNode, "Diameter_flange", myHead.GetDiameter(0));
                DCF.AddXMLChild(xdoc, machineDataNode, "Number_of_bolts", myHead.BoltS);

                measurementNode = DCF.CreateMeasurementNode(myHead, xdoc);

                double S_V;
                double S_H;
                double M_V;
                double M_H;
                double X;

                // The 6-12 pair is passed as the vertical input and the 3-9 pair as the horizontal
                // one. Unlike ShaftHorizontalXML, no thermal correction is applied.
                DCF.GetPsd(myHead.SM, myHead.SC, myHead.SC, myHead.SM - myHead.SC, myHead.VER._6_12_ang, myHead.VER._6_12_offset, myHead.VER._3_9_ang, myHead.VER._3_9_offset, out S_V, out M_V, out S_H, out M_H, out X);

                // Any serial from 0 upward is written; -1 or lower leaves box_serial out.
                if (myHead.BoxSerial > -1)
                {
                    DCF.AddXMLChild(xdoc, machineDataNode, @"box_serial", myHead.BoxSerial);
                }


                headerNode.AppendChild(machineDataNode);

                // Same mapping as in ShaftHorizontalXML: horizontal at -90, vertical at 0 and
                // negated horizontal at 90, with S first and M second.
                double p1x = 0.0 * 0.0 + S_V * 0.0 + S_H * 1.0;
                double p1y = 0.0 * 0.0 + M_V * 0.0 + M_H * 1.0;
                measurementNode.AppendChild(DataNode(myHead, xdoc, 0, -90.0, p1x, p1y));

                double p2x = 0.0 * 1.0 + S_V * 1.0 + S_H * 0.0;
                double p2y = 0.0 * 1.0 + M_V * 1.0 + M_H * 0.0;
                measurementNode.AppendChild(DataNode(myHead, xdoc, 1, 0, p2x, p2y));

                double p3x = 0.0 * 0.0 + S_V * 0.0 + S_H * -1.0;
                double p3y = 0.0 * 0.0 + M_V * 0.0 + M_H * -1.0;
                measurementNode.AppendChild(DataNode(myHead, xdoc, 2, 90.0, p3x, p3y));
            }
            catch (Exception err)
            {
            }

            // Exceptions are absorbed, and the return value is null or a partial measurement
            // depending on where the failure happened.
            return measurementNode;
        }

        public static XmlElement DataNode(Head myHead, XmlDocument xdoc, int p, double ang, double Ys, double Ym)
        {
            XmlElement dataNode = null;

            dataNode = xdoc.CreateElement("data");
            dataNode.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

            dataNode.AppendChild(UnitNode(myHead, xdoc, "S", p, ang, Ys));
            dataNode.AppendChild(UnitNode(myHead, xdoc, "M", p, ang, Ym));

            return dataNode;
        }

        /// <summary>
        /// box_temperature and detector_temperature both read index p. detector_temperature needs
        /// more than p + 1 temperatures, otherwise the literal "23" is written: with two
        /// temperatures, p = 1 falls back to "23" while p = 0 reads index 0.
        /// </summary>
        public static XmlElement UnitNode(Head myHead, XmlDocument xdoc, string type, int p, double ang, double Y)
        {
            XmlElement unitNode = null;
            Measurements.UnitConverter converter;
            converter = new Measurements.UnitConverter();

            unitNode = xdoc.CreateElement("unit");
            DCF.AddXMLChild(xdoc, unitNode, "point_number", (p + 1).ToString());
            DCF.AddXMLChild(xdoc, unitNode, "type", type);
            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(p));
            DCF.AddXMLChild(xdoc, unitNode, "angle", ang);
            DCF.AddXMLChild(xdoc, unitNode, "y", Y);
            if (myHead.NrOfTemperature() > 0) DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(p));
            if (myHead.NrOfTemperature() > (p + 1)) DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(p));
            else DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", "23");

            return unitNode;
        }

    }
}
