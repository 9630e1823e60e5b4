using System;

namespace Measurements.Utilities.Calculations
{
    /// <summary>
    /// Represents a plane in a 3d space P = {(x,y,z)| a * x + b * y + c * z = d }. A normal vector of the plane is simply [a,b,c].
    /// </summary>
    public class Plane
    {
        /// <summary>
        /// Coefficients of a*x + b*y + c*z = d. Any common nonzero multiple describes the same
        /// plane, so the getters below divide by c where needed.
        /// </summary>
        private double a, b, c, d;

        public double A
        { get { return a; } }
        public double B
        { get { return b; } }
        public double C
        { get { return c; } }
        public double D
        {get {return d;} }


        public Plane()
        {
            a = b = d = 0;
            c = 1;
        }

        /// <summary>
        /// Sets plane to represent constant z value
        /// </summary>
        /// <param name="offset">Height of the plane.</param>
        public void SetConstantZPlane(double offset)
        {
            a = 0;
            b = 0;
            c = 1;
            d = offset;
        }


        /// <summary>
        /// Solving for z gives z = (d - a*x - b*y) / c, so the slopes are -a/c and -b/c. After
        /// SetInclinedZPlane(0.5, 0, 2), a = -0.5 and c = 1, so XIncline = 0.5. When c is 0 these
        /// give infinity or NaN rather than throwing.
        /// </summary>
        public double XIncline { get { return -a / c; } }
        public double YIncline { get { return -b / c; } }
        public double Offset { get { return d / c; } }

        /// <summary>
        /// Sets plane to represent plane defined as z = offset + xIncline * x + yIncline * y
        /// </summary>
        /// <param name="xIncline">Incline in x direction</param>
        /// <param name="yIncline">Incline in y direction</param>
        /// <param name="offset">Height of plane at origin.</param>
        public void SetInclinedZPlane(double xIncline, double yIncline, double offset)
        {
            a = -xIncline;
            b = -yIncline;
            c = 1;
            d = offset;
        }

        /// <summary>
        /// Evaluates value of x coordinate of a point lying in palne.
        /// </summary>
        /// <param name="y">y coordinate of point</param>
        /// <param name="z">z coordinate of point</param>
        /// <returns>x coordinate of point</returns>
        public double GetX(double y, double z)
        {
            // Division by a is plain double arithmetic. When a is 0 the result is infinity or NaN,
            // not an exception. The same holds for b in GetY and c in GetZ.
            return (d - b * y - c * z) / a;
        }

        /// <summary>
        /// Evaluates value of y coordinate of a point lying in palne.
        /// </summary>
        /// <param name="x">x coordinate of point</param>
        /// <param name="z">z coordinate of point</param>
        /// <returns>y coordinate of point</returns>
        public double GetY(double x, double z)
        {
            return (d - a * x - c * z) / b;
        }

        /// <summary>
        /// Evaluates value of y coordinate of a point lying in palne.
        /// </summary>
        /// <param name="x">x coordinate of point</param>
        /// <param name="y">y coordinate of point</param>
        /// <returns>z coordinate of point</returns>
        public double GetZ(double x, double y)
        {
            return (d - a * x - b * y) / c;
        }

        /// <summary>
        /// Sets plane to z = 0
        /// </summary>
        public void Clear()
        {
            a = b = d = 0;
            c = 1;
        }

        /// <summary>
        /// Sets plane to be defined by three points.
        /// </summary>
        /// <param name="x1">Point 1 x coordinate</param>
        /// <param name="y1">Point 1 y coordinate</param>
        /// <param name="z1">Point 1 z coordinate</param>
        /// <param name="x2">Point 2 x coordinate</param>
        /// <param name="y2">Point 2 y coordinate</param>
        /// <param name="z2">Point 2 z coordinate</param>
        /// <param name="x3">Point 3 x coordinate</param>
        /// <param name="y3">Point 3 y coordinate</param>
        /// <param name="z3">Point 3 z coordinate</param>
        public void SetPlane(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3)
        {
            // Each coefficient is a determinant with a column of ones, which gives the normal of
            // the three points. For (0,0,1), (1,0,1), (0,1,1) this yields a = 0, b = 0, c = 1, d =
            // 1, which is z = 1. Collinear points make all four zero, and GetZ then returns NaN.
            a = det(1, y1, z1, 1, y2, z2, 1, y3, z3);
            b = det(x1, 1, z1, x2, 1, z2, x3, 1, z3);
            c = det(x1, y1, 1, x2, y2, 1, x3, y3, 1);
            d = det(x1, y1, z1, x2, y2, z2, x3, y3, z3);
        }

        /// <summary>
        /// Calculates determinant of 3x3 matrix.
        /// </summary>
        /// <returns></returns>
        public static double det(double a11, double a12, double a13, double a21, double a22, double a23, double a31, double a32, double a33)
        {
            // Rule of Sarrus: three positive diagonal products minus three negative ones.
            return a11 * a22 * a33 + a12 * a23 * a31 + a13 * a21 * a32 - a13 * a22 * a31 - a12 * a21 * a33 - a11 * a23 * a32;
        }

        public void setPlaneCoefficients(double A, double B, double C, double D)
        {
            a = A;
            b = B;
            c = C;
            d = D;
        }

        /// <summary>
        /// Sets plane coefficients by using normal vector and a point lying in plane.
        /// </summary>
        /// <param name="normalVector">Vector normal to the plane.</param>
        /// <param name="pointInPlane">A point lying in plane.</param>
        public void setPlaneCoefficients(Matrix normalVector, Matrix pointInPlane)
        {
            if (!normalVector.isOnedimensional() || !pointInPlane.isOnedimensional())
            {
                throw new Exception("Both vectors must be one-dimensional.");
            }
            if (normalVector.VectorDimension != 3 || pointInPlane.VectorDimension != 3)
            {
                throw new Exception("Both vectors must be of dimension 3.");
            }

            a = normalVector[0, 0];
            b = normalVector[0, 1];
            c = normalVector[0, 2];

            // d is the dot product n·p, so the given point satisfies the equation exactly.
            d = Matrix.vectorScalarProduct(normalVector, pointInPlane);
        }

        /// <summary>
        /// Adds plane p to current plane.
        /// </summary>
        /// <param name="p"></param>
        public void addPlane(Plane p)
        {
            // make sure the z dimension remains the same:
            double mul = C / p.C;
            p.setPlaneCoefficients(p.A * mul, p.B * mul, p.C * mul, p.D * mul);

            // With both C values equal, summing A, B and D while keeping C adds the inclines and
            // the offsets of the two planes.
            setPlaneCoefficients(A + p.A, B + p.B, C, D + p.D);
        }


    }
}
