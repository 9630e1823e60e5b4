/*
 * Evaluates a plane with two slope constants and a zero offset against a fixed set of points, and
 * reports the residuals' minimum, maximum, spread or mean. ReferencePlane hands PeakToPeak to the
 * Nelder-Mead search and then uses Min, Max or Average to choose the plane's offset.
 */
using Measurements.Utilities.Calculations;

namespace Measurements.Flatness
{
    class ReferencePlaneFunction
    {
        private IReferencePlanePoint[] _points;
        private Plane _plane = new Plane();
        private double _min = double.PositiveInfinity;
        private double _max = double.NegativeInfinity;

        public ReferencePlaneFunction(IReferencePlanePoint[] points)
        {
            _points = points;
        }

        private void Update(double[] constants)
        {
            // Each call rescans every point, so the results always reflect the constants just
            // passed.
            this._plane.SetInclinedZPlane(constants[0], constants[1], 0);

            _min = double.PositiveInfinity;
            _max = double.NegativeInfinity;

            foreach (IReferencePlanePoint p in _points)
            {
                double v = p.Z - _plane.GetZ(p.X, p.Y);

                if (v < _min)
                    _min = v;

                if (v > _max)
                    _max = v;
            }
        }

        public double Average(double[] constants)
        {
            this._plane.SetInclinedZPlane(constants[0], constants[1], 0);

            double avg = 0;

            foreach (IReferencePlanePoint p in _points)
                avg += p.Z - _plane.GetZ(p.X, p.Y);

            // With no points this is 0.0 / 0, which gives NaN.
            return avg / _points.Length;
        }

        public double Min(double[] constants)
        {
            Update(constants);
            return _min;
        }

        public double Max(double[] constants)
        {
            Update(constants);
            return _max;
        }

        public double PeakToPeak(double[] constants)
        {
            Update(constants);
            return _max - _min;
        }
    }

}
