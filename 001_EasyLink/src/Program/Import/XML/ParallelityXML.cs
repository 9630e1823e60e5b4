/*
 * Writes a parallelity measurement. Write creates the measurement node through DCF and appends one
 * data element per point in PAR. Each data element has a time from myHead.date and a single unit
 * that Addunit builds from the point's id, width, angle and reference flag and from the matching
 * detector's serial and temperatures.
 */
using System;
using System.Xml;


namespace EasyLink.Program.Import.XML
{
    class ParallelityXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementNode = null;

            try
            {
                measurementNode = DCF.CreateMeasurementNode(myHead, xdoc);

                XmlElement dataNode;
                XmlElement unitNode;

                Measurements.UnitConverter converter;

                converter = new Measurements.UnitConverter();
                converter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;

                // The loop runs nrOfPoint times and indexes Point[n] directly, so the count has to
                // fit the Point array; a count of 0 gives an empty measurement.
                for (int n = 0; n < myHead.PAR.nrOfPoint; n++)
                {
                    dataNode = xdoc.CreateElement("data");
                    dataNode.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));
                    unitNode = Addunit(myHead, xdoc, n, myHead.PAR.Point[n]);
                    dataNode.AppendChild(unitNode);
                    measurementNode.AppendChild(dataNode);
                }
            }
            catch (Exception err)
            {
            }

            // Any exception is absorbed. The result is null if CreateMeasurementNode failed;
            // otherwise it is the node holding the points written so far.
            return measurementNode;

        }

        /// <summary>
        /// Point p reads detector serial p. box_temperature comes from index 0, and
        /// detector_temperature comes from index p + 1 only when that index exists, so p = 2 needs
        /// at least four temperatures.
        /// </summary>
        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, int p, Head.PAR_t.PARPoint_t point)
        {
            XmlElement unitNode = null;

            unitNode = xdoc.CreateElement("unit");
            DCF.AddXMLChild(xdoc, unitNode, @"serial", myHead.GetDetectorSerialNumber(p));
            DCF.AddXMLChild(xdoc, unitNode, @"point_number", p + 1);  //1-based numbering.
            DCF.AddXMLChild(xdoc, unitNode, @"name", point.id);
            DCF.AddXMLChild(xdoc, unitNode, @"width", point.width);
            DCF.AddXMLChild(xdoc, unitNode, @"y", point.angle);
            // ref is written as the text True or False.
            if (point.isRef) DCF.AddXMLChild(xdoc, unitNode, @"ref", "True");
            else DCF.AddXMLChild(xdoc, unitNode, @"ref", "False");
            if (myHead.NrOfTemperature() > 0) DCF.AddXMLChild(xdoc, unitNode, @"box_temperature", myHead.GetDetectorTemperature(0));
            if (myHead.NrOfTemperature() > p + 1) DCF.AddXMLChild(xdoc, unitNode, @"detector_temperature", myHead.GetDetectorTemperature(p + 1));

            return unitNode;
        }
    }
}
