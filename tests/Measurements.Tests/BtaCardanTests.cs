/*
 * Loads BTA and cardan shaft measurement files built as XML strings, then checks the derived
 * angles, offsets, foot adjustments and locked-foot flags. BtaFile and CardanFile are internal so
 * other test classes can reuse them. Each test writes its string through TestFile and loads from
 * that path. Expected numbers are worked from the readings described above each builder.
 */
using System;
using Measurements.Shaft.Cardan;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class BtaCardanTests
    {
        // PSDs at (0,0), (40,20) and (40,-20) read 0, 0.4 and 0.4: a plane tilted 0.01 in x.
        internal static string BtaFile(string unit = "<x1>0</x1><x2>0.4</x2><x3>0.4</x3><xangle>0</xangle><yangle>0</yangle><zangle>0</zangle>")
        {
            // The unit parameter carries the PSD readings and angles. Settings give 500 between
            // the feet, sheave thicknesses of 0.2 (stationary) and 0.1 (movable), and the movable
            // machine on the left.
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>belt</name><program>9</program></header>"
                + "<settings><movable_F1F2>500</movable_F1F2><sheave_thickness_stationary>0.2</sheave_thickness_stationary>"
                + "<sheave_thickness_movable>0.1</sheave_thickness_movable><tolerance_angle>0.5</tolerance_angle>"
                + "<movable_is_left_of_stationary>True</movable_is_left_of_stationary></settings>"
                + "<measurement id='1'><data time='20200101120000'><unit><type>BTA</type><serial>4</serial>" + unit
                + "</unit></data></measurement></measurements>";
        }

        [Fact]
        public void Bta_AnglesOffsetAndDiscThickness()
        {
            using (var f = new TestFile(BtaFile()))
            {
                BTA.BTA bta = new BTACalculationsSaveLoad().LoadFile(f.Path);
                double movable, stationary;
                bta.GetDiscThickness(out movable, out stationary);

                Assert.Equal("belt", bta.MeasurementName);
                Assert.Equal(0.1, movable);
                Assert.Equal(0.2, stationary);
                Assert.Equal(500, bta.DistanceFeets);
                // A rise of 0.4 over the 40 from the first PSD to the other two gives 0.01.
                Assert.Equal(0.01, bta.HorizontalAngle, 9);
                // The PSDs at y 20 and y -20 read the same, so the plane has no tilt in y.
                Assert.Equal(0, bta.VerticalAngle, 9);
                // Plane height at the second PSD plus the stationary - movable thickness.
                Assert.Equal(0.4 + 0.1, bta.Offset, 9);
                // Matches the 0.01 angle times the 500 between the feet, with a negative sign.
                Assert.Equal(-5, bta.HorizontalAdjustmentFoot1, 9);
            }
        }

        [Fact]
        public void Bta_WithoutPsdValues_IsRejected()
        {
            // Without x3 and the angle values there is no full set of readings, and loading throws
            // with the message below.
            using (var f = new TestFile(BtaFile("<x1>0</x1><x2>0.4</x2>")))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => new BTACalculationsSaveLoad().LoadFile(f.Path));
                Assert.Equal("No BTA Measurement Data Found", e.Message);
            }
        }

        static string CardanUnit(string type, int angle, double y)
        {
            // The y value is concatenated using the current culture's formatting; every value used
            // here is whole, so no decimal separator appears.
            return "<unit><type>" + type + "</type><serial>3</serial><angle>" + angle + "</angle><y>" + y + "</y>"
                + "<detector_temperature>20</detector_temperature></unit>";
        }

        // S reads 0 all round; M reads 2, 6, 2 at -90, 0 and 90 degrees, which with the 10 mm cardan
        // PSD radius puts its circle centre 6 mm up. SM 646 leaves 600 between the fixtures.
        internal static string CardanFile(string lockedFeet = "")
        {
            // Three data blocks, one per angle, each pairing an S unit and an M unit read at that
            // angle.
            string data = "";
            int[] angles = { -90, 0, 90 };
            double[] m = { 2, 6, 2 };
            for (int i = 0; i < 3; i++)
                data += "<data time='20200101120000'>" + CardanUnit("S", angles[i], 0) + CardanUnit("M", angles[i], m[i]) + "</data>";
            // Any locked_feet text is inserted between machine_data and the measurement element;
            // by default nothing is inserted.
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>cardan</name><program>8</program></header>"
                + "<machine_data><distance_SM>646</distance_SM><distance_F1F2>500</distance_F1F2><diameter_coupling>100</diameter_coupling></machine_data>"
                + lockedFeet + "<measurement id='2'>" + data + "</measurement></measurements>";
        }

        [Fact]
        public void Cardan_AngleAndAdjustFootValues()
        {
            using (var f = new TestFile(CardanFile()))
            {
                ShaftAlignmentCardan c = new CardanShaftXml().Load(f.Path);

                Assert.Equal("cardan", c.MeasurementName);
                // One record per data element.
                Assert.Equal(3, c.MeasurementRecords);
                // The M circle centre 6 mm up over the 600 between the fixtures gives 6 / 600 =
                // 0.01.
                Assert.Equal(0.01, c.VerticalAngle, 9);
                Assert.Equal(0, c.HorizontalAngle, 9);
                // 0.01 times the 100 coupling diameter gives 1.
                Assert.Equal(1, c.ClutchGapVert, 9);
                Assert.Equal(5, c.GetAdjustFoot2Vert, 9);
                Assert.Equal(-5, c.GetAdjustFoot1Vert, 9);
                Assert.Equal(0, c.GetAdjustFoot2Horiz, 9);
                // Foot 1 is reported locked even though the file has no locked_feet element.
                Assert.True(c.Foot1Locked);
            }
        }

        /// <summary>
        /// Only foot 2 on machine M sets Foot2Locked.
        /// </summary>
        [Theory]
        [InlineData("2", "M", true)]
        [InlineData("2", "S", false)]
        [InlineData("3", "M", false)]     // there are two feet; others are ignored
        [InlineData("0", "M", false)]
        public void Cardan_LockedFoot(string foot, string machine, bool foot2Locked)
        {
            // Builds a single locked_foot element with foot and machine as attributes.
            string locked = "<locked_feet><locked_foot foot='" + foot + "' machine='" + machine + "'/></locked_feet>";
            using (var f = new TestFile(CardanFile(locked)))
            {
                Assert.Equal(foot2Locked, new CardanShaftXml().Load(f.Path).Foot2Locked);
            }
        }
    }
}
