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
        // One circle, diameter 200, four points at 0, 90, 180 and 270 degrees.
        static string Unit(int index, string y, bool isRef = false)
        {
            return "<data time='20200101120000'><unit><serial>77</serial><circle>A</circle><point_number>" + index + "</point_number>"
                + "<angle>" + (index - 1) * 90 + "</angle>" + y + "<ref>" + isRef + "</ref><point_measuered>" + (y.Length > 0) + "</point_measuered>"
                + "<detector_temperature>20</detector_temperature></unit></data>";
        }

        internal static string File(string y2 = "<y>2</y>", string reference = "", bool refPoint1 = false)
        {
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><software_version>Version 8.1</software_version>"
                + "<program>6</program><name>flange</name><flange_data><points_per_circle>4</points_per_circle>"
                + "<number_of_circles>1</number_of_circles><diameter-a>200</diameter-a><start_angle>0</start_angle>"
                + "<anti_clockwise>False</anti_clockwise><number_of_sections>0</number_of_sections></flange_data></header>"
                + "<measurement>" + Unit(1, "<y>1</y>", refPoint1) + Unit(2, y2) + Unit(3, "<y>3</y>") + Unit(4, "<y>2</y>") + "</measurement>"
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
                Assert.Equal(new[] { 1.0, 2, 3, 2 }, circle.Points.Select(p => p.RawValue));
                Assert.Equal(100, circle.Points[0].X, 9);
                Assert.Equal(4, flange.MeasuredPoints.Count);
                Assert.Equal(new[] { "77" }, flange.DetectorSerial);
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
                Assert.Equal(0, flange.Statistics.PeakToPeak, 9);
            }
        }

        [Fact]
        public void InterpolateMissingValues_FillsUnmeasuredPointByAngle()
        {
            using (var f = new TestFile(File(y2: "")))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
                Assert.Equal(3, flange.MeasuredPoints.Count);

                flange.InterpolateMissingValues();

                FlangePoint p = flange.GetCircle("A").Points[1];
                Assert.True(p.IsInterpolated);
                Assert.Equal(2, p.RawValue, 9);
            }
        }

        [Fact]
        public void CreateTaperTable_SameCircleGivesZeros()
        {
            using (var f = new TestFile(File()))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
                FlangeCircle a = flange.GetCircle("A");

                Assert.Equal(new double[4], flange.CreateTaperTable(a, a, ReferencePlaneMode.BestFit, false));
            }
        }

        [Fact]
        public void GetCircle_UnknownId_Throws()
        {
            using (var f = new TestFile(File()))
            {
                Flange flange = new FlangeFlatnessXml().Load(f.Path);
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
                Assert.Throws<Exception>(() => xml.GetSectionedFlangeFlatness());
            }
        }
    }
}
