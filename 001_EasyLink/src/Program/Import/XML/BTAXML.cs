/*
 * Converts one record's stored alignment angles into an XML measurement entry plus a settings
 * element. Write derives three position readings from the stored horizontal and vertical angles
 * and offset, feeds them to a Measurements.BTA.BTA calculator, and keeps them only if the angles
 * it computes match the stored ones. The side flag comes from the sign of F1F2 and is inverted
 * once if the first check fails. On success it returns the measurements node and appends settings
 * to rootNode; after a second failure or any exception it returns null.
 */
using System;
using System.Xml;

namespace EasyLink.Program.Import.XML
{
    class BTAXML
    {
        public static XmlElement Write(Head myHead, XmlDocument xdoc, XmlElement headerNode, XmlElement rootNode)
        {
            XmlElement measurementsNode = null;
            XmlElement mainNode = null;
            XmlElement measurementNode = null;
            XmlElement unitNode = null;

            try
            {
                double x1, x2, x3, BTADist;
                bool MovableIsLeftOfStationary = false;

                // box_serial is added to headerNode before any check, so it stays there even when
                // null is returned.
                DCF.AddXMLChild(xdoc, headerNode, "box_serial", myHead.BoxSerial);

                measurementsNode = DCF.CreateMeasurementNode(myHead, xdoc); 

                measurementNode = xdoc.CreateElement("data");

                measurementNode.SetAttribute("time", Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myHead.date, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA));

                unitNode = xdoc.CreateElement("unit");

                DCF.AddXMLChild(xdoc, unitNode, "type", "G");

                DCF.AddXMLChild(xdoc, unitNode, "serial", myHead.GetDetectorSerialNumber(0));

                // A negative distance marks the movable part as lying to the left, and its
                // magnitude is kept as the distance: for example, F1F2 = -12 gives BTADist 12 and
                // MovableIsLeftOfStationary true.
                BTADist = myHead.F1F2;
                if (BTADist < 0)
                {
                    BTADist = Math.Abs(BTADist);
                    MovableIsLeftOfStationary = true;
                }
                double Vang = myHead.BTA.VAng; 
                double Hang = myHead.BTA.HAng;
                double Offset = myHead.BTA.Offset;

                // Dividing by 180/π turns the degree values into radians.
                double tangH = Hang / 57.29577951308232;
                double tangV = Vang / 57.29577951308232;
                double Apos = 00;
                double Bpos = 00;

                // Each reading is Offset + A·tan(H) + B·tan(V), because (A/cos θ)·sin θ = A·tan θ;
                // with A = 0 and B = 0 this gives x1 = Offset.
                double tox1 = Apos / Math.Cos(tangH);
                double tox2 = Bpos / Math.Cos(tangV);

                x1 = Offset + tox1 * Math.Sin(tangH) + tox2 * Math.Sin(tangV);

                // The second and third readings use A = 40 with B = 20 and B = -20. For example, H
                // = 0 and V = 1° give x2 ≈ Offset + 0.349 and x3 ≈ Offset − 0.349.
                Apos = 40;
                Bpos = 20;

                tox1 = Apos / Math.Cos(tangH);
                tox2 = Bpos / Math.Cos(tangV);

                x2 = Offset + tox1 * Math.Sin(tangH) + tox2 * Math.Sin(tangV);

                Apos = 40;
                Bpos = -20;

                tox1 = Apos / Math.Cos(tangH);
                tox2 = Bpos / Math.Cos(tangV);

                x3 = Offset + tox1 * Math.Sin(tangH) + tox2 * Math.Sin(tangV);

                //check math
                Measurements.BTA.BTA M = new Measurements.BTA.BTA();
                // The calculator must give back the stored angles: opposite signs on either axis,
                // or a difference of more than 0.1 degrees, counts as a mismatch. Because
                // Math.Sign returns 0 for zero, a zero on either side never counts as a sign
                // mismatch.
                try
                {
                    bool MTurn = false;
                    M.SetPSDValues(x1, x2, x3);
                    M.MovableIsLeftOfStationary = MovableIsLeftOfStationary;
                    M.DistanceFeets = BTADist;
                    M.ToleranceAngle = 0;
                    M.SetDiscThickness(myHead.MFace, myHead.SFace);
                    double DiffH = M.HorizontalAngleDegrees - Hang;
                    double DiffV = M.VerticalAngleDegrees - Vang;
                    if ((Math.Sign(Hang) < 0 && Math.Sign(M.HorizontalAngleDegrees) > 0) || (Math.Sign(Hang) > 0 && Math.Sign(M.HorizontalAngleDegrees) < 0))
                        MTurn = true;
                    if ((Math.Sign(Vang) < 0 && Math.Sign(M.VerticalAngleDegrees) > 0) || (Math.Sign(Vang) > 0 && Math.Sign(M.VerticalAngleDegrees) < 0))
                        MTurn = true;
                    if (Math.Abs(DiffH) > 0.1 || Math.Abs(DiffV) > 0.1)
                        MTurn = true;
                    // On a mismatch the side flag is inverted and the calculator is reset and
                    // filled again; a second mismatch drops the record by returning null.
                    if (MTurn)
                    {
                        MTurn = false;
                        MovableIsLeftOfStationary = (MovableIsLeftOfStationary == false);
                        M.Reset();
                        M.DistanceFeets = BTADist;
                        M.ToleranceAngle = 0;
                        M.SetDiscThickness(myHead.MFace, myHead.SFace);
                        M.MovableIsLeftOfStationary = MovableIsLeftOfStationary;
                        M.SetPSDValues(x1, x2, x3);
                        DiffH = M.HorizontalAngleDegrees - Hang;
                        DiffV = M.VerticalAngleDegrees - Vang;
                        if ((Math.Sign(Hang) < 0 && Math.Sign(M.HorizontalAngleDegrees) > 0) || (Math.Sign(Hang) > 0 && Math.Sign(M.HorizontalAngleDegrees) < 0))
                            MTurn = true;
                        if ((Math.Sign(Vang) < 0 && Math.Sign(M.VerticalAngleDegrees) > 0) || (Math.Sign(Vang) > 0 && Math.Sign(M.VerticalAngleDegrees) < 0))
                            MTurn = true;
                        if (Math.Abs(DiffH) > 0.1 || Math.Abs(DiffV) > 0.1)
                            MTurn = true;
                        if (MTurn)
                        {
                            return null;
                        }
                    }

                    // Only readings that passed the check are written, followed by up to two
                    // temperatures: the first as the box temperature and the second as the
                    // detector temperature.
                    DCF.AddXMLChild(xdoc, unitNode, "x1", x1);
                    DCF.AddXMLChild(xdoc, unitNode, "x2", x2);
                    DCF.AddXMLChild(xdoc, unitNode, "x3", x3);

                    if (myHead.NrOfTemperature() > 0)
                    {
                        DCF.AddXMLChild(xdoc, unitNode, "box_temperature", myHead.GetDetectorTemperature(0));
                    }
                    if (myHead.NrOfTemperature() > 1)
                    {
                        DCF.AddXMLChild(xdoc, unitNode, "detector_temperature", myHead.GetDetectorTemperature(1));
                    }

                    measurementNode.AppendChild(unitNode);
                    measurementsNode.AppendChild(measurementNode);
                    mainNode = xdoc.CreateElement("settings");
                    // The settings hold the positive distance and the side flag as finally used,
                    // which may be the inverse of what the sign of F1F2 gave.
                    DCF.AddXMLChild(xdoc, mainNode, "movable_F1F2", BTADist);
                    DCF.AddXMLChild(xdoc, mainNode, "sheave_thickness_stationary", myHead.SFace);
                    DCF.AddXMLChild(xdoc, mainNode, "sheave_thickness_movable", myHead.MFace);
                    // Matches the zero tolerance that was given to the calculator.
                    DCF.AddXMLChild(xdoc, mainNode, "tolerance_angle", 0);
                    DCF.AddXMLChild(xdoc, mainNode, "movable_is_left_of_stationary", MovableIsLeftOfStationary);
                    rootNode.AppendChild(mainNode);
                }
                catch
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return measurementsNode;
        }
    }
}
