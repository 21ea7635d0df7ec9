// Replaces DotNetMatrix.GeneralMatrix (the C# port of the JAMA matrix library), which no package
// registry serves. This is a replacement (stand-in) written from the callers in 001_PelroNex/src:
// only the members they call, with the arithmetic done by MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix
{
    /// <summary>A dense real matrix of doubles.</summary>
    public class GeneralMatrix
    {
        readonly Matrix<double> m;

        GeneralMatrix(Matrix<double> m) { this.m = m; }

        /// <summary>A rows x cols matrix of zeros.</summary>
        public GeneralMatrix(int rows, int cols) : this(Matrix<double>.Build.Dense(rows, cols)) { }

        /// <summary>A matrix from its rows, A[row][col]; all rows must have the same length.</summary>
        public GeneralMatrix(double[][] A) : this(Matrix<double>.Build.DenseOfRowArrays(A)) { }

        /// <summary>A matrix from its elements packed column by column, with the given row count.</summary>
        public GeneralMatrix(double[] vals, int rows) : this(FromColumnPacked(vals, rows)) { }

        static Matrix<double> FromColumnPacked(double[] vals, int rows)
        {
            if (rows <= 0 || vals.Length % rows != 0)
                throw new ArgumentException("Array length must be a multiple of the row count.");
            return Matrix<double>.Build.DenseOfColumnMajor(rows, vals.Length / rows, vals);
        }

        /// <summary>A matrix from a copy of its rows.</summary>
        public static GeneralMatrix Create(double[][] A) => new GeneralMatrix(A);

        /// <summary>A copy of the elements, indexed [row][col].</summary>
        public double[][] Array => m.ToRowArrays();

        /// <summary>The elements packed column by column.</summary>
        public double[] ColumnPackedCopy => m.ToColumnMajorArray();

        /// <summary>The elements packed row by row.</summary>
        public double[] RowPackedCopy => m.ToRowMajorArray();

        public double GetElement(int i, int j) => m[i, j];
        public void SetElement(int i, int j, double s) => m[i, j] = s;

        public GeneralMatrix Transpose() => new GeneralMatrix(m.Transpose());

        /// <summary>Frobenius norm: the square root of the sum of the squared elements.</summary>
        public double NormF() => m.FrobeniusNorm();

        public GeneralMatrix Multiply(double s) => new GeneralMatrix(m * s);

        public GeneralMatrix Multiply(GeneralMatrix B) => new GeneralMatrix(m * B.m);

        /// <summary>
        /// The inverse of a square matrix; for a matrix with more rows than columns the least
        /// squares (pseudo) inverse, so that Inverse().Multiply(b) solves A x = b in the least
        /// squares sense.
        /// </summary>
        public GeneralMatrix Inverse() => new GeneralMatrix(m.RowCount == m.ColumnCount ? m.Inverse() : m.PseudoInverse());

        public double Determinant() => m.Determinant();

        public static GeneralMatrix operator +(GeneralMatrix A, GeneralMatrix B) => new GeneralMatrix(A.m + B.m);
        public static GeneralMatrix operator -(GeneralMatrix A, GeneralMatrix B) => new GeneralMatrix(A.m - B.m);
        public static GeneralMatrix operator *(GeneralMatrix A, GeneralMatrix B) => new GeneralMatrix(A.m * B.m);
    }
}
