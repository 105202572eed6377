/*
 * Static helpers for square int matrices: creating one filled with a default value, comparing
 * cells, printing to the console and copying. None of them keeps state.
 */
using System;

namespace zalnetec.awm.Optimizations
{
    public static class MatrixHelper
    {
        #region Methods

        public static int[,] Create(int dim, int defaultValue)
        {
            int[,] matrix = new int[dim, dim];
            
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    matrix.SetValue(defaultValue, i, j);
                }
            }

            return matrix;
        }

        /// <summary>
        /// Returns false at the first differing cell. Both axes use matrixA's row count, so only
        /// that square is compared, and matrixB must be at least that large. GetValue boxes each
        /// int, and the boxed Equals compares by value.
        /// </summary>
        public static bool Equals(int[,] matrixA, int[,] matrixB)
        {
            var dim = matrixA.GetLength(0);

            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    if (!matrixA.GetValue(i, j).Equals(matrixB.GetValue(i, j)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the other helpers this one reads both dimensions, so a rectangular matrix prints
        /// fully, one tab-separated row per line.
        /// </summary>
        public static void Print(int[,] matrix)
        {
            int x = matrix.GetLength(0);
            int y = matrix.GetLength(1);

            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    Console.Write(matrix.GetValue(i, j) + "\t");
                }

                Console.WriteLine();
            }
        }

        /// <summary>
        /// The result is sized from the row count on both axes, so only a square input is copied
        /// completely; the copy is independent of the original.
        /// </summary>
        public static int[,] Copy(int[,] original)
        {
            int[,] result = new int[original.GetLength(0), original.GetLength(0)];
            for (int i = 0; i < original.GetLength(0); i++)
            {
                for (int j = 0; j < original.GetLength(0); j++)
                {
                    result[i, j] = original[i, j];
                }
            }
            return result;
        }
        #endregion
    }
    
}
