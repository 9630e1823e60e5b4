/*
 * Tests FlatnessXml loading of grid flatness files and the reference-plane operations on the
 * resulting section. File builds a 2 x 2 grid whose first points can be flagged as references and
 * whose corner (2,2) can be swapped for broken content. Tests then check grid geometry, statistics
 * after best fit or best reference, copies of tolerance definitions, and the error on incomplete
 * grids.
 */
using System;
using Measurements.Flatness;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class FlatnessTests
    {
        // 2 x 2 grid, 100 mm apart; only the corner (2,2) is raised by 1 mm.
        internal static string File(int refCount = 1, string corner = "<z>1</z>")
        {
            // refCount flags the first refCount of the points (1,1), (2,1) and (1,2) as
            // references: 0 flags none and 3 flags all three. The corner carries only its indexes
            // and the corner text.
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><name>table</name><program>17</program>"
                + "<flatness_data><distance_x>100</distance_x><distance_y>100</distance_y></flatness_data></header>"
                + "<measurement id='1'>"
                + Point(1, 1, 0, refCount > 0) + Point(2, 1, 0, refCount > 1) + Point(1, 2, 0, refCount > 2)
                + "<point><index_x>2</index_x><index_y>2</index_y>" + corner + "</point>"
                + "</measurement></measurements>";
        }

        static string Point(int x, int y, double z, bool isRef)
        {
            // isRef concatenates as "True" or "False".
            return "<point><index_x>" + x + "</index_x><index_y>" + y + "</index_y><is_ref>" + isRef
                + "</is_ref><z>" + z + "</z><serial>123</serial><detector_temperature>21.5</detector_temperature></point>";
        }

        [Fact]
        public void LegacyFile_LoadsGridWithSingleReference()
        {
            using (var f = new TestFile(File()))
            {
                Flatness.Flatness flatness = new FlatnessXml().Load(f.Path);
                FlatnessSection section = flatness.Sections[0];

                Assert.Equal("table", flatness.MeasurementName);
                Assert.Equal(2, section.N);
                Assert.Equal(2, section.M);
                // PointsArray indexes are zero-based: point (2,2) is [1,1], at X = 1 x 100 mm.
                Assert.Equal(100, section.PointsArray[1, 1].X);
                Assert.Equal(1, section.PointsArray[1, 0].XIndex);
                Assert.Equal(1, section.PointsArray[0, 1].YIndex);
                Assert.Equal(ReferencePlaneMode.SingleReferencePoint, flatness.ReferenceHandler.Mode);
                // Relative to reference (1,1) the values are 0, 0, 0, 1. So peak to peak is 1 and
                // the average is 1/4 = 0.25.
                Assert.Equal(1, section.Statistics.PeakToPeak, 9);
                Assert.Equal(0.25, section.Statistics.Average, 9);
            }
        }

        /// <summary>
        /// No plane fits one raised corner exactly. Least squares and both centred modes split the
        /// residual into +0.25 and -0.25. Negative puts the plane on top, so every residual is 0 or
        /// below; Positive puts it underneath.
        /// </summary>
        [Theory]
        [InlineData(BestFitMode.LeastSquares, 0.25, -0.25)]
        [InlineData(BestFitMode.AverageCentered, 0.25, -0.25)]
        [InlineData(BestFitMode.ZeroCentered, 0.25, -0.25)]
        [InlineData(BestFitMode.Negative, 0, -0.5)]
        [InlineData(BestFitMode.Positive, 0.5, 0)]
        public void SetBestFit_ResidualsOfTwistedGrid(BestFitMode mode, double max, double min)
        {
            using (var f = new TestFile(File()))
            {
                FlatnessSection section = new FlatnessXml().Load(f.Path).Sections[0];

                section.SetBestFit(mode);

                Assert.Equal(ReferencePlaneMode.BestFit, section.ReferenceHandler.Mode);
                Assert.Equal(max, section.Statistics.Max, 4);
                Assert.Equal(min, section.Statistics.Min, 4);
            }
        }
    
        [Fact]
        public void LegacyFile_ThreeReferencePoints_SetPlaneThroughThem()
        {
            using (var f = new TestFile(File(3)))
            {
                Flatness.Flatness flatness = new FlatnessXml().Load(f.Path);

                Assert.Equal(ReferencePlaneMode.ThreeReferencePoints, flatness.ReferenceHandler.Mode);
                // The plane through the three zero points is z = 0, so the corner keeps its value
                // 1.
                Assert.Equal(1, flatness.PointsArray[1, 1].Value, 9);
            }
        }

        [Theory]
        [InlineData(BestReferenceMode.Positive, 1, 0)]
        [InlineData(BestReferenceMode.Negative, 0, -1)]
        public void SetBestReference_KeepsAllPointsOnOneSide(BestReferenceMode mode, double max, double min)
        {
            // File(0) flags no reference points, leaving SetBestReference to choose three.
            using (var f = new TestFile(File(0)))
            {
                FlatnessSection section = new FlatnessXml().Load(f.Path).Sections[0];

                section.SetBestReference(mode);

                Assert.Equal(ReferencePlaneMode.ThreeReferencePoints, section.ReferenceHandler.Mode);
                // Positive keeps every value at 0 or above (0 to 1). Negative keeps every value at
                // 0 or below (-1 to 0).
                Assert.Equal(max, section.Statistics.Max, 9);
                Assert.Equal(min, section.Statistics.Min, 9);
            }
        }

        [Fact]
        public void ToleranceDefinitionCopy_EditsDoNotReachSource()
        {
            // The source starts with one global tolerance entry and a local tolerance value of
            // 0.01.
            var source = new FlatnessToleranceIsoDefinition(Common.ToleranceType.Custom, 500, 0.02, 300, 0.01);

            FlatnessToleranceIsoDefinition copy = source.Copy();
            copy.GlobalToleranceList.Add(new FlatnessTolerance(800, 0.03));
            copy.LocalTolerance.ToleranceValue = 0.05;

            // Both checks fail if Copy shares the global list or the local tolerance object with
            // the source.
            Assert.Single(source.GlobalToleranceList);
            Assert.Equal(0.01, source.LocalTolerance.ToleranceValue);
        }

        [Theory]
        [InlineData("")]                                    // no z: the point is dropped
        [InlineData("<z>1</z><index_x>3</index_x>")]        // index beyond the grid leaves holes
        public void LegacyFile_IncompleteGrid_Throws(string corner)
        {
            using (var f = new TestFile(File(1, corner)))
            {
                // Both cases must fail with exactly this message, not just any exception.
                Exception e = Assert.ThrowsAny<Exception>(() => new FlatnessXml().Load(f.Path));
                Assert.Equal("Not all measurepoints was found", e.Message);
            }
        }
    }
}
