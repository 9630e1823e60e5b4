/*
 * Turns a hand-built D-series dump or an old-database comma line into a measurement file, then
 * reads it back with the Measurements loaders. A dump goes through HeadDbox.Clean and a .csd line
 * through HeadCSD.Clean, and each must succeed before Write calls Read on the same head. Write
 * saves the XmlDocument under the head's fileName in a folder unique to the test instance, and the
 * test loads that path with the loader for its type. The remaining tests check that Clean or Read
 * reports false on a dump with no date, an unknown program or an unknown program code.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using EasyLink.Program.Import;
using EasyLink.Program.Import.DU.DSerie;
using EasyLink.Program.Import.VBDB;
using Measurements;
using Measurements.Common;
using Measurements.Shaft;
using Measurements.Shaft.Horizontal;
using Measurements.Utilities.Xml;
using Xunit;

namespace EasyLink.Tests
{
    /// <summary>
    /// A D-series dump or an old-database (.csd) line turned by HeadDbox / HeadCSD and Head into
    /// a measurement file, read back by the Measurements loaders as the tree and viewers do.
    /// The straightness writer reports errors through MainWindow (WPF), so it is not run here.
    /// </summary>
    public class ImportJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test writes into its own folder, which
        /// Dispose removes with all its files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ImportJobsTests_" + Guid.NewGuid().ToString("N"));

        public ImportJobsTests()
        {
            TestEnvironment.Prepare();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A dump as the unit sends it after ESC 'A': two lead bytes, a header, a rule, the data.
        /// </summary>
        private static byte[] Dump(string program, params string[] data)
        {
            // Header lines in the order the parsers meet them, with CRLF endings; the underscore
            // rule separates them from the data lines, which are joined the same way.
            string text = "Serial no: 1234 / D1 D2\r\n"
                + "Date: 20.01.02     03:04\r\n"
                + "Program: " + program + "\r\n"
                + "Operator: Tester\r\n"
                + "Filename: pump1\r\n"
                + "S-M: 300\r\n"
                + "S-center: 150\r\n"
                + "Distance: 500\r\n"
                + "Temp: 21\r\n"
                + "______________\r\n"
                + string.Join("\r\n", data) + "\r\n";
            // ESC and 'A' are the two lead bytes; Encoding.ASCII turns any character above 127
            // into '?'.
            return Encoding.ASCII.GetBytes("\x1b" + "A" + text);
        }

        private string Write(Head head)
        {
            XmlDocument xdoc = new XmlDocument();
            // Read fills the empty document; a false return fails the test here, before anything
            // is saved.
            Assert.True(head.Read(xdoc));
            // The file takes the name the head derived while cleaning, so Write only works after a
            // successful Clean or Read setup.
            string file = Path.Combine(dir, head.fileName);
            xdoc.Save(file);
            return file;
        }

        /// <summary>
        /// Each row gives the program name written into the dump's Program line, the application id
        /// the loaded file must carry, and data lines in that program's own layout.
        /// </summary>
        [Theory]
        [InlineData("Horizontal", DCF_ApplicationID.AppId_ShaftHorizontal, new[] { "H 0.10 0.05 0.2 0.3", "V 0.20 0.02 0.1 0.1" })]
        [InlineData("Vertical", DCF_ApplicationID.AppId_ShaftVertical, new[] { "3-9 0.10 0.05", "6-12 0.20 0.02" })]
        [InlineData("Cardan", DCF_ApplicationID.AppId_ShaftCardan, new[] { "H 0.05 0.1 0.2", "V 0.05 0.1 0.2" })]
        [InlineData("BTA", DCF_ApplicationID.AppId_BTA, new[] { "Vertical angle: 0.1", "Horizontal angle: 0.2", "Offset : 0.3" })]
        [InlineData("Vibrometer", DCF_ApplicationID.AppId_Vibrometer, new[] { "Vibration level HP: 1.5", "Bearing condition: 0.3" })]
        [InlineData("Squareness", DCF_ApplicationID.AppId_Squareness, new[] { "1000 1000 0.05" })]
        [InlineData("Spindle", DCF_ApplicationID.AppId_SpindleDirection, new[] { "H 0.10", "V 0.20" })]
        // Text after the flatness grid's closing rule is not read as grid points.
        [InlineData("Flatness", DCF_ApplicationID.AppId_Flatness, new[] { "1 1 0.10", "1 2 0.20", "______________", "Flatness within tolerance" })]
        public void DSerieDump_BecomesMeasurementFile_WithItsHeader(string program, DCF_ApplicationID appId, string[] data)
        {
            HeadDbox head = new HeadDbox();
            Assert.True(head.Clean(Dump(program, data), dir));

            // The generic loader reads only the common header, so one test covers every program.
            Measurement m = MeasurementXml.Load(Write(head));

            Assert.Equal(appId, m.AppId);
            Assert.Equal("Tester", m.Operator);
            Assert.Equal("pump1", m.MeasurementName);
            // The Date line "20.01.02     03:04" must read as 2 January 2020, 03:04, so the date
            // is taken as year, month, day.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 0), m.Time);
        }

        [Fact]
        public void DSerieHorizontalDump_ReadBackByShaftLoader_WithTheSameAlignment()
        {
            HeadDbox head = new HeadDbox();
            Assert.True(head.Clean(Dump("Horizontal", "H 0.10 0.05 0.0 0.0", "V 0.20 0.02 0.0 0.0"), dir));

            HorizontalShaftAlignment h = new HorizontalXml().Load(Write(head));

            // Offsets in mm, angles in mm/100 mm as the unit prints them.
            Assert.Equal(0.1, h.HorizontalOffset, 9);
            // The H line "0.10 0.05" gives offset 0.1 and angle 0.05 / 100 = 0.0005; xUnit
            // compares both values rounded to 9 decimals.
            Assert.Equal(0.0005, h.HorizontalAngle, 9);
            Assert.Equal(0.2, h.VerticalOffset, 9);
            Assert.Equal(0.0002, h.VerticalAngle, 9);
        }

        [Fact]
        public void DSerieMachineTrainDump_LoadsAsTrain_WithTheSameCouplingAlignment()
        {
            HeadDbox head = new HeadDbox();
            Assert.True(head.Clean(Dump("Machine train",
                "1-2 : 400", "Foot 1 Foot 2", "H: 0.10 0.20", "V: 0.30 0.40",
                "A 1-S 1-C 1-M 1-3 1-4", "200 350 500 600 900",
                "A-Angle Offset Foot3 Foot4", "H: 0.05 0.10 0.0 0.0", "V: 0.02 0.20 0.0 0.0"), dir));

            TrainMeasurementXml t = TrainMeasurementXml.LoadFromFile(Write(head), null);
            // The calculation object is built from the loaded train, and its first coupling is
            // coupling A between the two machines.
            IOffsetAngle c = t.Train.PopulateCalcObject(true).Couplings[0].CouplingOffsetAngle;

            // Machine S (feet 1-2: 400), coupling A (S 200, C 350, M 500), machine A (feet at 600
            // and 900, so 100 and 300 apart). Offsets in mm, angles in mm/100 mm as printed.
            Assert.Equal(2, t.Train.Count);
            // Feet(1) of the second machine is 900 - 600 = 300.
            Assert.Equal(300, t.Train[1].Feet(1), 9);
            Assert.Equal(0.1, c.HorizontalOffset, 9);
            Assert.Equal(0.0005, c.HorizontalAngle, 9);
            Assert.Equal(0.2, c.VerticalOffset, 9);
            Assert.Equal(0.0002, c.VerticalAngle, 9);
        }

        [Fact]
        public void DSerieSpindleDump_ReadBackBySpindleLoader_WithTheSameAngles()
        {
            HeadDbox head = new HeadDbox();
            Assert.True(head.Clean(Dump("Spindle", "H 0.10", "V 0.20"), dir));

            Measurements.Spindle.Spindle s = new SpindleXml().Load(Write(head));

            // The printed H 0.10 and V 0.20 are divided by 100, giving 0.001 and 0.002.
            Assert.Equal(0.001, s.HorizontalAngle, 9);
            Assert.Equal(0.002, s.VerticalAngle, 9);
            // The distance comes from the dump header's "Distance: 500" line, not from the data
            // lines.
            Assert.Equal(500, s.Distance, 9);
        }

        [Fact]
        public void OldDatabaseLine_BecomesSpindleFile()
        {
            HeadCSD head = new HeadCSD();
            bool isXml;
            // The fields are the tag, 1, name, program code, date, time, unit, serials and 20, two
            // empty fields, then the values; isXml must come back true for the result to be saved
            // as XML.
            Assert.True(head.Clean("db,1,pump2,SPI,20.01.02,03:04,mm,1234 / D1,20,,,0.10,0.20", dir, out isXml));
            Assert.True(isXml);

            string file = Write(head);
            Measurements.Spindle.Spindle s = new SpindleXml().Load(file);

            Assert.Equal(DCF_ApplicationID.AppId_SpindleDirection, s.AppId);
            Assert.Equal("pump2", s.MeasurementName);
            // The first value, 0.10, becomes the vertical angle and the second, 0.20, the
            // horizontal one, the reverse of the H-then-V order in the dump above.
            Assert.Equal(0.001, s.VerticalAngle, 9);
            Assert.Equal(0.002, s.HorizontalAngle, 9);
        }

        [Fact]
        public void OldDatabaseParallelismLine_KeepsEveryPoint()
        {
            HeadCSD head = new HeadCSD();
            bool isXml;
            // After the common fields come two groups of four fields; the asserts show the second
            // field of a group is its width and the fourth its name.
            Assert.True(head.Clean("db,1,par1,PAR,20.01.02,03:04,mm,1234 / D1,20,,,1,1000,0.25,roll A,0,1200,-0.5,roll B", dir, out isXml));

            Measurements.Parallelity.ParalellityAligment p = new ParalellityXml().Load(Write(head));

            Assert.Equal(2, p.Count);
            Assert.Equal("roll B", p[1].name);
            Assert.Equal(1200, p[1].width, 9);
        }

        [Fact]
        public void OldDatabasePlumblineLine_ReadsEachPointAfterTheCount()
        {
            HeadCSD head = new HeadCSD();
            bool isXml;
            Assert.True(head.Clean("db,1,plu1,PLU,20.01.02,03:04,mm,1234 / D1,20,,,9-3,2,1,0,0,0.0,0.2,0,2,0,100,0.0,0.4,0", dir, out isXml));

            Measurements.Plumbline.Plumbline p = new PlumblineXml().Load(Write(head));

            // 9 o'clock reads 0 and 3 o'clock 0.2 and 0.4, so the deviations are 0.1 and 0.2.
            double[] v = p.Line93.Plumbline();
            // The "2" after the line name "9-3" is the point count, and each of the two points
            // takes six fields after it.
            Assert.Equal(2, v.Length);
            Assert.Equal(0.1, v[0], 9);
            Assert.Equal(0.2, v[1], 9);
        }

        [Fact]
        public void Head_ReadsLowercaseTemperatureUnit()
        {
            Head head = new Head();
            // The unit letter is lower case; 68 °F is (68 - 32) × 5 / 9 = 20 °C.
            head.SetTemperature("68f");
            Assert.Equal(20, head.GetDetectorTemperature(0), 9);
        }

        [Fact]
        public void DSerieDump_WithoutDateLine_IsRefused()
        {
            // The dump lacks the Serial and Date lines that Dump writes, and Clean must refuse it.
            byte[] broken = Encoding.ASCII.GetBytes("\x1b" + "AProgram: Spindle\r\nOperator: Tester\r\n____\r\nH 0.10\r\n");
            Assert.False(new HeadDbox().Clean(broken, dir));
        }

        [Fact]
        public void DSerieDump_OfUnknownProgram_IsRefused()
        {
            // "Teleporter" matches no program name the parser knows, so Clean returns false.
            Assert.False(new HeadDbox().Clean(Dump("Teleporter", "H 0.10"), dir));
        }

        [Fact]
        public void Head_WithUnknownProgram_WritesNoFile()
        {
            Head head = new Head();
            head.SetProgram("xyz");
            // Read reports false for the unknown code, so Write is never reached and no file is
            // saved.
            Assert.False(head.Read(new XmlDocument()));
        }
    }
}
