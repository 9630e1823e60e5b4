/*
 * Builds the WPF 2D pieces a drawing is assembled from: image canvases, rectangles, dashed lines,
 * arrows, filled triangles, auto-fitted text with or without a frame, offset arrows and shim
 * images, plus bitmaps loaded from a folder. Most methods return a new element already placed with
 * Canvas.Left and Canvas.Top, so the caller only adds it to a parent Canvas; GetArrowLine instead
 * adds its lines straight into the canvas it is given. AddOffsetArrow and AddShimImage work out
 * size and place from a bounding box (mix, miy, miw, mih) and hand off to GetImage, and
 * GetTextBoxWithFrame builds on GetTextBox. The class holds no fields, so calls do not depend on
 * each other or on order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Imaging;

namespace EasyLink.Program.UI
{
    public class ProgramTopVisual
    {
        public Canvas GetImage(double cix, double ciy, double ciw, double cih, BitmapImage bmi, double angle = 0, bool Compensate = true, bool mirrored = false)
        {
            // Passes flipCompensation as false, so a mirrored image placed through this overload
            // gets the same top correction as an unmirrored one.
            return GetImage(cix, ciy, ciw, cih, bmi, false, angle, Compensate, mirrored);
        }
        // used to return a  canvas with a part image on it
        public Canvas GetImage(double cix, double ciy, double ciw, double cih, BitmapImage bmi, bool flipCompensation, double angle = 0, bool Compensate = true, bool mirrored = false)
        {
            Canvas ImageCanvas = new System.Windows.Controls.Canvas();
            // The bitmap is painted as the canvas background, so it is stretched to ciw x cih
            // rather than drawn at its own pixel size.
            ImageBrush nobg = new System.Windows.Media.ImageBrush();

            // set up canvas, set size and background
            ImageCanvas.Width = ciw;
            ImageCanvas.Height = cih;
            nobg.ImageSource = bmi;
            ImageCanvas.Background = nobg;

            // go to angle if needed
            
            if (angle != 0)
            {
                // A LayoutTransform rotation makes layout use the rotated bounding box, which is
                // why the top position below is corrected.
                ImageCanvas.LayoutTransform = new RotateTransform(angle);
            }  

            // top is moved to accomodate the drop to minimum by what the object would have looked like it were
            // still facing in that direction.
            if (Compensate)
            {
                if (angle != 0)
                {
                    // move compensation code if mirrored
                    double topposition;
                    if (mirrored&&flipCompensation)
                    {
                        // The mirrored-and-flipped case uses the same correction as below but
                        // starts from -ciy instead of ciy.
                        topposition = (-ciy - (0.5) * (cih) * ((Math.Sqrt(2.0) * Math.Sin((Math.Abs(angle) + 45) * Math.PI / 180) - 1
                            - Math.Sin(angle * Math.PI / 180))));

                    }

                    else
                    {
                        // Correction is 0.5*cih*(sqrt2*sin(|angle|+45) - 1 - sin(angle)),
                        // subtracted from ciy. For cih 100 and angle 45 the bracket is 1.414 - 1 -
                        // 0.707 = -0.293, so top is ciy + 14.6; for angle -45 it is 1.121, so top
                        // is ciy - 56.1.
                        topposition = (ciy - (0.5) * (cih) * ((Math.Sqrt(2.0) * Math.Sin((Math.Abs(angle) + 45) * Math.PI / 180) - 1
                            - Math.Sin(angle * Math.PI / 180))));
                    }
                    Canvas.SetTop(ImageCanvas, topposition);
                }
                else
                {
                    Canvas.SetTop(ImageCanvas, ciy);
                }
            }
            else Canvas.SetTop(ImageCanvas, ciy);
            // Left is always cix, whatever the rotation or mirroring.
            Canvas.SetLeft(ImageCanvas, cix);

            // flip if drill
            if (mirrored)
            {
                ScaleTransform scaleTransform = null;
                // RenderTransform runs after layout, so flipping about the centre (0.5, 0.5)
                // mirrors the picture in place without moving it or changing its layout size.
                ImageCanvas.RenderTransformOrigin = new Point(0.5, 0.5);

                scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = -1;
                ImageCanvas.RenderTransform = scaleTransform;
            }
            return ImageCanvas;
        }

        public System.Windows.Shapes.Rectangle GetRectangle(double x, double y, double w, double h, double thickness, System.Windows.Media.Brush mb, bool fill = true)
        {
            // “Pen” or “Brush” values, such as How A Drawing is painted with things like margins, point color, etc.
            System.Windows.Shapes.Rectangle myRectangle = new Rectangle();
            // Stroke and fill share one brush, so a filled rectangle is solid; with fill false
            // only the outline is drawn.
            myRectangle.Stroke = mb;
            if (fill) {
                myRectangle.Fill = mb;
            }
            myRectangle.Width = w;
            myRectangle.Height = h;
            myRectangle.StrokeThickness = thickness;
            Canvas.SetTop(myRectangle, y);
            Canvas.SetLeft(myRectangle, x);
            return (myRectangle);
        }

        public Line GetLine(double x1, double x2, double y1, double y2, double thickness, Brush br, double dash = -1)
        {
            Line myLine = new Line();
            myLine.Stroke = br;
            myLine.X1 = x1;
            myLine.X2 = x2;
            myLine.Y1 = y1;
            myLine.Y2 = y2;
            myLine.StrokeThickness = thickness;

            // add dash pattern if needed
            if (dash > 0)
            {
                DoubleCollection dashes = new DoubleCollection();
                // WPF dash lengths are multiples of the stroke thickness: with thickness 2 and
                // dash 3 the line is 2 units on, 6 off. The default -1 leaves the line solid.
                dashes.Add(1); dashes.Add(dash);
                myLine.StrokeDashArray = dashes;
            }
            return myLine;
        }

        /// <summary>
        /// Ends are first swapped so the first coordinate is the smaller one; the shaft is then
        /// inset 2 units at each end and each head is drawn as a fan of 1-unit lines, one per step,
        /// whose half-length grows by 1 per step for thickness*2 steps. For thickness 2, four lines
        /// at offsets 0..3 form each head, narrowest at the tip.
        /// </summary>
        public void GetArrowLine(Canvas myCanvas, double x1, double x2, double y1, double y2, double thickness, Brush br, bool horizontal = true)
        {
            double holdtemp;

            if (horizontal)
            {
                if (x1 > x2)
                {
                    holdtemp = x1;
                    x1 = x2;
                    x2 = holdtemp;
                }

                myCanvas.Children.Add(GetLine(x1 + 2, x2 - 2, y1, y2, thickness, br));

                for (int i = 0; i < thickness * 2; i++)
                {
                    myCanvas.Children.Add(GetLine(x1 + i, x1 + i, y1 + i, y1 - i, 1, br));
                }

                for (int i = 0; i < thickness * 2; i++)
                {
                    // The second horizontal head is centred on y2, while the first uses y1.
                    myCanvas.Children.Add(GetLine(x2 - i, x2 - i, y2 + i, y2 - i, 1, br));
                }
            }
            else
            {
                // In the vertical case only x1 is used for the shaft and both heads; x2 is not
                // read.
                if (y1 > y2)
                {
                    holdtemp = y1;
                    y1 = y2;
                    y2 = holdtemp;
                }

                myCanvas.Children.Add(GetLine(x1, x1, y1 + 2, y2 - 2, thickness, br));

                for (int i = 0; i < thickness * 2; i++)
                {
                    myCanvas.Children.Add(GetLine(x1 + i, x1 - i, y1 + i, y1 + i, 1, br));
                }

                for (int i = 0; i < thickness * 2; i++)
                {
                    myCanvas.Children.Add(GetLine(x1 + i, x1 - i, y2 - i, y2 - i, 1, br));
                }
            }
        }

        public Polygon GetTriangle(double x1, double y1, double x2, double y2, double x3, double y3, double thickness, Brush br, double dash = -1)
        {
            Polygon myTriangle = new Polygon();
           
            // set line attributes
            myTriangle.Stroke = br;
            myTriangle.StrokeThickness = thickness;
            // Fill uses the stroke brush, so the triangle is solid; a dash pattern affects only
            // its outline.
            myTriangle.Fill = br;
            if (dash > 0)
            {
                DoubleCollection dashes = new DoubleCollection();
                dashes.Add(1); dashes.Add(dash);
                myTriangle.StrokeDashArray = dashes;
            }

            // set up points of a triangle
            Point p1 = new Point(x1, y1);
            Point p2 = new Point(x2, y2);
            Point p3 = new Point(x3, y3);

            // add points to a triangle
            PointCollection pc = new PointCollection();
            pc.Add(p1);
            pc.Add(p2);
            pc.Add(p3);

            //add points to the polygon
            myTriangle.Points = pc;

            return myTriangle;
        }

        /// <summary>
        /// Font size starts at mh and drops by 1 until the measured text fits inside mw x mh or the
        /// size reaches 1. With dx of 0 or more the text is centred on x + dx. Both w and h return
        /// the text's measured size so callers can lay out neighbours.
        /// </summary>
        public Canvas GetTextBox(string s, Brush mb, double mw, double mh, double x, double y, out double w, out double h, double dx = -1, double angle = 0) // x = -1 is bug protection
        {
            Canvas tempCanvas = new Canvas();
            TextBlock TB = new TextBlock();

            // make sure mw and mh are not too small
            if (mw < 1) mw = 1; if (mh < 1) mh = 1;

            // set properties of text block.
            TB.Text = s;  // text to be displayed
            TB.FontFamily = new FontFamily("Arial");
            TB.Foreground = mb;
            TB.FontSize = mh;

            // Measure must run after each size change, because DesiredSize is only updated by
            // Measure and the loop test reads it.
            TB.Measure(new Size(1024, 1024));
            TB.Arrange(new Rect(0,0,1024,1024));
            while ((TB.DesiredSize.Width > mw || TB.DesiredSize.Height > mh) && TB.FontSize > 1)
            {
                TB.FontSize--;
                TB.Measure(new Size(1024, 1024));
                TB.Arrange(new Rect(0, 0, 1024, 1024));
            }
            if (dx < 0) // then just x
            {
                Canvas.SetLeft(tempCanvas, x);
            }
            else // we want to center it
            {
                // Example: x 10, dx 50 and text width 40 give a left edge of 40, so the text
                // centre sits at 60.
                x = x + (dx - (TB.DesiredSize.Width / 2));
                Canvas.SetLeft(tempCanvas, x);
            }
            Canvas.SetTop(tempCanvas, y);

            // place the text at the top left of its canvas
            Canvas.SetLeft(TB, 0);
            Canvas.SetTop(TB, 0);

            if (angle != 0)
            {
                TB.LayoutTransform = new RotateTransform(angle);

                // correct top
                double movement = TB.DesiredSize.Width * Math.Sin(angle / 57.29577951308232);
                Canvas.SetTop(tempCanvas, y + movement);
            }

            tempCanvas.Children.Add(TB);
            tempCanvas.Width = TB.DesiredSize.Width; tempCanvas.Height = TB.DesiredSize.Height;

            // we are not including text space around height box when using texblock
            tempCanvas.Measure(new Size(mw, mh));
            tempCanvas.Arrange(new Rect(0, 0, mw, mh));
            w = TB.DesiredSize.Width; h = TB.DesiredSize.Height;
            return (tempCanvas);
        }

        public Canvas GetTextBoxWithFrame(string s, Brush mb, double mw, double mh, double x, double y, out double w, out double h, double dx = -1, double angle = 0)
        {
            Canvas tempCanvas = new Canvas();
            Canvas textc = new Canvas();

            // draw a greyed out reft angle to demark zone
            textc = GetTextBox(s, mb, mw - 4, mh - 4, 0, 0, out w, out h);

            Canvas.SetLeft(textc, 2);
            Canvas.SetTop(textc, 2);
            // The frame is resized to the text actually produced, not to the requested mw x mh:
            // text measuring 60x14 gives a 64x18 frame.
            mw = w + 4; // from rect, 2 pixels each side, so 4 total
            mh = h + 4;
            tempCanvas.Width = mw;
            tempCanvas.Height = mh;
            tempCanvas.Measure(new System.Windows.Size(mw, mh));
            // A filled white rectangle with a filled light-grey one inset by 1 on top forms the
            // frame; the text canvas is added last so it draws over both.
            tempCanvas.Children.Add(GetRectangle(0, 0, w + 4, h + 4, 1, Brushes.White));
            tempCanvas.Children.Add(GetRectangle(1, 1, w + 2, h + 2, 1, Brushes.LightGray));
            tempCanvas.Children.Add(textc);
            tempCanvas.Measure(new System.Windows.Size(mw, mh));
            tempCanvas.Arrange(new System.Windows.Rect(0, 0, mw, mh));
            if (dx < 0) // then just x
            {
                Canvas.SetLeft(tempCanvas, x);
            }
            else // we want to center it
            {
                // Centring here uses the measured width of the inner text canvas.
                x = x + (dx - (textc.DesiredSize.Width / 2));
                Canvas.SetLeft(tempCanvas, x);
            }
            Canvas.SetTop(tempCanvas, y);
            w = tempCanvas.Width;
            h = tempCanvas.Height;

            return tempCanvas;

        }

        /// <summary>
        /// A value above 0.0001 draws the up image and one below -0.0001 the down image; anything
        /// between returns an empty canvas. The image is always 30% of mih tall at its own aspect
        /// ratio, centred horizontally at the fraction x of miw, with its bottom at 81.25% of mih.
        /// Example: mih 80, miw 200, x 0.5 and a 20x40 image give 12x24, placed at mix + 94 and miy
        /// + 41.
        /// </summary>
        public Canvas AddOffsetArrow(double value, double x, double mix, double miy, double miw, double mih, BitmapImage myUpImage, BitmapImage myDownImage)
        {
            double ix, iy, iw, ih;  // x, y, width and height of image
            Canvas tempCanvas = new Canvas();
            // need up or down image
            if (value > 0.0001)
            {
                iw = mih * 0.3 * (myUpImage.Width / myUpImage.Height);
                ih = iw * (myUpImage.Height / myUpImage.Width);
                ix = mix + miw * x - iw / 2;
                iy = miy + mih * 0.8125 - ih;	// this is the buffer we reserve
                tempCanvas = GetImage(ix, iy, iw, ih, myUpImage);
            }
            else if (value < -0.0001)
            {
                iw = mih * 0.3 * (myDownImage.Width / myDownImage.Height);
                ih = iw * (myDownImage.Height / myDownImage.Width);
                ix = mix + miw * x - iw / 2;
                iy = miy + mih * 0.8125 - ih;	// this is the buffer we reserve
                tempCanvas = GetImage(ix, iy, iw, ih, myDownImage);
            }
            return tempCanvas;
        }

        /// <summary>
        /// The shim is 30% of mih tall at its own aspect ratio with its bottom on the box's bottom
        /// edge. When x is above 0.01 its right edge lands at mix + miw*x; otherwise its left edge
        /// sits at mix.
        /// </summary>
        public Canvas AddShimImage(double x, double mix, double miy, double miw, double mih, BitmapImage myShimImage)
        {
            double ix, iy, iw, ih;  // x, y, width and height of image
            Canvas tempCanvas = new Canvas();
            iw = mih * 0.3 * (myShimImage.Width / myShimImage.Height);
            ih = iw * (myShimImage.Height / myShimImage.Width);
           
            // move picture back for mirrored right face
            if(x > 0.01 )
                    ix = mix + miw * x - iw;
            else
                    ix = mix;
            iy = miy + mih - ih;	// this is the buffer we reserve
            tempCanvas = GetImage(ix, iy, iw, ih, myShimImage);
            return tempCanvas;
        }


        /// <summary>
        /// The path is the folder sT, the platform's separator and the file name fs, and it must be
        /// absolute for the Uri. Any exception while loading is swallowed, so the caller gets the
        /// BitmapImage object in whatever state it reached.
        /// </summary>
        public BitmapImage LoadImage(string sT, string fs)
        {
            BitmapImage tempImage = new BitmapImage();
            try
            {
                string sImagePath = sT + System.IO.Path.DirectorySeparatorChar + fs;
                tempImage.BeginInit();
                tempImage.UriSource = new Uri(sImagePath, UriKind.Absolute);
                tempImage.EndInit();
            }
            catch { }
            return tempImage;
        }

    }
}
