/*
 * Builds and combines small dense matrices of doubles, mainly 3×3 and 4×4 homogeneous transforms
 * for translation, scaling and rotation. Cells are reached through an indexer that takes the
 * column first and the row second. The arithmetic operators always return a new matrix and leave
 * their operands unchanged. The transform builders place translation in the last column, so they
 * work on column vectors multiplied from the right.
 */
using System;

namespace Measurements.Utilities.Calculations
{
    public class SimpleMatrix
    {
        /// <summary>
        /// Stored as [row, column], the reverse of the indexer's argument order.
        /// </summary>
        private double[,] _data;
        private int _columns;
        private int _rows;

        public int Rows { 
            get {
                return _rows;
            }
        }

        public int Columns
        {
            get
            {
                return _columns;
            }
        }

        /// <summary>
        /// Width comes first: SimpleMatrix(1, 3) has one column and three rows.
        /// </summary>
        public SimpleMatrix(int w, int h)
        {
            _columns=w;
            _rows=h;
             _data=new double[h,w];
        }

        /// <summary>
        /// x selects the column and y the row, so this[2, 0] is row 0, column 2.
        /// </summary>
        public double this[int x,int y] 
        {
            get {
                return _data[y,x];
            }
            set {
                _data[y,x]=value;
            }
        }

        /// <summary>
        /// Writes every cell, so earlier values are cleared; on a non-square matrix the ones fall
        /// where the column index equals the row index.
        /// </summary>
        public void SetIdentity()
        {
            for (int x=0; x<_columns; x++)
            {
                for (int y=0; y<_rows; y++)
                {
                    _data[y,x]=(x==y)?1.0:0.0;
                }
            }
        }

        /// <summary>
        /// X, Y and Z read column 0, rows 0 to 2, which suits a column vector; Z on a matrix with
        /// fewer than three rows throws IndexOutOfRangeException.
        /// </summary>
        public double X
        {
            get { return this[0, 0]; }
            set { this[0, 0] = value; }
        }

        public double Y
        {
            get { return this[0, 1]; }
            set { this[0, 1] = value; }
        }

        public double Z
        {
            get { return this[0, 2]; }
            set { this[0, 2] = value; }
        }

        public static SimpleMatrix operator +(SimpleMatrix m1, SimpleMatrix m2)
        {
            // Both dimensions must match, otherwise an exception is thrown before any cell is
            // read.
            if (m1.Columns!=m2.Columns || m1.Rows!=m2.Rows)
                throw new Exception("SimpleMatrix operator +: SimpleMatrix size exception");
            int w=m1.Columns;
            int h=m1.Rows;
            SimpleMatrix result=new SimpleMatrix(w,h);
            for (int x=0; x<w; x++)
            {
                for (int y=0; y<h; y++)
                {
                    result[x,y]=m1[x,y]+m2[x,y];
                }
            }
            return result;
        }

        public static SimpleMatrix operator -(SimpleMatrix m1, SimpleMatrix m2)
        {
            if (m1.Columns!=m2.Columns || m1.Rows!=m2.Rows)
                throw new Exception("SimpleMatrix operator +: SimpleMatrix size exception");
            int w=m1.Columns;
            int h=m1.Rows;
            SimpleMatrix result=new SimpleMatrix(w,h);
            for (int x=0; x<w; x++)
            {
                for (int y=0; y<h; y++)
                {
                    result[x,y]=m1[x,y]-m2[x,y];
                }
            }
            return result;
        }


