/*
 * Runs Lemke's complementary pivoting method for the linear complementarity problem: find z >= 0
 * with w = M*z + q >= 0 and z'w = 0. The constructor does the whole solve, storing a status in Err
 * and the solution in Z, so callers must check Err before using Z. An optional z0 makes its
 * positive entries start as basic. Ties in the ratio test are broken with Random, so the pivot
 * sequence can differ between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Utilities.Calculations
{
    public class Lemke
    {

        /// <summary>
        /// Passes an empty z0, which starts from the basis made of all w variables.
        /// </summary>
        public Lemke( Matrix M, Matrix q )
            : this(M, q, new Matrix(0, 0))
        {
        }

        public enum Errors
        {
            SolutionFound,
            MaximumIterationsExceeded,
            UnboundedRayTermination,
            InitialBasisCannotBeComputedTryNewValueOfZ0,
            MatricesNotCompatible,
            Unknown
        }

        private Errors err = Errors.Unknown;
        private Matrix z = new Matrix(0, 0);
        /// <summary>
        /// Used only to pick among tied rows in the ratio test.
        /// </summary>
        private Random r = new Random();

        public Lemke(Matrix M, Matrix q, Matrix z0)
        {
            int n = q.RowCount;
            if (M.ColumnCount != n || M.RowCount != n)
            {
                err = Errors.MatricesNotCompatible;
                return;
            }

            // Caps the pivots at 50 per variable, up to 1000 in total; for example, n = 4 allows
            // 200.
            int maxit = Math.Min(1000, 50 * n);

            // When q >= 0, z = 0 already gives w = q >= 0 with complementarity.
            if (q.All(val => val >= 0))
            {
                z = Matrix.Zeros(n, 1);
                err = Errors.SolutionFound;
                return;
            }

            z = Matrix.Zeros(2 * n, 1);
            Matrix d = Matrix.Zeros(n, 1);
            int it = 0;
            double theta = 0;
            double pivot = 0;
            int exitv = 0;
            Matrix w = Matrix.Ones(n, 1);
            Matrix qbar = q.Clone();
            Matrix zb = Matrix.Zeros(n, 1);
            Matrix zc = Matrix.Zeros(n, 1);
            // Variables are numbered 0..n-1 for z, n..2n-1 for w, and 2n for the artificial
            // variable, which is where exitc and entering start.
            int exitc = 2 * n; //nc
            int entering = exitc;
            // With no z0, no z entry is basic and all indices 0..n-1 are nonbasic.
            if (z0.IsEmpty())
            {
                zb = new Matrix(0, 0);
                zc = Matrix.Colon(0, n - 1).Transpose();
            }
            else
            {
                zb = z0.Find(val => val > 0);
                zc = z0.Find(val => val <= 0);
            }


            Matrix md = Matrix.Eye(n, n) * -1;

            // Basic z variables take their columns from M and the remaining columns come from -I.
            // A one-norm above 1E+16 aborts before solving.
            if (!zb.IsEmpty())
            {
                Matrix mdInit = md.Clone();
                for (int i = 0; i < zc.RowCount; i++)
                {
                    md = Matrix.CopyVectorToColumn(md, Matrix.GetColumnVector(mdInit, (int)zc[i, 0]), i + zb.RowCount);
                }
                for (int i = 0; i < zb.RowCount; i++)
                {
                    md = Matrix.CopyVectorToColumn(md, Matrix.GetColumnVector(M, (int)zb[i, 0]), i);
                }
                if (md.OneNorm() > 1E+16)
                {
                    z = new Matrix(0, 0);
                    err = Errors.InitialBasisCannotBeComputedTryNewValueOfZ0;
                    return;
                }
                // qbar holds the values of the basic variables for the current basis matrix md.
                qbar = -1 * md.SolveFor(q);
            }

            if (qbar.All(val => val >= 0))
            {
                for (int i = 0; i < zb.RowCount; i++)
                {
                    z[(int)zb[i, 0], 0] = qbar[i, 0];
                }
                z = z.Resize(n, 1);
                err = Errors.SolutionFound;
                return;
            }

            int rmindex;
            // The most negative row is chosen to leave and the artificial variable enters there.
            // Adding qbarMax to every negative row lifts them all to zero or above. For example,
            // qbar = (-3, 1, -1) becomes (3, 1, 2).
            double qbarMax = Matrix.Max(qbar * -1, out rmindex);

            // Each nonbasic z index is replaced by its complementary w index (index + n) and
            // appended to the basis list.
            zb = ConcatenateRowVectors(zb, Matrix.Ones(zc.RowCount, zc.ColumnCount) * n + zc);
            exitv = (int)zb[rmindex, 0];
            zb[rmindex, 0] = exitc;
            Matrix boo = qbar.BoolMatrix(val => (val < 0));

            // The artificial variable's column covers exactly the rows that were negative.
            w = -1 * (md * boo);
            qbar += qbarMax * boo;
            qbar[rmindex, 0] = qbarMax;

            md = md.CopyVectorToColumn(w, rmindex);

            for (it = 0; it < maxit; it++)
            {
                // The method ends successfully once the artificial variable has left the basis.
                if (exitv == exitc)
                {
                    break;
                }
                // Complementary rule: the variable entering is the complement of the one that just
                // left. A z leaving brings in its w, whose column is -e; a w leaving brings in its
                // z, whose column comes from M.
                if (exitv <= n - 1)
                {
                    entering = n + exitv;
                    w = Matrix.Zeros(n, 1);
                    w[exitv, 0] = -1;
                }
                else
                {
                    entering = exitv - n;
                    w = M.GetColumnVector(entering);
                }

                Matrix t = md.SolveFor(w);

                // Only rows where the entering column grows by more than 1E-8 can block it; if
                // none can, the ray is unbounded.
                d = t.Find(val => val > 1E-8);    //simplex_ratiotest

                if (d.IsEmpty())
                {
                    err = Errors.UnboundedRayTermination;
                    return;
                }
                Matrix p = GetVectorValuesFromIndices(qbar, d);
                // The 1E-5 shift on qbar perturbs the minimum-ratio test. Rows whose unshifted
                // ratio is at most that minimum are then kept as ties.
                p += Matrix.Ones(p.RowCount, p.ColumnCount) * 1E-5;
                Matrix tValues = GetVectorValuesFromIndices(t, d);

                int leaving;

                theta = Matrix.Min(Matrix.ElementWiseDivide(p, tValues), out leaving);
                Matrix min = Matrix.Find(Matrix.ElementWiseDivide(GetVectorValuesFromIndices(qbar, d), GetVectorValuesFromIndices(t, d)), val => val <= theta);

                d = GetVectorValuesFromIndices(d, min);

                Matrix xt = Matrix.Find(GetVectorValuesFromIndices(zb, d), val => val == exitc);
                // If the artificial variable is among the tied rows it leaves, so the next pass
                // stops. Otherwise, a row is picked at random from the tied rows.
                if (!xt.IsEmpty())

                {
                    rmindex = (int)xt[0, 0];
                    rmindex = (int)d[rmindex, 0];
                }
                else
                {
                    theta = Matrix.Max(GetVectorValuesFromIndices(t, d), out rmindex);
                    xt = Matrix.Find(GetVectorValuesFromIndices(t, d), val => val == theta);

                    rmindex = (int)Math.Floor(xt.RowCount * RandomDouble);
                    rmindex = (int)d[rmindex, 0];
                }
                exitv = (int)zb[rmindex, 0];
                // This pivots along t: the other rows move by pivot times t, the pivot row takes
                // the entering variable's value, and its column replaces the old one in md.
                pivot = qbar[rmindex, 0] / t[rmindex, 0];

                qbar -= pivot * t;
                qbar[rmindex, 0] = pivot;
                md = md.CopyVectorToColumn(w, rmindex);
                zb[rmindex, 0] = entering;
            }
            // Reaching the cap without the artificial variable leaving reports
            // MaximumIterationsExceeded and leaves Z at its 2n-row working value.
            if (it >= maxit && exitv != exitc)
            {
                err = Errors.MaximumIterationsExceeded;
                return;
            }

            err = Errors.SolutionFound;
            // Basic values are scattered into the 2n-entry vector by variable number, then resized
            // to the n rows of the z part.
            for (int i = 0; i < zb.RowCount; i++)
            {
                z[(int)zb[i, 0], 0] = qbar[i, 0];
            }
            z = z.Resize(n, 1);
        }
        public Errors Err
        {
            get
            {
                return err;
            }
        }
        public Matrix Z
        {
            get
            {
                return z;
            }
        }

        private Matrix ConcatenateRowVectors(Matrix a, Matrix b)
        {
            Matrix result = new Matrix(a.RowCount + b.RowCount, 1);
            for (int i = 0; i < a.RowCount; i++)
            {
                result[i, 0] = a[i, 0];
            }
            for (int i = 0; i < b.RowCount; i++)
            {
                result[i + a.RowCount, 0] = b[i, 0];
            }
            return result;
        }

        /// <summary>
        /// Gathers v at each row index listed in the column vector indices.
        /// </summary>
        private Matrix GetVectorValuesFromIndices(Matrix v, Matrix indices)
        {
            List<double> vals = new List<double>();
            for (int i = 0; i < indices.RowCount; i++)
            {
                vals.Add(v[(int)indices[i, 0], 0]);
            }
            return (Matrix)vals.ToArray();
        }

        private double RandomDouble
        {
            get
            {
                return r.NextDouble();
            }
        }
    }


}
