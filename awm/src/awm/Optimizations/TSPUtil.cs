/*
 * Matrix steps for handling an asymmetric TSP through a symmetric one. They pin a fixed start and
 * end, double the matrix into a symmetric form, then map the doubled tour back and pick the
 * cheaper direction. FakeStartAndEndDistances changes its matrix in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Optimizations
{
    public class TSPUtil
    {
        #region Methods

        /// <summary>
        /// The end node's only finite outgoing edge becomes a free one back to start, so a closed
        /// tour must go end→start and reads as a path from start to end. Example with 4 nodes,
        /// start 0 and end 3: row 3 becomes [0, inf, inf, 0], and cell [0,3] becomes inf.
        /// </summary>
        public void FakeStartAndEndDistances(int[,] matrix, int startIndex, int endIndex, int infinity)
        {
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                matrix[endIndex, i] = infinity;
            }

            matrix[endIndex, endIndex] = 0;
            matrix[endIndex, startIndex] = 0;
            matrix[startIndex, endIndex] = infinity;
        }

        /* Kann Distanzmatrix des ATSPs verwenden, um Matrix für STSP zu bauen, die gelöst werden kann
         * Siehe Jonker, Volgenant:
         * Transforming Asymmetric into Symmetric Traveling Salesman Problems (1983)
         * Operations Research Letters, Vol. 2, No. 4 (1983-11), pp. 161-163*/
        public int[,] TransformATSPtoSTSP(int[,] matrix, int inf)
        {
            // For n nodes the result is 2n×2n and filled with inf, and node n+k is the copy of
            // node k. Cells [i, n+k] and [n+k, i] both get matrix[k, i], so the result is
            // symmetric. Example: [[0,5],[3,0]] gives row 0 = [0, inf, 0, 3].
            int[,] newCase = MatrixHelper.Create(matrix.GetLength(0) * 2, inf);
            var orgMatrixDim = matrix.GetLength(0);

            var newDim = newCase.GetLength(0);
            for (int i = 0; i < newDim; i++)
            {
                if (i < orgMatrixDim)
                {
                    for (int j = orgMatrixDim; j < newDim; j++)
                    {
                        newCase[i, j] = matrix[j - orgMatrixDim, i];
                    }
                }
                else
                {
                    for (int j = 0; j < orgMatrixDim; j++)
                    {
                        newCase[i, j] = matrix[i - orgMatrixDim, j];
                    }
                }

                newCase[i, i] = 0;
            }

            return newCase;
        }

        /*
         * Berechnet die Distanz einer 2-OPT Lösung und vergleicht diese mit der Distanz des Inversen           
         */
        public List<int> ConvertBackToATSP(int[,] atspMatrix, List<int> collectionPointIndices)
        {
            var atspDim = atspMatrix.GetLength(0);
            var list1 = new List<int>();
            var list2 = new List<int>();

            // Expects each index 0..2n−1 exactly once, so both lists get n entries. The loop sums
            // n−1 edges and leaves out the closing edge. Example with n = 3: [0,4,1,3,2,5] splits
            // into [0,1,2] and [1,0,2].
            list1.AddRange(from i in collectionPointIndices where i < atspDim select i);
            list2.AddRange(from i in collectionPointIndices where i >= atspDim select i);

            for (int i = 0; i < list2.Count; i++)
            {
                list2[i] -= atspDim;
            }

            int distList1 = 0;
            int distList2 = 0;
            for (int i = 0; i < atspDim - 1; i++)
            {
                distList1 += atspMatrix[list1[i], list1[i + 1]];
                distList2 += atspMatrix[list2[i], list2[i + 1]];
            }

            if (distList1 < distList2)
            {
                return list1;
            }
            else
            {
                return list2;
            }
        }

        public List<int> GetShorterOrdering(int[,] atspMatrix, List<int> collectionPointIndices)
        {
            var distList1 = 0;
            var distList2 = 0;
            List<int> list1 = new List<int>();
            List<int> list2 = new List<int>();

            // A reversed copy is returned only when the backward walk is strictly cheaper;
            // otherwise the caller's own list instance comes back. Empty and one-element lists
            // cost 0 in both directions.
            for (int i = 0; i < collectionPointIndices.Count - 1; i++)
            {
                distList1 += atspMatrix[collectionPointIndices[i], collectionPointIndices[i + 1]];
                distList2 += atspMatrix[collectionPointIndices[collectionPointIndices.Count - (i + 1)], collectionPointIndices[collectionPointIndices.Count - (i + 2)]];
            }

            if (distList2 < distList1)
           {
                
                return new List<int>(collectionPointIndices.Reverse<int>()); 
            }
            else
            {
                return collectionPointIndices;
            }

        }

        #endregion
    }
}
