using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Imaging;

namespace EasyLink.Program.UI
{
    /// <summary>
    /// Flat view of the setup. The base window's 3D viewport, light checkbox and camera sliders are
    /// all collapsed here, so only the canvas is shown.
    /// </summary>
    public class ProgramTop2DWindow : ProgramTopWindow
    {
        // constructor and initializer ///////////////////////////////////////

        public ProgramTop2DWindow(MainWindow newmyP) : base (newmyP)
        {
            myViewPort3D.Visibility = System.Windows.Visibility.Collapsed;
            AmbientLigtoNoFF.Visibility = System.Windows.Visibility.Collapsed;
            myViewPort3D.Visibility = System.Windows.Visibility.Collapsed;
            AmbientLigtoNoFF.Visibility = System.Windows.Visibility.Collapsed;
            ScaleSliderText.Visibility = System.Windows.Visibility.Collapsed;
            ScaleSlider.Visibility = System.Windows.Visibility.Collapsed;
            XSliderText.Visibility = System.Windows.Visibility.Collapsed;
            XSlider.Visibility = System.Windows.Visibility.Collapsed;
            YSliderText.Visibility = System.Windows.Visibility.Collapsed;
            YSlider.Visibility = System.Windows.Visibility.Collapsed;
            ZSliderText.Visibility = System.Windows.Visibility.Collapsed;
            ZSlider.Visibility = System.Windows.Visibility.Collapsed;
            ZoomSliderText.Visibility = System.Windows.Visibility.Collapsed;
            ZoomSlider.Visibility = System.Windows.Visibility.Collapsed;
        }

        // public functions //////////////////////////////////////////////////

        // get a 2d image of the 2d ui - subclasses override 3d //////////////
        public override System.Drawing.Bitmap GetViewPortAsImage(int width, int height, bool keepAspectRatio = true)
        {
            System.Windows.Media.Transform trans;
            Size mySize = new Size(width, height);
            RenderTargetBitmap rtb = null;
            System.Windows.Media.Imaging.BitmapEncoder encoder;
            System.Drawing.Bitmap bImg;
            System.Drawing.Graphics bImgGr;

            // The result fits inside width x height at the viewport's ratio. With a 400x200
            // viewport and a 300x300 request, r is 2 and the height is 150, which fits, so the
            // size becomes 300x150.
            if (keepAspectRatio)
            {
                double r = myViewPortSize.Width / myViewPortSize.Height;
                int newwidth = width;
                int newheight = (int)((double)width / r);
                if (newheight > height)
                {
                    // height has reached max before width
                    newheight = height;
                    // In this branch the new width is the old height times r. For a 200x400
                    // viewport (r 0.5) asked for 300x100, the width becomes 50 and the height 100.
                    newwidth = (int)((double)height*r);
                }
                width = newwidth;
                height = newheight;
                mySize = new Size(width, height);
            }

            // adjust the size
            trans =  myViewPortCanvas.LayoutTransform;
            // The layout transform is removed while the canvas is measured and arranged, so the
            // bitmap shows it at the export size and not at its on-screen scale. It is put back
            // after rendering.
            myViewPortCanvas.LayoutTransform = null;
            myViewPortCanvas.Measure(mySize);
            myViewPortCanvas.Arrange(new Rect(mySize));

            // A 96 dpi target makes one bitmap pixel equal one device-independent unit, so the
            // arranged size maps straight to pixels.
            rtb = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);
            rtb.Render(myViewPortCanvas);
            encoder = new PngBitmapEncoder();
            bImg = new System.Drawing.Bitmap(width, height);
            bImgGr = System.Drawing.Graphics.FromImage(bImg);
           
            // The WPF bitmap goes through a PNG stream to become a System.Drawing image. It is
            // drawn onto a new Bitmap so the result does not depend on the stream, which is closed
            // when this block ends.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                encoder.Save(memoryStream);
                memoryStream.Position = 0;
                bImgGr.DrawImage(System.Drawing.Image.FromStream(memoryStream), 0, 0, width, height);
            }
            // reset layout transformation
            myViewPortCanvas.LayoutTransform = trans;
            return bImg;
        }

        // add a line to the rmodel //////////////////////////////////////////

        public Canvas AddLineToUI(int x, int y, Grid mGrid,
            int thickness, System.Windows.Media.Brush br, int dash,
            string GroupName = "", bool addCol = false, bool addRow = false)
        {
            Canvas LineCanvas = new System.Windows.Controls.Canvas();
            RowDefinition r = null; // dummy for use if addRow = true
            ColumnDefinition c = null; // dummy for use if addCol = true
            LineCanvas.Width = 20;
            LineCanvas.Height = 10;

            Line line = new Line();
            line.Stroke = br;
            line.X1 = 0;
            line.X2 = 20;
            line.Y1 = 5;
            line.Y2 = 5;
                

            // set stroke details
            line.StrokeThickness = (double)thickness;
            // A dash value of zero or less gives a solid line. Otherwise the dash and the gap both
            // take the dash length.
            if (dash > 0)
            {
                DoubleCollection dashes = new DoubleCollection();
                dashes.Add(dash); dashes.Add(dash);
                line.StrokeDashArray = dashes;
            }

            if (addCol == true)
            {
                c = new ColumnDefinition();
                c.Width = new GridLength(1, GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(c);
            }
            if (addRow == true)
            {
                r = new RowDefinition();
                r.Height = new GridLength(1, GridUnitType.Auto);
                mGrid.RowDefinitions.Add(r);
            }
            LineCanvas.Children.Add(line);
            mGrid.Children.Add(LineCanvas);
            Grid.SetColumn(LineCanvas, x);
            Grid.SetRow(LineCanvas, y);
            // In column 0 the sample spans two columns, so the grid must already have at least two
            // columns.
            if (x == 0)
            {
                // then this is a picture, so span it
                Grid.SetColumnSpan(LineCanvas, 2);
            }
            return LineCanvas;
        }

        // externally called functions ///////////////////////////////////////

        // reset button event handler ////////////////////////////////////////

        public override void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            // The model is reset before it is redrawn, so the drawing always reflects the reset
            // state.
            ResetUI();
            ResetModel();
            ReDrawModel();
        }
    }
}
