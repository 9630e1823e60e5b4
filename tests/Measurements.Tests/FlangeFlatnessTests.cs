/*
 * Tests loading and analysis of flange flatness measurements. Each test writes XML with File,
 * SectionedFile or TwoCircleFile, opens it by path inside a TestFile using block, and loads it
 * with FlangeFlatnessXml. It then checks circles, points, reference modes, statistics, waviness
 * and tolerances on the loaded FlangeFlatness. Some tests change the loaded object, by
 * interpolation or gravity compensation, and assert before and after, so the order of calls inside
 * them matters.
 */
using System;
using System.Linq;
using Measurements.FlangeFlatness;
using Measurements.Flatness;
using Measurements.Utilities.Xml;
using Xunit;
using Flange = Measurements.FlangeFlatness.FlangeFlatness;

namespace Measurements.Tests
{
    public class FlangeFlatnessTests
    {
        // One circle, diameter 200, points evenly spread from 0 degrees clockwise; an empty value is
        // an unmeasured point.
        internal static string File(string values = "1 2 3 2", string reference = "", bool refPoint1 = false, string flangeData = "")
        {
            // Values are separated by single spaces. "-" marks an unmeasured point, which gets no
            // y element.
            string[] ys = values.Split(' ');
            string units = "";
            for (int i = 0; i < ys.Length; i++)
            {
                string y = ys[i] == "-" ? "" : "<y>" + ys[i] + "</y>";
                // Angles use integer division: four values give 0, 90, 180 and 270. Only point 1
                // can be the reference, the bools concatenate as "True"/"False", and
                // point_measuered is true exactly when a y element was written.
                units += "<data time='20200101120000'><unit><serial>77</serial><circle>A</circle><point_number>" + (i + 1) + "</point_number>"
                    + "<angle>" + i * 360 / ys.Length + "</angle>" + y + "<ref>" + (i == 0 && refPoint1) + "</ref>"
                    + "<point_measuered>" + (y.Length > 0) + "</point_measuered><detector_temperature>20</detector_temperature></unit></data>";
            }
            // points_per_circle follows the value count. flangeData is appended inside flange_data
            // (the tolerance tests use it), and reference goes into view/reference.
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><software_version>Version 8.1</software_version>"
                + "<program>6</program><name>flange</name><flange_data><points_per_circle>" + ys.Length + "</points_per_circle>"
                + "<number_of_circles>1</number_of_circles><diameter-a>200</diameter-a><start_angle>0</start_angle>"
                + "<anti_clockwise>False</anti_clockwise><number_of_sections>0</number_of_sections>" + flangeData + "</flange_data></header>"
                + "<measurement>" + units + "</measurement>"
                + "<view><reference>" + reference + "</reference><taper>0,0</taper></view></measurements>";
        }

        [Fact]
        public void LegacyFile_LoadsCircleAndRecordsData()
        {
            using (var f = new TestFile(File()))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
                FlangeCircle circle = flange.GetCircle("A");

                Assert.Equal("flange", flange.MeasurementName);
                Assert.Equal(200, circle.Diameter);
                // RawValue is the y as read, before any reference is applied.
                Assert.Equal(new[] { 1.0, 2, 3, 2 }, circle.Points.Select(p => p.RawValue));
                // Point 1 lies at 0 degrees on a 200 mm circle, so its X is the radius, 100.
                Assert.Equal(100, circle.Points[0].X, 9);
                Assert.Equal(4, flange.MeasuredPoints.Count);
                Assert.Equal(new[] { "77" }, flange.DetectorSerial);
                // With no reference, the values 1, 2, 3, 2 give a peak to peak of 3 - 1 = 2.
                Assert.Equal(2, flange.Statistics.PeakToPeak, 9);
            }
        }

        [Fact]
        public void ReferencePointInFile_ValuesAreRelativeToIt()
        {
            using (var f = new TestFile(File(refPoint1: true)))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);

