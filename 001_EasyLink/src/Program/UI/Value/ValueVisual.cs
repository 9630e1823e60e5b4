/*
 * Shows a values alignment as a tab control in the viewport. The first tab is a chart canvas, and
 * each further tab is a list for one detector sample, in the order of myData.samples. ReDrawModel
 * rebuilds the plot from every sample's points against their point number and redraws only the
 * chart canvas, so the tab control stays in place. The point step it keeps serves as the tolerance
 * for the mouse lookups, which answer only while the chart tab is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EasyLink.Information;
using Measurements.Values;

namespace EasyLink.Program.UI.Value
{
    /// <summary>
    /// Shows a values measurement in a tab control: the first tab draws the angle, vertical and
    /// horizontal values of every detector against the point number, and each further tab holds
    /// one detector's list.
    /// </summary>
    public class ValueVisual : CanvasVisual
    {
        public ValuesAligment myData;
        public bool IsRawData = false;
        public bool ShowAngle = false;
        public bool ShowHorizontal = true;
        public bool ShowVertical = true;
        public double myHorVerOrigoDX = 1.0;
        public List<ListView> myListView = new List<ListView>();
        public TabControl myTabControl = new TabControl();

        private Canvas myChart = new Canvas();
        private VisualPlot myPlot = new VisualPlot();

        public ValueVisual(ValuesAligment newData, Canvas newCanvas, Size newSize)
            : base(newCanvas, newSize)
        {
            myData = newData;

            myTabControl.Items.Add(new TabItem() { Header = strings.Value, Content = myChart });
            // Tab i + 1 and myListView[i] both belong to the i-th sample.
            foreach (ValuesCalculations sample in myData.samples)
            {
                ListView list = new ListView();
                myListView.Add(list);
                myTabControl.Items.Add(new TabItem() { Header = sample.DetectorSerialNumber, Content = list });
            }
            myViewPort.Children.Add(myTabControl);
            ReDrawModel();
        }

        public override void ReDrawModel()
        {
            myPlot = new VisualPlot() { ScaleFactor = ScaleFactor };
            foreach (ValuesCalculations sample in myData.samples)
            {
                var points = sample.MeasurementPoints.MeasurementPointsList;
                // The x values are the point numbers 1 to Count, so three points give 1, 2 and 3.
                double[] x = Enumerable.Range(1, points.Count).Select(i => (double)i).ToArray();
                // Outside raw mode each value is shown relative to its stored offset.
                double[] v = points.Select((p, i) => p.VerticalValue - (IsRawData || i >= sample.OriginalSamples.Count ? 0 : sample.OriginalSamples[i].OffsetY)).ToArray();
                // Points beyond the end of OriginalSamples keep their value; otherwise a
                // HorizontalValue of 0.50 with an OffsetX of 0.20 plots as 0.30.
                double[] h = points.Select((p, i) => p.HorizontalValue - (IsRawData || i >= sample.OriginalSamples.Count ? 0 : sample.OriginalSamples[i].OffsetX)).ToArray();
                // Every sample adds its own curves, so several detectors give several curves of
                // the same colour, and a hit's legend names only the kind of value.
                if (ShowAngle)
                    myPlot.AddSeries(Default.LegendColour.Angle, x, points.Select(p => p.Angle).ToArray());
                if (ShowVertical)
                    myPlot.AddSeries(Default.LegendColour.Vertical, x, v);
                if (ShowHorizontal)
                    myPlot.AddSeries(Default.LegendColour.Horizontal, x, h);
            }
            myTabControl.Width = myViewPortSize.Width;
            myTabControl.Height = myViewPortSize.Height;
            // The chart gets the room left under the tab headers.
            Size chartSize = new Size(myViewPortSize.Width, System.Math.Max(1, myViewPortSize.Height - 30));
            // Only the chart canvas is cleared; the tab control added in the constructor stays.
            myChart.Children.Clear();
            myPlot.Draw(this, myChart, chartSize);
            myHorVerOrigoDX = myPlot.StepX;
        }


        internal bool GetDistance(out Default.LegendColour legend, out int index, out double value, out double distance)
        {
            VisualSeries series;
            bool found = myPlot.Nearest(Mouse.GetPosition(myChart), out series, out index, out value, out distance);
            legend = found ? (Default.LegendColour)series.Tag : Default.LegendColour.Unknown;
            // The out values are still filled when another tab is selected; only the result turns
            // false.
            return found && myTabControl.SelectedIndex == 0;
        }

        /// <summary>
        /// The point under the mouse, or -1 when none lies within half a point step.
        /// </summary>
        public int GetReferenceOfPosition()
        {
            Default.LegendColour legend;
            int index;
            double value, distance;
            // Only the horizontal pixel offset is checked against half the step between point
            // numbers.
            if (GetDistance(out legend, out index, out value, out distance) && System.Math.Abs(distance) <= myHorVerOrigoDX / 2)
                return index;
            return -1;
        }
    }
}
