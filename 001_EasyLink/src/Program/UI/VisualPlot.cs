using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace EasyLink.Program.UI
{
    /// <summary>
    /// One curve of a VisualPlot: x and y values, colour, and a tag the caller reads back from a
    /// hit (for example the legend colour of the curve).
    /// </summary>
    class VisualSeries
    {
        public double[] X;
        public double[] Y;
        public Brush Brush;
        public object Tag;
    }

    /// <summary>
    /// A 2D viewer's drawing on a canvas: redrawn on resize, and reset to the unzoomed scale.
    /// </summary>
    public abstract class CanvasVisual : ProgramTopVisual
    {
        public double ScaleFactor = 1.0;

        private protected Canvas myViewPort;
        private protected Size myViewPortSize;

        protected CanvasVisual(Canvas canvas, Size size)
        {
            myViewPort = canvas;
            myViewPortSize = size;
        }

        public abstract void ReDrawModel();

        public void ResetModel()
        {
            ScaleFactor = 1.0;
            ReDrawModel();
        }

        public void SetSizeChanged(Size newSize)
        {
            myViewPortSize = newSize;
            ReDrawModel();
        }
    }

    /// <summary>
    /// Plain line chart drawn on a canvas for the 2D viewers: the curves scaled to the size, a zero
    /// line and a mark on every point. The y range is the largest absolute value divided by the
    /// scale factor, so a larger factor zooms in.
    /// </summary>
    class VisualPlot
    {
        public const double Margin = 30;
        public List<VisualSeries> Series = new List<VisualSeries>();

        /// <summary>
        /// Adds a curve in the legend's colour, tagged with the legend for the mouse lookups.
        /// </summary>
        public void AddSeries(Information.Default.LegendColour legend, double[] x, double[] y)
        {
            Series.Add(new VisualSeries() { X = x, Y = y, Brush = Information.Default.GetLegendColour(legend), Tag = legend });
        }
        public double ScaleFactor = 1.0;
        private double minX, maxX, maxY, width, height;

        /// <summary>Pixels between the first two points of the first curve.</summary>
        public double StepX
        {
            get
            {
                VisualSeries s = Series.FirstOrDefault(c => c.X.Length > 1);
                return s == null ? width : Math.Abs(ToScreen(s.X[1], 0).X - ToScreen(s.X[0], 0).X);
            }
        }

        public Point ToScreen(double x, double y)
        {
            double sx = Margin + (maxX > minX ? (x - minX) / (maxX - minX) : 0.5) * Math.Max(1, width - 2 * Margin);
            double sy = height / 2 - y / maxY * Math.Max(1, height / 2 - Margin);
            return new Point(sx, sy);
        }

        public void Draw(ProgramTopVisual visual, Canvas canvas, Size size)
        {
            width = size.Width; height = size.Height;
            IEnumerable<double> xs = Series.SelectMany(s => s.X).Where(v => !double.IsNaN(v) && !double.IsInfinity(v));
            IEnumerable<double> ys = Series.SelectMany(s => s.Y).Where(v => !double.IsNaN(v) && !double.IsInfinity(v));
            minX = xs.Any() ? xs.Min() : 0; maxX = xs.Any() ? xs.Max() : 1;
            maxY = (ys.Any() ? ys.Max(v => Math.Abs(v)) : 0) / (ScaleFactor > 0 ? ScaleFactor : 1);
            if (maxY <= 0) maxY = 1e-9;

            canvas.Children.Add(visual.GetLine(Margin, width - Margin, height / 2, height / 2, 1, Brushes.Gray));
            canvas.Children.Add(visual.GetLine(Margin, Margin, Margin, height - Margin, 1, Brushes.Gray));
            foreach (VisualSeries s in Series)
            {
                Polyline line = new Polyline() { Stroke = s.Brush, StrokeThickness = 2 };
                for (int i = 0; i < s.X.Length && i < s.Y.Length; i++)
                {
                    if (double.IsNaN(s.Y[i]) || double.IsInfinity(s.Y[i])) continue;
                    Point p = ToScreen(s.X[i], s.Y[i]);
                    line.Points.Add(p);
                    canvas.Children.Add(visual.GetRectangle(p.X - 2, p.Y - 2, 4, 4, 1, s.Brush));
                }
                canvas.Children.Add(line);
            }
        }

        /// <summary>
        /// Finds the point nearest to p; distance is the horizontal distance in pixels.
        /// </summary>
        public bool Nearest(Point p, out VisualSeries series, out int index, out double value, out double distance)
        {
            series = null; index = -1; value = double.NaN; distance = double.MaxValue;
            double best = double.MaxValue;
            foreach (VisualSeries s in Series)
            {
                for (int i = 0; i < s.X.Length && i < s.Y.Length; i++)
                {
                    if (double.IsNaN(s.Y[i])) continue;
                    Point sp = ToScreen(s.X[i], s.Y[i]);
                    double d = (sp - p).Length;
                    if (d < best)
                    {
                        best = d; series = s; index = i; value = s.Y[i]; distance = sp.X - p.X;
                    }
                }
            }
            return series != null;
        }

        /// <summary>Renders an element laid out at the given size.</summary>
        public static BitmapSource Render(UIElement element, int width, int height)
        {
            element.Measure(new Size(width, height));
            element.Arrange(new Rect(0, 0, width, height));
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }

        /// <summary>Renders an element over a filled background into a GDI bitmap.</summary>
        public static System.Drawing.Bitmap ToBitmap(UIElement element, int width, int height, System.Drawing.Color background)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            MemoryStream memoryStream = new MemoryStream();
            encoder.Frames.Add(BitmapFrame.Create(Render(element, width, height)));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.FillRectangle(new System.Drawing.SolidBrush(background), 0, 0, width, height);
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
                {
                    g.DrawImage(image, 0, 0, width, height);
                }
            }
            return bitmap;
        }
    }
}
