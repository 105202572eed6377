/*
 * Forwards route matrix operations to a GeoStream server. The constructor creates a matrix on the
 * server keyed by a new Guid, and every later call sends that Guid as the first argument to a
 * function of the RouteMatrix.ashx script. All requests go through CallGeoStream, which builds a
 * fresh JSONCall for each request, runs it against the repository given at construction, and turns
 * aborted requests into RouteCanceledException. Replies come back as untyped objects and are
 * unboxed or converted here. The VehicleSpec getter and the Contraction Hierarchy settings read
 * local fields rather than asking the server.
 */
namespace NativeInterop
{
    using System;

    internal class GeoStreamRouteMatrix : IRouteMatrixBackend, Zennetia.SyraLor.Routing.IRouteMatrix, IDisposable, IContractionHierarchySettings
    {
        /// <summary>
        /// Identifies this matrix's instance on the server; it is generated once in the constructor
        /// and passed first in every call.
        /// </summary>
        private readonly Guid uuid;
        private object syncRoot = new object();
        /// <summary>
        /// Holds the request in flight, if any; it is replaced under syncRoot at the start of each
        /// call and cleared in the finally block, so it is null between calls.
        /// </summary>
        private Zennetia.SyraLor.GeoStream.JSONCall geoStream;
        private Zennetia.SyraLor.Repositories.GeoStreamRepository repository;
        private Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec;
        /// <summary>
        /// The Contraction Hierarchy host and port are only stored here; none of the GeoStream
        /// calls in this class send them.
        /// </summary>
        private string contractionHierarchyServerHostName;
        private int contractionHierarchyServerPort;

        public GeoStreamRouteMatrix(Zennetia.SyraLor.Repositories.GeoStreamRepository repository, Zennetia.SyraLor.RouteStop[] initialStops, Zennetia.SyraLor.Routing.RoutingStrategy strategy, string[] scripts)
        {
            // The license check runs before any state is set, so an unlicensed client fails
            // without creating a matrix on the server.
            Zennetia.SyraLor.Internal.SyraLorLicense.RequireGeoStreamClient();
            uuid = Guid.NewGuid();
            this.repository = repository;
            // Caches Auto as the vehicle type without telling the server; the VehicleSpec getter
            // returns this until the setter is used.
            vehicleSpec.VehicleType = Zennetia.SyraLor.Routing.VehicleType.Auto;
            // Creates the matrix on the server; the returned value is ignored, so a failure
            // surfaces only as an exception from the call.
            CallGeoStream("RouteMatrix.ashx", "RouteMatrix", new object[] { uuid, initialStops, strategy, scripts });
        }

        private object CallGeoStream(string scriptName, string functionName, params object[] args)
        {
            // Leaves the stream mode unspecified; every call in this class goes through this
            // overload.
            return CallGeoStream(scriptName, functionName, Zennetia.SyraLor.Internal.GeoStreamMode.NotSpecified, args);
        }

        private object CallGeoStream(string scriptName, string functionName, Zennetia.SyraLor.Internal.GeoStreamMode streamMode, params object[] args)
        {
            lock (syncRoot)
            {
                // A new JSONCall is built for each request on the given script, so no call object
                // is reused between requests.
                geoStream = new Zennetia.SyraLor.GeoStream.JSONCall(scriptName);
            }

            try
            {
                // Runs against the repository captured at construction, not whichever repository
                // is current when the call is made.
                return geoStream.Invoke(repository, functionName, streamMode, args);
            }
            catch (Zennetia.SyraLor.GeoStream.GeoStreamRequestAbortedException)
            {
                // Aborts on the server side reach callers as a canceled route rather than as a
                // GeoStream error.
                throw new Zennetia.SyraLor.Exceptions.RouteCanceledException();
            }
            finally
            {
                lock (syncRoot)
                {
                    geoStream = null;
                }
            }
        }

        public int AddStop(Zennetia.SyraLor.RouteStop newStop)
        {
            var result = CallGeoStream("RouteMatrix.ashx", "AddStop", new object[] { uuid, newStop });
            // A null reply means the server did not add the stop; otherwise the reply is unboxed
            // as the new stop's index.
            if (result == null)
                throw new Zennetia.SyraLor.Exceptions.CouldNotAddStopException("GeoStream Server failed to add stop");
            return (int)result;
        }

