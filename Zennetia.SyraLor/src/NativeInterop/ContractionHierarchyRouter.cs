/*
 * Reads cost data from a binary response stream and defines an immutable pair of routing strategy
 * and vehicle. ReadCostMatrix calls ReadCostArray once per row on the same stream, so the row
 * records must follow one another directly. Each record names its own target row, so rows can
 * arrive in any order.
 */
using System;
using System.IO;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.InternalAPI;

namespace NativeInterop
{
    class RoutingRequestOptions
    {
        public readonly Zennetia.SyraLor.Routing.RoutingStrategy Strategy;
        public readonly Zennetia.SyraLor.Routing.VehicleSpec Vehicle;

        public RoutingRequestOptions(Zennetia.SyraLor.Routing.RoutingStrategy strategy, Zennetia.SyraLor.Routing.VehicleSpec vehicle)
        {
            Strategy = strategy;
            Vehicle = vehicle;
        }
    }

    static class CostMatrixReader
    {
        /// <summary>
        /// Record layout: four flag characters giving the cost types, an Int32 element count, an
        /// Int32 row index, then that many costs. The reader is not disposed, because disposing a
        /// BinaryReader closes the stream that later rows are still read from.
        /// </summary>
        internal static Cost[] ReadCostArray(ResponseStream stream, out int rowIndex, IPenaltyTranscoder penaltyTranscoder)
        {
            BinaryReader reader = new BinaryReader(stream);
            var costTypes = CostType.FromFlags(reader.ReadChars(4));
            int count = reader.ReadInt32();
            rowIndex = reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException("Cost array has a negative element count.");
            var costs = new System.Collections.Generic.List<Cost>();
            for (int i = 0; i < count; i++)
                costs.Add(Cost.ReadBinary(reader, costTypes, penaltyTranscoder));
            return costs.ToArray();
        }

        internal static Cost[,] ReadCostMatrix(ResponseStream stream, int size, IPenaltyTranscoder penaltyTranscoder)
        {
            // Cells that no row fills keep their default value. A repeated row index overwrites
            // the earlier row's cells.
            Cost[,] matrix = new Cost[size, size];

            for (int i = 0; i < size; i++) {
                Int32 rowIndex;
                Cost[] row = ReadCostArray(stream, out rowIndex, penaltyTranscoder);
                if (rowIndex < 0 || rowIndex >= size)
                    throw new InvalidDataException("Cost matrix row index is out of range.");
                if (row.Length > size)
                    throw new InvalidDataException("Cost matrix row is longer than the matrix size.");
                // A shorter row fills only its leading cells. For example, with size 3, a row at
                // index 2 holding two costs sets [2,0] and [2,1] and leaves [2,2] at its default.
                for (int j = 0; j < row.Length; j++)
                    matrix[rowIndex, j] = row[j];
            }

            return matrix;
        }
    }
}
