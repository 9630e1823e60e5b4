/*
 * Sets detector and level values directly on rolls of RollingMillLens and RollingMillPrism, then
 * checks angles against a reference roll and a custom vertical tolerance. Angles are compared both
 * before and after ReferenceRoll is assigned, so the asserts depend on the order of these steps.
 */
using Measurements.Common;
using Measurements.RollParallelity;
using Xunit;

namespace Measurements.Tests
{
    public class RollParallelismTests
    {
        [Fact]
        public void Lens_AnglesRelativeToReferenceRoll()
        {
            RollingMillLens mill = new RollingMillLens(2);
            RollLens reference = (RollLens)mill.GetRoll(0);
            RollLens roll = (RollLens)mill.GetRoll(1);
            reference.LevelValue = new MachineLevelValue { levelAngle = 0.1 };
            reference.LensSensorValue = new LensDetectorValue { horizontal = 0.2 };
            roll.LevelValue = new MachineLevelValue { levelAngle = 0.35 };
            roll.LensSensorValue = new LensDetectorValue { horizontal = 0.5 };

            mill.ReferenceRoll = reference;

            // Roll minus reference gives 0.35 - 0.1 = 0.25 vertical and 0.5 - 0.2 = 0.3
            // horizontal; the reference roll itself gives 0.
            Assert.Equal(0.25, mill.GetVerticalAngle(1), 9);
            Assert.Equal(0.3, mill.GetHorizontalAngle(1), 9);
            Assert.Equal(0, mill.GetHorizontalAngle(0), 9);
        }

        [Fact]
        public void Prism_HorizontalAngleFromCloseAndFarDetectors()
        {
            RollingMillPrism mill = new RollingMillPrism();
            RollPrism reference = (RollPrism)mill.AddRoll(200, 1000, "A");
            RollPrism roll = (RollPrism)mill.AddRoll(200, 1000, "B");
            reference.CloseDetectorValue = new GeoDetectorValue { vertical = 0.2 };
            reference.FarDetectorValue = new GeoDetectorValue { vertical = 0 };
            roll.CloseDetectorValue = new GeoDetectorValue { vertical = 0.4 };
            roll.FarDetectorValue = new GeoDetectorValue { vertical = 0 };
            roll.LevelValue = new MachineLevelValue { levelAngle = 0.05 };

            // Before ReferenceRoll is set, the roll's own value comes back: (0.4 - 0) / 200 =
            // 0.002.
            Assert.Equal(0.002, mill.GetHorizontalAngle(1), 9);
            mill.ReferenceRoll = reference;

            // (0.4 - 0) / 200 less the reference's (0.2 - 0) / 200.
            Assert.Equal(0.001, mill.GetHorizontalAngle(1), 9);
            // The reference has no level reading, so the vertical angle is the roll's own.
            Assert.Equal(0.05, mill.GetVerticalAngle(1), 9);
        }

        [Theory]
        [InlineData(0.3, true)]
        [InlineData(0.31, false)]
        public void VerticalTolerance_CustomLimits(double level, bool within)
        {
            RollingMillLens mill = new RollingMillLens(1);
            ((RollLens)mill.GetRoll(0)).LevelValue = new MachineLevelValue { levelAngle = level };
            // Custom vertical limits are 0.3 and -0.3 and the horizontal type is None; a level of
            // exactly 0.3 still passes and 0.31 does not.
            mill.ToleranceDefinition = new ParallelismToleranceDefinition(ParallelismToleranceType.None, ParallelismToleranceType.Custom, 0, 0, 0.3, -0.3);

            Assert.Equal(within, mill.AllWithinVerticalTol);
        }
    }
}
