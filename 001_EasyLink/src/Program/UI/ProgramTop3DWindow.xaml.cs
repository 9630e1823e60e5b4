using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.IO;
using System.Windows.Media.Imaging;


namespace EasyLink.Program.UI
{
    /// <summary>
    /// 3D view whose camera is driven by the X, Y, Z, scale and zoom sliders, the right-drag mouse
    /// and the wheel. Subclasses supply the camera, light and hit behaviour through the virtual
    /// methods.
    /// </summary>
    public class ProgramTop3DWindow : ProgramTopWindow
    {
        // instance variables ////////////////////////////////////////////////

        // these variables are used to hold position information from previous
        // runs to allow for rapid updating on mouse move...
        // NOTE: make sure all used in mouse events are init'd!!
        Point myMousePointStart;
        Point myMousePointLast;
        bool myRigthMouseKeyIsDown = false;

        // these variables hold position information. They are not reflections
        // of the slider positions, more a cache of those positions -- for when
        // the mouse is being used -- the slider positions lag. Also there
        // are dynamic limits in place (min and max position) used to allow the
        // mouse calc to operate within safe parameters. If using the sliders
        // only, safeguarding should be put on them upon slider control init,
        // not inline with the mouse events.
        //
        // NOTE: make sure all used in mouse events and position and blt times
        double oldXAngle = 0;
        double oldYAngle = 0;
        double oldZAngle = 0;
        double oldZoomFactor = 0;
        double oldScaleFactor = 0;

        // start conditions of the camera controls
        double XAngleStart = 0;
        double YAngleStart = 0;
        double ZAngleStart = 0;
        double ScaleFactorStart = 0;
        double ZoomFactorStart = 0;

        // constructor and initializer ///////////////////////////////////////

        public ProgramTop3DWindow(MainWindow newmyP) : base (newmyP)
        {
        }

        // Getters and Setters ///////////////////////////////////////////////

        public override System.Drawing.Bitmap GetViewPortAsImage(int width, int height, bool keepAspectRatio = true)
        {
            Size mySize = new Size(width, height);
            RenderTargetBitmap rtb = null;
            // The layout transform is saved here and restored right after Render, before encoding.
            // A failure while measuring or rendering would leave it cleared.
            Transform trans = myViewPort3D.LayoutTransform;    

            // Same fitting rule as the flat view: the export size is capped by the viewport's
            // width to height ratio.
            if (keepAspectRatio)
            {
                double r = myViewPortSize.Width / myViewPortSize.Height;
                int newwidth = width;
                int newheight = (int)((double)width / r);
                if (newheight > height)
                {
                    // height has reached max before width
                    newheight = height;
                    newwidth = (int)((double)height * r);
                }
                width = newwidth;
                height = newheight;
                mySize = new Size(width, height);
            }

            // adjust the size
            myViewPort3D.LayoutTransform = null;
            myViewPort3D.Measure(mySize);
            myViewPort3D.Arrange(new Rect(mySize));
            
            rtb = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);
            rtb.Render(myViewPort3D);
            // reset layout transformation
            myViewPort3D.LayoutTransform = trans;