        public int[] AddStops(Zennetia.SyraLor.RouteStop[] newStops)
        {
            var result = CallGeoStream("RouteMatrix.ashx", "AddStops", new object[] { uuid, newStops });
            // The is check also rejects null, so both a missing reply and one of the wrong shape
            // raise CouldNotAddStopException.
            if (!(result is object[]))
                throw new Zennetia.SyraLor.Exceptions.CouldNotAddStopException("GeoStream Server failed to add stops");
            var values = (object[])result;
            var indices = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Each element is unboxed as int in the order the server returned it; for example,
                // a reply of {5, 6} yields indices 5 and 6.
                indices[i] = (int)values[i];
            }
            return indices;
        }

        public double[] Distances(int stopNumber, int maxStops, Zennetia.SyraLor.Routing.LinkCost maxCost)
        {
            object[] values;
            try
            {
                values = (object[])CallGeoStream("RouteMatrix.ashx", "Distances", new object[] { uuid, stopNumber, maxStops, maxCost });
            }
            catch
            {
                throw;
            }
            var distances = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Convert.ChangeType with the invariant culture accepts any convertible element
                // type, so an int 12 becomes 12.0 and a string such as "3.5" parses with a dot
                // separator whatever the thread's culture.
                distances[i] = (double)Convert.ChangeType(values[i], typeof(double), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            return distances;
        }

        public void RecalculateFull()
        {
            CallGeoStream("RouteMatrix.ashx", "RecalculateFull", new object[] { uuid });
        }

        public Zennetia.SyraLor.RouteStop[] Stops
        {
            get
            {
                var values = (object[])CallGeoStream("RouteMatrix.ashx", "GetStops", new object[] { uuid });
                var stops = new Zennetia.SyraLor.RouteStop[values.Length];
                // CopyTo casts each object element into the typed array and throws if the server
                // returns an element that is not a RouteStop.
                values.CopyTo(stops, 0);
                return stops;
            }
        }

        public double[] Times(int stopNumber, int maxStops, Zennetia.SyraLor.Routing.LinkCost maxCost)
        {
            object[] values;
            try
            {
                values = (object[])CallGeoStream("RouteMatrix.ashx", "Times", new object[] { uuid, stopNumber, maxStops, maxCost });
            }
            catch
            {
                throw;
            }
            var times = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                times[i] = (double)Convert.ChangeType(values[i], typeof(double), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            return times;
        }

        public Zennetia.SyraLor.Routing.RoutingStrategy Strategy
        {
            set { CallGeoStream("RouteMatrix.ashx", "SetStrategy", new object[] { uuid, value }); }
        }

        public Zennetia.SyraLor.Routing.VehicleSpec VehicleSpec
        {
            get { return vehicleSpec; }
            set
            {
                // Any vehicle type with the Truck bit set, alone or combined with other bits,
                // needs the truck attributes license before anything is sent.
                if ((value.VehicleType & Zennetia.SyraLor.Routing.VehicleType.Truck) != 0)
                    Zennetia.SyraLor.Internal.SyraLorLicense.RequireTruckAttributes();
                // None is replaced by Auto both in what is sent and in what is cached.
                if (value.VehicleType == Zennetia.SyraLor.Routing.VehicleType.None)
                    value.VehicleType = Zennetia.SyraLor.Routing.VehicleType.Auto;
                CallGeoStream("RouteMatrix.ashx", "SetVehicleSpec", new object[] { uuid, value });
                // The cache is updated only after the server call returns, so a failed call leaves
                // the previous spec in place.
                vehicleSpec = value;
            }
        }

        public bool ObeyConstraints
        {
            set { CallGeoStream("RouteMatrix.ashx", "SetObeyConstraints", new object[] { uuid, value }); }
        }

        public DateTime CurrentTime
        {
            set { CallGeoStream("RouteMatrix.ashx", "SetCurrentTime", new object[] { uuid, value }); }
        }

        public Zennetia.SyraLor.LatLon[] LocationsToCalculate
        {
            set { CallGeoStream("RouteMatrix.ashx", "SetLocationsToCalculate", new object[] { uuid, value }); }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseResources(bool disposing)
        {
        }

        public string ContractionHierarchyServerHostName
        {
            get { return contractionHierarchyServerHostName; }
            set { contractionHierarchyServerHostName = value; }
        }

        public int ContractionHierarchyServerPort
        {
            get { return contractionHierarchyServerPort; }
            set { contractionHierarchyServerPort = value; }
        }
    }
}
