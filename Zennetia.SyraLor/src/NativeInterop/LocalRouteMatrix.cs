using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;

namespace NativeInterop
{
    /// <summary>The part of a route matrix that calculates it (on this machine or on a server).</summary>
    internal interface IRouteMatrixBackend : IRouteMatrix, IContractionHierarchySettings
    {
    }

    /// <summary>
    /// A route matrix calculated on this machine's road data with a local route over all the
    /// stops: the network around the stops is loaded once, and each requested row is calculated
    /// from it (distances in metres, times in seconds). Adding stops reloads the network.
    /// With <see cref="JournalMode.Record"/> the calculation is recorded in the journal file;
    /// with <see cref="JournalMode.Replay"/> the stops and network are replayed from it.
    /// </summary>
    internal class LocalRouteMatrix : IRouteMatrixBackend
    {
        private readonly LocalRoute route = new LocalRoute();
        private readonly List<RouteStop> stops = new List<RouteStop>();
        private readonly CancellationToken cancelToken;
        private bool networkLoaded;
        private bool obeyConstraints;
        private LatLon[] locationsToCalculate;

        public LocalRouteMatrix(RouteStop[] initialStops, RoutingStrategy strategy, JournalMode journalMode,
                                string journalFile, CancellationToken cancelToken, string[] scripts)
        {
            this.cancelToken = cancelToken ?? new CancellationToken();
            route.DisableValidationOnAddStop = true;
            if (strategy != null)
                route.Strategy = strategy;
            if (initialStops != null)
                stops.AddRange(initialStops);

            if (!string.IsNullOrEmpty(journalFile))
            {
                route.JournalFile = journalFile;
                if (journalMode == JournalMode.Replay)
                {
                    route.LoadJournal(this.cancelToken);
                    stops.Clear();
                    foreach (RouteStopMarshaler stop in route.FullStops)
                        stops.Add(stop.Stop);
                    networkLoaded = true;
                }
                else if (journalMode == JournalMode.Record)
                {
                    route.RecordJournal = true;
                }
            }
        }

        public int AddStop(RouteStop newStop)
        {
            return AddStops(new[] { newStop })[0];
        }

        public int[] AddStops(RouteStop[] newStops)
        {
            var indices = new int[newStops.Length];
            for (int i = 0; i < newStops.Length; i++)
            {
                indices[i] = stops.Count;
                stops.Add(newStops[i]);
            }
            networkLoaded = false;
            return indices;
        }

        public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
        {
            RouteStopMarshaler row = CalculateRow(stopNumber, maxStops, maxCost);
            return row == null ? new double[stops.Count] : row.Distances;
        }

        public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
        {
            RouteStopMarshaler row = CalculateRow(stopNumber, maxStops, maxCost);
            return row == null ? new double[stops.Count] : row.Times;
        }

        /// <summary>Calculates the whole matrix again on the next request.</summary>
        public void RecalculateFull()
        {
            route.ForceRecalculate();
            networkLoaded = false;
        }

        public RouteStop[] Stops
        {
            get { return stops.ToArray(); }
        }

        public RoutingStrategy Strategy
        {
            set
            {
                route.Strategy = value;
                networkLoaded = false;
            }
        }

        public VehicleSpec VehicleSpec
        {
            get { return route.VehicleSpec; }
            set
            {
                route.VehicleSpec = value;
                networkLoaded = false;
            }
        }

        public bool ObeyConstraints
        {
            set { obeyConstraints = value; }
        }

        public DateTime CurrentTime
        {
            set { route.CurrentTime = value; }
        }

        public LatLon[] LocationsToCalculate
        {
            set { locationsToCalculate = value; }
        }

        public string ContractionHierarchyServerHostName
        {
            get { return route.ContractionHierarchyServerHostName; }
            set { route.ContractionHierarchyServerHostName = value; }
        }

        public int ContractionHierarchyServerPort
        {
            get { return route.ContractionHierarchyServerPort; }
            set { route.ContractionHierarchyServerPort = value; }
        }

        /// <summary>The calculated row of a stop; null while the matrix has fewer than two stops.</summary>
        private RouteStopMarshaler CalculateRow(int stopNumber, int maxStops, LinkCost maxCost)
        {
            if (stopNumber < 0 || stopNumber >= stops.Count)
                throw new ArgumentOutOfRangeException("stopNumber");
            if (stops.Count < 2)
                return null;
            if (!networkLoaded)
                LoadNetwork();
            RouteStopMarshaler marshaler = route.FullStops[stopNumber];
            route.CalculateMatrixHelper(marshaler, stopNumber, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
            return marshaler;
        }

        /// <summary>Puts the stops on the route and loads the network around them.</summary>
        private void LoadNetwork()
        {
            route.ClearStops();
            route.Start = null;
            route.End = null;
            route.Start = stops[0];
            route.End = stops[stops.Count - 1];
            for (int i = 1; i < stops.Count - 1; i++)
                route.AddStopNoNumber(stops[i], i - 1);
            route.NumberStops();
            route.LoadNetwork(false, false, RouteTypes.Matrix, cancelToken);
            networkLoaded = true;
        }

        public void Dispose()
        {
            route.Dispose();
        }
    }
}
