/*
 * Maps a set of 2D points through an accumulated 3×3 homogeneous transform. The transform starts
 * as identity and is extended by offset, scale and rotation calls. Reading Transform applies it to
 * every point and rounds the results to integer points.
 */
using System.Collections.Generic;
using Measurements.Common;

namespace Measurements.Utilities.Calculations
{
    public class VectorScaler
    {
        private SimpleMatrix _m;
        private double[,] _points;

        public SimpleMatrix M {
            get { return _m; }
            set { _m = value; }
        }

        public VectorScaler(double[,] points)
        {
            _points = points;
            _m = SimpleMatrix.Identity(3);
        }

        public void Offset(double xoff, double yoff)
        {
            // Multiplies on the right, so the newest step acts on a point first. For example,
            // Offset(10, 0) followed by Scale(2, 2) maps (1, 1) to (2, 2) and then to (12, 2).
            _m *= SimpleMatrix.Offset(xoff, yoff);
        }

        public void Scale(double xscale, double yscale)
        {
            _m *= SimpleMatrix.Scale(xscale, yscale);
        }


        public void RotateDeg(double deg)
        {
            _m *= SimpleMatrix.RotateDeg(deg);
        }

        public List<MPoint> Transform
        {
            get
            {
                // A three-row, one-column vector that is reused for every point; all three cells
                // are overwritten on each pass.
                var v = new SimpleMatrix(1, 3);
                var list = new List<MPoint>();

                // Length counts every element, so this equals the number of rows only when each
                // row holds exactly two values (x, y).
                int count = _points.Length / 2;
                for (int i = 0; i < count; i++)
                {
                    v[0, 0] = _points[i, 0];
                    v[0, 1] = _points[i, 1];
                    v[0, 2] = 1.0;

                    var mp = _m * v;

                    // The int casts truncate toward zero, so 2.7 becomes 2 and −2.7 becomes −2;
                    // the homogeneous third row is dropped.
                    list.Add(new MPoint((int)(mp[0, 0]), (int)(mp[0, 1])));
                }
                return list;
            }
        }

    }
}
