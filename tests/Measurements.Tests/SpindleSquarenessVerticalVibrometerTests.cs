/*
 * Tests the XML loaders for spindle, squareness, vertical shaft and vibrometer files. Each test
 * writes a small file and loads it through the matching loader: SpindleXml, SquarnessXml, the
 * static VerticalShaftXml.Load, or a VibrometerXml that fills a Vibrometer passed to its
 * constructor. It then checks the fields read. The vertical shaft tests also check the derived
 * tilt, bolt angles and shims, and how S and M readings are paired when one is missing or the
 * readings are split over two measurement elements.
 */
using System;
using Measurements.Shaft.Vertical;
using Measurements.Utilities.Xml;
using Measurements.Vibrometer;
using Xunit;

namespace Measurements.Tests
{
    public class SpindleSquarenessVerticalVibrometerTests
    {
        [Fact]
        public void Spindle_LegacyFile_LoadsAngles()
        {
            string xml = "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>sp</name><program>12</program></header>"
                + "<measurement id='8'><unit><serial>31</serial><distance>500</distance><angle-h>0.02</angle-h><angle-v>-0.01</angle-v>"
                + "<detector_temperature>21</detector_temperature></unit></measurement></measurements>";
            using (var f = new TestFile(xml))
            {
                Spindle.Spindle s = new SpindleXml().Load(f.Path);

                Assert.Equal("sp", s.MeasurementName);
                // MeasurementID keeps the id attribute as a string.
                Assert.Equal("8", s.MeasurementID);
                Assert.Equal(500, s.Distance);
                Assert.Equal(0.02, s.HorizontalAngle);
                Assert.Equal(-0.01, s.VerticalAngle);
                Assert.Equal(new[] { "31" }, s.DetectorSerial);
            }
        }

        [Fact]
        public void Squareness_LegacyFile_LoadsAngleAndDistances()
        {
            // The detector type is written in lowercase here.
            string xml = "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>sq</name><program>11</program></header>"
                + "<measurement id='2'><unit><type>s</type><detector_temperature>20</detector_temperature><serial>41</serial>"
                + "<distance-h>300</distance-h><distance-v>400</distance-v><angle>0.015</angle></unit></measurement></measurements>";
            using (var f = new TestFile(xml))
            {
                Squarness.Squarness s = new SquarnessXml().Load(f.Path);

                Assert.Equal(Common.DCF_ApplicationID.AppId_Squareness, s.AppId);
                // The lowercase "s" from the file comes back as "S".
                Assert.Equal("S", s.DetectorType);
                Assert.Equal(300, s.Distance1_2);
                Assert.Equal(400, s.Distance3_4);
                Assert.Equal(0.015, s.Angle);
                Assert.Equal(new[] { "41" }, s.DetectorSerial);
            }
        }

        static string VerticalUnit(string type, int angle, double y)
        {
            // Every vertical unit uses serial 51 and temperature 20.
            return "<unit><type>" + type + "</type><serial>51</serial><angle>" + angle + "</angle><y>" + y
                + "</y><detector_temperature>20</detector_temperature></unit>";
        }

        // S reads 0 all round; M reads 0, 2, 0 at -90, 0 and 90 degrees. With the 100 mm PSD radius
        // the M circle centre is 2 * 202 / (2 * 102) = 1.980392 mm up; SM 246 leaves 200 between the
        // fixtures. Four bolts on a 200 mm flange.
        internal static string VerticalFile()
        {
            string data = "";
            int[] angles = { -90, 0, 90 };
            double[] m = { 0, 2, 0 };
            for (int i = 0; i < 3; i++)
                data += "<data time='20200101120000'>" + VerticalUnit("S", angles[i], 0) + VerticalUnit("M", angles[i], m[i]) + "</data>";
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>vert</name><program>2</program>"
                + "<flange_data><Distance_SM>246</Distance_SM><Distance_SC>123</Distance_SC><Diameter_coupling>100</Diameter_coupling>"
                + "<Diameter_flange>200</Diameter_flange><Number_of_bolts>4</Number_of_bolts></flange_data></header>"
                + "<measurement id='3'>" + data + "</measurement></measurements>";
        }