        /// <summary>
        /// Needs no size check; every cell is scaled into a fresh matrix.
        /// </summary>
        public static SimpleMatrix operator *(SimpleMatrix m1, double scalar)
        {
            int w = m1.Columns;
            int h = m1.Rows;
            SimpleMatrix result = new SimpleMatrix(w, h);
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    result[x, y] = m1[x, y] * scalar;
                }
            }
            return result;
        }
        public static SimpleMatrix operator *(SimpleMatrix m1, SimpleMatrix m2)
        {
            // Inner dimensions must agree: 3×3 times 3×1 gives 3×1, with w taken from m2 and h
            // from m1.
            if (m1.Columns != m2.Rows)
                throw new Exception("SimpleMatrix operator *: SimpleMatrix size exception");
            int w = m2.Columns;
            int h = m1.Rows;
            int m = m1.Columns;
            SimpleMatrix result = new SimpleMatrix(w, h);
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    double sum = 0;
                    for (int i = 0; i < m; i++)
                    {
                        // Multiplies row y, column i of m1 by row i, column x of m2, which is the
                        // usual row-by-column product.
                        sum += m1[i, y] * m2[x, i];
                    }
                    result[x, y] = sum;
                }

            }

            return result;
        }

        public static SimpleMatrix operator /(SimpleMatrix m1, double scalar)
        {
            int w = m1.Columns;
            int h = m1.Rows;
            SimpleMatrix result = new SimpleMatrix(w, h);
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    // A zero scalar follows double arithmetic and yields infinities or NaN rather
                    // than throwing.
                    result[x, y] = m1[x, y] / scalar;
                }
            }
            return result;
        }


        /// <summary>
        /// Returns offset matrix
        /// </summary>
        public static SimpleMatrix Offset(double xoff, double yoff)
        {
            // The offsets go into column 2, so multiplying a column vector (x, y, 1) gives (x +
            // xoff, y + yoff, 1); the trailing 1 is what picks up the offset.
            SimpleMatrix result=SimpleMatrix.Identity(3);
            result[2, 0] = xoff;
            result[2, 1] = yoff;
            return result;
        }

        public static SimpleMatrix Offset(double xoff, double yoff, double zoff)
        {
            // Same layout in 4×4, with the offsets in column 3 for a vector (x, y, z, 1).
            SimpleMatrix result = SimpleMatrix.Identity(4);
            result[3, 0] = xoff;
            result[3, 1] = yoff;
            result[3, 2] = zoff;
            return result;
        }

        public static SimpleMatrix Scale(double xscale, double yscale)
        {
            // The initializer sets only the diagonal; every other cell keeps the zero of a new
            // array.
            return new SimpleMatrix(3, 3)
                       {
                           [0, 0] = xscale,
                           [1, 1] = yscale,
                           [2, 2] = 1
                       };

        }

        public static SimpleMatrix Scale(double xscale, double yscale,double zscale)
        {
            return new SimpleMatrix(4, 4)
                      {
                          [0, 0] = xscale,
                          [1, 1] = yscale,
                          [2, 2] = zscale,
                          [3, 3] = 1
                      };

        }

        public static SimpleMatrix RotateDeg(double deg)
        {
            // Converts degrees to radians for Math.Cos and Math.Sin.
            double theta = Math.PI * deg / 180.0;
            var result = new SimpleMatrix(3, 3);
            result[0, 0] = result[1, 1] = Math.Cos(theta);
            // The inner assignment stores sin θ at column 1, row 0 and returns it, and the
            // negation puts −sin θ at column 0, row 1. A column vector then maps to x' = x·cos θ +
            // y·sin θ and y' = −x·sin θ + y·cos θ; for example, 90° sends (1, 0) to (0, −1).
            result[0, 1] = -(result[1, 0] = Math.Sin(theta));
            result[2, 2] = 1;
            return result;
        }

        public static SimpleMatrix RotateDeg_Z(double deg)
        {
            double theta = Math.PI * deg / 180.0;
            var result = new SimpleMatrix(4, 4);
            result[0, 0] = result[1, 1] = Math.Cos(theta);
            result[0, 1] = -(result[1, 0] = Math.Sin(theta));
            result[2, 2] = 1;
            result[3, 3] = 1;
            return result;
        }

        public static SimpleMatrix RotateDeg_Y(double deg)
        {
            double theta = Math.PI * deg / 180.0;
            var result = new SimpleMatrix(4, 4);
            result[0, 0] = result[2, 2] = Math.Cos(theta);
            // Puts sin θ at column 0, row 2 and −sin θ at column 2, row 0, mixing x and z while
            // leaving y and w untouched.
            result[2, 0] = -(result[0, 2] = Math.Sin(theta));
            result[1, 1] = 1;
            result[3, 3] = 1;
            return result;
        }


        public static SimpleMatrix RotateDeg_X(double deg)
        {
            double theta = Math.PI * deg / 180.0;
            var result = new SimpleMatrix(4, 4);
            result[1, 1] = result[2, 2] = Math.Cos(theta);
            // Puts sin θ at column 2, row 1 and −sin θ at column 1, row 2, mixing y and z.
            result[1, 2] = -(result[2, 1] = Math.Sin(theta));
            result[0, 0] = 1;
            result[3, 3] = 1;
            return result;
        }

        public static SimpleMatrix RotateDeg(double x, double y, double z)
        {
            // Evaluates left to right, but on a column vector the Z rotation acts first, then Y,
            // then X.
            return RotateDeg_X(x)*RotateDeg_Y(y)*RotateDeg_Z(z);
        }

        public static SimpleMatrix Identity(int size)
        {
            // Only the diagonal is set, because a new matrix already holds zeros.
            SimpleMatrix result=new SimpleMatrix(size,size);
            for (int i=0; i<size; i++)
            {
                result[i, i] = 1;
            }

            return result;
        }
    }
}
