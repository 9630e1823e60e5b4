/*
 * Minimises (c0 - 3)² + (c1 + 2)² with NelderMead.Regress and expects the minimum at (3, -2).
 */
using Measurements.Utilities.Calculations.NelderMeadSimplex;
using Xunit;

namespace Measurements.Tests
{
    public class NelderMeadTests
    {
        [Fact]
        public void Regress_FindsMinimumAndEndsWithCallAtBestPoint()
        {
            double[] last = null;
            // The objective copies each argument into last, so the final assert shows the last
            // call was made at the returned constants.
            RegressionResult result = NelderMead.Regress(
                new[] { new SimplexConstant(0, 1), new SimplexConstant(0, 1) }, 1e-12, 5000,
                c => { last = (double[])c.Clone(); return (c[0] - 3) * (c[0] - 3) + (c[1] + 2) * (c[1] + 2); });

            Assert.Equal(3, result.Constants[0], 3);
            Assert.Equal(-2, result.Constants[1], 3);
            Assert.Equal(result.Constants, last);
        }
    }
}