                Assert.Equal(ReferencePlaneMode.SingleReferencePoint, flange.ReferenceHandler.Mode);
                // Point 1 reads 1 and is the reference, so each Value is RawValue - 1: 1, 2, 3, 2
                // becomes 0, 1, 2, 1.
                Assert.Equal(new[] { 0.0, 1, 2, 1 }, flange.GetCircle("A").Points.Select(p => p.Value));
            }
        }

        [Fact]
        public void BestFitInView_TiltedPlaneLeavesNoResidual()
        {
            // "4,1": BestFitMode 4 (least squares) over all circles (circle count 1).
            using (var f = new TestFile(File(reference: "4,1")))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);

                Assert.Equal(ReferencePlaneMode.BestFit, flange.ReferenceHandler.Mode);
                Assert.Equal(BestFitMode.LeastSquares, flange.ReferenceHandler.BestFitMode);
                // The readings 1 and 3 sit opposite each other with the two 2s halfway between, so
                // all four lie on one tilted plane. The least-squares residual peak to peak is
                // therefore 0.
                Assert.Equal(0, flange.Statistics.PeakToPeak, 9);
            }
        }

        [Fact]
        public void InterpolateMissingValues_FillsUnmeasuredPointByAngle()
        {
            // Point 2, at 90 degrees, has no y, so only three points count as measured.
            using (var f = new TestFile(File("1 - 3 2")))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
                Assert.Equal(3, flange.MeasuredPoints.Count);

                flange.InterpolateMissingValues();

                FlangePoint p = flange.GetCircle("A").Points[1];
                Assert.True(p.IsInterpolated);
                // The filled point sits between 1 at 0 degrees and 3 at 180 degrees and is
                // expected to read 2; IsInterpolated marks it as not measured.
                Assert.Equal(2, p.RawValue, 9);
            }
        }

        [Fact]
        public void GetCircle_UnknownId_Throws()
        {
            using (var f = new TestFile(File()))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
                // Assert.Throws requires exactly Exception, so a more specific exception type for
                // the unknown circle B would fail the test.
                Assert.Throws<Exception>(() => { flange.GetCircle("B"); });
            }
        }

        [Fact]
        public void UnsectionedFile_HasNoSectionedData()
        {
            using (var f = new TestFile(File()))
            {
                FlangeFlatnessXml xml = new FlangeFlatnessXml();
                xml.Load(f.Path);
                // File always writes number_of_sections 0, so no sectioned data exists to return.
                Assert.Throws<Exception>(() => xml.GetSectionedFlangeFlatness());
            }
        }
    
        [Fact]
        public void Waviness_OfSaddleIsItsPeakToPeak()
        {
            using (var f = new TestFile(File("0 1 0 1")))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);

                // For the saddle 0, 1, 0, 1, every value from a 90-degree window and from
                // CalculateWaviness(2) equals the full peak to peak of 1.
                Assert.All(flange.CalculateMaxWaviness(90), w => Assert.Equal(1, w, 6));
                Assert.All(flange.CalculateWaviness(2), w => Assert.Equal(1, w, 6));
            }
        }

        [Fact]
        public void GravityCompensation_RemovesTwoThetaSagAndResets()
        {
            // cos(2 theta) at 45 degree steps.
            using (var f = new TestFile(File("1 0 -1 0 1 0 -1 0")))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);

                flange.SetGravityCompensation();
                // The readings follow cos(2 theta) with amplitude 1, so the removed sag spans 1 -
                // (-1) = 2.
                Assert.Equal(2, flange.ReferenceHandler.GravityCompensationP2P, 6);
                // Removing that sag leaves every measured value at 0.
                Assert.All(flange.MeasuredValues, v => Assert.Equal(0, v, 6));

                flange.ResetGravityCompensation();
                // After the reset, GravityCompensationP2P is NaN and point 1 reads its raw 1
                // again.
                Assert.True(double.IsNaN(flange.ReferenceHandler.GravityCompensationP2P));
                Assert.Equal(1, flange.MeasuredValues[0], 9);
            }
        }
    
        // Four sections of a flat flange (8 points, overlap 2); each section was zeroed at another
        // height: section k reads k - 1 everywhere.
        static string SectionedFile()
        {
            string sections = "";
            for (int k = 0; k < 4; k++)
            {
                sections += "<section><section_measurement>";
                // Section k holds point numbers 2k+1 to 2k+4, so neighbouring sections share two
                // numbers. Every reading in a section is k, an offset that splicing has to remove.
                for (int i = 1; i <= 4; i++)
                    sections += "<data><unit><circle>A</circle><point_number>" + (2 * k + i) + "</point_number><y>" + k
                        + "</y><point_measuered>True</point_measuered></unit></data>";
                sections += "</section_measurement></section>";
            }
            // The top-level measurement is empty, so every reading comes from the sections.
            return "<measurements><header><name>sectioned</name><program>6</program><flange_data>"
                + "<points_per_circle>8</points_per_circle><number_of_circles>1</number_of_circles><diameter-a>200</diameter-a>"
                + "<overlap_number>2</overlap_number><number_of_sections>4</number_of_sections></flange_data></header>"
                + "<measurement/><sections>" + sections + "</sections></measurements>";
        }

        [Fact]
        public void SectionedFile_SplicesSectionsIntoFlatFlange()
        {
            using (var f = new TestFile(SectionedFile()))
            {
                FlangeFlatnessXml xml = new FlangeFlatnessXml();
                Flange loaded = xml.Load(f.Path);
                Assert.Equal(4, loaded.Config.NumberOfSections);

                // The spliced flange is expected to have all 8 points measured, and peak to peak 0
                // once the per-section offsets are gone.
                Flange flange = xml.GetSectionedFlangeFlatness().ConvertToUnsectionedFlange();
                flange.InterpolateMissingValues();

                Assert.Equal(8, flange.MeasuredPoints.Count);
                Assert.Equal(0, flange.Statistics.PeakToPeak, 6);
            }
        }
    
        [Theory]
        [InlineData("Custom", false)]
        [InlineData("None", true)]
        [InlineData("custom", true)]    // names are case-sensitive; unknown means None
        public void ToleranceFromFile_ChecksGlobalLimits(string type, bool thirdPointPasses)
        {
            // The global limits are 0 to 2.5. Point 2 (value 2) lies inside; point 3 (value 3)
            // lies above the maximum.
            string tolerance = "<tolerance_definition><toleranceType>" + type + "</toleranceType>"
                + "<globalMaxLimit>2.5</globalMaxLimit><globalMinLimit>0</globalMinLimit></tolerance_definition>";
            using (var f = new TestFile(File(flangeData: tolerance)))
            {
                FlangeCircle circle = new FlangeFlatnessXml().Load(f.Path).GetCircle("A");

                Assert.True(circle.Points[1].IsWithinGlobalTolerance);
                // With Custom, point 3 fails. With None, or an unrecognised name, it passes.
                Assert.Equal(thirdPointPasses, circle.Points[2].IsWithinGlobalTolerance);
            }
        }

        [Fact]
        public void TaperTolerance_FollowsTaperTypeNotGlobalType()
        {
            // The global type is Custom with limits 2.5 and 0. The taper type is left at its
            // default.
            var def = new FlangeFlatnessToleranceDefinition(FlangeFlatnessToleranceType.Custom, 2.5, 0);

            // The value 1 passes while only the global type is Custom.
            Assert.True(def.IsWithinTaperTolerance(1));
            def.TaperToleranceType = FlangeFlatnessToleranceType.Custom;
            // Once the taper type is Custom as well, the same value 1 fails. Although 1 lies
            // inside 0 to 2.5, the taper check does not pass it on the global range.
            Assert.False(def.IsWithinTaperTolerance(1));
        }

        [Fact]
        public void SectionedFile_MoreSectionsThanConfigured_Throws()
        {
            // An extra empty section is inserted first, giving five sections against a configured
            // four.
            string xml = SectionedFile().Replace("<sections>", "<sections><section><section_measurement/></section>");
            using (var f = new TestFile(xml))
            {
                // ThrowsAny accepts any exception type, raised here by Load itself.
                Assert.ThrowsAny<Exception>(() => new FlangeFlatnessXml().Load(f.Path));
            }
        }
    
        // Circle A (diameter 200) lies on z = 0.01 x, circle B (diameter 400) on z = 0.01 x + 1.
        static string TwoCircleFile()
        {
            // With the planes above, the differences A - B are 1-3, 0-1, -1-(-1) and 0-1, that is
            // -2, -1, 0, -1.
            double[] a = { 1, 0, -1, 0 }, b = { 3, 1, -1, 1 };
            string units = "";
            for (int i = 0; i < 4; i++)
                foreach (var c in new[] { Tuple.Create("A", a[i]), Tuple.Create("B", b[i]) })
                    units += "<data><unit><circle>" + c.Item1 + "</circle><point_number>" + (i + 1) + "</point_number><y>" + c.Item2
                        + "</y><point_measuered>True</point_measuered></unit></data>";
            return "<measurements><header><name>two</name><program>6</program><flange_data><points_per_circle>4</points_per_circle>"
                + "<number_of_circles>2</number_of_circles><diameter-a>200</diameter-a><diameter-b>400</diameter-b>"
                + "<number_of_sections>0</number_of_sections></flange_data></header><measurement>" + units + "</measurement></measurements>";
        }

        [Theory]
        [InlineData(ReferencePlaneMode.NoReference, new[] { -2.0, -1, 0, -1 })]
        [InlineData(ReferencePlaneMode.BestFit, new[] { -1.0, -1, -1, -1 })]
        [InlineData(ReferencePlaneMode.SingleReferencePoint, new[] { -1.0, -1, -1, -1 })]   // global best reference
        public void CreateTaperTable_DifferenceBetweenCircles(ReferencePlaneMode mode, double[] expected)
        {
            using (var f = new TestFile(TwoCircleFile()))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);

                double[] taper = flange.CreateTaperTable(flange.GetCircle("A"), flange.GetCircle("B"), mode, false);

                // NoReference keeps those raw differences. BestFit and SingleReferencePoint both
                // leave the constant -1 between the two parallel planes.
                for (int i = 0; i < 4; i++)
                    Assert.Equal(expected[i], taper[i], 6);
                // The mode passed to CreateTaperTable is not kept: the flange's own
                // ReferenceHandler is still NoReference afterwards.
                Assert.Equal(ReferencePlaneMode.NoReference, flange.ReferenceHandler.Mode);
            }
        }
    }
}
