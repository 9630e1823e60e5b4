/*
 * Draws the plumb line results of both directions on one Canvas, one child canvas per shown
 * direction. Each direction's VisualPlot is kept so that GetReferenceOfPosition can map a mouse
 * position back to a line and point number. GetImage draws a single direction full size on the
 * same canvas.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EasyLink.Information;
using Measurements.Plumbline;

namespace EasyLink.Program.UI.Plumbline
{
    /// <summary>
    /// Draws the plumb line results of the 9-3 direction (upper half) and the 6-12 direction
    /// (lower half) against the point number.
    /// </summary>
    public class PlumblineVisual : CanvasVisual
    {
        public enum CHARTYPE { DIRECTION93, DIRECTION612 }

        public Measurements.Plumbline.Plumbline myData;

        private VisualPlot myPlot93;
        private VisualPlot myPlot612;

        public PlumblineVisual(Measurements.Plumbline.Plumbline newData, int width, int height)
            : this(newData, new Canvas() { Width = width, Height = height }, new Size(width, height))
        {
        }

        public PlumblineVisual(Measurements.Plumbline.Plumbline newData, Canvas newCanvas, Size newSize)
            : base(newCanvas, newSize)
        {
            myData = newData;
            ReDrawModel();
        }

        private VisualPlot GetPlot(PlumblineDirection direction, Canvas canvas, Size size, double top)
        {
            VisualPlot plot = new VisualPlot() { ScaleFactor = ScaleFactor };
            double[] values = direction.Plumbline() ?? new double[0];
            // X takes the point numbers of the first line, cut to the number of results, so each
            // point keeps its own number instead of a count from 1.
            plot.Series.Add(new VisualSeries()
            {
                X = direction._Line1.Take(values.Length).Select(p => (double)p.PointNumber).ToArray(),
                Y = values,
                Brush = Default.GetLegendColour(Default.LegendColour.Vertical)
            });
            // Each plot gets its own child canvas moved down by top, so it draws in its own
            // coordinates.
            Canvas part = new Canvas() { Width = size.Width, Height = size.Height };
            Canvas.SetTop(part, top);
            plot.Draw(this, part, size);
            canvas.Children.Add(part);
            return plot;
        }

        private void Draw(Size size, bool show93, bool show612)
        {
            myViewPort.Children.Clear();
            // With both directions shown, each gets half the height, with 9-3 above 6-12; with
            // one, it fills the whole size. A direction that is not drawn has its plot set to
            // null.
            Size half = (show93 && show612) ? new Size(size.Width, size.Height / 2) : size;
            myPlot93 = show93 ? GetPlot(myData.Line93, myViewPort, half, 0) : null;
            myPlot612 = show612 ? GetPlot(myData.Line612, myViewPort, half, show93 ? half.Height : 0) : null;
        }

        public override void ReDrawModel()
        {
            Draw(myViewPortSize, true, true);
        }


        /// <summary>
        /// The line ("9-3" or "6-12") and point number under the position; index is -1 when no
        /// point lies within half a point step.
        /// </summary>
        public void GetReferenceOfPosition(Point position, out string line, out int index)
        {
            // The halves follow the layout that ReDrawModel draws. After GetImage one plot is
            // null, and that half gives -1.
            bool upper = position.Y < myViewPortSize.Height / 2;
            VisualPlot plot = upper ? myPlot93 : myPlot612;
            PlumblineDirection direction = upper ? myData.Line93 : myData.Line612;
            line = upper ? "9-3" : "6-12";
            index = -1;
            // Moves a lower-half position into the lower child canvas's coordinates: Y 350 on a
            // view 400 high becomes 150.
            if (!upper) position.Y -= myViewPortSize.Height / 2;
            VisualSeries series;
            double value, distance;
            int i;
            // i indexes the plotted series, which follows _Line1 order, so it maps back to that
            // point's own number.
            if (plot != null && plot.Nearest(position, out series, out i, out value, out distance) && System.Math.Abs(distance) <= plot.StepX / 2)
                index = direction._Line1[i].PointNumber;
        }

        public System.Drawing.Bitmap GetImage(int width, int height, System.Drawing.Color background, CHARTYPE type)
        {
            Draw(new Size(width, height), type == CHARTYPE.DIRECTION93, type == CHARTYPE.DIRECTION612);
            return VisualPlot.ToBitmap(myViewPort, width, height, background);
        }
    }
}
