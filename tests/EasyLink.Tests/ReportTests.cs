/*
 * Tests of the summary-report side. Each test builds an XML measurement file or a one-column
 * sheet, hands it to one report parser, and checks what the parser picked or computed. Files get a
 * fresh GUID name in the temp folder and are deleted in a finally block, so a failed assertion
 * still removes them. Parsers are given their record through SetRecord before any calculation
 * step. Private members are reached by reflection, so renaming them breaks these tests at run time
 * rather than at compile time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Measurements.Common;
using Measurements.Utilities.Xml;
using Xunit;
using EasyLink.Program.Summary;
using Microsoft.Office.Interop.Excel;

namespace EasyLink.Tests
{
    public class ReportTests
    {
        // A small machine train file (program 23) is reported with the machine-train parser, so
        // Report.Generate fills its template instead of deleting the copy.
        [Fact]
        public void SmallMachineTrainGetsTheMachineTrainParser()
        {
            // Every test here that loads a measurement file calls TestEnvironment.Prepare first.
            TestEnvironment.Prepare();
            // Each unit carries its reading as attributes: {0} takes the detector type (S or M)
            // and {1} the angle, so one template serves both detectors.
            string unit = "<unit type='{0}' internal_type='258' serial='11' detector_software_version='1.0' angle='{1}' y='0' battery_level='4'"
                + " box_temperature='20' box_battery_level='4' detector_temperature='20'/>";
            string data = "";
            // There are three readings, at -90, 0 and 90 degrees. Each is a data element holding
            // one S and one M unit, so every angle has a pair.
            foreach (int a in new[] { -90, 0, 90 })
                data += "<data time='20200101120000'>" + string.Format(unit, "S", a) + string.Format(unit, "M", a) + "</data>";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The root is namespaced with TrainMeasurementXml.XmlSchemaURI. The train is machine
            // type 0, then one coupling with its dimensions and measurement, then machine type 1,
            // and each machine lists its feet distances.
            File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8'?><mt:measurements xmlns:mt='" + TrainMeasurementXml.XmlSchemaURI + "'>"
                + "<header><software_version>1.0</software_version><operator>op</operator><company>co</company><time>2020.01.02 03:04:05</time>"
                + "<program>23</program><name>train</name><unit_system>millimeter</unit_system><barcode></barcode><box_serial>5</box_serial></header>"
                + "<train_data><machine><type>0</type><feet><foot/><foot distance='300'/></feet></machine>"
                + "<coupling><type>0</type><dimensions fs='100' sc='123' sm='246'/><measurement id='1' method='auto'>" + data + "</measurement></coupling>"
                + "<machine><type>1</type><feet><foot distance='100'/><foot distance='400'/></feet></machine></train_data></mt:measurements>");
            try
            {
                // Assert.IsType requires exactly MachineTrainParser, so a subclass returned for
                // the small-train application ID would fail too.
                Assert.IsType<Program.Summary.MachineTrain.MachineTrainParser>(Report.CreateParser(path, DCF_ApplicationID.AppId_ShaftMachineTrainSmall));
            }
            finally { File.Delete(path); }
        }

        /// <summary>A sheet whose column A holds the given numbers, read through the Excel stand-in.</summary>
        static Worksheet Sheet(params double[] cells)
        {
            // NPOI writes a legacy .xls with one numeric cell per row in column A. So cells[0]
            // lands in A1 and cells[1] in A2.
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var s = book.CreateSheet("s");
            for (int i = 0; i < cells.Length; i++) s.CreateRow(i).CreateCell(0).SetCellValue(cells[i]);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            // The using block closes the stream before the file is opened again below.
            using (var fs = File.Create(path)) book.Write(fs);
            // Worksheets is indexed from 1, so [1] is the first sheet. The temp file is deleted in
            // finally once the sheet object has been obtained.
            try { return (Worksheet)new Application().Workbooks.Open(path).Worksheets[1]; }
            finally { File.Delete(path); }
        }

        // A limit cell named by "#CHRTLIMIT A1,A2" on a system that writes decimals with a comma.
        [Fact]
        public void ChartLimitCellIsReadOnCommaDecimalSystems()
        {
            // The thread culture is saved so the finally block can restore it for whatever runs
            // next on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so 2.5 formats as "2,5".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var parser = new Program.Summary.BTA.BTAParser();
                // The sheet is assigned straight to the parser's sheet field, not through a report
                // template.
                parser.sheet = Sheet(2.5);
                // GetCellValue takes an A1-style address and must return the stored 2.5 unchanged
                // under the comma culture.
                Assert.Equal(2.5, parser.GetCellValue("A1"));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        // Twelve points 30 degrees apart on one flange circle. The adjusting points of a three-point
        // reference are the points nearest 0, 120 and 240 degrees. The parser's calculation also
        // loads the WPF views, which do not run here, so the step is called on its own.
        [Fact]
        public void FlangeAdjustingPointsAreTheNearestTo0_120And240Degrees()
        {
            TestEnvironment.Prepare();
            string units = "";
            // Twelve points numbered 1 to 12 sit at angles 0, 30, ..., 330. All read 0 and none is
            // flagged as reference.
            for (int i = 0; i < 12; i++)
                units += "<data time='20200101120000'><unit><serial>77</serial><circle>A</circle><point_number>" + (i + 1) + "</point_number><angle>"
                    + i * 30 + "</angle><y>0</y><ref>False</ref><point_measuered>True</point_measuered><detector_temperature>20</detector_temperature></unit></data>";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The header declares 12 points per circle and one circle of diameter 200, which
            // matches the generated units.
            File.WriteAllText(path, "<?xml version='1.0' encoding='UTF-8'?><measurements><header><software_version>Version 8.1</software_version>"
                + "<program>6</program><name>flange</name><flange_data><points_per_circle>12</points_per_circle><number_of_circles>1</number_of_circles>"
                + "<diameter-a>200</diameter-a><start_angle>0</start_angle><anti_clockwise>False</anti_clockwise><number_of_sections>0</number_of_sections>"
                + "</flange_data></header><measurement>" + units + "</measurement><view><reference></reference><taper>0,0</taper></view></measurements>");
            try
            {
                var parser = new Program.Summary.Flange.FlangeFlatnessParser();
                // SetRecord must come before CalculateADJPos, which works on the record set here.
                parser.SetRecord(new FlangeFlatnessXml().Load(path));
                // CalculateADJPos is private, so it is looked up by name with NonPublic | Instance
                // and invoked with no arguments.
                typeof(Program.Summary.Flange.FlangeFlatnessParser).GetMethod("CalculateADJPos", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parser, null);
                // AdjPos holds zero-based point indexes: 0 is 0 degrees, 4 is 4 x 30 = 120, and 8
                // is 240.
                Assert.Equal(new[] { 0, 4, 8 }, parser.AdjPos);
            }
            finally { File.Delete(path); }
        }

        // A record whose file cannot be read again (here it was never saved) is still the one reported.
        [Fact]
        public void ParsersKeepTheGivenRecordWhenItsFileCannotBeReloaded()
        {
            TestEnvironment.Prepare();
            // A GUID path in the temp folder that nothing ever writes.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            var shaft = new Measurements.Shaft.Vertical.QUABETRO_ShaftAlignmentFlangeMounted { FilePath = missing };
            var vertical = new Program.Summary.VerticalShaft.VerticalShaftParser();
            vertical.SetRecord(shaft);
            var spindle = new Measurements.Spindle.Spindle { FilePath = missing };
            var spindleParser = new Program.Summary.Spindle.SpindleParser();
            spindleParser.SetRecord(spindle);
            BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
            // myData is private and read by reflection. Assert.Same passes only for the very
            // object given to SetRecord, not for a reloaded copy.
            Assert.Same(shaft, vertical.GetType().GetField("myData", own).GetValue(vertical));
            Assert.Same(spindle, spindleParser.GetType().GetField("myData", own).GetValue(spindleParser));
        }
    }
}
