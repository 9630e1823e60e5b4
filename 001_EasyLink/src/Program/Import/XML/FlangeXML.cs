/*
 * Turns a record's circle measurements into XML. A flange_data element with the point count,
 * circle count, box serial, direction and each circle's diameter goes into headerNode. One data
 * entry for each point and circle goes into the returned measurements node. Read takes points in
 * the outer loop and circles in the inner one, calling Addunit for each unit. The point count and
 * the angle step come from the first circle, so every circle needs at least that many points.
 * After an exception it returns the measurements node as built so far, or null.
 */
using System;
using Measurements;
using Measurements.Utilities.Xml;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class FlangeXML
    {
        public static XmlElement Read(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementsNode = null;
            try
            {
                int p, c, np;
                int points = 0;
                double a, step, y;
                XmlElement circleNode = null;
                XmlElement pointNode = null;
                XmlElement dataNode = null;
                string circle = "";
                UnitConverter UnitC = new UnitConverter();
                UnitC.UnitSystem = UnitConverter.UnitSystems.Metric;

                np = myHead.GetNrOfDiameter();
                points = myHead.FLX.Circle[0].NrOfPoint;
                // For example, 8 points give a step of 45, so the points sit at 0, 45 and so on up
                // to 315 degrees.
                step = 360d / myHead.FLX.Circle[0].NrOfPoint;

                XmlElement flange_dataNode = xdoc.CreateElement("flange_data");
                DCF.AddXMLChild(xdoc, flange_dataNode, "points_per_circle", points);
                DCF.AddXMLChild(xdoc, flange_dataNode, "number_of_circles", myHead.GetNrOfDiameter());
                DCF.AddXMLChild(xdoc, flange_dataNode, "box_serial", myHead.BoxSerial);

                // The stored flag is written inverted: cw true gives anti_clockwise False.
                if (myHead.FLX.cw)
                    DCF.AddXMLChild(xdoc, flange_dataNode, "anti_clockwise", "False");
                else
                    DCF.AddXMLChild(xdoc, flange_dataNode, "anti_clockwise", "True");

                DCF.AddXMLChild(xdoc, flange_dataNode, "start_angle", UnitC.ToOutput(UnitType.None, 0));

                measurementsNode = DCF.CreateMeasurementNode(myHead, xdoc);

                for (c = 0; c < np; c++)
                {
                    // Circles are lettered by index: 0 is A, 1 is B, and so on.
                    circle = (Convert.ToChar(c + Convert.ToInt32('A'))).ToString();
                    circleNode = xdoc.CreateElement("Diameter-" + circle);
                    circleNode.AppendChild(xdoc.CreateTextNode(myHead.GetDiameter(c).ToString(Measurements.Utilities.Xml.XmlUtils.culture)));
                    flange_dataNode.AppendChild(circleNode);
                }
                headerNode.AppendChild(flange_dataNode);

                // Point p has the angle p·step on every circle; the angle moves on only after all
                // circles for that point have been written.
                a = 0;
                for (p = 0; p < points; p++)
                {
                    for (c = 0; c < np; c++)
                    {
                        pointNode = xdoc.CreateElement("data");
                        pointNode.SetAttribute("time", XmlUtils.CreateDateTime(myHead.date, XmlUtils.DATETYPE.DATA));

                        circle = "";
                        if (myHead.FLX.Circle[c].Point[p].isRef)
                            circle = "ref";

                        y = myHead.FLX.Circle[c].Point[p].value;
                        dataNode = Addunit(myHead, xdoc, c, p, circle, a, y);
                        pointNode.AppendChild(dataNode);
                        measurementsNode.AppendChild(pointNode);
                    }
                    a += step;
                }

            }
            catch (Exception)
            {
            }
            return measurementsNode;
        }

        /// <summary>
        /// Builds one unit in which the serial and the detector temperature are chosen by point
        /// index; detector temperatures start at index 1 because index 0 holds the box temperature.
        /// For example, point p = 2 uses serial 2, and temperature 3 only if at least four
        /// temperatures exist.
        /// </summary>
        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, int c, int p, string refs, double ang, double y)
        {
            string circle = "";
            XmlElement unitNode = null;
            UnitConverter UnitC = new UnitConverter();
            UnitC.UnitSystem = UnitConverter.UnitSystems.Metric;
            UnitC.TemperatureUnit = UnitConverter.TemperatureUnits.Celsius;

            circle = (Convert.ToChar(c + Convert.ToInt32('A'))).ToString();

            unitNode = xdoc.CreateElement("unit");

            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(p));
            // Point numbers are written starting at 1.
            DCF.AddXMLChild(xdoc, unitNode, "point_number", (p + 1));
            DCF.AddXMLChild(xdoc, unitNode, "circle", circle);
            DCF.AddXMLChild(xdoc, unitNode, "angle", UnitC.ToOutput(UnitType.None, ang));

            DCF.AddXMLChild(xdoc, unitNode, "y", y);

            // The ref marker set by Read is compared without regard to case; any other text gives
            // False.
            if (refs.ToLower().Equals("ref"))
                DCF.AddXMLChild(xdoc, unitNode, "ref", "True");
            else
                DCF.AddXMLChild(xdoc, unitNode, "ref", "False");


            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
            }
            if (myHead.NrOfTemperature() > p + 1)
            {
                DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(p+1));
            }

            DCF.AddXMLChild(xdoc, unitNode, "point_measuered", "True");
            return unitNode;
        }
    }
}
