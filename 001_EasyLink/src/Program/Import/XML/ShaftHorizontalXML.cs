/*
 * Writes a horizontal shaft alignment. Write fills the header with fixed flags, a flange_data
 * block and the measured thermal growth. It then builds a measurement of three data entries at
 * -90, 0 and 90 degrees. The angle and offset in each direction are first reduced by the matching
 * thermal growth value. DCF.GetPsd turns the result into S and M readings that feed both
 * flange_data and the three entries. AddData pairs an S and an M unit for one position, each made
 * by Addunit.
 */
using System;
using System.Xml;


namespace EasyLink.Program.Import.XML
{
    class ShaftHorizontalXML
    {

        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode)
        {
            XmlElement measurementNode = null;

            try
            {
                // These header flags are fixed values, not read from the head record.
                DCF.AddXMLChild(xdoc, headerNode, "has_three_feet", false);
                DCF.AddXMLChild(xdoc, headerNode, "mirrored_view", false);
                DCF.AddXMLChild(xdoc, headerNode, "softfoot_performed", false);
                DCF.AddXMLChild(xdoc, headerNode, "using_9123", true);

                XmlElement flangeDataNode = xdoc.CreateElement("flange_data");
                DCF.AddXMLChild(xdoc, flangeDataNode, "Distance_SM", myHead.SM);
                DCF.AddXMLChild(xdoc, flangeDataNode, "Distance_SC", myHead.SC);
                // Distances past M are stored as gaps: SM 200, SF1 500 and SF2 900 give MF1 300
                // and F1F2 400.
                DCF.AddXMLChild(xdoc, flangeDataNode, "Distance_MF1", myHead.SF1 - myHead.SM);
                DCF.AddXMLChild(xdoc, flangeDataNode, "Distance_F1F2", myHead.SF2 - myHead.SF1);
                DCF.AddXMLChild(xdoc, flangeDataNode, "Diameter_coupling", 0);

                double alignment_angle;
                double alignment_offset;

                double new_vAngle;
                double new_vOffset;
                double new_hAngle;
                double new_hOffset;

                // Each corrected value is the measured one minus its thermal growth, so V_ang 0.05
                // with TV_a 0.02 gives 0.03. The thermal block below records the growth values
                // themselves, not these results.
                alignment_angle = myHead.HOR.V_ang;
                new_vAngle = alignment_angle - myHead.HOR.TV_a;
                alignment_offset = myHead.HOR.V_off;
                new_vOffset = alignment_offset - myHead.HOR.TV_o;

                alignment_angle = myHead.HOR.H_ang;
                new_hAngle = alignment_angle - myHead.HOR.TH_a;
                alignment_offset = myHead.HOR.H_off;
                new_hOffset = alignment_offset - myHead.HOR.TH_o;

                double S_V;
                double S_H;
                double M_V;
                double M_H;
                double X;

                // The out order here is S_V, M_V, S_H, M_H. MachineTrainXML passes the vertical
                // values first too, but names its outputs H_S, H_M, V_S, V_M; keep this in mind
                // before changing either call.
                DCF.GetPsd(myHead.SM, myHead.SC, myHead.SC, myHead.SM - myHead.SC, new_vAngle, new_vOffset, new_hAngle, new_hOffset, out S_V, out M_V, out S_H, out M_H, out X);

                DCF.AddXMLChild(xdoc, flangeDataNode, "sRef", 0.0);
                // The horizontal readings go under the 3 labels and the vertical ones under the 12
                // labels; both reference values are fixed at 0.0.
                DCF.AddXMLChild(xdoc, flangeDataNode, "s3_Horz.", S_H);
                DCF.AddXMLChild(xdoc, flangeDataNode, "s12_Vert.", S_V);
                DCF.AddXMLChild(xdoc, flangeDataNode, "mRef", 0.0);
                DCF.AddXMLChild(xdoc, flangeDataNode, "m3_Horz.", M_H);
                DCF.AddXMLChild(xdoc, flangeDataNode, "m12_Vert.", M_V);

                DCF.AddXMLChild(xdoc, flangeDataNode, "box_serial", myHead.BoxSerial);
                // flange_data is attached only after all of its children, box_serial included, are
                // written.
                headerNode.AppendChild(flangeDataNode);

                XmlElement thermalNeedsNode = xdoc.CreateElement("thermal");
                XmlElement thermal_growth_node = null;

                //////MEASURED THERMAL GROWTH DATA
                thermal_growth_node = xdoc.CreateElement("thermal_growth");
                thermal_growth_node.SetAttribute("machine", "M");
                thermal_growth_node.SetAttribute("clockposition", "vertical");
                DCF.SetAttribute(thermal_growth_node, @"vAngle", myHead.HOR.TV_a);
                DCF.SetAttribute(thermal_growth_node, @"vOffset", myHead.HOR.TV_o);
                thermalNeedsNode.AppendChild(thermal_growth_node);

                thermal_growth_node = xdoc.CreateElement("thermal_growth");
                thermal_growth_node.SetAttribute("machine", "M");
                thermal_growth_node.SetAttribute("clockposition", "horizontal");
                DCF.SetAttribute(thermal_growth_node, @"hAngle", myHead.HOR.TH_a);
                DCF.SetAttribute(thermal_growth_node, @"hOffset", myHead.HOR.TH_o);
                thermalNeedsNode.AppendChild(thermal_growth_node);
                //////END MEASURED THERMAL GROWTH DATA

                headerNode.AppendChild(thermalNeedsNode);

                measurementNode = DCF.CreateMeasurementNode(myHead, xdoc);

                // The -90 entry takes the horizontal readings, the 0 entry the vertical ones and
                // the 90 entry the negated horizontal ones. Each x value is the S reading and each
                // y value the M reading.
                double p1x = 0.0 * 0.0 + S_V * 0.0 + S_H * 1.0;
                double p1y = 0.0 * 0.0 + M_V * 0.0 + M_H * 1.0;
                measurementNode.AppendChild(AddData(myHead, xdoc, 0, -90, p1x, p1y));

                double p2x = 0.0 * 1.0 + S_V * 1.0 + S_H * 0.0;
                double p2y = 0.0 * 1.0 + M_V * 1.0 + M_H * 0.0;
                measurementNode.AppendChild(AddData(myHead, xdoc, 1, 0, p2x, p2y));

                double p3x = 0.0 * 0.0 + S_V * 0.0 + S_H * -1.0;
                double p3y = 0.0 * 0.0 + M_V * 0.0 + M_H * -1.0;
                measurementNode.AppendChild(AddData(myHead, xdoc, 2, 90, p3x, p3y));

            }
            catch (Exception err)
            {
            }

            // Exceptions are absorbed, and header children added before the failure remain. The
            // result is null if the failure came before CreateMeasurementNode, otherwise a partial
            // measurement.
            return measurementNode;
        }

