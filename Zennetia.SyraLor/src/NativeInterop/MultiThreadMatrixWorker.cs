using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Routing;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;

namespace NativeInterop
{
    /// <summary>
    /// Calculates rows of a route matrix on this machine's road data, on several threads: the rows
    /// are shared out over the threads, each thread routing with its own local route over all the
    /// stops. Each finished row is reported through <see cref="RowCalculated"/> (distance in
    /// metres, time in seconds; a cell that cannot be reached is infinite).
    /// </summary>
    internal class MultiThreadMatrixWorker : IRowCalculatorHost
    {
        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec vehicleSpec;
        private readonly bool obeyConstraints;
        private readonly DateTime currentTime;
        private readonly uint numThreads;
        private readonly LinkCost maxCost;
        private readonly int maxStops;
        private readonly LatLon[] locationsToCalculate;
        private readonly float splitThreshold;
        private readonly string journalFile;
        private readonly float progressStep;

        private readonly CancellationToken cancelToken = new CancellationToken();
        private volatile bool returnRequested;

        private event EventHandler<RowCalculatedEventArgs> _RowCalculated;

        internal MultiThreadMatrixWorker(RoutingStrategy strategy, VehicleSpec vehicleSpec, bool obeyConstraints,
                                         DateTime currentTime, uint numThreads, LinkCost maxCost, int maxStops,
                                         LatLon[] locationsToCalculate, float splitThreshold,
                                         EventHandler<RowCalculatedEventArgs> rowCalculated, string journalFile,
                                         float progressStep)
        {
            this.strategy = strategy;
            this.vehicleSpec = vehicleSpec;
            this.obeyConstraints = obeyConstraints;
            this.currentTime = currentTime;
            this.numThreads = Math.Max(1u, numThreads);
            this.maxCost = maxCost;
            this.maxStops = maxStops;
            this.locationsToCalculate = locationsToCalculate;
            this.splitThreshold = splitThreshold;
            this.journalFile = journalFile;
            this.progressStep = progressStep;
            RowCalculated += rowCalculated;
        }

        public event EventHandler<RowCalculatedEventArgs> RowCalculated
        {
            add { _RowCalculated += value; }
            remove { _RowCalculated -= value; }
        }

        public void Cancel()
        {
            cancelToken.Cancel();
        }

        /// <summary>Rows not started yet are left out; rows being calculated are finished.</summary>
        public void RequestReturn()
        {
            returnRequested = true;
        }

        /// <summary>
        /// Calculates rows <paramref name="startRow"/> to <paramref name="endRow"/> (inclusive) of
        /// the matrix between <paramref name="stops"/>; returns when all are reported.
        /// </summary>
        public void CalculateRows(RouteStop[] stops, uint startRow, uint endRow, uint partition)
        {
            if (stops.Length < 2 || startRow > endRow)
                return;
            endRow = Math.Min(endRow, (uint)stops.Length - 1);

            var pending = new Queue<int>();
            for (uint row = startRow; row <= endRow; row++)
                pending.Enqueue((int)row);

            int threadCount = (int)Math.Min(numThreads, (uint)pending.Count);
            var errors = new List<Exception>();
            var threads = new Thread[threadCount];
            for (int t = 0; t < threadCount; t++)
            {
                threads[t] = new Thread(() =>
                {
                    try
                    {
                        Work(stops, pending);
                    }
                    catch (Exception e)
                    {
                        lock (errors)
                            errors.Add(e);
                        Cancel();
                    }
                }) { IsBackground = true, Name = "Matrix worker " + partition + "." + t };
                threads[t].Start();
            }
            foreach (Thread thread in threads)
                thread.Join();

            if (errors.Count > 0)
                throw errors[0];
            if (cancelToken.IsCancellationRequested)
                throw new Zennetia.SyraLor.Exceptions.RouteCanceledException();
        }

        /// <summary>Takes rows from the queue until it is empty, with one local route.</summary>
        private void Work(RouteStop[] stops, Queue<int> pending)
        {
            using (var route = new LocalRoute())
            {
                route.DisableValidationOnAddStop = true;
                route.Strategy = strategy;
                route.VehicleSpec = vehicleSpec;
                if (currentTime != DateTime.MaxValue)
                    route.CurrentTime = currentTime;
                if (!string.IsNullOrEmpty(journalFile))
                    route.JournalFile = journalFile;

                route.Start = stops[0];
                route.End = stops[stops.Length - 1];
                for (int i = 1; i < stops.Length - 1; i++)
                    route.AddStopNoNumber(stops[i], route.StopCount - 2);
                route.LoadNetwork(false, false, RouteTypes.Matrix, cancelToken);

                while (true)
                {
                    int row;
                    lock (pending)
                    {
                        if (pending.Count == 0 || returnRequested || cancelToken.IsCancellationRequested)
                            return;
                        row = pending.Dequeue();
                    }

                    RouteStopMarshaler marshaler = route.FullStops[row];
                    route.CalculateMatrixHelper(marshaler, row, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
                    OnRowCalculated(row, stops[row].Location, ToCosts(marshaler, stops.Length));
                }
            }
        }

        /// <summary>The costs of a calculated row; cells the router did not reach are infinite.</summary>
        private static Cost[] ToCosts(RouteStopMarshaler marshaler, int size)
        {
            var row = new Cost[size];
            for (int i = 0; i < size; i++)
            {
                bool reached = marshaler.Distances != null && i < marshaler.Distances.Length
                               && !double.IsInfinity(marshaler.Distances[i]) && marshaler.Distances[i] >= 0;
                double distance = reached ? marshaler.Distances[i] : double.PositiveInfinity;
                double time = reached && marshaler.Times != null ? marshaler.Times[i] : double.PositiveInfinity;
                ulong cost = reached && marshaler.Costs != null && i < marshaler.Costs.Length ? (ulong)marshaler.Costs[i] : ulong.MaxValue;
                row[i] = new Cost(CostType.Default, distance, time, cost, 0, new NullPenaltyTranscoder());
            }
            return row;
        }

        private void OnRowCalculated(int rowIndex, LatLon location, Cost[] row)
        {
            var handler = _RowCalculated;
            if (handler != null)
                handler(this, new RowCalculatedEventArgs(rowIndex, location, row));
        }
    }
}
