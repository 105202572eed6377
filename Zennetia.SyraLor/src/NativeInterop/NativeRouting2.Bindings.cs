// The bindings of the NativeRouting2 wrappers in NativeRouting2.RoutesAndVehicles.cs: one delegate field per
// native export, bound by NativeLibraryAttribute like the fields of NativeRouting2.cs. Each
// delegate takes the wrapper's arguments followed by the error outputs.
namespace NativeInterop
{
    using System.Runtime.InteropServices;

    internal partial class NativeRouting2
    {
        [NativeLibrary("syralor", EntryPoint = "_interop_SetRoutingOptions", CallingConvention = CallingConvention.Cdecl)]
        private static SetRoutingOptionsInvokerDelegate SetRoutingOptionsInvoker;
        private delegate void SetRoutingOptionsInvokerDelegate(System.IntPtr handle, RouteCustomEvalCallback callback, System.IntPtr userData, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SetRouteFlags", CallingConvention = CallingConvention.Cdecl)]
        private static SetRouteFlagsInvokerDelegate SetRouteFlagsInvoker;
        private delegate void SetRouteFlagsInvokerDelegate(System.IntPtr handle, NativeTimeCostCallback callback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SetRouteSearchOptions", CallingConvention = CallingConvention.Cdecl)]
        private static SetRouteSearchOptionsInvokerDelegate SetRouteSearchOptionsInvoker;
        private delegate void SetRouteSearchOptionsInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.Routing.NativeRouting.RouteProgressCallback progressCallback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SetRouteStops", CallingConvention = CallingConvention.Cdecl)]
        private static SetRouteStopsInvokerDelegate SetRouteStopsInvoker;
        private delegate void SetRouteStopsInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops, int stopCount, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_ComputeRoute", CallingConvention = CallingConvention.Cdecl)]
        private static ComputeRouteInvokerDelegate ComputeRouteInvoker;
        private delegate void ComputeRouteInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops, int stopCount, ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged resultStop, int resultIndex, System.IntPtr strategy, bool firstFlag, int option, Zennetia.SyraLor.Routing.LinkCost linkCost, bool secondFlag, int[] indices, int indexCount, System.IntPtr callbackContext, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_InitializeStop", CallingConvention = CallingConvention.Cdecl)]
        private static InitializeStopInvokerDelegate InitializeStopInvoker;
        private delegate void InitializeStopInvokerDelegate(ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged stop, bool flag, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_GetIntersection", CallingConvention = CallingConvention.Cdecl)]
        private static GetIntersectionInvokerDelegate GetIntersectionInvoker;
        private delegate void GetIntersectionInvokerDelegate(System.IntPtr router, System.IntPtr intersectionHandle, ref Zennetia.SyraLor.Routing.IntersectionUnmanaged intersection, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_FindNearestNode", CallingConvention = CallingConvention.Cdecl)]
        private static FindNearestNodeInvokerDelegate FindNearestNodeInvoker;
        private delegate System.IntPtr FindNearestNodeInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.LatLon location, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_FindNearestLink", CallingConvention = CallingConvention.Cdecl)]
        private static FindNearestLinkInvokerDelegate FindNearestLinkInvoker;
        private delegate System.IntPtr FindNearestLinkInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.LatLon location, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_GetCount", CallingConvention = CallingConvention.Cdecl)]
        private static GetCountInvokerDelegate GetCountInvoker;
        private delegate int GetCountInvokerDelegate(System.IntPtr handle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateContext", CallingConvention = CallingConvention.Cdecl)]
        private static CreateContextInvokerDelegate CreateContextInvoker;
        private delegate System.IntPtr CreateContextInvokerDelegate(bool useAllSupers, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SetVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
        private static SetVehicleSpecInvokerDelegate SetVehicleSpecInvoker;
        private delegate void SetVehicleSpecInvokerDelegate(System.IntPtr profile, Zennetia.SyraLor.Routing.VehicleSpec spec, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SetVehicleWeights", CallingConvention = CallingConvention.Cdecl)]
        private static SetVehicleWeightsInvokerDelegate SetVehicleWeightsInvoker;
        private delegate void SetVehicleWeightsInvokerDelegate(System.IntPtr profile, double[] weights, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateVehicleProfile", CallingConvention = CallingConvention.Cdecl)]
        private static CreateVehicleProfileInvokerDelegate CreateVehicleProfileInvoker;
        private delegate System.IntPtr CreateVehicleProfileInvokerDelegate(Zennetia.SyraLor.Routing.VehicleSpec spec, bool useAllSupers, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateVehicleRoute", CallingConvention = CallingConvention.Cdecl)]
        private static CreateVehicleRouteInvokerDelegate CreateVehicleRouteInvoker;
        private delegate System.IntPtr CreateVehicleRouteInvokerDelegate(System.IntPtr strategy, Zennetia.SyraLor.Routing.VehicleSpec spec, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateDefault", CallingConvention = CallingConvention.Cdecl)]
        private static CreateDefaultInvokerDelegate CreateDefaultInvoker;
        private delegate System.IntPtr CreateDefaultInvokerDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateInstance", CallingConvention = CallingConvention.Cdecl)]
        private static CreateInstanceInvokerDelegate CreateInstanceInvoker;
        private delegate System.IntPtr CreateInstanceInvokerDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateHandle", CallingConvention = CallingConvention.Cdecl)]
        private static CreateHandleInvokerDelegate CreateHandleInvoker;
        private delegate System.IntPtr CreateHandleInvokerDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_Release", CallingConvention = CallingConvention.Cdecl)]
        private static ReleaseInvokerDelegate ReleaseInvoker;
        private delegate void ReleaseInvokerDelegate(System.IntPtr profile, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_Dispose", CallingConvention = CallingConvention.Cdecl)]
        private static DisposeInvokerDelegate DisposeInvoker;
        private delegate void DisposeInvokerDelegate(System.IntPtr network, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_UpdateStopBuffer", CallingConvention = CallingConvention.Cdecl)]
        private static UpdateStopBufferInvokerDelegate UpdateStopBufferInvoker;
        private unsafe delegate void UpdateStopBufferInvokerDelegate(System.IntPtr router, void* stops, int count, bool flag, System.IntPtr callbackContext, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_FindRoutes", CallingConvention = CallingConvention.Cdecl)]
        private static FindRoutesInvokerDelegate FindRoutesInvoker;
        private unsafe delegate void FindRoutesInvokerDelegate(System.IntPtr router, void* stops, int stopCount, System.IntPtr strategy, bool flag, Zennetia.SyraLor.Routing.RouteTypes routeType, System.IntPtr callbackContext, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_ComputeRouteCount", CallingConvention = CallingConvention.Cdecl)]
        private static ComputeRouteCountInvokerDelegate ComputeRouteCountInvoker;
        private unsafe delegate int ComputeRouteCountInvokerDelegate(System.IntPtr router, System.IntPtr network, int fromIndex, int toIndex, int limit, Zennetia.SyraLor.Routing.RouteTypes routeType, Zennetia.SyraLor.Routing.LinkCost linkCost, int option, ref System.IntPtr firstResult, ref System.IntPtr secondResult, ref double totalCost, bool flag, ref System.IntPtr thirdResult, out int resultCount, System.IntPtr callbackContext, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_SolveRoute", CallingConvention = CallingConvention.Cdecl)]
        private static SolveRouteInvokerDelegate SolveRouteInvoker;
        private unsafe delegate void SolveRouteInvokerDelegate(System.IntPtr router, Zennetia.SyraLor.Routing.RouteTypes routeType, void* stops, int stopCount, bool flag, System.IntPtr callbackContext, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_CountInRectangle", CallingConvention = CallingConvention.Cdecl)]
        private static CountInRectangleInvokerDelegate CountInRectangleInvoker;
        private unsafe delegate int CountInRectangleInvokerDelegate(System.IntPtr router, System.IntPtr network, Zennetia.SyraLor.Rectangle bounds, byte* filter, bool firstFlag, bool secondFlag, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        // Wrappers of the bindings in NativeRouting2.cs that had none, used by NativeRouting.

        internal static void RoutingSetRouteProgress(System.IntPtr routing, Zennetia.SyraLor.Routing.NativeRouting.RouteProgressCallback progress)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingSetRouteProgress.Invoke(routing, progress, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static void RoutingBuildStopNodes(System.IntPtr routing, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingBuildStopNodes.Invoke(routing, stops, stops.Length, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static void RoutingCalculateMatrix(System.IntPtr routing, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops, ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged stop, int stopNum, System.IntPtr strategy, bool calcTimeDist, int maxStops, Zennetia.SyraLor.Routing.LinkCost maxCost, bool obeyConstraints, int[] indexesToCalculate, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingCalculateMatrix.Invoke(routing, stops, stops.Length, ref stop, stopNum, strategy, calcTimeDist, maxStops, maxCost, obeyConstraints, indexesToCalculate, indexesToCalculate == null ? 0 : indexesToCalculate.Length, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal unsafe static void RoutingAddStopNode(System.IntPtr routing, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stop, int stopIndex, bool isWaypoint, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingAddStopNode.Invoke(routing, stop, stopIndex, isWaypoint, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal unsafe static void RoutingInitNetwork(System.IntPtr routing, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stops, int numStops, System.IntPtr strategy, bool quick, Zennetia.SyraLor.Routing.RouteTypes routeType, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingInitNetwork.Invoke(routing, stops, numStops, strategy, quick, routeType, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static int RoutingCalculateRoute(System.IntPtr routing, System.IntPtr strategy, int startLegIndex, int numberOfLegs, int legStartSecs, Zennetia.SyraLor.Routing.RouteTypes routeType, Zennetia.SyraLor.Routing.LinkCost maxCost, int maxMemoryUsage, ref System.IntPtr startAppPtr, ref System.IntPtr endAppPtr, ref double seconds, bool illegalRetry, ref System.IntPtr violations, out int culled, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                var result = routingCalculateRoute.Invoke(routing, strategy, startLegIndex, numberOfLegs, legStartSecs, routeType, maxCost, maxMemoryUsage, ref startAppPtr, ref endAppPtr, ref seconds, illegalRetry, ref violations, out culled, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
                return result;
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal unsafe static void RoutingAddStreetLinksAroundLocations(System.IntPtr routing, Zennetia.SyraLor.Routing.RouteTypes routeType, Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stops, int numStops, bool quick, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingAddStreetLinksAroundLocations.Invoke(routing, routeType, stops, numStops, quick, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal unsafe static int RoutingWriteNetworkToFile(System.IntPtr routing, System.IntPtr strategy, Zennetia.SyraLor.Rectangle bounds, byte* fileName, bool includeTurnCosts, bool includeConstraints)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                var result = routingWriteNetworkToFile.Invoke(routing, strategy, bounds, fileName, includeTurnCosts, includeConstraints, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
                return result;
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static void RoutingGetIntersection(System.IntPtr routing, System.IntPtr intersection, ref Zennetia.SyraLor.Routing.IntersectionUnmanaged iu)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingGetIntersection.Invoke(routing, intersection, ref iu, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static System.IntPtr RoutingQueryIntersectionAtPoint(System.IntPtr routing, Zennetia.SyraLor.LatLon location)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                var result = routingQueryIntersectionAtPoint.Invoke(routing, location, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
                return result;
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static int RoutingIntersectionIsDeadend(System.IntPtr intersection)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                var result = routingIntersectionIsDeadend.Invoke(intersection, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
                return result;
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }

        internal static void RoutingStitchMultiCountrySuperLinks(System.IntPtr routing, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError != null)
                throw Zennetia.SyraLor.Settings.LoadError;
            try
            {
                Zennetia.SyraLor.Internal.GBError error;
                System.IntPtr errorContext;
                routingStitchMultiCountrySuperLinks.Invoke(routing, cancelHandle, out error, out errorContext);
                ErrorHandler.ThrowForError(error, errorContext);
            }
            catch (System.AccessViolationException ex)
            {
                throw new System.AccessViolationException(ex.Message);
            }
        }
    }
}
