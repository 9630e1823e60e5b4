/*
 * Builds the XML for a vibrometer reading. Write adds the box serial and a machine_data element
 * with an empty rpm to the header. It then returns a measurement node with one data element.
 */
using Measurements.Utilities.Xml;
using System;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class VibrometerXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {

            XmlElement node = null;


            try
            {
                XmlElement machineNode = null;
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                machineNode = xdoc.CreateElement("machine_data");
                DCF.AddXMLChild(xdoc, machineNode, "rpm", "");
                headerNode.AppendChild(machineNode);

                node = DCF.CreateMeasurementNode(myHead, xdoc);
                // Measuring point number is fixed at 1, so the detector temperature is read from
                // index 1.
                node.AppendChild(DataNode(myHead, xdoc, 1, myHead.VIB.vibrationLevelHP, myHead.VIB.vibrationLevelLP, myHead.VIB.bearingCondition));
            }
            catch (Exception)
            {
            }
            // Errors are swallowed. node is null if the failure came before it was created, and
            // header changes made before the failure remain.
            return node;
        }



        /// <summary>
        /// The time is an attribute of data, not a child element as in the straightness points.
        /// Type and axis are fixed to "G" and "H", and bearingCondition is written as vib_value_g.
        /// </summary>
        public static XmlElement DataNode(Head myHead, XmlDocument xdoc, int p, double vibLevelHP, double vibLevelLP, double bearingCondition)
        {
            XmlElement dataNode = null;
            XmlElement unitNode = null;

            dataNode = xdoc.CreateElement("data");
            dataNode.SetAttribute("time", XmlUtils.CreateDateTime(myHead.date, XmlUtils.DATETYPE.DATA));

            unitNode = xdoc.CreateElement("unit");

            DCF.AddXMLChild(xdoc, unitNode, "type", "G");
            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(0));
            DCF.AddXMLChild(xdoc, unitNode, "measuring_point_number", p);
            DCF.AddXMLChild(xdoc, unitNode, "measuring_point_axis", "H");
            DCF.AddXMLChild(xdoc, unitNode, "vib_value_hp", vibLevelHP);
            DCF.AddXMLChild(xdoc, unitNode, "vib_value_lp", vibLevelLP);
            DCF.AddXMLChild(xdoc, unitNode, "vib_value_g", bearingCondition);
            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            }
            // Detector temperature for point p sits at index p, after the box temperature at
            // index 0.
            if (myHead.NrOfTemperature() > p)
            {
                // With p = 1 and two readings both temperatures are written; with only one
                // reading, just box_temperature is.
                DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(p));
            }
            dataNode.AppendChild(unitNode);
            return dataNode;
        }
    }
}
