using System;

namespace Measurements.Utilities.Calculations
{
    public static class Tridiagonal
    {
        // Solves for a vector x of length n, the tridiagonal linear set given by eqn (2.4.1).
        // a, b, and c are the vectors of length n, which are the vector diagonal, and subdiagonal parts of the matrix.
        // The input vector rhs is the right hand side
        public static double[] Solve(double[] a, double[] b, double[] c, double[] rhs)
        {
            if (a.Length != b.Length || c.Length != b.Length || rhs.Length != b.Length)
                throw new ArgumentException("Diagonal and rhs vectors must have the same size.");

            // The first pivot is checked explicitly. Later zero pivots are caught in the loop.
            if (b[0] == 0.0)
                throw new System.InvalidOperationException("Singular matrix.");

            UInt64 n = Convert.ToUInt64(rhs.Length);

            double[] x = new double[n];
            double[] gam = new double[n];
            double bet = b[0];
            x[0] = rhs[0] / bet;

            for (UInt64 j = 1; j < n; j++)
            {
                // gam holds the upper-diagonal multipliers for back substitution. c[j-1] couples
                // row j-1 to row j.
                gam[j] = c[j - 1] / bet;
                bet = b[j] - a[j] * gam[j];
                if (bet == 0.0)
                    throw new System.InvalidOperationException("Singular matrix.");
                x[j] = (rhs[j] - a[j] * x[j - 1]) / bet;
            }

            // Back substitution, running from the second-last index down to 0 and using the
            // unsigned counter offset by j.
            for (UInt64 j = 1; j < n; j++)
                x[n - j - 1] = x[n - j - 1] - gam[n - j] * x[n - j];

            return x;
        }
    }
}
