/*
 * Checks the header fields MeasurementXml.Load reads, such as name, trimmed operator, time, box
 * serial, unit system and file path. Also covers how UnitConverter formats small distances by unit
 * system and resolution and converts temperatures. Further tests check that a saved straightness
 * file keeps its imperial unit system, that CopyTo replaces temperatures, and the error thrown for
 * a file with no header.
 */
using System;
using System.Globalization;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class HeaderAndUnitsTests
    {
        /// <summary>
        /// Only the unit system and resolution vary. The time uses dots between the date parts, and
        /// the operator name has spaces around it.
        /// </summary>
        static string File(string unitSystem, string resolution)
        {
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><software_version>2.1</software_version>"
                + "<operator> Ann </operator><company>Works</company><time>2020.01.02 03:04:05</time><program>18</program>"
                + "<name>shaft line</name><unit_system>" + unitSystem + "</unit_system><barcode>123</barcode><box_serial>77</box_serial>"
                + "<resolution>" + resolution + "</resolution></header><measurement/></measurements>";
        }

        [Fact]
        public void Load_ReadsHeaderFields()
        {
            using (var f = new TestFile(File("millimeter", "0.01")))
            {
                Measurement m = MeasurementXml.Load(f.Path);

                Assert.Equal("shaft line", m.MeasurementName);
                // The spaces around the operator name are trimmed on load.
                Assert.Equal("Ann", m.Operator);
                Assert.Equal(Common.DCF_ApplicationID.AppId_Straightness, m.AppId);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), m.Time);
                Assert.Equal("77", m.BoxSerial);
                Assert.Equal(UnitConverter.UnitSystems.Metric, m.UnitConverter.UnitSystem);
                // FilePath holds the path the file was loaded from.
                Assert.Equal(f.Path, m.FilePath);
            }
        }

        /// <summary>
        /// Worked cases follow. 1.23456 mm at 0.01 resolution gives "1.23". 0.0254 mm is 0.001
        /// inch, shown as "1.000" thousandths with three decimals from the 0.001 resolution. "MM"
        /// is not a recognised name, so metric stays and 1.26 rounds to "1.3" at 0.1.
        /// </summary>
        [Theory]
        [InlineData("millimeter", "0.01", 1.23456, "1.23")]
        [InlineData("inch", "0.001", 0.0254, "1.000")]       // thousandths of an inch
        [InlineData("MM", "0.1", 1.26, "1.3")]               // unknown system name keeps metric
        public void UnitConverter_FormatsSmallDistanceInFileUnits(string unitSystem, string resolution, double mm, string expected)
        {
            using (var f = new TestFile(File(unitSystem, resolution)))
            {
                UnitConverter c = MeasurementXml.Load(f.Path).UnitConverter;
                // The invariant output culture fixes '.' as the separator, so the expected strings
                // hold on any machine.
                c.OutputCulture = CultureInfo.InvariantCulture;

                Assert.Equal(expected, c.ToOutputString(UnitType.SmallDistance, mm));
            }
        }

        [Fact]
        public void SavedStraightness_KeepsImperialUnitSystem()
        {
            // Adds an inch unit system to the straightness file, right after its name element.
            string xml = StraightnessTests.StraightnessFile().Replace("<name>line</name>", "<name>line</name><unit_system>inch</unit_system>");
            using (var f = new TestFile(xml))
            using (var saved = new TestFile(""))
            {
                var s = new StraightnessMeasurementPointSingleXml();
                // Loads and saves through the straightness serializer; the header is then read
                // back with the general loader.
                s.Save(s.Load(f.Path), saved.Path);

                Assert.Equal(UnitConverter.UnitSystems.Imperial, MeasurementXml.Load(saved.Path).UnitConverter.UnitSystem);
            }
        }

        [Fact]
        public void UnitConverter_TemperatureAndMissingValue()
        {
            UnitConverter c = new UnitConverter { TemperatureUnit = UnitConverter.TemperatureUnits.Fahrenheit };

            // 20 °C is 20 × 9/5 + 32 = 68 °F.
            Assert.Equal(68, c.ToOutput(UnitType.Temperature, 20.0), 9);
            // A missing value stays null through conversion and formats as the empty string.
            Assert.Null(c.ToOutput(UnitType.Temperature, (double?)null));
            Assert.Equal("", c.ToOutputString(UnitType.Temperature, (double?)null));
        }

        [Fact]
        public void CopyTo_ReplacesTargetTemperatures()
        {
            Measurement source = new Measurement(), target = new Measurement();
            source.AddTemperature(20);
            target.AddTemperature(30);

            // The target had 30 and ends with an average of 20. So the source temperatures replace
            // the target's rather than join them, which would average 25.
            source.CopyTo(target);

            Assert.Equal(20, target.AverageTemperature);
        }

        [Fact]
        public void Load_FileWithoutHeader_IsRejected()
        {
            // Has a root and a measurement element but no header.
            using (var f = new TestFile("<measurements><measurement/></measurements>"))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => MeasurementXml.Load(f.Path));
                Assert.Equal("Not a valid jaldevo measurement .xml-file", e.Message);
            }
        }
    }
}
