using System;
using System.Collections.Generic;

namespace Measurements.Utilities.Calculations
{
    public class SingularMatrixException : ArithmeticException
    {
        public SingularMatrixException() : base("Invalid operation on a singular matrix.")
        { }
    }

    #region Structs

    public struct PointD
    {
        public double X;
        public double Y;

        public PointD(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

    #endregion

    #region Helper classes

    class LUDecompositionResults
    {
        private Matrix _lMatrix;
        private Matrix _uMatrix;
        private int[] _pivotArray;

        #region Constructors

        public LUDecompositionResults() { }

        public LUDecompositionResults(Matrix matL, Matrix matU, int[] nPivotArray)
        {
            _lMatrix = matL;
            _uMatrix = matU;
            _pivotArray = nPivotArray;
        }

        #endregion

        public Matrix L
        {
            get { return _lMatrix; }
            set { _lMatrix = value; }
        }

        public Matrix U
        {
            get { return _uMatrix; }
            set { _uMatrix = value; }
        }

        public int[] PivotArray
        {
            get { return _pivotArray; }
            set { _pivotArray = value; }
        }
    }

    #endregion

    // class represents a mathematical matrix
    public class Matrix
    {
        private double[,] _values;
        private int _rowCount = 3;
        private int _columnCount = 3;

        // defualt constructor
        public Matrix() {
            // Without explicit sizes the matrix is 3 by 3 and filled with zeros, taken from the
            // field defaults.
            _values = new double[_rowCount, _columnCount];
        }

        // constructor that takes Row and Column counts
        public Matrix(int rowCount, int columnCount) {
            _rowCount = rowCount;
            _columnCount = columnCount;
            _values = new double[_rowCount, _columnCount];
        }


        #region Properties

        /// <summary>
        /// Row comes first, then column, which is the opposite of SimpleMatrix.
        /// </summary>
        public double this[int row, int column] {
            get { return _values[row, column]; }
            set { _values[row, column] = value; }
        }

        // get Row count
        public int RowCount {
            get { return _rowCount; }
        }

        // get Column count
        public int ColumnCount {
            get { return _columnCount; }
        }

        #endregion

        public static Matrix Identity(int size)
        {
            var retVal = new Matrix(size, size);
            for (int x = 0; x < size; ++x) for (int y = 0; y < size; ++y) retVal[x, y] = x == y ? 1 : 0;
            return retVal;
        }

        public Matrix Clone()
        {
            // Each entry is copied, so the result shares no storage with this matrix.
            Matrix ret = new Matrix(_rowCount, _columnCount);
            for (int r = 0; r < _rowCount; ++r)
                for (int c = 0; c < _columnCount; c++)
                    ret[r, c] = this[r, c];
            return ret;
        }

        public Matrix Transpose()
        {
            Matrix retVal = new Matrix(_columnCount, _rowCount);
            for (int r = 0; r < _rowCount; r++)
                for (int c = 0; c < _columnCount; c++)
                    retVal[c, r] = this[r, c];
            return retVal;
        }

        #region Matrix addition

        public static Matrix Add(Matrix leftMatrix, Matrix rightMatrix)
        {
            // Both operands must have the same shape. The loops follow the left operand and read
            // the right one at the same positions.
            Matrix resultMatrix = new Matrix(leftMatrix.RowCount, rightMatrix.ColumnCount);

            for (int r = 0; r < leftMatrix.RowCount; r++)
                for (int c = 0; c < leftMatrix.ColumnCount; c++)
                    resultMatrix[r, c] = leftMatrix[r, c] + rightMatrix[r, c];

            return resultMatrix;
        }

        public static Matrix operator +(Matrix leftMatrix, Matrix rightMatrix)
        {
            return Add(leftMatrix, rightMatrix);
        }

        #endregion

        #region Matrix subtraction

        public static Matrix Subtract(Matrix leftMatrix, Matrix rightMatrix)
        {
            // Both operands must have the same shape, as in Add.
            Matrix ret = new Matrix(leftMatrix.RowCount, rightMatrix.ColumnCount);

            for (int r = 0; r < leftMatrix.RowCount; r++)
                for (int c = 0; c < leftMatrix.ColumnCount; c++)
                    ret[r, c] = leftMatrix[r, c] - rightMatrix[r, c];

            return ret;
        }

        public static Matrix operator -(Matrix leftMatrix, Matrix rightMatrix)
        {
            return Subtract(leftMatrix, rightMatrix);
        }

        #endregion

        #region Matrix multiplication

        public static Matrix Multiply(Matrix leftMatrix, Matrix rightMatrix)
        {
            // The left column count must equal the right row count. The result is left rows by
            // right columns.
            Matrix retVal = new Matrix(leftMatrix.RowCount, rightMatrix.ColumnCount);

            for (int resultColumn = 0; resultColumn < retVal.ColumnCount; ++resultColumn)
            {
                for (int resultRow = 0; resultRow < leftMatrix.RowCount; ++resultRow)
                {
                    double sum = 0.0;
                    for (int i = 0; i < rightMatrix.RowCount; ++i)
                    {
                        sum += leftMatrix[resultRow,i] * rightMatrix[i,resultColumn];
                    }
                    retVal[resultRow, resultColumn] = sum;
                }
            }

            return retVal;
        }

        public static Matrix operator *(Matrix leftMatrix, Matrix rightMatrix)
        {
            return Multiply(leftMatrix, rightMatrix);
        }

        #endregion

        #region Matrix scalar multiplication

        public static Matrix Multiply(double left, Matrix rightMatrix)
        {
            Matrix retVal = new Matrix(rightMatrix.RowCount, rightMatrix.ColumnCount);

            for (int r = 0; r < retVal.RowCount; r++)
                for (int c = 0; c < rightMatrix.ColumnCount; c++)
                    retVal[r, c] = left * rightMatrix[r, c];

            return retVal;

        }

        public static Matrix operator *(double left, Matrix rightMatrix)
        {
            return Multiply(left, rightMatrix);
        }

        public static Matrix Multiply(Matrix leftMatrix, double right)
        {
            return Multiply(right, leftMatrix);
        }

        public static Matrix operator *(Matrix leftMatrix, double right)
        {
            return Multiply(right, leftMatrix);
        }

        #endregion

        #region Matrix scalar division

        public static Matrix Divide(Matrix leftMatrix, double right)
        {
            Matrix retVal = new Matrix(leftMatrix.RowCount, leftMatrix.ColumnCount);

            for (int r = 0; r < leftMatrix.RowCount; r++)
                for (int c = 0; c < leftMatrix.ColumnCount; c++)
                    retVal[r, c] = leftMatrix[r, c] / right;

            return retVal;

        }

        public static Matrix operator /(Matrix leftMatrix, double right)
        {
            return Divide(leftMatrix, right);
        }

        #endregion

        #region Array conversion

        public static Matrix FromArray(double[] left)
        {
            int n = left.Length;
            Matrix m = new Matrix(n, 1);
            for (int i = 0; i < n; i++)
            {
                m[i, 0] = left[i];
            }
            return m;
        }

        /// <summary>
        /// A double[] converts to an n-by-1 column vector.
        /// </summary>
        public static implicit operator Matrix(double[] left)
        {
            return FromArray(left);
        }

        public static double[] ToArray(Matrix leftMatrix)
        {
            // A matrix with more than one column yields only its first row. Otherwise its first
            // column is returned. A 1-by-3 row and a 3-by-1 column both give three values.
            double[] values = null;
            if (leftMatrix.ColumnCount > 1)
            {
                int n = leftMatrix.ColumnCount;
                values = new double[n];
                for (int i = 0; i < n; i++)
                {
                    values[i] = leftMatrix[0, i];
                }
            }
            else
            {
                int n = leftMatrix.RowCount;
                values = new double[n];
                for (int i = 0; i < n; i++)
                {
                    values[i] = leftMatrix[i, 0];
                }
            }

            return values;
        }

        public static implicit operator double[](Matrix leftMatrix)
        {
            return ToArray(leftMatrix);
        }

        #endregion

        #region Double Array conversion

        public static Matrix FromDoubleArray(double[,] left)
        {
            // Dimension 0 of the array is the row count.
            int rows = left.GetLength(0);
            int colons = left.GetLength(1);
            Matrix m = new Matrix(rows, colons);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < colons; j++)
                    m[i, j] = left[i, j];
            return m;
        }

        public static implicit operator Matrix(double[,] left)
        {
            return FromDoubleArray(left);
        }

        public static double[,] ToDoubleArray(Matrix leftMatrix)
        {
            double[,] m = new double[leftMatrix.RowCount, leftMatrix.ColumnCount];
            for (int i = 0; i < leftMatrix.RowCount; i++)
                for (int j = 0; j < leftMatrix.ColumnCount; j++)
                    m[i, j] = leftMatrix[i, j];
            return m;
        }

        public static implicit operator double[,](Matrix leftMatrix)
        {
            return ToDoubleArray(leftMatrix);
        }

        #endregion

        #region Matrix linear least squares/standard regression

        public static double[] Regress(double[,] z, double[] y)
        {
            // Least squares through the normal equations (Zᵀ·Z)·b = Zᵀ·y. Each row of z is one
            // observation and each column one feature, and y needs one entry per row. To fit y = a
            // + b·t, pass rows [1, t]. Linearly dependent columns make Zᵀ·Z singular.
            Matrix m_a = (Matrix)z; // 2d matrix

            Matrix m_a_T = m_a.Transpose();
            Matrix m_a_T_m_a = m_a_T * m_a; // square matrix with dimensions equal to # of features.
            // The cast turns y into an n-by-1 column vector.
            Matrix m_a_T_m_y = m_a_T * (Matrix)y;

            // The n-by-1 solution comes back as an array through ToArray's single-column branch.
            return (double[])m_a_T_m_a.SolveFor(m_a_T_m_y);
        }

        #endregion

        /// <summary>
        /// Solve for X is AX = B
        /// </summary>
        /// <param name="rightMatrix">Matrix B for AX = B</param>
        /// <returns>X for AX = B.</returns>
        public Matrix SolveFor(Matrix rightMatrix)
        {          
            // The matrix must be square and rightMatrix must have the same number of rows. Each
            // column of rightMatrix is solved separately and fills the same column of the result.
            Matrix matResult = new Matrix(_columnCount, rightMatrix.ColumnCount);
            LUDecompositionResults luDecom = LUDecompose();
            int[] pvtArray = luDecom.PivotArray;
            // Uf receives the L factor, which carries the pivots on its diagonal. L receives the U
            // factor, whose diagonal is all ones. For this reason forward substitution divides by
            // Uf[i, i] and back substitution needs no division.
            Matrix Uf = luDecom.L;
            Matrix L = luDecom.U;
            for (int k = 0; k < rightMatrix.ColumnCount; k++)
            {
                double sum = 0;
                Matrix matY = new Matrix(_rowCount, 1);
                // B is read through the pivot array, so it gets the same row permutation the
                // decomposition chose.
                matY[0, 0] = rightMatrix[pvtArray[0], k] / Uf[0, 0];
                for (int i = 1; i < _rowCount; i++)
                {
                    sum = 0;
                    for (int j = 0; j < i; j++)
                    {
                        sum += Uf[i, j] * matY[j, 0];
                    }

                    matY[i, 0] = (rightMatrix[pvtArray[i], k] - sum) / Uf[i, i];
                }
                // Because U has a unit diagonal, the last unknown equals the last
                // forward-substitution value.
                matResult[_rowCount - 1, k] = matY[_rowCount - 1, 0];
                for (int i = _rowCount - 2; i >= 0; i--)
                {
                    sum = 0;

                    for (int j = i + 1; j < _rowCount; j++)
                    {
                        sum += L[i, j] * matResult[j, k];
                    }
                    matResult[i, k] = matY[i, 0] - sum;
                }
            }
            return matResult;
        }

        #region LU decomposition

        /// <summary>
        /// Performs a LU decomposition on this matrix.
        /// </summary>
        /// <returns>A LUDecompositionResults object that shows the L-Matrix, U-Matrix and permutation matrix.</returns>
        private LUDecompositionResults LUDecompose()
        {
            // Crout-style factorization with scaled partial pivoting. L keeps the pivots on its
            // diagonal and U has a unit diagonal. Rows of both are returned in pivot order, so L·U
            // equals this matrix's rows taken in PivotArray order. Example: [[2, 4], [1, 3]] gives
            // L = [[2, 0], [1, 1]], U = [[1, 2], [0, 1]] and PivotArray [0, 1]. The final copy
            // reads only the first _rowCount columns, so the matrix is taken to be square.
            LUDecompositionResults results = new LUDecompositionResults();
            try
            {
                // Rows are never moved inside uMatrix or tempLMatrix. permutationArray[i] names
                // the stored row that currently plays row i.
                int[] permutationArray = new int[_rowCount];
                Matrix lMatrix = new Matrix(_rowCount, _columnCount);
                Matrix tempLMatrix = new Matrix(_rowCount, _columnCount);
                Matrix uMatrix = Clone();
                Matrix tempUMatrix = new Matrix(_rowCount, _columnCount);
                for (int i = 0; i < _rowCount; i++)
                {
                    permutationArray[i] = i;
                }

                for (int j = 0; j < _rowCount; j++)
                {
                    double maxValue = Double.NegativeInfinity;
                    int k = -1;
                    int z = -1;
                    // Each candidate row is scored by the absolute value of its column-j entry
                    // divided by the sum of absolute values from column j onward. A row with large
                    // entries elsewhere therefore does not win on size alone. For [[2, 4], [1, 3]]
                    // at j = 0, row 0 scores 2/6 and row 1 scores 1/4.
                    for (int i = j; i < _rowCount; i++)
                    {
                        double sum = 0.0;
                        for (int v = j; v < _columnCount; v++)
                        {
                            sum += Math.Abs(uMatrix[permutationArray[i], v]);
                        }

                        // Any remaining row that is exactly zero from column j onward throws,
                        // whether or not it would have become the pivot. Rows left merely near
                        // zero by rounding do not trigger this.
                        if (sum == 0.0)
                            throw new SingularMatrixException();


                        double termPivotValue = Math.Abs(uMatrix[permutationArray[i], j]) / sum;
                        lock (this)
                        {
                            if (termPivotValue > maxValue)
                            {
                                maxValue = Math.Abs(uMatrix[permutationArray[i], j] / sum);
                                k = permutationArray[i];
                                z = i;
                            }
                        }

                    }
                    // k is a stored row index and z is its position in permutationArray. Swapping
                    // positions j and z moves the chosen row into place j.
                    if (k != permutationArray[j]) // pivoting
                    {
                        int temp = permutationArray[j];
                        permutationArray[j] = k;
                        permutationArray[z] = temp;
                    }

                    // doing permutation effect on matrix l and u
                    double pivotValue = uMatrix[permutationArray[j], j];
                    // The pivot row is scaled so its pivot becomes 1, and the pivot itself goes
                    // into L.
                    for (int v = 0; v < _columnCount; v++)
                    {
                        if (v < j)
                        {
                            uMatrix[permutationArray[j], v] = 0;
                            continue;
                        }
                        else if (v == j)
                        {
                            tempLMatrix[permutationArray[j], v] = pivotValue;
                            uMatrix[permutationArray[j], v] = 1;
                        }
                        else
                        {
                            uMatrix[permutationArray[j], v] /= pivotValue;
                            tempLMatrix[permutationArray[j], v] = 0;
                        }
                    }
                    // This eliminates column j from every later row. The multiplier used is kept
                    // in column j of L.
                    for (int i = j + 1; i < _rowCount; i++)
                    {
                        pivotValue = uMatrix[permutationArray[i], j];
                        for (int v = 0; v < _columnCount; v++)
                        {
                            if (v < j)
                            {
                                uMatrix[permutationArray[i], v] = 0;
                                continue;
                            }
                            else if (v == j)
                            {
                                tempLMatrix[permutationArray[i], v] = pivotValue;
                                uMatrix[permutationArray[i], v] = 0;
                            }
                            else
                            {
                                uMatrix[permutationArray[i], v] = uMatrix[permutationArray[i], v] - pivotValue *
                                                     uMatrix[permutationArray[j], v];
                            }
                        }
                    }
                }
                // Rows are copied into pivot order so the returned factors line up with
                // PivotArray.
                for (int i = 0; i < _rowCount; i++)
                {
                    for (int j = 0; j < _rowCount; j++)
                    {
                        tempUMatrix[i, j] = uMatrix[permutationArray[i], j];
                        lMatrix[i, j] = tempLMatrix[permutationArray[i], j];
                    }
                }

                // copying the permutation effects of L and U to original matrix
                results.U = tempUMatrix;
                results.L = lMatrix;
                results.PivotArray = permutationArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return results;
        }

        #endregion

        public Matrix Invert()
        {
            // Column k of the result solves A·x = e_k, so the inverse is built column by column. A
            // singular matrix can throw SingularMatrixException from the decomposition.
            Matrix inverse = SolveFor(Identity(_rowCount));
            Matrix check = this * inverse;
            return SolveFor(Identity(_rowCount));

        }

        #region Overrides

        public override string ToString()
        {
            // Entries are separated by tabs and each row ends with "\n". Numbers are formatted
            // with the current culture.
            string ret = "";
            for (int r = 0; r < _rowCount; r++)
            {
                for (int c = 0; c < _columnCount; c++)
                    ret += this[r, c].ToString() + "\t";

                ret += "\n";
            }

            return ret;
        }

        #endregion

        #region Taken from the M# spec

        #region Condition function delegate

        public delegate bool Condition(double val);

        #endregion

        /// <summary>
        /// The all function is a function that determines if all of the entries in a vector -or- 
        /// all of the entries in all of the columns of a matrix hold true for a lambda expression
        /// </summary>
        /// <param name="condition">lambda expression condition</param>
        /// <returns>true if all values are true for the lambda expression, false otherwise</returns>
        public bool All(Condition condition)
        {
            return All(this, condition);
        }

        /// <summary>
        /// The all function is a function that determines if all of the entries in a vector -or- 
        /// all of the entries in all of the columns of a matrix hold true for a lambda expression
        /// </summary>
        /// <param name="m">A vector or a matrix with multiple columns</param>
        /// <param name="condition">lambda expression condition</param>
        /// <returns>true if all values are true for the lambda expression, false otherwise</returns>
        public static bool All(Matrix m, Condition condition)
        {
            // An empty matrix returns true.
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                    if (condition(m[r, c]) == false)
                        return false;

            return true;
        }

        /// <summary>
        /// This function returns a boolean matrix of "ones" and "zeros" for each given element
        /// in the source matrix. A true value results in a one for the particular element and
        /// a false value results in a zero.
        /// </summary>
        /// <param name="condition">lambda expression condition</param>
        /// <returns>matrix with 1's and 0's from the condition</returns>
        public Matrix BoolMatrix(Condition condition)
        {
            return Matrix.BoolMatrix(this, condition);
        }

        /// <summary>
        /// This function returns a boolean matrix of "ones" and "zeros" for each given element
        /// in the source matrix. A true value results in a one for the particular element and
        /// a false value results in a zero.
        /// </summary>
        /// <param name="m">source matrix</param>
        /// <param name="condition">lambda expression condition</param>
        /// <returns>matrix with 1's and 0's from the condition</returns>
        public static Matrix BoolMatrix(Matrix m, Condition condition)
        {
            Matrix retVal = new Matrix(m.RowCount, m.ColumnCount);
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                    retVal[r, c] = condition(m[r, c]) ? 1 : 0;

            return retVal;
        }

        /// <summary>
        /// This function finds the indices of the non-zero entries of a vector, or,
        /// for a matrix, the indices of the matrix grouped by maxtrix index
        /// </summary>
        /// <param name="condition">condition lambda expression</param>
        /// <returns>vector of positions that apply to the condition</returns>
        public Matrix Find(Condition condition)
        {
            return Find(this, condition);
        }

        /// <summary>
        /// This function finds the indices of the non-zero entries of a vector, or,
        /// for a matrix, the indices of the matrix grouped by maxtrix index
        /// </summary>
        /// <param name="m">matrix to search in</param>
        /// <param name="condition">condition lambda expression</param>
        /// <returns>vector of positions that apply to the condition</returns>
        public static Matrix Find(Matrix m, Condition condition)
        {
            // Positions are row-major linear indices, r·ColumnCount + c. In a 2-by-3 matrix, entry
            // [1, 0] has index 3.
            int num = 0;
            List<double> results = new List<double>();
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                {
                    if (condition(m[r, c]))
                        results.Add(num);
                    ++num;
                }

            // The double[] converts implicitly to a column vector. When nothing matches, the
            // result is a 0-by-1 matrix.
            return results.ToArray(); // cast to matrix
        }

        /// <summary>
        /// The max function is a function that finds the maximum valued element in a vector -or-
        /// a vector of the maximum values of the columns in a matrix.
        /// </summary>
        /// <param name="index">out: output index of the vectorized matrix</param>
        /// <returns>maximum value</returns>
        public double Max(out int index)
        {
            return Max(this, out index);
        }


        /// <summary>
        /// The max function is a function that finds the maximum valued element in a vector -or-
        /// a vector of the maximum values of the columns in a matrix.
        /// </summary>
        /// <param name="m">matrix to search in</param>
        /// <param name="index">out: output index of the vectorized matrix</param>
        /// <returns>maximum value</returns>
        public static double Max(Matrix m, out int index)
        {
            // One value is returned for the whole matrix, with its row-major index. The strict
            // comparison keeps the first of equal maxima. An empty matrix returns NegativeInfinity
            // with index −1.
            double max = double.NegativeInfinity;
            index = -1;

            int num = 0;
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                {
                    if (m[r, c] > max)
                    {
                        max = m[r, c];
                        index = num;
                    }
                    ++num;
                }
            return max;
        }

        /// <summary>
        /// This function finds the min of a vector, or, for a matrix
        /// the min of each column.
        /// </summary>
        /// <param name="index">out: output index of the vectorized matrix</param>
        /// <returns>minimum value</returns>
        public double Min(out int index)
        {
            return Min(this, out index);
        }

        /// <summary>
        /// This function finds the min of a vector - or - for a matrix
        /// the min of each column.
        /// </summary>
        /// <param name="m">matrix to be searched in</param>
        /// <param name="index">out: output index of the vectorized matrix</param>
        /// <returns>minimum value</returns>
        public static double Min(Matrix m, out int index)
        {
            // One value is returned for the whole matrix, with its row-major index. The strict
            // comparison keeps the first of equal minima. An empty matrix returns PositiveInfinity
            // with index −1.
            double min = double.PositiveInfinity;
            index = -1;

            int num = 0;
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                {
                    if (m[r, c] < min)
                    {
                        min = m[r, c];
                        index = num;
                    }
                    ++num;
                }
            return min;
        }

        /// <summary>
        /// The zeros function returns a matrix of all zeros.
        /// </summary>
        /// <param name="rows">The amount of rows</param>
        /// <param name="cols">The amount of columns</param>
        /// <returns>rows-by-cols matrix with all zeros</returns>
        public static Matrix Zeros(int rows, int cols)
        {
            Matrix result = new Matrix(rows, cols);
            return result;
        }

        /// <summary>
        /// The ones function returns a matrix of all ones.
        /// </summary>
        /// <param name="rows">The amount of rows</param>
        /// <param name="cols">The amount of columns</param>
        /// <returns>rows-by-cols matrix with all ones</returns>
        public static Matrix Ones(int rows, int cols)
        {
            Matrix result = new Matrix(rows, cols);
            for (int r = 0; r < result.RowCount; ++r)
                for (int c = 0; c < result.ColumnCount; ++c)
                    result[r, c] = 1;

            return result;
        }

        /// <summary>
        /// The colon function returns a vector of numbers from one integer to another integer
        /// </summary>
        /// <param name="lower">lowwe bound</param>
        /// <param name="upper">upper bound</param>
        /// <returns>returns a vector (1-by-n) of numbers between the lower and upper bound [lower, upper]</returns>
        public static Matrix Colon(int lower, int upper)
        {
            // Both bounds are included: Colon(2, 5) gives [2, 3, 4, 5]. When upper equals lower −
            // 1 the result is 1 by 0. Anything lower makes a negative size, which the array
            // allocation rejects with OverflowException.
            int count = upper - lower + 1;
            Matrix retVal = new Matrix(1, count);
            for (int i = 0; i < count; ++i)
                retVal[0, i] = lower + i;
            return retVal;
        }

        /// <summary>
        /// The eye function returns a matrix of all zeros except for ones along the diagonal.
        /// </summary>
        /// <param name="rows">The amount of rows</param>
        /// <param name="cols">The amount of columns</param>
        /// <returns>matrix of all zeros except for ones along the diagonal</returns>
        public static Matrix Eye(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);
            for (int r = 0; r < m.RowCount; ++r)
                for (int c = 0; c < m.ColumnCount; ++c)
                    m[r, c] = r == c ? 1 : 0;

            return m;
        }

        /// <summary>
        /// the isempty function determines if the amount of rows or columns is 0
        /// </summary>
        /// <returns>a boolean of the condition. true if rows or columns are 0, false otherwise</returns>
        public bool IsEmpty()
        {
            return Matrix.IsEmpty(this);
        }

        /// <summary>
        /// the isempty function determines if the amount of rows or columns is 0
        /// </summary>
        /// <param name="m">matrix to get isempty value an</param>
        /// <returns>a boolean of the condition. true if rows or columns are 0, false otherwise</returns>
        public static bool IsEmpty(Matrix m)
        {
            return m.ColumnCount == 0 || m.RowCount == 0;
        }

        /// <summary>
        /// Resizes the matrix to the given row and column dimensions
        /// </summary>
        /// <param name="rows">rows</param>
        /// <param name="cols">columns</param>
        /// <returns>resulting matrix</returns>
        public Matrix Resize(int rows, int cols)
        {
            return Resize(this, rows, cols);
        }

        /// <summary>
        /// Resizes the matrix to the given row and column dimensions, values default to 0
        /// </summary>
        /// <param name="m">matrix</param>
        /// <param name="rows">rows</param>
        /// <param name="cols">columns</param>
        /// <returns>resulting matrix</returns>
        public static Matrix Resize(Matrix m, int rows, int cols)
        {
            // A new matrix is returned and the original is left unchanged. The overlapping part is
            // copied and the rest stays zero, so shrinking drops rows and columns past the new
            // size.
            Matrix result = new Matrix(rows, cols);
            for (int r = 0; r < Math.Min(rows, m.RowCount); ++r)
                for (int c = 0; c < Math.Min(cols, m.ColumnCount); ++c)
                    result[r, c] = m[r, c];
            return result;
        }

        /// <summary>
        /// Element-wise division of the form a[i,j]/b[i,j] for each i and j.
        /// </summary>
        /// <param name="numerator">a in the mathematical form of a/b</param>
        /// <param name="denominator">b in the mathematical form of a/b</param>
        /// <returns>returns the division of matrices in the form of numerator[i,j] / denominator[i,j]</returns>
        public static Matrix ElementWiseDivide(Matrix numerator, Matrix denominator)
        {
            // The result's shape comes from the numerator, and the denominator must be at least as
            // large. A zero denominator gives Infinity or NaN, not an exception.
            Matrix retVal = new Matrix(numerator.RowCount, numerator.ColumnCount);
            for (int r = 0; r < numerator.RowCount; ++r)
                for (int c = 0; c < numerator.ColumnCount; ++c)
                    retVal[r, c] = numerator[r, c] / denominator[r, c];

            return retVal;
        }

        /// <summary>
        /// Compute the norm of the matrix as the largest absolute sum over the rows of a matrix.
        /// </summary>
        /// <returns>max(sum(abs(x),2)) for each row of the matrix.</returns>
        public double OneNorm()
        {
            return Matrix.OneNorm(this);
        }

        /// <summary>
        /// Compute the norm of the matrix as the largest absolute sum over the rows of a matrix.
        /// </summary>
        /// <param name="m">any generic matrix</param>
        /// <returns>max(sum(abs(x),2)) for each row of the matrix.</returns>
        public static double OneNorm(Matrix m)
        {
            // Example: [[1, −2], [−3, 4]] has absolute row sums 3 and 7, so the result is 7. A
            // matrix with no rows returns NegativeInfinity.
            double result = double.NegativeInfinity;

            for (int r = 0; r < m.RowCount; ++r)
            {
                double rowSum = 0.0;
                for (int c = 0; c < m.ColumnCount; ++c)
                    rowSum += Math.Abs(m[r, c]);

                result = Math.Max(result, rowSum);
            }

            return result;
        }

        /// <summary>
        /// Compute the euclidian norm (length) of the given vector. If the matrix is not
        /// a (1,N) or (N,1) vector, this function returns NaN.
        /// </summary>
        /// <returns>Euclidian norm (length) of the vector.</returns>
        public double EuclidianVectorNorm()
        {
            return Matrix.EuclidianVectorNorm(this);
        }

        /// <summary>
        /// Compute the euclidian norm (length) of the given vector. If the matrix is not
        /// a (1,N) or (N,1) vector, this function returns NaN.
        /// </summary>
        /// <param name="m">matrix to perform the Euclidian vector norm computation on</param>
        /// <returns>Euclidian norm (length) of the vector.</returns>
        public static double EuclidianVectorNorm(Matrix m)
        {
            if (m == null) return Double.NaN;

            if (m._columnCount > 1 && m._rowCount > 1)
            {
                return Double.NaN; // we can only take the euclidian norm of a (1,N) or (N,1) vector
            }

            // A row vector is transposed into a column so the loop below can read column 0.
            // Example: [3, 4] gives 5.
            if (m._columnCount > m._rowCount)
            {
                m = m.Transpose();
            }

            double length = 0.0;
            for (int i = 0; i < m._rowCount; ++i)
            {
                length += m[i, 0] * m[i, 0];
            }

            length = Math.Sqrt(length);

            return length;
        }

        /// <summary>
        /// The 1-cond of the given matrix.
        /// </summary>
        public double OneCond()
        {
            return Matrix.OneCond(this);
        }

        /// <summary>
        /// The 1-condition number of the matrix.
        /// </summary>
        /// <param name="m">matrix</param>
        public static double OneCond(Matrix m)
        {
            // This inverts the matrix, so a singular matrix can throw SingularMatrixException. The
            // identity gives 1.
            return OneNorm(m) * OneNorm(m.Invert());
        }

        /// <summary>
        /// This function copies a 1-d matrix into the column of a 2-d matrix
        /// </summary>
        /// <param name="v">The vector to be copied aka the source vector</param>
        /// <param name="column">The column of the destination matrix</param>
        /// <returns>The destination matrix</returns>
        public Matrix CopyVectorToColumn(Matrix v, int column)
        {
            return CopyVectorToColumn(this, v, column);
        }

        /// <summary>
        /// This function copies a 1-d matrix into the column of a 2-d matrix
        /// </summary>
        /// <param name="m">The matrix to be copied into</param>
        /// <param name="v">The vector to be copied aka the source vector</param>
        /// <param name="column">The column of the matrix to be copied into</param>
        /// <returns>The destination matrix</returns>
        public static Matrix CopyVectorToColumn(Matrix m, Matrix v, int column)
        {
            // m is cloned and left unchanged. v is read as a column vector and must not have more
            // rows than m.
            Matrix ret = m.Clone();
            for (int r = 0; r < v.RowCount; ++r)
                ret[r, column] = v[r, 0];
            return ret;
        }

        /// <summary>
        /// This function returns a single column vector from a matrix
        /// </summary>
        /// <param name="column">The column of the matrix to be copied from</param>
        /// <returns>The column vector</returns>
        public Matrix GetColumnVector(int column)
        {
            return GetColumnVector(this, column);
        }

        /// <summary>
        /// This function returns a single column vector from a matrix
        /// </summary>
        /// <param name="m">The matrix to be copied from</param>
        /// <param name="column">The column of the matrix to be copied from</param>
        /// <returns>The column vector</returns>
        public static Matrix GetColumnVector(Matrix m, int column)
        {
            Matrix ret = new Matrix(m.RowCount, 1);
            for (int r = 0; r < m.RowCount; ++r)
                ret[r, 0] = m[r, column];
            return ret;
        }

        /// <summary>
        /// This function copies matrix(source) elements into matrix(dest) elements starting from the given offset
        /// </summary>
        /// <param name="dest">The matrix to be copied into</param>
        /// <param name="source">The matrix to be copied from</param>
        /// <param name="rowoffs">The row offset</param>
        /// <param name="columnoffs">The column offset</param>
        public static void CopyFill(Matrix dest, Matrix source, int rowoffs, int columnoffs)
        {

            // The destination's size drives the loop. With a 2-by-2 dest and offsets (1, 1),
            // source rows 1 to 2 and columns 1 to 2 are read. The source must therefore reach row
            // rowoffs + dest.RowCount − 1 and column columnoffs + dest.ColumnCount − 1.
            for (int r = 0; r < dest.RowCount; ++r)
                for (int c = 0; c < dest.ColumnCount; ++c)
                    dest[r, c] = source[r + rowoffs, c + columnoffs];
        }

        /// <summary>
        /// This function effectively reverses the "CopyFill"'s direction
        /// </summary>
        /// <param name="dest">The matrix to be copied into</param>
        /// <param name="source">The matrix to be copied from</param>
        /// <param name="rowoffs">The row offset</param>
        /// <param name="columnoffs">The column offset</param>
        public static void CopyTo(Matrix dest, Matrix source, int rowoffs, int columnoffs)
        {
            // dest is changed in place. It must hold the source's size plus the offsets.
            for (int r = 0; r < source.RowCount; ++r)
                for (int c = 0; c < source.ColumnCount; ++c)
                    dest[r + rowoffs, c + columnoffs] = source[r, c];
        }

        public QRDecomposition QRDecomposition()
        {
            return new QRDecomposition(this);
        }

        /// <summary>
        /// Determines if the elements are within the tolerance
        /// </summary>
        /// <param name="a">matrix 1</param>
        /// <param name="b">matrix 2</param>
        /// <param name="tol">tolerance</param>
        /// <returns>true if the matrices are the same, false otherwise</returns>
        public static bool MatrixEquals(Matrix a, Matrix b, double tol)
        {
            // Matrices of different shapes never compare equal.
            if (a.RowCount != b.RowCount || a.ColumnCount != b.ColumnCount)
                return false;

            for (int r = 0; r < a.RowCount; ++r)
                for (int c = 0; c < a.ColumnCount; ++c)
                    if (Math.Abs(a[r,c] - b[r,c]) > tol)
                        return false;

            return true;
        }

        /// <summary>
        /// Determines if the elements are within the default tolerance
        /// </summary>
        /// <param name="a">matrix 1</param>
        /// <param name="b">matrix 2</param>
        /// <returns>true if the matrices are the same, false otherwise</returns>
        public static bool MatrixEquals(Matrix a, Matrix b)
        {
            // The tolerance is absolute per entry and does not scale with the size of the values.
            return MatrixEquals(a, b, tol: 1e-9);
        }

        public static double STDerror(double[,] Z, double[] x_est, double[] y_measured)
        {
            // Z has one row per measurement and one column per estimated value. x_est needs as
            // many entries as Z has columns, and y_measured as many as Z has rows.
            Matrix zMatrix = (Matrix)Z;
            Matrix xMatrix = (Matrix)x_est;
            Matrix yMatrix = (Matrix)y_measured;
            // find the STDerror
            return standardDeviation(zMatrix * xMatrix - yMatrix);
        }

        /// <summary>
        /// Compute the standard deviation of a residual vector, given by the formula:
        /// sqrt[1/(N-1) * sum{ x_n^2 }] for x in v.
        /// </summary>
        /// <returns>standard deviation of the provided vector v.</returns>
        private static double standardDeviation(Matrix v)
        {
            // dimension is the residual count N. Example: residuals [1, −1, 1, −1] have length 2,
            // giving 2/√3 ≈ 1.155. With a single residual the divisor is zero, which gives
            // Infinity, or NaN when that residual is 0.
            int dimension = Math.Max(v._columnCount, v._rowCount);
            double length = v.EuclidianVectorNorm();
            double std = length / Math.Sqrt(dimension - 1);
            return std;
        }

        public static double vectorScalarProduct(Matrix v1, Matrix v2)
        {
            if (!v1.isOnedimensional() || !v2.isOnedimensional())
                throw new Exception("Both vectors must be one-dimensional for vector scalar product.");
            

            if (v1.VectorDimension != v2.VectorDimension)
                throw new Exception("Vectors must have equal lengths for vector scalar product.");

            // A row times a column gives a 1-by-1 matrix holding the dot product: [1, 2, 3]·[4, 5,
            // 6] = 32.
            v1 = v1.makeRowVector();
            v2 = v2.makeColumnVector();

            var m_result = v1 * v2;
            return m_result[0, 0];
        }


        public static Matrix vectorCrossProduct(Matrix v1, Matrix v2)
        {
            if (!v1.isOnedimensional() || !v2.isOnedimensional())
                throw new Exception("Both vectors must be one-dimensional for vector scalar product.");

            if (v1.VectorDimension != v2.VectorDimension)
                throw new Exception("Vectors must have equal lengths for vector scalar product.");

            v1 = v1.makeRowVector();
            v2 = v2.makeRowVector();

            // Only the first three components are read, so both vectors need at least three. The
            // result is a 1-by-3 row: (1, 0, 0) × (0, 1, 0) = (0, 0, 1).
            double a1 = v1[0, 0];
            double a2 = v1[0, 1];
            double a3 = v1[0, 2];

            double b1 = v2[0, 0];
            double b2 = v2[0, 1];
            double b3 = v2[0, 2];

            Matrix result = new Matrix(1, 3);
            result[0,0] = a2 * b3 - a3 * b2;
            result[0,1] = a3 * b1 - a1 * b3;
            result[0,2] = a1 * b2 - a2 * b1;

            return result;
        }

        public bool isOnedimensional()
        {
            // A 1-by-1 matrix also counts as one-dimensional.
            return RowCount == 1 || ColumnCount == 1;
        }

        public Matrix makeRowVector()
        {
            // A matrix that is already a row comes back as the same instance, not a copy, so
            // writes to the result change the caller's matrix. A column is returned as a new
            // transposed matrix.
            var m_v = this;
            if (!isOnedimensional())
                throw new Exception("The matrix must be one-dimensional.");

            if (RowCount > ColumnCount)
                m_v = Transpose();

            return m_v;
        }

        public Matrix makeColumnVector()
        {
            // A matrix that is already a column comes back as the same instance, not a copy. A row
            // is returned as a new transposed matrix.
            var m_v = this;
            if (!isOnedimensional())
                throw new Exception("The matrix must be one-dimensional.");

            if (RowCount < ColumnCount)
                m_v = Transpose();

            return m_v;
        }


        public int VectorDimension
        {
            get
            {
                // This throws for any matrix with more than one row and more than one column.
                if (!isOnedimensional())
                    throw new Exception("The matrix must be one-dimensional.");
                return Math.Max(RowCount, ColumnCount);
            }
        }
        #endregion
    }
}
