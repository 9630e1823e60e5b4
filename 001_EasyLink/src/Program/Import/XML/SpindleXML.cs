/*
 * Writes a spindle measurement. Write adds the box serial to the header, creates the measurement
 * node and appends one unit from Addunit directly to it, with no data element in between. The unit
 * holds detector 0's serial, the head's rounded distance, the SPI horizontal and vertical angles
 * and up to two temperatures.
 */
using System;
using System.Xml;


namespace EasyLink.Program.Import.XML
{
    class SpindleXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode)
        {
            XmlElement measurementNode = null;

            try
            {
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                measurementNode = DCF.CreateMeasurementNode(myHead, xdoc);

                XmlElement unitNode;

                unitNode = Addunit(myHead, xdoc, myHead.SPI);
                measurementNode.AppendChild(unitNode);
            }
            catch (Exception err)
            {
                // Any exception returns null, and the header's box_serial remains.
                return null;
            }

            return measurementNode;
        }

        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, Head.SPI_t spi)
        {
            XmlElement unitNode = null;

            unitNode = xdoc.CreateElement("unit");
            DCF.AddXMLChild(xdoc, unitNode, @"serial", myHead.GetDetectorSerialNumber(0));
            // The distance comes from the head record, not from spi; Math.Round rounds halves to
            // the nearest even number.
            DCF.AddXMLChild(xdoc, unitNode, @"distance", Math.Round(myHead.Distance));
            DCF.AddXMLChild(xdoc, unitNode, @"angle-h", spi.H_ang);
            DCF.AddXMLChild(xdoc, unitNode, @"angle-v", spi.V_ang);
            // The box temperature is index 0 and the detector temperature is index 1, each written
            // only when that index exists.
            if (myHead.NrOfTemperature() > 0) DCF.AddXMLChild(xdoc, unitNode, @"box_temperature", myHead.GetDetectorTemperature(0));
            if (myHead.NrOfTemperature() > 1) DCF.AddXMLChild(xdoc, unitNode, @"detector_temperature", myHead.GetDetectorTemperature(1));

            return unitNode;
        }
    }
}