        /// <summary>
        /// p is the position index 0 to 2. It sets point_number to p + 1 and also picks the
        /// detector serial and temperature, so S and M at one position share detector p's values.
        /// internal_type is set as an attribute, while the other fields are child elements.
        /// </summary>
        public static XmlElement Addunit(Head myHead, XmlDocument xdoc, string type, int p, double angle, double Ypsd)
        {
            XmlElement unitNode = null;

            unitNode = xdoc.CreateElement("unit");
            DCF.AddXMLChild(xdoc, unitNode, "type", type);
            DCF.AddXMLChild(xdoc, unitNode, "point_number", (p + 1).ToString());
            DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(p));
            DCF.SetAttribute(unitNode, "internal_type", ((type == "S") ? 258 : 259).ToString());
            DCF.AddXMLChild(xdoc, unitNode, "detector_software_version", "0");
            DCF.AddXMLChild(xdoc, unitNode, "angle", angle);
            DCF.AddXMLChild(xdoc, unitNode, "y", Ypsd);
            DCF.AddXMLChild(xdoc, unitNode, "x", "1000000");
            DCF.AddXMLChild(xdoc, unitNode, "battery_level", 4.ToString());
            DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(p));
            DCF.AddXMLChild(xdoc, unitNode, "box_battery_level", 4.ToString());
            DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(p));

            return unitNode;
        }

        /// <summary>
        /// Builds one data entry with the S unit before the M unit, both at the same angle and
        /// position.
        /// </summary>
        public static XmlElement AddData(Head myHead, XmlDocument xdoc, int p, double angle, double YpsdS, double YpsdM)
        {
            XmlElement dataNode = null;

            dataNode = xdoc.CreateElement("data");
            DCF.SetAttribute(dataNode, "time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));
            dataNode.AppendChild(Addunit(myHead, xdoc, "S", p, angle, YpsdS));
            dataNode.AppendChild(Addunit(myHead, xdoc, "M", p, angle, YpsdM));

            return dataNode;

        }

    }
}
