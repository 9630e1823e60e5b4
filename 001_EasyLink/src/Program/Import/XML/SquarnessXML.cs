/*
 * Builds the XML for a squareness measurement. Write adds the box serial to the header and returns
 * a measurement node holding one unit element from Addunit, with angle, horizontal and vertical
 * distances and whatever temperatures exist.
 */
using Measurements.Utilities.Xml;
using System;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class SquarnessXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode)
        {

            XmlElement node = null;

            try
            {
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                node = DCF.CreateMeasurementNode(myHead, xdoc);
                node.AppendChild(Addunit(myHead, xdoc, myHead.SQU));
            }
            catch (Exception )
            {
                // Any failure returns null, even though box_serial may already be in the header.
                return null;
            }

            return node;
        }

        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, Head.SQU_t squ)
        {

            XmlElement node = null;
            node = xdoc.CreateElement("unit");

            DCF.AddXMLChild(xdoc, node, "serial", myHead.GetDetectorSerialNumber(0));
            DCF.AddXMLChild(xdoc, node, "angle", squ.Angle);
            DCF.AddXMLChild(xdoc, node, "distance-h", squ.Distance_H);
            DCF.AddXMLChild(xdoc, node, "distance-v", squ.Distance_V);
            // Temperatures are indexed with the box first. With one reading only box_temperature
            // is written; with two or more, detector_temperature comes from index 1.
            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, node, "box_temperature", myHead.GetDetectorTemperature(0));
            }
            if (myHead.NrOfTemperature() > 1)
            {
                DCF.AddXMLChild(xdoc, node, "detector_temperature", myHead.GetDetectorTemperature(1));
            }
            return node;
        }
    }
}
