using System;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class PlumblineTests
    {
        static string Unit(string line, int point, double y, bool isRef)
        {
            // Distance is (point - 1) * 100, and ref is written with bool.ToString as True or
            // False.
            return "<data time='20200101120000'><unit><line>" + line + "</line><point_number>" + point + "</point_number><distance>"
                + (point - 1) * 100 + "</distance><ref>" + isRef + "</ref><y>" + y + "</y><serial>9</serial>"
                + "<detector_temperature>20</detector_temperature></unit></data>";
        }

        // Points 1 to 3, 100 mm apart; the 9 o'clock side reads 0 and the 3 o'clock side 2, 4 and 8,
        // so the deviations are 1, 2 and 4. refs lists the reference point numbers.
        internal static string File(params int[] refs)
        {
            string units = "";
            double[] y3 = { 2, 4, 8 };
            for (int p = 1; p <= 3; p++)
                units += Unit("9", p, 0, false) + Unit("3", p, y3[p - 1], Array.IndexOf(refs, p) >= 0);
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><name>plumb</name><program>13</program></header>"
                + "<measurement id='3'>" + units + "</measurement></measurements>";
        }

        /// <summary>
        /// With no reference the values stay 1, 2, 4, and reference 1 subtracts 1. References 1 and
        /// 3 subtract the line from 1 at 0 mm to 4 at 200 mm, which is 2.5 at point 2, giving -0.5.
        /// </summary>
        [Theory]
        [InlineData(new int[0], new[] { 1.0, 2, 4 })]
        [InlineData(new[] { 1 }, new[] { 0.0, 1, 3 })]
        [InlineData(new[] { 1, 3 }, new[] { 0.0, -0.5, 0 })]
        public void Load_DeviationsRelativeToReferences(int[] refs, double[] expected)
        {
            using (var f = new TestFile(File(refs)))
            {
                Plumbline.Plumbline p = new PlumblineXml().Load(f.Path);

                Assert.Equal("plumb", p.MeasurementName);
                Assert.Equal(3, p.Line93.Count);
                Assert.Equal(0, p.Line612.Count);
                Assert.Equal(refs, p.Line93.ReferencePoint);
                Assert.Equal(refs.Length > 0, p.Line93.IsReferencePoint(1));
                double[] values = p.Line93.Plumbline();
                for (int i = 0; i < 3; i++)
                    Assert.Equal(expected[i], values[i], 9);
                // PeakToPeak is checked as the spread of the expected values: 3, 3 and 0.5 for the
                // three cases.
                Assert.Equal(System.Linq.Enumerable.Max(expected) - System.Linq.Enumerable.Min(expected), p.Line93.Statistics.PeakToPeak, 9);
            }
        }

        [Fact]
        public void ReferencesReplacedAsTheReportDoes()
        {
            using (var f = new TestFile(File(1, 3)))
            {
                Plumbline.Plumbline p = new PlumblineXml().Load(f.Path);

                p.Line93.RemoveAllReference();
                // With point 2 as the only reference, 2 is subtracted from 1, 2 and 4.
                p.AddReference("9-3", 2, true);

                Assert.Equal(new[] { 2 }, p.Line93.ReferencePoint);
                Assert.Equal(new[] { -1.0, 0, 2 }, p.Line93.Plumbline());
            }
        }

        [Fact]
        public void ThirdReferencePoint_FailsTheLoad()
        {
            // Marking all three points as references makes the whole load throw.
            using (var f = new TestFile(File(1, 2, 3)))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => new PlumblineXml().Load(f.Path));
                Assert.Equal("PlumbLine: To many reference points have been set", e.Message);
            }
        }
    }
}
