using System;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    public static class Cyclic
    {

        // Solves for a vector x of length n, the Cyclic set of linear equations given by eqn (2.4.9).
        // a, b, and c are vectors of length n, which are the diagonal, superdiagonal (input from last element to first),
        // and subdiagonal (first to last) parts of the matrix. alpha and beta are the corner entries in the matrix.
        // The input vector rhs is the right hand side.
        public static double[] Solve(double[] a, double[] b, double[] c, double alpha, double beta, double[] rhs)
        {
            if (a.Length != b.Length || c.Length != b.Length || rhs.Length != b.Length)
                throw new ArgumentException("Diagonal and rhs vectors must have the same size.");

            int n = b.Length;

            if (n <= 2)
                throw new ArgumentException("n too small in Cyclic; must be greater than 2.");

            // Perturbation value for the Sherman–Morrison method. It is taken as -b[0] so that it
            // is non-zero whenever the first diagonal is. A zero b[0] divides by zero below.
            double gamma = -b[0];

            double[] bb = new double[n];
            // The diagonal is altered so that the tridiagonal part plus u*v' reproduces the corner
            // entries alpha and beta.
            bb[0] = b[0] - gamma;
            bb[n - 1] = b[n - 1] - alpha * beta / gamma;

            for (int i = 1; i < (n - 1); i++)
                bb[i] = b[i];

            // Solve A * x = rhs
            double[] x = Tridiagonal.Solve(a, bb, c, rhs);

            // The first solve is copied before x is reused for the second solve.
            double[] _rhs = new double[n];
            for (int i = 0; i < n; i++)
                _rhs[i] = x[i];

            double[] u = new double[n];
            // u = [gamma, 0, …, 0, alpha]. The matching v is [1, 0, …, 0, beta/gamma], which
            // appears in the factor expression below.
            u[0] = gamma;
            u[n - 1] = alpha;
            for (int i = 1; i < (n - 1); i++)
                u[i] = 0;


            // Solve A * z = u
            x = Tridiagonal.Solve(a, bb, c, u);


            double[] z = new double[n];
            for (int i = 0; i < n; i++)
                z[i] = x[i];


            // Sherman–Morrison correction: x = y - z * (v·y) / (1 + v·z).
            double factor = (_rhs[0] + beta * _rhs[n - 1] / gamma) / (1d + z[0] + beta * z[n - 1] / gamma);

            for (int i = 0; i < n; i++)
                _rhs[i] -= factor * z[i];

            return _rhs;
        }
    }
}
