/*
 * Serializes Twist, Flatness, SquarenessFull and SpindleFull objects with the YAX helpers and
 * reads them back through TwistXml, FlatnessXml, SquarnessXml and SpindleXml. The tests compare
 * fields and derived angles after the round trip. Geo fills every detector field with fixed
 * values, so a round trip can be checked field by field. The squareness and spindle tests also
 * load XML that does not match the current layout and expect an object that is not the Full type.
 */
using System;
using System.IO;
using System.Linq;
using Measurements.Common;
using Measurements.Flatness;
using Measurements.Spindle;
using Measurements.Squarness;
using Measurements.Twist;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class YaxXmlTests
    {
        private static GeoDetectorValue Geo(double v, double h)
        {
            // Temperature, serial number and timestamp are the same for every reading; only
            // vertical and horizontal vary.
            return new GeoDetectorValue { vertical = v, horizontal = h, temperature = 21.5, serialNumber = 42, timeStamp = new DateTime(2020, 1, 2, 3, 4, 5) };
        }

        private static string Save(object o)
        {
            // Every string-based test serializes through this helper with prefix mt and namespace
            // urn:test.
            return YAXLibSerializerUtils.SerializeToString(o, "mt", "urn:test");
        }

        [Fact]
        public void Twist_SavedAndLoadedFromFile_KeepsBothAxes()
        {
            var twist = new Twist.Twist { Operator = "op", Time = new DateTime(2021, 5, 6, 7, 8, 9) };
            twist.FirstAxis = new TwistAxis { first = Geo(0.01, 1), middle = Geo(0.02, 2), last = Geo(0.03, 3) };
            twist.SecondAxis = new TwistAxis { first = Geo(0.04, 4), middle = Geo(0.07, 5), last = Geo(0.06, 6) };
            // GetTempFileName creates the file, and the finally block deletes it even when an
            // assert fails.
            string path = Path.GetTempFileName();
            try
            {
                TwistXml.SaveToFile(twist, path);
                Twist.Twist read = TwistXml.LoadFromFile(path);

                Assert.Equal(0.07, read.SecondAxis.middle.vertical);
                Assert.Equal(3, read.FirstAxis.last.horizontal);
                Assert.Equal(21.5, read.FirstAxis.first.temperature);
                Assert.Equal(42, read.SecondAxis.last.serialNumber);
                Assert.Equal(twist.FirstAxis.first.timeStamp, read.FirstAxis.first.timeStamp);
                Assert.Equal("op", read.Operator);
                Assert.Equal(twist.Time, read.Time);
                // The test never sets AppId on the saved object, yet the loaded object must report
                // AppId_Twist.
                Assert.Equal(DCF_ApplicationID.AppId_Twist, read.AppId);
                // Result is compared with the original's to 9 digits, so the loaded axis readings
                // must yield the same value.
                Assert.Equal(twist.Result, read.Result, 9);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Flatness_LoadedThroughFlatnessXml_KeepsSectionsPointsAndCustomTolerance()
        {
            var f = new Flatness.Flatness();
            FlatnessSection s = f.Sections[0];
            s.Name = "table";
            s.ToleranceType = ToleranceType.Custom;
            s.ToleranceGlobalDefinition = 0.05;
            // Only [2,1] gets a reading; [0,1] is checked below to load with an empty Values list.
            s.SetSize(3, 2, 100, 200);
            s.PointsArray[2, 1].Values.Add(Geo(0.123, 0));
            f.Sections.Add(new FlatnessSection(2, 4, 50, 60));

            Flatness.Flatness read = new FlatnessXml().LoadFromString(Save(f));

            Assert.Equal(2, read.Sections.Count);
            FlatnessSection r = read.Sections[0];
            Assert.Equal("table", r.Name);
            Assert.Equal(3, r.N);
            Assert.Equal(2, r.M);
            // The coordinates asserted for [2,1] here, and for [1,3] of the second section, are
            // checked against the sizes given to SetSize and the FlatnessSection constructor.
            Assert.Equal(100, r.PointsArray[2, 1].X);
            Assert.Equal(200, r.PointsArray[2, 1].Y);
            Assert.Equal(0.123, r.PointsArray[2, 1].Values.Single().vertical);
            Assert.Empty(r.PointsArray[0, 1].Values);
            Assert.Equal(ToleranceType.Custom, r.ToleranceType);
            Assert.Equal(0.05, r.ToleranceGlobalDefinition);
            Assert.Equal(2, read.Sections[1].N);
            Assert.Equal(4, read.Sections[1].M);
            Assert.Equal(60, read.Sections[1].PointsArray[1, 3].Y);
        }

        [Fact]
        public void Squareness_RoundTripKeepsValuesDirectionAndNullAxis_LegacyFileFallsBack()
        {
            var sq = new SquarenessFull { Distance1_2 = 1000, Distance3_4 = 500, DirectionX = MeasDirection.Inwards, LaserCorrection = "0.001" };
            sq.Value1 = Geo(0.2, 0); sq.Value2 = Geo(0, 0); sq.Value3 = Geo(0.1, 0); sq.Value4 = Geo(0, 0);
            sq.Tolerances = new GeoTolerance(ToleranceType.Custom, 300, 0.01);
            sq.ValuesX = new SquarenessPoints(3, 1000);
            string xml = Save(sq);
            // The direction is written as a lowercase attribute value, and this string check pins
            // that form.
            Assert.Contains("direction=\"inwards\"", xml);

            var read = (SquarenessFull)new SquarnessXml().LoadFromString(xml);
            Assert.Equal(sq.Angle, read.Angle, 12);
            Assert.Equal(MeasDirection.Inwards, read.DirectionX);
            // SquarenessPoints(3, 1000) gives points at distances 0, 500 and 1000; ValuesY is
            // never assigned and must load as null.
            Assert.Equal(new[] { 0, 500, 1000.0 }, read.ValuesX.Select(p => p.Distance));
            Assert.Null(read.ValuesY);
            Assert.Equal(0.01, read.Tolerances.ToleranceValue);

            // Same root name as the current layout, but none of its elements: the legacy reader runs.
            Squarness.Squarness old = new SquarnessXml().LoadFromString(
                "<measurements><measurement id='7'><unit><distance-h>300</distance-h></unit></measurement></measurements>");
            Assert.IsNotType<SquarenessFull>(old);
            // In the legacy layout, distance-h under measurement/unit supplies Distance1_2.
            Assert.Equal(300, old.Distance1_2);
        }

        [Fact]
        public void Squareness_HorizontalChannelFlags_AngleFromHorizontalAfterLoad()
        {
            var sq = new SquarenessFull { Distance1_2 = 1000, Distance3_4 = 500, UsingHChannelOnPSDforXaxis = true, UsingHChannelOnPSDforYaxis = true };
            sq.Value1 = Geo(0.2, 0.4); sq.Value2 = Geo(0, 0); sq.Value3 = Geo(0.1, 0.3); sq.Value4 = Geo(0, 0);
            sq.Tolerances = new GeoTolerance(ToleranceType.Custom, 300, 0.01);

            // The channel flags must survive the save for the horizontal readings 0.4 and 0.3 to
            // be used: 0.0004 + 0.0006 = 0.001.
            var read = (SquarenessFull)new SquarnessXml().LoadFromString(Save(sq));

            // 0.4 / 1000 + 0.3 / 500 from the horizontal channel.
            Assert.Equal(0.001, read.Angle, 12);
        }

        [Fact]
        public void Spindle_RoundTripKeepsPoints_MissingErrorElementFallsBackToLegacy()
        {
            var sp = new SpindleFull { IsMirrored = true, Tolerances = new GeoTolerance(ToleranceType.Custom, 300, 0.015) };
            sp.FirstPoint = new SpindlePoint { a = Geo(0.1, 0.2), b = Geo(0.3, 0.4) };
            sp.SecondPoint = new SpindlePoint { a = Geo(0.5, 0.6), b = Geo(0.7, 0.9) };
            sp.FirstPoint_S = new SpindlePoint { a = Geo(1, 1), b = Geo(2, 2) };
            sp.SecondPoint_S = new SpindlePoint { a = Geo(3, 3), b = Geo(4, 4) };
            sp.Distance = 100;
            string xml = Save(sp);

            var read = (SpindleFull)new SpindleXml().LoadFromString(xml);
            Assert.True(read.IsMirrored);
            // Both angles are compared to 12 digits with the values computed on the object before
            // saving.
            Assert.Equal(sp.HorizontalAngle, read.HorizontalAngle, 12);
            Assert.Equal(sp.VerticalAngle, read.VerticalAngle, 12);
            Assert.Equal(4, read.SecondPoint_S.b.horizontal);

            // Strips the isMirrored element; the NotEqual check shows the element was present, so
            // the fallback path is actually exercised.
            string withoutMirrored = System.Text.RegularExpressions.Regex.Replace(xml, "<isMirrored>.*</isMirrored>", "");
            Assert.NotEqual(xml, withoutMirrored);
            // Without that element, the loader returns an object that is not SpindleFull.
            Assert.IsNotType<SpindleFull>(new SpindleXml().LoadFromString(withoutMirrored));
        }
    }
}
