/*
 * Maps data coordinates from a window [xLow, xHigh] x [yLow, yHigh] to integer pixel positions
 * inside the Bounds rectangle. Y is flipped so that larger data values land nearer the top.
 * SetWindow and Bounds must both be set before converting. Equal low and high values in the window
 * give a zero divisor.
 */
using System;
using Measurements.Common;

namespace Measurements.Utilities.Calculations
{
    public class CoordinateTransform
    {

        private double _xLow;
        private double _xHigh;
        private double _yLow;
        private double _yHigh;
        private MRectangle _bounds;


        public double xLow
        {
            get { return _xLow; }
        }
        public double yLow
        {
            get { return _yLow; }
        }
        public double xHigh
        {
            get { return _xHigh; }
        }
        public double yHigh
        {
            get { return _yHigh; }
        }

        public double xDistance
        {
            get
            {
                // The width and height of the data window, in data units.
                return _xHigh - xLow;
            }
        }

        public double yDistance
        {
            get
            {
                return _yHigh - yLow;
            }
        }


        public MRectangle Bounds
        {
            get
            {
                return _bounds;
            }
            set
            {
                _bounds = value;
            }
        }

        public void SetWindow(double xLow, double yLow, double xHigh, double yHigh)
        {
            _xLow = xLow;
            _yLow = yLow;
            _xHigh = xHigh;
            _yHigh = yHigh;
        }

        public int XCoordinateToScreen(double x)
        {
            // Scales linearly and rounds to the nearest pixel. For example, with window x 0..10
            // and bounds X = 100, Width = 200, the value x = 5 gives 5*200/10 + 100 = 200.
            return (int)Math.Round((x - _xLow) * _bounds.Width / (_xHigh - _xLow) + _bounds.X);
        }

        public int YCoordinateToScreen(double y)
        {
            // The scaled offset is subtracted from Height, so y = yHigh lands at Bounds.Y and y =
            // yLow at Bounds.Y + Height. For example, with window 0..10 and Y = 50, Height = 100,
            // y = 10 maps to 50 and y = 0 maps to 150.
            return _bounds.Height - (int)Math.Round((y - _yLow) * _bounds.Height / (_yHigh - _yLow)) + _bounds.Y;
        }

        public bool XCoordinateWithinScreen(double x)
        {
            int screenX = XCoordinateToScreen(x);
            // The test uses the rounded pixel and includes both edges.
            return (screenX >= _bounds.X && screenX <= _bounds.Right);
        }

        public bool YCoordinateWithinScreen(double y)
        {
            int screenY = YCoordinateToScreen(y);
            return (screenY >= _bounds.Y && screenY <= _bounds.Bottom);
        }

        public bool CoordinateWithinScreen(double x, double y)
        {
            return XCoordinateWithinScreen(x) && YCoordinateWithinScreen(y);
        }
    }
}
