using System;
using System.IO;
using Xunit;
using EasyLink.Program.Export;

namespace EasyLink.Tests
{
    /// <summary>
    /// Batch CSV export: ExportCSV.Save turns one measurement file into the header and the line
    /// of its type.
    /// </summary>
    public class ExportCSVTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ExportCSVTests_" + Guid.NewGuid().ToString("N"));

        public ExportCSVTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>A file the Measurements loaders read: common header, type data, one data block.</summary>
        string Write(string name, int program, string headerExtra, string measurement)
        {
            string path = Path.Combine(dir, name + ".xml");
            File.WriteAllText(path, "<measurements><header><time>2020.01.02 03:04:05</time><program>" + program
                + "</program><name>" + name + "</name><unit_system>mm</unit_system><box_serial>B1</box_serial>"
                + headerExtra + "</header><measurement>" + measurement + "</measurement></measurements>");
            return path;
        }

        string[] Save(string inFile, Export.ERRORTYPE expected = Export.ERRORTYPE.OK)
        {
            string outFile = Path.Combine(dir, "latest.csv");
            Assert.Equal(expected, new EasyLink.Program.Export.ExportCSV.ExportCSV().Save(inFile, outFile));
            if (expected != Export.ERRORTYPE.OK)
            {
                Assert.False(File.Exists(outFile));
                return null;
            }
            return File.ReadAllText(outFile).TrimEnd('\r', '\n').Split(new string[] { ", " }, StringSplitOptions.None);
        }

