using System;

namespace Measurements.Utilities.Calculations
{
    /// <summary>
    ///    For an m-by-n matrix A with m >= n, the QR decomposition is an m-by-n
    ///    orthogonal matrix Q and an n-by-n upper triangular matrix R so that
    ///
    ///    A = Q<SUB>d</SUB>*R.
    ///
    ///    The QR decompostion always exists, even if the matrix does not have
    ///    full rank, so the constructor will never fail.  The primary use of the
    ///    QR decomposition is in the least squares solution of nonsquare systems
    ///    of simultaneous linear equations.  This will fail if FullRank
    ///    returns false.
    /// </summary>
    ///
    //* ****************************************************************
    // ** QRDecomposition for a rectangular matrix
    // *******************************************************************/

    public class QRDecomposition
    {
        /* ------------------------
        Class variables
        * ------------------------ */

        /// <summary>
        /// Array for internal storage of decomposition.
        /// @serial internal array storage.
        /// </summary>
        private double[,] QR;

        /// <summary>
        /// Row and column dimensions.
        /// @serial column dimension.
        /// @serial row dimension.
        /// </summary>
        private int m, n;

        /// <summary>
        /// Array for internal storage of diagonal of R.
        /// </summary>
        private double[] Rdiag;

        /* ------------------------
        Constructor
        * ------------------------ */


        /// <summary>
        /// QR Decomposition
        /// </summary>
        public QRDecomposition(Matrix A)
        {
            // Initialize. 
            QR = (double[,])A.Clone();
            // This needs m >= n. R and Q are sized n-by-n and m-by-n.
            m = A.RowCount;
            n = A.ColumnCount;
            Rdiag = new double[n];

            // Main loop.
            for (int k = 0; k < n; k++)
            {
                // Compute 2-norm of k-th column without under/overflow.
                double nrm = 0;
                for (int i = k; i < m; i++)
                {
                    // Builds the column norm with hypot steps so that squaring large or tiny
                    // entries never overflows or underflows.
                    nrm = Hypot(nrm, QR[i, k]);
                }

                if (nrm != 0.0)
                {
                    // Form k-th Householder vector.
                    if (QR[k, k] < 0)
                    {
                        // The sign is chosen to match the diagonal. This avoids cancellation when
                        // 1.0 is added to QR[k,k].
                        nrm = -nrm;
                    }
                    for (int i = k; i < m; i++)
                    {
                        QR[i, k] /= nrm;
                    }
                    // After scaling, QR[k,k] lies in [1, 2]. It serves as the divisor for applying
                    // the reflection.
                    QR[k, k] += 1.0;

                    // Apply transformation to remaining columns.
                    for (int j = k + 1; j < n; j++)
                    {
                        double s = 0.0;
                        for (int i = k; i < m; i++)
                        {
                            s += QR[i, k] * QR[i, j];
                        }
                        s = -s / QR[k, k];
                        for (int i = k; i < m; i++)
                        {
                            QR[i, j] += s * QR[i, k];
                        }
                    }
                }
                // The diagonal of R is stored separately, because the lower part of QR, including
                // the diagonal, now holds the Householder vector.
                Rdiag[k] = -nrm;
            }
        }

        /// <summary>
        /// Is the matrix full rank?
        /// </summary>
        /// <returns>     true if R, and hence A, has full rank.</returns>

        public virtual bool FullRank
        {
            get
            {
                for (int j = 0; j < n; j++)
                {
                    // The test is exact. A nearly dependent column has a tiny but non-zero
                    // diagonal and still counts as full rank.
                    if (Rdiag[j] == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Return the Housholder vectors
        /// </summary>
        /// <returns>     Lower trapezoidal matrix whose columns define the reflections</returns>

        public virtual Matrix H
        {
            get
            {
                double[,] H = new double[m, n];
                for (int i = 0; i < m; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        if (i >= j)
                        {
                            H[i, j] = QR[i, j];
                        }
                        else
                        {
                            H[i, j] = 0.0;
                        }
                    }
                }

                return (Matrix)H;
            }
        }

        /// <summary>
        /// Return the upper triangular factor
        /// </summary>
        /// <returns>     R</returns>

        public virtual Matrix R
        {
            get
            {
                double[,] R = new double[n, n];
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        if (i < j)
                        {
                            R[i, j] = QR[i, j];
                        }
                        else if (i == j)
                        {
                            R[i, j] = Rdiag[i];
                        }
                        else
                        {
                            R[i, j] = 0.0;
                        }
                    }
                }

                return (Matrix)R;
            }
        }

        /// <summary>
        /// Generate and return the (economy-sized) orthogonal factor
        /// </summary>
        /// <returns>     Q</returns>

        public virtual Matrix Q
        {
            get
            {
                double[,] Q = new double[m, n];
                // Builds Q by applying the reflections in reverse to the identity columns. Columns
                // whose reflector is zero are left as unit vectors.
                for (int k = n - 1; k >= 0; k--)
                {
                    for (int i = 0; i < m; i++)
                    {
                        Q[i, k] = 0.0;
                    }
                    Q[k, k] = 1.0;
                    for (int j = k; j < n; j++)
                    {
                        if (QR[k, k] != 0)
                        {
                            double s = 0.0;
                            for (int i = k; i < m; i++)
                            {
                                s += QR[i, k] * Q[i, j];
                            }
                            s = -s / QR[k, k];
                            for (int i = k; i < m; i++)
                            {
                                Q[i, j] += s * QR[i, k];
                            }
                        }
                    }
                }

                return (Matrix)Q;
            }
        }

        /// <summary>
        /// Private Routine to calculate sqrt(a^2 + b^2) avoiding over / underflow.
        /// </summary>
        private static double Hypot(double a, double b)
        {
            double r;
            if (System.Math.Abs(a) > System.Math.Abs(b))
            {
                r = b / a;
                // Factors out the larger magnitude, so the value under the square root stays in
                // [1, 2].
                r = System.Math.Abs(a) * System.Math.Sqrt(1 + r * r);
            }
            else if (b != 0)
            {
                r = a / b;
                r = System.Math.Abs(b) * System.Math.Sqrt(1 + r * r);
            }
            else
            {
                r = 0.0;
            }
            return r;
        }
    }
}
