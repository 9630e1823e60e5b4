/*
 * xUnit tests for loading a small generated measurement file through ValuesXml, and for exporting
 * its readings to flatness and straightness files. The export tests load each saved file back with
 * the matching loader. File() supplies the XML text, and TestFile hands the loaders a Path for it.
 * The tests check that readings are grouped per detector serial and that distances are assigned.
 * They also check best-fit statistics, and that an export with too few samples is rejected.
 */
using System;
using Measurements.Straightness;
using Measurements.Utilities.Xml;
using Measurements.Values;
using Xunit;

namespace Measurements.Tests
{
    public class ValuesTests
    {
        /// <summary>
        /// Numbers and the flag are joined in with default ToString, so isRef appears as True or
        /// False. The whole-number values used here have no decimal separator.
        /// </summary>
        static string Unit(string serial, double y, double x = 0, bool isRef = false)
        {
            return "<unit><serial>" + serial + "</serial><is_ref>" + isRef + "</is_ref><angle>0</angle><x>" + x + "</x><offset_x>0</offset_x>"
                + "<y>" + y + "</y><offset_y>0</offset_y><type>s</type><detector_temperature>20</detector_temperature></unit>";
        }

        // Detector 7 reads 0, 1, 0 and 3 (vertical) and 0, 2, 0, 0 (horizontal), 100 mm apart; detector 8
        // adds one reading between, so the units alternate.
        internal static string File()
        {
            // Detector 7's fourth reading lands at 400 and not 300 because the detector-8 unit
            // before it takes the 300 position.
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><name>vals</name><program>4</program></header>"
                + "<measurement id='5' box_serial='77'><distance>100</distance><data time='20200101120000'>"
                + Unit("7", 0, 0, true) + Unit("7", 1, 2) + Unit("7", 0) + Unit("8", 9) + Unit("7", 3)
                + "</data></measurement></measurements>";
        }

        [Fact]
        public void Load_GroupsReadingsByDetectorAndFitsLine()
        {
            using (var f = new TestFile(File()))
            {
                ValuesAligment v = new ValuesXml().Load(f.Path);

                Assert.Equal("vals", v.MeasurementName);
                Assert.Equal("77", v.BoxSerial);
                // One group for detector 7 and one for detector 8, in order of first appearance.
                Assert.Equal(2, v.samples.Count);
                ValuesCalculations s = v.samples[0];
                Assert.Equal("7", s.DetectorSerialNumber);
                Assert.Equal(4, s.OriginalSamples.Count);
                Assert.Equal(new[] { 0.0, 100, 200, 400 }, s.MeasurementPoints.Distances);
                Assert.True(s.MeasurementPoints[0].IsReferencePoint);

                // The expected figures below assume that no reference point is set before the best
                // fit runs.
                s.ReferenceHandler.ClearReferences();
                s.BestFit.BestFitAroundZero();

                // Minimax line through (0,0), (100,1), (200,0), (400,3) has slope 1/150 (equal residuals
                // at 100 and 400, opposite at 200): spread 1 + 100/150, centred on zero.
                Assert.Equal(5.0 / 3, s.Statistics.VerticalPeakToPeak, 6);
                // Because the fit is centred on zero, the maximum is half the peak-to-peak: 5/3 ÷
                // 2 = 5/6.
                Assert.Equal(5.0 / 6, s.Statistics.VerticalMax, 6);
            }
        }

        [Fact]
        public void Load_SecondFileOnSameInstance_StartsAtZero()
        {
            var xml = new ValuesXml();
            xml.LoadFromString(File());

            // Loading a second time on the same instance must give the same distances as the first
            // load. Distances that carried on from the earlier load would not start at 0 and the
            // assertion would fail.
            ValuesAligment v = xml.LoadFromString(File());

            Assert.Equal(new[] { 0.0, 100, 200, 400 }, v.samples[0].MeasurementPoints.Distances);
        }

        [Fact]
        public void SaveFromValue_Flatness_WritesGridTheFlatnessLoaderReads()
        {
            using (var f = new TestFile(File()))
            using (var saved = new TestFile(""))
            {
                ValuesAligment v = new ValuesXml().Load(f.Path);

                // The four detector-7 readings 0, 1, 0, 3 are laid out on a 2×2 grid.
                new FlatnessXml().SaveFromValue(v, 0, 0, 0, 100, 200, 2, 2, saved.Path);
                Flatness.Flatness flat = new FlatnessXml().Load(saved.Path);

                Assert.Equal(Common.DCF_ApplicationID.AppId_Flatness, flat.AppId);
                Assert.Equal(2, flat.Sections[0].N);
                Assert.Equal(200, flat.PointsArray[1, 1].Y);
                // Samples fill the grid row by row; the first is the reference point.
                Assert.Equal(Flatness.ReferencePlaneMode.SingleReferencePoint, flat.ReferenceHandler.Mode);
                // The second reading, 1, is at [1,0], and the fourth, 3, is at [1,1].
                Assert.Equal(1, flat.PointsArray[1, 0].Value, 9);
                Assert.Equal(3, flat.PointsArray[1, 1].Value, 9);
            }
        }

        [Fact]
        public void SaveFromValue_Straightness_WritesPointsTheStraightnessLoaderReads()
        {
            using (var f = new TestFile(File()))
            using (var saved = new TestFile(""))
            {
                ValuesAligment v = new ValuesXml().Load(f.Path);

                // The exported points are detector 7's second to fourth readings. Their distances
                // restart at 0 and step by 100.
                new StraightnessMeasurementPointSingleXml().SaveFromValue(v, 0, 1, 3, 300, saved.Path);
                StraightnessMeasurementPointSingleAligment s = new StraightnessMeasurementPointSingleXml().Load(saved.Path);

                Assert.Equal(Common.DCF_ApplicationID.AppId_Straightness, s.AppId);
                Assert.Equal(new[] { 0.0, 100, 200 }, s.samples.MeasurementPoints.Distances);
                Assert.Equal(new[] { 1.0, 0, 3 }, s.samples.MeasurementPoints.VerticalValues);
                Assert.Equal(new[] { 2.0, 0, 0 }, s.samples.MeasurementPoints.HorizontalValues);
            }
        }

        [Fact]
        public void SaveFromValue_Flatness_TooFewSamples_Throws()
        {
            using (var f = new TestFile(File()))
            using (var saved = new TestFile(""))
            {
                ValuesAligment v = new ValuesXml().Load(f.Path);
                // Per the test name, changing the third argument from 0 to 1 leaves too few
                // samples for the 2×2 grid. ThrowsAny also accepts exception types derived from
                // ArgumentOutOfRangeException.
                Assert.ThrowsAny<ArgumentOutOfRangeException>(() => new FlatnessXml().SaveFromValue(v, 0, 0, 1, 100, 100, 2, 2, saved.Path));
            }
        }
    }
}