        /// <summary>Header fields 0-7: tag, 20, name, CSV program name, date, time, unit, serials.</summary>
        static void AssertHeader(string[] f, string name, string prg, string serials)
        {
            Assert.Equal(new[] { "WEL 3.0", "20", name, prg, "20.01.02", "03:04", "mm", serials },
                new[] { f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7] });
        }

        [Fact]
        public void VerticalShaft()
        {
            string[] f = Save(Write("V1", 2, "",
                "<Distance_SM>100</Distance_SM><Distance_SC>50</Distance_SC><Diameter_coupling>80</Diameter_coupling><Number_of_bolts>6</Number_of_bolts>"
                + "<data><unit><type>S</type><angle>0</angle><y>0.1</y><detector_temperature>0</detector_temperature></unit>"
                + "<unit><type>M</type><angle>0</angle><y>0.2</y><detector_temperature>0</detector_temperature></unit></data>"));

            AssertHeader(f, "V1", "VER", "B1");
            // config, spare, SM, bolts, coupling, SC, 4 offsets/angles, always 8 bolt angles
            Assert.Equal(9 + 10 + 8, f.Length);
            Assert.Equal(new[] { "cw", "spare", "6", "80" }, new[] { f[9], f[10], f[12], f[13] });
            // bolt 1 at pi radians, bolt 2 a sixth of a turn on
            Assert.Equal(new[] { "3.14", "2.09" }, new[] { f[19], f[20] });
            Assert.Equal(new[] { "0", "0" }, new[] { f[25], f[26] });
        }

        [Fact]
        public void VerticalShaftWritesCouplingAnglesInTheAngleUnit()
        {
            string u = "<data><unit><type>S</type><angle>{0}</angle><y>0</y><detector_temperature>0</detector_temperature></unit>"
                + "<unit><type>M</type><angle>{0}</angle><y>{1}</y><detector_temperature>0</detector_temperature></unit></data>";
            string[] f = Save(Write("V2", 2, "",
                "<Distance_SM>100</Distance_SM><Distance_SC>50</Distance_SC><Diameter_coupling>80</Diameter_coupling><Number_of_bolts>6</Number_of_bolts>"
                + string.Format(u, "0", "0.2") + string.Format(u, "90", "0.1") + string.Format(u, "180", "-0.2")));

            // 3-9 and 6-12 offset in mm, angle in mm per 100 mm as the shaft reports give it
            Assert.Equal(new[] { "-0.05", "-0.19", "0.10", "0.37" }, new[] { f[15], f[16], f[17], f[18] });
        }

        [Fact]
        public void Values()
        {
            string[] f = Save(Write("VA1", 4, "",
                "<distance>10</distance><data><unit><serial>D1</serial><is_ref>false</is_ref><x>1</x><y>2</y><angle>0</angle></unit></data>"));

            AssertHeader(f, "VA1", "VAL", "B1/D1");
            // spare, spare, distance, calculations, then per calculation its point count and 5 per point
            Assert.Equal(9 + 4 + 1 + 5, f.Length);
            Assert.Equal(new[] { "spare", "spare", "10", "1", "1", "0" }, new[] { f[9], f[10], f[11], f[12], f[13], f[16] });
        }

        [Fact]
        public void HorizontalShaft()
        {
            string[] f = Save(Write("H1", 5,
                "<machine_data><distance_sm>300</distance_sm><distance_sc>100</distance_sc><distance_mf1>150</distance_mf1></machine_data>",
                "<data><unit><type>S</type><serial>D1</serial><angle>0</angle><y>0.1</y><x>0.1</x></unit>"
                + "<unit><type>M</type><serial>D2</serial><angle>0</angle><y>0.2</y><x>0.2</x></unit></data>"));

            AssertHeader(f, "H1", "HOR", "B1/D1/D2");
            // spare, spare, 4 distances, 2 x (offset, angle, first and last foot), 4 thermal values
            Assert.Equal(9 + 18, f.Length);
            Assert.Equal(new[] { "spare", "spare" }, new[] { f[9], f[10] });
        }

        [Fact]
        public void FlangeFlatness()
        {
            string[] f = Save(Write("F1", 6,
                "<flange_data><number_of_circles>1</number_of_circles><points_per_circle>4</points_per_circle><box_serial>B1</box_serial>"
                + "<diameter-a>500</diameter-a><anti_clockwise>false</anti_clockwise></flange_data>",
                "<data><unit><serial>D1</serial><circle>A</circle><point_number>1</point_number><y>0.1</y><ref>true</ref><point_measuered>true</point_measuered></unit></data>"));

            AssertHeader(f, "F1", "FLX", "B1/D1");
            // direction, spare, circle count, 5 diameter slots, then reference flag and value per point
            Assert.Equal(9 + 8 + 4 * 2, f.Length);
            Assert.Equal(new[] { "cw", "spare", "1", "0", "0", "0", "0" }, new[] { f[9], f[10], f[11], f[13], f[14], f[15], f[16] });
            Assert.Equal(new[] { "1", "0" }, new[] { f[17], f[19] });
        }

        [Fact]
        public void FlangeFlatnessFlagsReferenceOnlyOnItsCircle()
        {
            string[] f = Save(Write("F2", 6,
                "<flange_data><number_of_circles>2</number_of_circles><points_per_circle>4</points_per_circle><box_serial>B1</box_serial>"
                + "<diameter-a>500</diameter-a><diameter-b>600</diameter-b><anti_clockwise>false</anti_clockwise></flange_data>",
                "<data><unit><serial>D1</serial><circle>B</circle><point_number>1</point_number><y>0.1</y><ref>true</ref><point_measuered>true</point_measuered></unit></data>"));

            // point 1 of circle A, then point 1 of circle B
            Assert.Equal(new[] { "0", "1" }, new[] { f[17], f[25] });
        }

        [Fact]
        public void TypeWithoutLineIsRefused()
        {
            // Flatness has a CSV program name but no line builder in Save's switch.
            Save(Write("FL1", 17, "", ""), Export.ERRORTYPE.PROGRAM_TYPE_NOT_SUPPORTED);
        }

        [Fact]
        public void TypeWithoutCSVNameIsRefused()
        {
            // Test bench is listed, with an empty CSV program name.
            Save(Write("T1", 1, "", ""), Export.ERRORTYPE.PROGRAM_TYPE_NOT_SUPPORTED);
        }

        [Fact]
        public void UnlistedProgramIsRefused()
        {
            Save(Write("U1", 77, "", ""), Export.ERRORTYPE.PROGRAM_TYPE_NOT_FOND_IN_INPUTFILE);
        }
    }
}
