/*
 * Builds straightness and roundness XML from point and value elements and loads it with
 * StraightnessMeasurementPointSingleXml. The tests check raw values, references, best-fit modes,
 * circle fits and mean diameters on the resulting StraightnessCalculations. The header's program
 * id selects the behaviour: 18 for straightness, 37 for roundness, and 17 for a file whose points
 * are not stored. StraightnessFile has points at 0, 100 and 200 mm reading 0, 1 and 0 vertically,
 * and most expected numbers are traced from those readings.
 */
using System;
using System.Linq;
using Measurements.Straightness;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class StraightnessTests
    {
        static string Value(double y, double x = 0, int angle = 0)
        {
            // time, type and serial are fixed, and angle is written to both angle and
            // expected_angle.
            return "<value><time>20200101120000</time><type>s</type><serial>21</serial><x>" + x + "</x><y>" + y
                + "</y><angle>" + angle + "</angle><expected_angle>" + angle + "</expected_angle></value>";
        }

        static string Point(int number, double distance, string values, bool isRef = false)
        {
            return "<point><number>" + number + "</number><distance>" + distance + "</distance><is_ref>" + isRef
                + "</is_ref><offset_horizontal>0</offset_horizontal><offset_vertical>0</offset_vertical>" + values + "</point>";
        }

        static string File(int program, string settings, string points)
        {
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><name>line</name><program>" + program
                + "</program></header><settings>" + settings + "</settings><measurement id='1'>" + points + "</measurement></measurements>";
        }

        // Three points 100 mm apart; the middle one is 1 mm high vertically and 2 mm horizontally.
        internal static string StraightnessFile(int refs = 0)
        {
            // A refs value above 0 marks point 1 as a reference, and above 1 it also marks point
            // 3, the two outer points.
            return File(18, "<tolerance_vertical_min>-0.5</tolerance_vertical_min><tolerance_vertical_max>0.5</tolerance_vertical_max>",
                Point(1, 0, Value(0), refs > 0) + Point(2, 100, Value(1, 2)) + Point(3, 200, Value(0), refs > 1));
        }

        [Fact]
        public void Straightness_LoadsPointsAndToleranceRaw()
        {
            using (var f = new TestFile(StraightnessFile()))
            {
                StraightnessMeasurementPointSingleAligment s = new StraightnessMeasurementPointSingleXml().Load(f.Path);
                StraightnessCalculations c = s.samples;

                Assert.Equal("line", s.MeasurementName);
                Assert.Equal(3, c.MeasurementPoints.Count);
                Assert.Equal(new[] { 0.0, 100, 200 }, c.MeasurementPoints.Distances);
                Assert.Equal(new[] { 0.0, 1, 0 }, c.MeasurementPoints.VerticalValues);
                // The horizontal readings are 0, 2 and 0, so the raw horizontal spread is 2.
                Assert.Equal(2, c.Statistics.HorizontalPeakToPeak, 9);
                // The 0.5 comes from tolerance_vertical_max in the settings element.
                Assert.Equal(0.5, c.Tolerance.UpperVerticalTolerance);
            }
        }

        [Fact]
        public void Straightness_TwoReferencePoints_LineThroughThem()
        {
            using (var f = new TestFile(StraightnessFile(2)))
            {
                StraightnessCalculations c = new StraightnessMeasurementPointSingleXml().Load(f.Path).samples;

                Assert.Equal(StraightnessReferenceMode.TwoReferencePoints, c.ReferenceHandler.Mode);
                // Both references read 0, so the line through them is zero and the middle point
                // keeps its raw 1.
                Assert.Equal(1, c.MeasurementPoints[1].VerticalValue, 9);

                c.ReferenceHandler.ClearReferences();
                Assert.Equal(StraightnessReferenceMode.NoReference, c.ReferenceHandler.Mode);
            }
        }

        /// <summary>
        /// Starting from readings 0, 1, 0: around zero gives -0.5, 0.5, -0.5; around average
        /// subtracts the mean 1/3; all negative puts the maximum at 0; all positive leaves the
        /// minimum at 0. Every mode keeps a peak-to-peak of 1.
        /// </summary>
        [Theory]
        [InlineData("AroundZero", 0.5, -0.5)]
        [InlineData("AroundAverage", 2.0 / 3, -1.0 / 3)]
        [InlineData("AllNegative", 0, -1)]
        [InlineData("AllPositive", 1, 0)]
        public void Straightness_BestFitModes(string mode, double max, double min)
        {
            using (var f = new TestFile(StraightnessFile()))
            {
                StraightnessCalculations c = new StraightnessMeasurementPointSingleXml().Load(f.Path).samples;

                switch (mode)
                {
                    case "AroundZero": c.BestFit.BestFitAroundZero(); break;
                    case "AroundAverage": c.BestFit.BestFitAroundAverage(); break;
                    case "AllNegative": c.BestFit.BestFitAllNegative(); break;
                    case "AllPositive": c.BestFit.BestFitAllPositive(); break;
                }

                Assert.Equal(max, c.Statistics.VerticalMax, 6);
                Assert.Equal(min, c.Statistics.VerticalMin, 6);
                Assert.Equal(1, c.Statistics.VerticalPeakToPeak, 6);
            }
        }

        // Two roundness positions read at 0, 90, 180 and 270 degrees; the second is 0.04 mm nearer
        // the detector at 270 degrees only.
        static string RoundnessFile()
        {
            // Each position has four readings at 0, 90, 180 and 270 degrees; only the second
            // position's 270 reading is nonzero.
            string first = Value(0, 0, 0) + Value(0, 0, 90) + Value(0, 0, 180) + Value(0, 0, 270);
            string second = Value(0, 0, 0) + Value(0, 0, 90) + Value(0, 0, 180) + Value(0.04, 0, 270);
            return File(37, "<reference_diameter>100</reference_diameter>", Point(1, 0, first) + Point(2, 50, second));
        }

        [Fact]
        public void Roundness_RadialDeviationAndMeanDiameter()
        {
            using (var f = new TestFile(RoundnessFile()))
            {
                StraightnessCalculations c = new StraightnessMeasurementPointSingleXml().Load(f.Path).samples;
                StraightnessMeasurementPointMulti p = (StraightnessMeasurementPointMulti)c.MeasurementPoints[1];

                // Circle fit: distance term 0.01 (mean reading), centre moved 0.02 horizontally.
                Assert.Equal(0.02, p.HorizontalRawValue, 9);
                // Residuals against the fitted circle alternate -0.01 and 0.01 over the four
                // angles; rounding to 9 places lets the sequence compare exactly.
                Assert.Equal(new[] { -0.01, 0.01, -0.01, 0.01 }, p.MeasurementRecords.Select(r => Math.Round(p.GetRadialDeviationFromCircle(r), 9)));
                // Mean radius 0.01 smaller than the first position's, on a 100 mm reference.
                Assert.Equal(100 - 0.02, c.GetMeanDiameter(1), 9);
                // The first position reads all zeros, so its mean diameter equals the 100
                // reference.
                Assert.Equal(100, c.GetMeanDiameter(0), 9);
            }
        }

        [Fact]
        public void Roundness_ReferenceDiameterOfEarlierFile_IsNotKept()
        {
            // One reader instance loads both files, so any reference diameter kept from the first
            // load would show in the second result.
            var reader = new StraightnessMeasurementPointSingleXml();
            using (var first = new TestFile(RoundnessFile()))
            using (var second = new TestFile(RoundnessFile().Replace("<reference_diameter>100</reference_diameter>", "")))
            {
                reader.Load(first.Path);
                StraightnessCalculations c = reader.Load(second.Path).samples;

                // Without a reference diameter the mean diameter stays relative to the first position.
                Assert.Equal(-0.02, c.GetMeanDiameter(1), 9);
            }
        }

        [Fact]
        public void PointsOfOtherProgram_AreNotStored()
        {
            // A flatness program id: points are read but not kept.
            using (var f = new TestFile(StraightnessFile().Replace("<program>18</program>", "<program>17</program>")))
            {
                // The file loads without error, but MeasurementPoints stays empty.
                Assert.Equal(0, new StraightnessMeasurementPointSingleXml().Load(f.Path).samples.MeasurementPoints.Count);
            }
        }
    }
}
