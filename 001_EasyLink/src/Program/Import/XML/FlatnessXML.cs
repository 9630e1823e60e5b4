/*
 * Writes a grid of flatness points as XML. A flatness_data element with the grid size and spacing
 * goes into headerNode, and one point element for each valid grid cell goes into the returned
 * measurements node. Write scans the grid by x and then y and skips cells that are not valid, and
 * Addunit places each point by spreading the distances evenly across the grid. Any exception
 * returns null.
 */
using System;
using Measurements.Utilities.Xml;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class FlatnessXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementsNode = null;
            try
            {
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", (double)myHead.BoxSerial);

                int x, y;

                XmlElement flatness_dataNode = xdoc.CreateElement("flatness_data");
                DCF.AddXMLChild(xdoc, flatness_dataNode, "distance_x", myHead.FLA.Dist_X);
                DCF.AddXMLChild(xdoc, flatness_dataNode, "distance_y", myHead.FLA.Dist_Y);

                DCF.AddXMLChild(xdoc, flatness_dataNode, "pointmax_x", myHead.FLA.maxX);
                DCF.AddXMLChild(xdoc, flatness_dataNode, "pointmax_y", myHead.FLA.maxY);

                headerNode.AppendChild(flatness_dataNode);

                measurementsNode = DCF.CreateMeasurementNode(myHead, xdoc);

                // x is the outer loop and y the inner one, so the points appear column by column.
                for (x = 0; x < myHead.FLA.maxX; x++)
                {
                    for (y = 0; y < myHead.FLA.maxY; y++)
                    {
                        if (myHead.FLA.point[x,y].valid)
                        {
                            measurementsNode.AppendChild(Addunit(myHead, xdoc, x, y));
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return measurementsNode;
        }

        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, int x, int y)
        {
            double X = 0;
            double Y = 0;
            XmlElement pointNode = null;

            pointNode = xdoc.CreateElement("point");

            // The spacing is the full distance divided by the number of gaps: for example, Dist_X
            // 1000 with maxX 5 gives 250, so x index 2 lands at 500. With a single column, every
            // point sits at the full distance.
            if (myHead.FLA.maxX > 1)
            {
                X = myHead.FLA.Dist_X / (myHead.FLA.maxX - 1);
                X *= x;
            }
            else
            {
                X = myHead.FLA.Dist_X;
            }

            if (myHead.FLA.maxY > 1)
            {
                Y = myHead.FLA.Dist_Y / (myHead.FLA.maxY - 1);
                Y *= y;
            }
            else
            {
                Y = myHead.FLA.Dist_Y;
            }

            DCF.AddXMLChild(xdoc, pointNode, "serial", myHead.GetDetectorSerialNumber(0).Trim());
            // Indexes are written starting at 1.
            DCF.AddXMLChild(xdoc, pointNode, "index_x", x + 1);
            DCF.AddXMLChild(xdoc, pointNode, "index_y", y + 1);
            DCF.AddXMLChild(xdoc, pointNode, "is_ref", myHead.FLA.point[x, y].reference);
            // Positions are cast to int, so any fractional part is dropped before writing.
            DCF.AddXMLChild(xdoc, pointNode, "x", (int)X);
            DCF.AddXMLChild(xdoc, pointNode, "y", (int)Y);
            DCF.AddXMLChild(xdoc, pointNode, "z", myHead.FLA.point[x, y].value);


            if (myHead.NrOfTemperature() > 0)
            {
                DCF.AddXMLChild(xdoc, pointNode, "box_temperature", myHead.GetDetectorTemperature(0));
            }

            if (myHead.NrOfTemperature() > 1)
            {
                DCF.AddXMLChild(xdoc, pointNode, "detector_temperature", myHead.GetDetectorTemperature(1));
            }
            return pointNode;
        }
    }
}
