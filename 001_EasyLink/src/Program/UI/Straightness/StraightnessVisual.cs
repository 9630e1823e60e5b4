/*
 * Plots a straightness alignment on a canvas. ReDrawModel builds a fresh VisualPlot from the
 * sample points, with vertical and horizontal curves against distance chosen by the Show flags and
 * raw or processed values chosen by IsRawData. It draws the plot into the viewport and keeps its
 * point step in pixels. A change to a flag or to ScaleFactor shows only after the next
 * ReDrawModel. The mouse lookups read that plot and step, and GetImage redraws at the requested
 * size before rendering to a bitmap.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EasyLink.Information;
using Measurements.Straightness;

namespace EasyLink.Program.UI.Straightness
{
    /// <summary>
    /// Draws the vertical and horizontal straightness curves against the distance.
    /// </summary>
    public class StraightnessVisual : CanvasVisual
    {
        public enum CHARTYPE { ALL }

        public StraightnessMeasurementPointSingleAligment myData;
        public bool AllowCalc = false;
        public bool IsRawData = false;
        public bool ShowHorizontal = true;
        public bool ShowVertical = true;
        public double myHorVerOrigoDX = 1.0;

        private VisualPlot myPlot = new VisualPlot();

        public StraightnessVisual(StraightnessMeasurementPointSingleAligment newData, int width, int height)
            : this(newData, new Canvas() { Width = width, Height = height }, new Size(width, height))
        {
        }

        public StraightnessVisual(StraightnessMeasurementPointSingleAligment newData, Canvas newCanvas, Size newSize)
            : base(newCanvas, newSize)
        {
            myData = newData;
            ReDrawModel();
        }

        public override void ReDrawModel()
        {
            StraightnessMeasurementPoints points = myData.samples.MeasurementPoints;
            // A new plot on every redraw keeps curves from earlier draws out of it.
            myPlot = new VisualPlot() { ScaleFactor = ScaleFactor };
            if (ShowVertical)
                myPlot.AddSeries(Default.LegendColour.Vertical, points.Distances, IsRawData ? points.VerticalRawValues : points.VerticalValues);
            if (ShowHorizontal)
                myPlot.AddSeries(Default.LegendColour.Horizontal, points.Distances, IsRawData ? points.HorizontalRawValues : points.HorizontalValues);
            // VisualPlot.Draw only adds elements, so the old drawing has to be removed first.
            myViewPort.Children.Clear();
            myPlot.Draw(this, myViewPort, myViewPortSize);
            // This is the step between the first two distances in pixels, used as the hit
            // tolerance; distances 0, 100 and 200 on a 400-pixel width give 170 pixels.
            myHorVerOrigoDX = myPlot.StepX;
        }


        /// <summary>
        /// The curve, point and value nearest to the mouse; distance is horizontal, in pixels.
        /// </summary>
        internal bool GetDistance(out Default.LegendColour legend, out int index, out double value, out double distance)
        {
            VisualSeries series;
            bool found = myPlot.Nearest(Mouse.GetPosition(myViewPort), out series, out index, out value, out distance);
            legend = found ? (Default.LegendColour)series.Tag : Default.LegendColour.Unknown;
            return found;
        }

        /// <summary>
        /// The point under the position, or -1 when none lies within half a point step.
        /// </summary>
        public void GetReferenceOfPosition(Point position, out int reference)
        {
            VisualSeries series;
            double value, distance;
            reference = -1;
            int index;
            // Nearest ranks points by full pixel distance, but only the horizontal offset is
            // compared with half the step.
            if (myPlot.Nearest(position, out series, out index, out value, out distance) && System.Math.Abs(distance) <= myHorVerOrigoDX / 2)
                reference = index;
        }

        public System.Drawing.Bitmap GetImage(int width, int height, System.Drawing.Color background, CHARTYPE type)
        {
            // The viewport keeps this size until the next SetSizeChanged.
            myViewPortSize = new Size(width, height);
            ReDrawModel();
            return VisualPlot.ToBitmap(myViewPort, width, height, background);
        }
    }
}