            System.Windows.Media.Imaging.BitmapEncoder encoder = new PngBitmapEncoder();
            System.Drawing.Bitmap bImg = new System.Drawing.Bitmap(width, height);
            System.Drawing.Graphics bImgGr = System.Drawing.Graphics.FromImage(bImg);
            
            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                encoder.Save(memoryStream);
                memoryStream.Position = 0;
                bImgGr.DrawImage(System.Drawing.Image.FromStream(memoryStream), 0, 0, width, height);
            }
            return bImg;
        }

        // externally called functions ///////////////////////////////////////

        // ambient light checkbox event handler (checked) ////////////////////

        public override void AmbientLigtoNoFFChecked(object sender, RoutedEventArgs e)
        {
            SetAmbientLight(true, Colors.White);
        }

        // ambient light checkbox event handler (unchecked) //////////////////

        public override void AmbientLigtoNoFFUnchecked(object sender, RoutedEventArgs e)
        {
            SetAmbientLight(false, Colors.Black);
        }

        // scale slider event handler ////////////////////////////////////////

        public override void ScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            oldScaleFactor = e.NewValue;
            CameraHasNewPosition(oldXAngle, oldYAngle, oldZAngle, oldScaleFactor, oldZoomFactor);
        }

        // x slider event handler ////////////////////////////////////////////

        public override void XSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            oldXAngle = e.NewValue;
            CameraHasNewPosition(oldXAngle, oldYAngle, oldZAngle, oldScaleFactor, oldZoomFactor);
        }

        // y slider event handler ////////////////////////////////////////////

        public override void YSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            oldYAngle = e.NewValue;
            CameraHasNewPosition(oldXAngle, oldYAngle, oldZAngle, oldScaleFactor, oldZoomFactor);
        }

        // z slider event handler ////////////////////////////////////////////

        public override void ZSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            oldZAngle = e.NewValue;
            CameraHasNewPosition(oldXAngle, oldYAngle, oldZAngle, oldScaleFactor, oldZoomFactor);
        }

        // zoom slider event handler /////////////////////////////////////////

        public override void ZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            oldZoomFactor = e.NewValue;
            CameraHasNewPosition(oldXAngle, oldYAngle, oldZAngle, oldScaleFactor, oldZoomFactor);
        }

        // reset button event handler ////////////////////////////////////////

        public override void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            ResetUI();
            ResetModel();
            // these variables are in the UI -- base_2dtop does not need them
            AmbientLigtoNoFF.IsChecked = false; 
            // The X start angle is fetched again on every reset, so it overrides the value given
            // to SetSpaceControlX.
            XAngleStart = AngleOppositeToHighestValue();

            // set vars to start conditions ///////////////////////
            oldXAngle           = XAngleStart;
            oldYAngle           = YAngleStart;
            oldZAngle           = ZAngleStart;
            oldScaleFactor      = ScaleFactorStart;
            // Setting each slider's Value raises its change handler, which moves the camera once
            // per slider.
            ScaleSlider.Value = oldScaleFactor;    // zoom method is dependent on scale to minimize the redraws
            XSlider.Value = oldXAngle;
            YSlider.Value = oldYAngle;
            ZSlider.Value = oldZAngle;

            // now set the geometry of images we are using to minimize image transforms required during
            // model rotations
            ZoomSlider.Minimum = 0.1;
            ZoomSlider.Maximum = 4;
            ZoomSlider.Value = 1;
            ReDrawModel();
        }

        // mouse operations //////////////////////////////////////////////////

        // mouse move operations /////////////////////////////////////////////
        
        public override void ViewPortGridMouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the grid clears the drag flag, so a drag does not carry on after the
            // pointer comes back with the button already released.
            myRigthMouseKeyIsDown = false;
        }

        // mouse move ////////////////////////////////////////////////////////

        public override void ViewPortGridMouseMove(object sender, MouseEventArgs e)
        {
            if (myRigthMouseKeyIsDown)
            {
                // rotation in x and z ///////////////////////////
                Point mp = e.GetPosition(ViewPortGrid);
                // Only the sign of these values is used. The division by 20 does not change the
                // step, which is always one degree per move event.
                double DXPixelsPerAngle = (mp.X - myMousePointLast.X) / 20;
                double DYPixelsPerAngle = (mp.Y - myMousePointLast.Y) / 20;
                // this is a dead spot in mouse movement to allow redrawing
                // without changing the angles - this is a UX feature, not a requirement
                double absDifX = Math.Abs(myMousePointStart.X - mp.X);
                double absDifY = Math.Abs(myMousePointStart.Y - mp.Y);

                // Nothing turns until the pointer is 40 units from where the drag began. Once past
                // that, every move event steps the angle by one.
                if (absDifX < 40 && absDifY < 40) return;

                // Whichever axis the pointer has moved further along since the start decides the
                // rotation. Horizontal motion turns X and vertical motion turns Z.
                if (absDifX > absDifY)
                {
                    if (DXPixelsPerAngle < 0)
                    {
                        oldXAngle++;
                        // X wraps around its range, like a full turn, while Z below is clamped at
                        // its limits.
                        if (oldXAngle > XSlider.Maximum) oldXAngle = XSlider.Minimum;
                    }
                    else
                    {
                        oldXAngle--;
                        if (oldXAngle < XSlider.Minimum) oldXAngle = XSlider.Maximum;
                    }
                    // Setting the slider raises XSliderValueChanged, which redraws the camera from
                    // oldXAngle.
                    XSlider.Value = oldXAngle;
                }
                else
                {
                    //// rotation in x and y ///////////////////////////
                    if (DYPixelsPerAngle < 0)
                    {
                        oldZAngle++;
                        if (oldZAngle > ZSlider.Maximum) oldZAngle = ZSlider.Maximum;
                    }
                    else
                    {
                        oldZAngle--;
                        if (oldZAngle < ZSlider.Minimum) oldZAngle = ZSlider.Minimum;
                    }
                    ZSlider.Value = oldZAngle;
                }
                myMousePointLast = mp;
            }
        }

        public override void ViewPortGridMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the grid sets the drag flag to true, not false.
            myRigthMouseKeyIsDown = true;
        }

        // mouse right button operations /////////////////////////////////////

        public override void ViewPortGridMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start and last points are taken relative to myViewPort3D, but MouseMove measures
            // against ViewPortGrid. The two must share an origin for the dead-zone test to be
            // right.
            myMousePointStart = e.GetPosition(myViewPort3D);
            myMousePointLast = e.GetPosition(myViewPort3D);
            myRigthMouseKeyIsDown = true;
        }

        public override void ViewPortGridMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            myRigthMouseKeyIsDown = false;
        }

        public override void ViewPortGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point mp = e.GetPosition(myViewPort3D);

            // virtual function associated with specifics of paint or controller
            MouseHit(mp);
        }

        // initial settings //////////////////////////////////////////////////

        // space attributes of x, y and z ////////////////////////////////////
        // this set of variables define the initial setup of the controls for the
        // camera. The "start angle" is used to relay the safe angle to hide an
        // x, y or z axis. This is used when an axis is not used and its benefit
        // for visualization is low, then hiding it hides lettering in view.
        // This is only dynamic - we are not doing any check here for other
        // inputs -- so be careful as additional angle variation could cause it to
        // move. Not a big deal.
        public void SetSpaceControlX(bool use, double s, double e, double i)
        {
            if (use)
            {
                XAngleStart = i;
                // The minimum is set before the maximum, so a new range that lies wholly above the
                // old maximum can be coerced by WPF's RangeBase.
                XSlider.Minimum = s;
                XSlider.Maximum = e;
                XSlider.Value = i;
            }
            else
            {
                // no grouping - not all may be used
                XSlider.Visibility = System.Windows.Visibility.Collapsed;
                XSliderText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void SetSpaceControlY(bool use, double s, double e, double i)
        {
            if (use)
            {
                YAngleStart = i;
                YSlider.Minimum = s;
                YSlider.Maximum = e;
                YSlider.Value = i;
            }
            else
            {
                YSlider.Visibility = System.Windows.Visibility.Collapsed;
                YSliderText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void SetSpaceControlZ(bool use, double s, double e, double i)
        {
            if (use)
            {
                ZAngleStart = i;
                ZSlider.Minimum = s;
                ZSlider.Maximum = e;
                ZSlider.Value = i;
            }
            else
            {
                ZSlider.Visibility = System.Windows.Visibility.Collapsed;
                ZSliderText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        // scale and zoom (zoom method is dependent on scale) ////////////////
        
        public void SetScaleControl(bool use, double s, double e, double i)
        {
            if (use)
            {
                ScaleFactorStart = i;
                ScaleSlider.Minimum = s;
                ScaleSlider.Maximum = e;
                ScaleSlider.Value = i;
            }
            else
            {
                ScaleSlider.Visibility = System.Windows.Visibility.Collapsed;
                ScaleSliderText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void SetZoomSlider(bool use, double s, double e, double i)
        {
            if (use)
            {
                ZoomFactorStart = i;
                ZoomSlider.Minimum = s;
                ZoomSlider.Maximum = e;
                ZoomSlider.Value = i;
            }
            else
            {
                ZoomSlider.Visibility = System.Windows.Visibility.Collapsed;
                ZoomSliderText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        // mouse wheel ///////////////////////////////////////////////////////

        public override void ViewPortGridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // handle zoom on wheel
            double hold = ScaleSlider.Value;
            if (e.Delta < 0)
            {
                // Wheel down (negative Delta) increases scale and wheel up decreases it, by one
                // tenth of the slider range each step, clamped to the range.
                hold = ScaleSlider.Value + (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;

                if (hold > ScaleSlider.Maximum) hold = ScaleSlider.Maximum;
            }
            else if (e.Delta > 0)
            {
                hold = ScaleSlider.Value - (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;

                if (hold < ScaleSlider.Minimum) hold = ScaleSlider.Minimum;
            }

            // Setting the slider raises ScaleSliderValueChanged, which moves the camera.
            ScaleSlider.Value = hold;
        }

        // virtual functions /////////////////////////////////////////////////

        public virtual void SetAmbientLight(bool OnOff, System.Windows.Media.Color newColour)
        {

        }

        public virtual void CameraHasNewPosition(double x, double y, double z, double s, double zoom)
        {

        }

        /// <summary>
        /// Returns the X angle used on reset. The base returns 0.
        /// </summary>
        public virtual double AngleOppositeToHighestValue()
        {
            // derived ojects must handle thhis function, but the call and code would be the
            // same for hypothetical other need, but the subclass could not handle it, thus the 0.
            return 0;
        }

        public virtual void MouseHit(Point mousePos)
        {

        }
    }
}
