/*
 * Checks the line chart built from three straightness points. Both series get one point per
 * measurement point in rising x order, and the model has a single legend. A series the caller hid
 * stays hidden when the model is composed again with the same series references.
 */
using System.Linq;
using EasyLink.Program.UI.Straightness;
using Measurements.Straightness;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace EasyLink.Tests
{
    public class UiStraightnessTests
    {
        /// <summary>
        /// Three points whose first argument rises 0, 100, 200, each with two readings, so both
        /// series have data in a known order.
        /// </summary>
        private static StraightnessMeasurementPointSingleAligment Straightness()
        {
            var data = new StraightnessMeasurementPointSingleAligment();
            data.samples.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(0, 0.01, 0.02));
            data.samples.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(100, 0.03, -0.01));
            data.samples.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(200, 0.00, 0.00));
            return data;
        }

        // StraightnessWindow's line chart: one point per measurement point in each series, in
        // distance order, and a series the user hid stays hidden when the chart is rebuilt.
        [Fact]
        public void StraightnessChartHasBothSeriesAndKeepsHiddenSeries()
        {
            var data = Straightness();
            LineSeries v = null, h = null;
            // Null series passed by ref are created by the builder. The same variables are passed
            // back in below, which is how the hidden flag carries over a rebuild.
            PlotModel model = StraightnessChartBuilder.ComposeStraightnessChartModel(data, ref v, ref h);

            Assert.Equal(3, v.Points.Count);
            Assert.Equal(3, h.Points.Count);
            Assert.True(v.Points[0].X < v.Points[1].X && v.Points[1].X < v.Points[2].X);
            Assert.Single(model.Legends);

            // Hidden before the rebuild; the builder must keep this flag and not hand back a
            // visible series.
            v.IsVisible = false;
            StraightnessChartBuilder.ComposeStraightnessChartModel(data, ref v, ref h);
            Assert.False(v.IsVisible);
            Assert.True(h.IsVisible);
        }
    }
}
