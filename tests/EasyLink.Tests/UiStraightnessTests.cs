using System.IO;
using System.Linq;
using EasyLink.Program.UI.Straightness;
using Measurements.Straightness;
using Measurements.Utilities.Xml;
using Measurements.Values;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace EasyLink.Tests
{
    public class UiStraightnessTests
    {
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
            PlotModel model = StraightnessChartBuilder.ComposeStraightnessChartModel(data, ref v, ref h);

            Assert.Equal(3, v.Points.Count);
            Assert.Equal(3, h.Points.Count);
            Assert.True(v.Points[0].X < v.Points[1].X && v.Points[1].X < v.Points[2].X);
            Assert.Single(model.Legends);

            v.IsVisible = false;
            StraightnessChartBuilder.ComposeStraightnessChartModel(data, ref v, ref h);
            Assert.False(v.IsVisible);
            Assert.True(h.IsVisible);
        }

        // Convert a values line into a straightness file (the Convert job): the points are spread
        // evenly over the distance and load back from the written file.
        [Fact]
        public void ValuesLineConvertsToStraightnessFile()
        {
            var values = new ValuesAligment();
            var line = new ValuesCalculations();
            for (int i = 0; i < 3; i++)
            {
                line.OriginalSamples.Add(new ValuesMeasurementRecord() { ValueX = 0.01 * i, ValueY = 0.02 * i });
                line.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(i, 0.02 * i, 0.01 * i));
            }
            values.samples.Add(line);
            string file = Path.Combine(Path.GetTempPath(), "ui_convert_straightness.xml");

            new StraightnessMeasurementPointSingleXml().SaveFromValue(values, 0, 0, 3, 300, file);
            var loaded = new StraightnessMeasurementPointSingleXml().Load(file);
            File.Delete(file);

            Assert.Equal(new[] { 0.0, 100.0, 200.0 }, loaded.samples.MeasurementPoints.Distances.ToArray());
        }
    }
}
