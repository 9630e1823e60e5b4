// Stand-in for OxyPlot's WPF view (no registry serves OxyPlot.Wpf for this framework): a plain
// control holding the plot model, and an exporter that gives a blank bitmap of the asked size.
// Plotting itself is done by OxyPlot.Core; the drawing on screen is not rebuilt.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }

    public class PngExporter
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, Width, Height));
            }
            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }
}
