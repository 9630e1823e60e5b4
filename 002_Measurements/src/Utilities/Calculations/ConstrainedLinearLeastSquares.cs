/*
 * Fits a line y = a*x + b to measured points by least squares, returning a 2x1 matrix of slope
 * then intercept. Extra points can force the line through them (equality) or keep it on one side
 * of them (inequality). SolveLineIELSQ builds the matrices and chooses a path by the number of
 * equality points. With two, it calls ELSQ; with one, it removes that point by substitution and
 * calls ILSQ for the slope alone; with none, it calls ILSQ directly. ILSQ first solves the
 * unconstrained problem through QR. If any inequality row fails, it uses Lemke to find the active
 * rows and re-solves them as equalities through CreateLagrangeSystem, which it shares with ELSQ.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Measurements.Utilities.Calculations
{
    public class ConstrainedLinearLeastSquares
    {

        /// <summary>
        /// Fits a straight line based on polygon intersections, while solving the support point coincedance problem.
        /// 
        /// Solve for f(x) = Ax + B to optimum fit data.
        /// </summary>
        public static Matrix SolveLineIELSQ(double[] x, double[] y, double[] xe, double[] ye, double[] xunder, double[] yunder, double[] xabove, double[] yabove)
        {
            int M = x.Length;   // number of measurements
            int P = xe.Length;  // number of equality constraints
            int N = xabove.Length + xunder.Length; // number of inequality constraints

            // Each row is [x_i, 1] against y_i, so the unknown column vector is [slope;
            // intercept].
            Matrix A = new Matrix(M, 2);
            Matrix b = new Matrix(M, 1);
            for (int i = 0; i < M; i++)
            {
                A[i, 0] = x[i];
                A[i, 1] = 1;
                b[i, 0] = y[i];
            }

            Matrix Ge = new Matrix(P, 2);
            Matrix he = new Matrix(P, 1);
            for (int i = 0; i < P; i++)
            {
                Ge[i, 0] = xe[i];
                Ge[i, 1] = 1;
                he[i, 0] = ye[i];
            }

            // Inequality rows hold the xunder points first, then the xabove points. A row counts
            // as met when Gineq*result - hineq >= 0. For an under point that means slope*x +
            // intercept <= y; for an above point it means slope*x + intercept >= y.
            Matrix Gineq = new Matrix(N, 2);
            Matrix hineq = new Matrix(N, 1);

            for (int i = 0; i < xunder.Length; i++)
            {
                // f(X) = X * Y <= y
                // f(X) = X * Y - y <= 0
                Gineq[i, 0] = -xunder[i];
                Gineq[i, 1] = -1;
                hineq[i, 0] = -yunder[i];
            }

            for (int i = 0; i < xabove.Length; i++)
            {
                // f(X) = X * Y >= y
                // -f(X) = -X * Y <= -y
                Gineq[i + xunder.Length, 0] = xabove[i];
                Gineq[i + xunder.Length, 1] = 1;
                hineq[i + xunder.Length, 0] = yabove[i];
            }

            Matrix result = null;
            // Three or more equality points generally cannot all lie on one line, so they are
            // rejected outright.
            if (P > 2) // no solution possible
                throw new Exception("Too many equality constraints. No solution possible.");
            else if (P == 2) // unique solution is possible perform constrained LSQ fit and verify inequality constraints are still valid
            {
                // Two equality points fix the line, so the fit is driven by them alone. The
                // inequality rows are only checked afterwards, and any negative entry throws.
                result = ELSQ(A, b, Ge, he);
                if (Gineq.RowCount > 0)
                {
                    if (!(Gineq * result - hineq).All((double val) => { return val >= 0; }))
                        throw new Exception("Could not satisfy all set constraints.");
                }
            }
            else if (P == 1)
            {
                // With one equality point (xe0, ye0), the line must satisfy y - ye0 = slope*(x -
                // xe0). Shifting every point by that point leaves slope as the only unknown. For
                // example, with (xe0, ye0) = (2, 3), the point (4, 7) becomes (2, 4).
                Matrix Atilde = new Matrix(M, 1);
                Matrix bhat = new Matrix(M, 1);
                for (int i = 0; i < M; i++)
                {
                    Atilde[i, 0] = A[i, 0] - xe[0];
                    bhat[i, 0] = b[i, 0] - ye[0];
                }

                Matrix Ghat = new Matrix(Gineq.RowCount, 1);
                Matrix hhat = new Matrix(Gineq.RowCount, 1);
                // The inequality rows are shifted the same way and keep the same sign convention
                // as in the full matrix: under rows negated, above rows not.
                for (int i = 0; i < xunder.Length; i++)
                {
                    Ghat[i, 0] = -xunder[i] + xe[0];
                    hhat[i, 0] = -yunder[i] + ye[0];
                }
                for (int i = 0; i < xabove.Length; i++)
                {
                    Ghat[i + xunder.Length, 0] = xabove[i] - xe[0];
                    hhat[i + xunder.Length, 0] = yabove[i] - ye[0];
                }



                Matrix mr = ILSQ(Atilde, bhat, Ghat, hhat);

                result = new Matrix(2, 1);
                result[0, 0] = mr[0, 0];
                // The intercept is recovered from the fixed point. For example, slope 2 through
                // (2, 3) gives 3 - 2*2 = -1.
                result[1, 0] = ye[0] - mr[0, 0] * xe[0];
            }
            else
                result = ILSQ(A, b, Gineq, hineq);
            return result;
        }

        /// <summary>
        /// Equality Constrained Linear Least Squares Fitting
        /// 
        /// 
        /// Solve 	min  1/2 || A * x -b ||^2_2
        ///            x
        ///         subject to G * x = h
        ///         
        /// by solving the linear system:
        ///  | I  0  A'| | y |    | b |
        ///  | 0  0  G'| | x | =  | h |
        ///  | A  G  0 | | l |    | 0 |
        ///  where A \in R^M x N, G \in R^P x N
        /// </summary>
        public static Matrix ELSQ(Matrix A, Matrix b, Matrix G, Matrix h)
        {
            int M = A.RowCount;
            int N = A.ColumnCount;

            Matrix D = null;
            Matrix g = null;
            CreateLagrangeSystem(A, b, G, h, out D, out g);
            // The unknown z stacks the M residuals, then the N fit parameters, then the P
            // multipliers. The parameters are therefore copied out from row offset M.
            Matrix z = D.SolveFor(g);

            Matrix x = new Matrix(N, 1);
            Matrix.CopyFill(x, z, M, 0);

            return x;
        }

        /// <summary>
        /// Builds the square system of size M+N+P for least squares with equality constraints. The
        /// block rows are [I, A, 0], [A', 0, G'] and [0, G, 0]. The right-hand side holds b in the
        /// first M rows, zeros in the middle N rows, and h in the last P rows. Solving it gives
        /// residual r = b - A*x, A'*r + G'*l = 0 and G*x = h.
        /// </summary>
        private static void CreateLagrangeSystem(Matrix A, Matrix b, Matrix G, Matrix h, out Matrix D, out Matrix g)
        {
            int M = A.RowCount;
            int N = A.ColumnCount;
            int P = G.RowCount;

            D = new Matrix(N + M + P, N + M + P);
            g = new Matrix(N + M + P, 1);

            Matrix.CopyTo(D, Matrix.Eye(M, M), 0, 0);
            Matrix.CopyTo(D, A, 0, M);
            Matrix.CopyTo(D, A.Transpose(), M, 0);
            Matrix.CopyTo(D, G, M + N, M);
            Matrix.CopyTo(D, G.Transpose(), M, M + N);
            Matrix.CopyTo(g, b, 0, 0);
            Matrix.CopyTo(g, h, M + N, 0);
        }


        /// <summary>
        /// Solve 	min  1/2 || A * x -b ||^2_2
        ///            x
        ///         subject to Gineq * x <= hineq
        ///         
        /// Inequality constrained least squares
        /// </summary>
        public static Matrix ILSQ(Matrix A, Matrix b, Matrix Gineq, Matrix hineq)
        {
            int M = A.RowCount;
            int N = A.ColumnCount;
            int P = Gineq.RowCount;

            // Without full column rank, R has a zero on its diagonal and the triangular solves
            // below could not give a unique x.
            QRDecomposition qr = new QRDecomposition(A);
            if (!qr.FullRank)
                throw new Exception("Problem does not have full rank. No unique solution can be computed");

            Matrix Q = qr.Q;
            Matrix R = qr.R;


            // Because A'A equals R'R, solving R'y = A'b and then Rx = y yields the least-squares x
            // without forming A'A.
            Matrix y = R.Transpose().SolveFor(A.Transpose() * b);
            Matrix x = R.SolveFor(y);

            // With no inequality rows, the unconstrained fit is the answer.
            if (P == 0)
                return x;

            Matrix res = Gineq * x - hineq;


            bool constraintsSatisfied = true;

            for (int m = 0; m < res.RowCount; m++)
            {
                // Any negative entry means that constraint row is violated, which triggers the
                // constrained path.
                if (res[m, 0] < 0)
                {
                    constraintsSatisfied = false;
                    break;
                }
            }

            if (constraintsSatisfied)
                return x;

            // Rprime is R'^-1 * G', so M2 equals G*(A'A)^-1*G'. Lemke then solves w = M2*z + res
            // with w and z nonnegative and complementary.
            Matrix Rprime = R.Transpose().SolveFor(Gineq.Transpose());

            Matrix M2 = Rprime.Transpose() * Rprime;

            Lemke lem = new Lemke(M2, res);

            if (lem.Err != Lemke.Errors.SolutionFound)
                throw new Exception("Did not manage to solve constrained problem.");

            // Rows whose w is within 1E-9 of zero are taken as active and are re-imposed as exact
            // equalities.
            Matrix w = M2 * lem.Z + res;

            // aset maps consecutive positions 0, 1, 2… to the original row numbers, so Geq row i
            // copies Gineq row aset[i].
            Dictionary<int, int> aset = new Dictionary<int, int>();

            int j = 0;
            for (int i = 0; i < w.RowCount; i++)
            {
                if (Math.Abs(w[i, 0]) < 1E-9)
                {
                    aset.Add(j, i);
                    j++;
                }
            }

            Matrix Geq = new Matrix(aset.Count, Gineq.ColumnCount);
            Matrix heq = new Matrix(aset.Count, hineq.ColumnCount);
            for (int i = 0; i < aset.Count; i++)
            {
                j = aset[i];
                for (int k = 0; k < Gineq.ColumnCount; k++)
                {
                    Geq[i, k] = Gineq[j, k];
                }
                for (int k = 0; k < hineq.ColumnCount; k++)
                {
                    heq[i, k] = hineq[j, k];
                }
            }


            Matrix D = null;
            Matrix g = null;
            // The active rows are solved with the same Lagrange layout as ELSQ, so the result is
            // again read from row offset M.
            CreateLagrangeSystem(A, b, Geq, heq, out D, out g);
            Matrix z = D.SolveFor(g);

            x = new Matrix(N, 1);
            Matrix.CopyFill(x, z, M, 0);

            return x;

        }

    }
}
