/*
 * Builds the XML for a straightness measurement, with one point element per entry in CEN_STR. Each
 * point holds the distance, a reference flag and a value element with time, serial, x/y readings
 * and temperatures.
 */
using Measurements.Utilities.Xml;
using System;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class StraightnessXML
    {

        /// <summary>
        /// ONEPOINT is the only mode, and Write adds points only for it.
        /// </summary>
        public enum TYPE
        {
            ONEPOINT,
        }

        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode, TYPE myType)
        {

            XmlElement node = null;


            try
            {
                int noOfPoints = 0;

                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                node = DCF.CreateMeasurementNode(myHead, xdoc);
                if (myType == TYPE.ONEPOINT)
                {

                    noOfPoints = myHead.CEN_STR.NrOfPoint;
                    double dist;
                    double V;
                    double H;
                    for (int i = 0; i < noOfPoints; i++)
                    {
                        dist = myHead.CEN_STR.Point[i].dist;
                        V = myHead.CEN_STR.Point[i].v;
                        H = myHead.CEN_STR.Point[i].h;
                        node.AppendChild(AddMeasurePointNode(myHead, xdoc, i, myHead.CEN_STR.Point[i].isRef, dist, H, V));
                    }
                }
            }
            catch (Exception exc)
            {
                MainWindow.ShowMessageToUser(strings.ErrorWhenReadingDBoxDump + " " + exc.ToString());
            }
            // After an error the user sees the message, and node still holds the points added so
            // far, or is null if the measurement node was never created.
            return node;
        }

        private static XmlElement AddMeasurePointNode(Head myHead, XmlDocument xdoc, int p, bool refs, double dist, double H, double V)
        {
            XmlElement measurehNode = null;
            XmlElement valueNode = null;
            measurehNode = xdoc.CreateElement("point");
            // Point numbers are 1-based, so index 0 is written as 1.
            DCF.AddXMLChild(xdoc, measurehNode, "number", (p + 1).ToString());
            // Math.Round rounds halves to even: 1234.5 becomes 1234 and 1235.5 becomes 1236.
            DCF.AddXMLChild(xdoc, measurehNode, "distance", Math.Round(dist));

            if (refs)
                DCF.AddXMLChild(xdoc, measurehNode, "is_ref", true);
            else
                DCF.AddXMLChild(xdoc, measurehNode, "is_ref", false);

            valueNode = xdoc.CreateElement("value");
            DCF.AddXMLChild(xdoc, valueNode, "time", XmlUtils.CreateDateTime(myHead.date, XmlUtils.DATETYPE.DATA));
            DCF.AddXMLChild(xdoc, valueNode, "type", "M");



            DCF.AddXMLChild(xdoc, valueNode, "serial", myHead.GetDetectorSerialNumber(p));
            // Negative infinity in H or V is written as 0.0. Other values, including NaN, are
            // written unchanged.
            if (Double.IsNegativeInfinity(H))
                DCF.AddXMLChild(xdoc, valueNode, "x", 0.0);
            else
                DCF.AddXMLChild(xdoc, valueNode, "x", H);
            if (Double.IsNegativeInfinity(V))
                DCF.AddXMLChild(xdoc, valueNode, "y", 0.0);
            else
                DCF.AddXMLChild(xdoc, valueNode, "y", V);

            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, valueNode, "box_temperature", myHead.GetDetectorTemperature(0));
            }

            // The detector temperature for point p is at index p + 1, after the box temperature at
            // index 0. For p = 2 this needs at least 4 readings.
            if (myHead.NrOfTemperature() > p + 1)
            {
                DCF.AddXMLChild(xdoc, valueNode, "detector_temperature", myHead.GetDetectorTemperature(p + 1));
            }

            measurehNode.AppendChild(valueNode);

            return measurehNode;
        }
        
    }
}
