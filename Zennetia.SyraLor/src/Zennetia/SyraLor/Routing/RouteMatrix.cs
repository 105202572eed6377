using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Public route matrix. It picks a GeoStream or local backend once, at construction, and allows
    /// one operation at a time. A caller arriving while another operation runs gets
    /// RouteBusyException instead of waiting.
    /// </summary>
    public class RouteMatrix : IRouteMatrix, IDisposable
    {
        private object syncRoot = new object();

        internal NativeInterop.IRouteMatrixBackend backend;

        /// <summary>
        /// busy is set under syncRoot so that check-and-set is atomic. It is cleared without the
        /// lock.
        /// </summary>
        private bool busy;
        private bool disposed;

        /// <summary>
        /// Constructs a route matrix from a set of initial stops.
        /// </summary>
        /// <param name="InitialStops">A route on which to build the matrix.</param>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy)
            : this(InitialStops, Strategy, NativeInterop.JournalMode.Default, "", null, null) { }

        /// <summary>
        /// Constructs a route matrix from a set of initial stops.
        /// </summary>
        /// <param name="InitialStops">A route on which to build the matrix.</param>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        /// <param name="journalFile">Path of the journal to be used</param>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, string journalFile)
            : this(InitialStops, Strategy, NativeInterop.JournalMode.Record, journalFile, null, null) { }

        /// <summary>
        /// Constructs a route matrix from a journal.
        /// </summary>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        /// <param name="journalFile">Path of the journal to be used</param>
        public RouteMatrix(RoutingStrategy Strategy, string journalFile)
            : this(null, Strategy, NativeInterop.JournalMode.Replay, journalFile, null, null) { }
        
        /// <summary>
        /// Constructs a route matrix from a set of initial stops.
        /// </summary>
        /// <param name="InitialStops">A route on which to build the matrix.</param>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, CancellationToken cancelToken)
            : this(InitialStops, Strategy, NativeInterop.JournalMode.Default, "", cancelToken, null) { }

        /// <summary>
        /// Constructs a route matrix from a set of initial stops.
        /// </summary>
        /// <param name="InitialStops">A route on which to build the matrix.</param>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        /// <param name="journalFile">Path of the journal to be used</param>
        public RouteMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, string journalFile, CancellationToken cancelToken)
            : this(InitialStops, Strategy, NativeInterop.JournalMode.Record, journalFile, cancelToken, null) { }

        /// <summary>
        /// Constructs a route matrix from a journal.
        /// </summary>
        /// <param name="Strategy">The routing strategy to be used for distance calculations</param>
        /// <param name="journalFile">Path of the journal to be used</param>
        public RouteMatrix(RoutingStrategy Strategy, string journalFile, CancellationToken cancelToken)
            : this(null, Strategy, NativeInterop.JournalMode.Replay, journalFile, cancelToken, null) { }

        /// <summary>
        /// The public constructors choose the journal mode: stops only gives Default with no journal,
        /// stops plus a journal gives Record, and a journal only gives Replay with null stops.
        /// </summary>
        internal RouteMatrix(RouteStop[] initialStops, RoutingStrategy strategy, NativeInterop.JournalMode journalMode, string journalFile, CancellationToken cancelToken, string[] scripts)
        {
            // Checked before any backend is created.
            Internal.SyraLorLicense.RequireRouteMatrices();

            if (Repositories.Repository.IsGeoStream)
            {
                // Only Default is accepted over GeoStream, so every journal constructor fails
                // here.
                if (journalMode != NativeInterop.JournalMode.Default)
                    throw new NotSupportedException("Journalling is only supported for local Route Matrices");

                // Any token is rejected here, even one that is never cancelled.
                if (cancelToken != null)
                    throw new NotSupportedException("Cancellation of RouteMatrix is not supported over GeoStream");

                // If the current thread's repository is not a GeoStreamRepository, the as cast
                // passes null. A null scripts value becomes an empty array, so the backend always
                // gets an array.
                backend = new NativeInterop.GeoStreamRouteMatrix(Repositories.Repository.CurrentThreadRepository as Repositories.GeoStreamRepository, initialStops, strategy, scripts ?? new string[0]);
            }
            else
            {
                cancelToken = cancelToken ?? new CancellationToken(); // Always create a cancel token if none exists so we can cancel any RouteMatrix if we need to

                backend = new NativeInterop.LocalRouteMatrix(initialStops, strategy, journalMode, journalFile, cancelToken, scripts ?? new string[0]);
            }
        }

        public int AddStop(RouteStop newStop)
        {
            lock(syncRoot)
            {
                // Concurrent calls are rejected, not queued. The finally block clears busy even
                // when the backend throws, so a failed call does not leave the matrix blocked.
                if (busy)
                    throw new RouteBusyException();
                busy = true;
            }
            try
            {
                return backend.AddStop(newStop);
            }
            catch
            {
                throw;
            }
            finally
            {
                busy = false;
            }
        }

        public int[] AddStops(RouteStop[] newStops)
        {
            lock(syncRoot)
            {
                if (busy)
                    throw new RouteBusyException();
                busy = true;
            }
            try
            {
                // Same busy rule as AddStop. The backend call is the only work done while busy is
                // set.
                return backend.AddStops(newStops);
            }
            catch
            {
                throw;
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>Builds (if required) and returns an array of distances.</summary>
        /// <param name="stopNumber">The stop to get distances to all other stops for.</param>
        public double[] Distances(int stopNumber) { return Distances(stopNumber, int.MaxValue, LinkCost.Infinite); }

        /// <summary>Builds (if required) and returns an array of distances.</summary>
        /// <param name="stopNumber">The stop to get distances to all other stops for.</param>
        /// <param name="maxStops">The maximum number of stops to search through</param>
        /// <param name="maxCost">The maximum cost to search to</param>
        public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
        {
            lock(syncRoot)
            {
                if (busy)
                    throw new RouteBusyException();
                busy = true;
            }
            try
            {
                // Same busy rule. maxStops and maxCost are passed on unchanged; the one-argument
                // overload uses int.MaxValue and LinkCost.Infinite.
                return backend.Distances(stopNumber, maxStops, maxCost);
            }
            catch
            {
                throw;
            }
            finally
            {
                busy = false;
            }
        }

        public void RecalculateFull()
        {
            lock(syncRoot)
            {
                if (busy)
                    throw new RouteBusyException();
                busy = true;
            }
            try
            {
                backend.RecalculateFull();
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>Returns an array of the stops on the route.</summary>
        public RouteStop[] Stops
        {
            get
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                var result = backend.Stops;
                busy = false;
                return result;
            }
        }

        /// <summary>Builds (if required) and returns an array of travel times.</summary>
        /// <param name="stopNumber">The stop to get travel times to all other stops for.</param>
        public double[] Times(int stopNumber) { return Times(stopNumber, int.MaxValue, LinkCost.Infinite); }

        /// <summary>Builds (if required) and returns an array of travel times.</summary>
        /// <param name="stopNumber">The stop to get travel times to all other stops for.</param>
        /// <param name="maxStops">The maximum number of stops to search through</param>
        /// <param name="maxCost">The maximum cost to search to</param>
        public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
        {
            lock(syncRoot)
            {
                if (busy)
                    throw new RouteBusyException();
                busy = true;
            }
            try
            {
                // Same busy rule and limits as Distances.
                return backend.Times(stopNumber, maxStops, maxCost);
            }
            catch
            {
                throw;
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>Sets the <see cref="RoutingStrategy"/> property of the route.</summary>
        public RoutingStrategy Strategy
        {
            set
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                backend.Strategy = value;
                busy = false;
            }
        }

        /// <summary>Sets the current time to use with time based restrictions.</summary>
        public DateTime CurrentTime
        {
            set
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                backend.CurrentTime = value;
                busy = false;
            }
        }

        /// <summary>Gets or sets the <see cref="VehicleSpec"/> property of the RouteMatrix.</summary>
        public VehicleSpec VehicleSpec
        {
            get
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                var result = backend.VehicleSpec;
                busy = false;
                return result;
            }
            set
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                // Backend rules apply here. For example, the GeoStream backend turns None into
                // Auto, so the getter can return a different value from the one set.
                backend.VehicleSpec = value;
                busy = false;
            }
        }

        /// <summary>Sets the constraint checking boolean</summary>
        public bool ObeyConstraints
        {
            set
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                backend.ObeyConstraints = value;
                busy = false;
            }
        }

        public LatLon[] LocationsToCalculate
        {
            set
            {
                lock(syncRoot)
                {
                    if (busy)
                        throw new RouteBusyException();
                    busy = true;
                }
                backend.LocationsToCalculate = value;
                busy = false;
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose does nothing, so the backend is disposed only once.
            if (disposed) return;
            if (disposing)
            {
                // The backend is touched only on explicit Dispose. When disposing is false, other
                // managed objects may already have been finalized.
                backend.Dispose();
            }
            disposed = true;
        }
    }
}