        [Fact]
        public void VerticalShaft_AngleShimsAndBoltAngles()
        {
            using (var f = new TestFile(VerticalFile()))
            {
                QUABETRO_ShaftAlignmentFlangeMounted v = VerticalShaftXml.Load(f.Path);
                // centre = 404 / 204 = 1.980392 mm.
                double centre = 2.0 * 202 / (2 * 102);

                Assert.Equal("vert", v.MeasurementName);
                Assert.Equal(3, v.MeasurementPoints);
                // The tilt is the centre offset over the 200 mm between the fixtures, 1.980392 /
                // 200 = 0.0099. Angle3To9 is 0 because -90 and 90 both read 0.
                Assert.Equal(centre / 200, v.Angle6To12, 9);
                Assert.Equal(0, v.Angle3To9, 9);
                // Bolt 1 sits at pi radians, and with four bolts bolt 2 lies a quarter turn on, at
                // pi/2.
                Assert.Equal(Math.PI, v.GetBoltAngle(1), 9);
                Assert.Equal(Math.PI / 2, v.GetBoltAngle(2), 9);
                // Shim height: flange radius * tilt * (1 - sin(bolt angle + tilt direction)), less the
                // lowest bolt's, negated; the tilt points to bolt 2 and away from bolt 4.
                double ra = 100 * centre / 200;
                // ra = 100 x 1.980392 / 200 = 0.990 mm. So bolts 1 and 3 get -0.990, bolt 2 gets
                // -1.980 and bolt 4 gets 0.
                Assert.Equal(-ra, v.GetShims(1), 9);
                Assert.Equal(-2 * ra, v.GetShims(2), 9);
                Assert.Equal(-ra, v.GetShims(3), 9);
                Assert.Equal(0, v.GetShims(4), 9);
            }
        }

        [Fact]
        public void VerticalShaft_UnpairedReading_IsLeftOut()
        {
            // The last M reading is missing, so the last S reading has no partner.
            string xml = VerticalFile().Replace(VerticalUnit("M", 90, 0), "");
            using (var f = new TestFile(xml))
            {
                QUABETRO_ShaftAlignmentFlangeMounted v = VerticalShaftXml.Load(f.Path);

                // Only the -90 and 0 pairs remain, so there are two points and HaveAllData is
                // false.
                Assert.Equal(2, v.MeasurementPoints);
                Assert.False(v.HaveAllData);
            }
        }

        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 2)]     // the first measurement ends on an unpaired S reading
        public void VerticalShaft_TwoMeasurementElements_LoadsEveryPair(bool dropFirstM, int points)
        {
            string xml = VerticalFile();
            if (dropFirstM)
                xml = xml.Replace(VerticalUnit("M", -90, 0), "");
            // A closing and an opening measurement tag go in before the second data element. The
            // first measurement then holds only the -90 readings, and the second holds the rest.
            xml = xml.Insert(xml.IndexOf("<data", xml.IndexOf("<data") + 1), "</measurement><measurement id='4'>");
            using (var f = new TestFile(xml))
            {
                // When dropFirstM is set, the first measurement's lone S is not paired with an M
                // from the next measurement, so three pairs drop to two.
                Assert.Equal(points, VerticalShaftXml.Load(f.Path).MeasurementPoints);
            }
        }

        static string VibrometerFile(int position)
        {
            // rpm sits under settings. One V unit at the given position on axis H carries hp 2.5,
            // lp 1.5 and g 0.3.
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>vib</name><program>10</program></header>"
                + "<settings><rpm>1500</rpm></settings><measurement id='1'><data time='20200101120000'><unit><type>V</type>"
                + "<serial>61</serial><measuring_point_number>" + position + "</measuring_point_number><measuring_point_axis>H</measuring_point_axis>"
                + "<vib_value_hp>2.5</vib_value_hp><vib_value_lp>1.5</vib_value_lp><vib_value_g>0.3</vib_value_g></unit></data></measurement></measurements>";
        }

        [Fact]
        public void Vibrometer_LoadsReadingIntoItsPositionAndAxis()
        {
            using (var f = new TestFile(VibrometerFile(2)))
            {
                Vibrometer.Vibrometer vib = new Vibrometer.Vibrometer();
                new VibrometerXml(vib).LoadFile(f.Path);

                // Positions is indexed by the measuring point number itself, so position 2 from
                // the file is Positions[2].
                VibrometerMeasurementPoint p = vib.MeasurementPoints.Positions[2].Axis[VibrometerPointAxis.Horizontal];
                Assert.Equal("vib", vib.MeasurementName);
                Assert.Equal(1500, vib.RPM);
                Assert.Equal(2.5, p.VibrometerValueHPMillimeterS);
                Assert.Equal(0.3, p.VibrometerValueG);
                Assert.Equal(61, p.VibrometerSerial);
                // Position 1 on the same axis got no reading, so HasValues is false.
                Assert.False(vib.MeasurementPoints.Positions[1].Axis[VibrometerPointAxis.Horizontal].HasValues);
            }
        }

        [Fact]
        public void Vibrometer_PositionBeyondTheFour_IsRejected()
        {
            using (var f = new TestFile(VibrometerFile(5)))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => new VibrometerXml(new Vibrometer.Vibrometer()).LoadFile(f.Path));
                // Position 5 must fail with exactly this message.
                Assert.Equal("Position in the XML file is greater than 4", e.Message);
            }
        }
    }
}
