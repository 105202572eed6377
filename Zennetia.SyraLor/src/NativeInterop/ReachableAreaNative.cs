/*
 * Wraps the native reachable-area routines of the syralor library for managed callers. These
 * routines compute the network reachable from a start stop, build a concave or convex hull of it,
 * hand a hull pointer back for deletion, and walk the reached street links through a native
 * iterator handle. Each private delegate type describes one native export and is held in a static
 * field tagged with that export's name. Each internal wrapper follows the same steps: check the
 * recorded load error, call the delegate, then pass the native error code and message pointer to
 * ErrorHandler.ThrowForError. The street link calls go in a fixed order: create a handle, call
 * NextStreetLink on it repeatedly, then delete it.
 */
#pragma warning disable 1591

namespace NativeInterop
{
    using System;
    using System.Runtime.InteropServices;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Routing;
    using Zennetia.SyraLor.Internal;

    /// <summary>
    /// The delegate fields are declared without initializers, and each wrapper calls its field with
    /// no null check, so every field must already hold a bound native function before the first
    /// wrapper call.
    /// </summary>
    [BindNativeMethods]
    internal class ReachableAreaNative
    {
        /// <summary>
        /// The start stop travels as an untyped pointer. As in every delegate here, the last two
        /// out parameters carry the native error code and an unmanaged pointer to its message text.
        /// </summary>
        private unsafe delegate void ComputeNetworkDelegate(
            [TypeName("SyraLor::Routing::Router*")] IntPtr routing,
            void* _start, 
            [TypeName("SyraLor::Routing::LinkCost")] LinkCost cost, 
            [TypeName("RoutingStrategy*")] IntPtr UnmanagedStrategy,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// The progress callback is marshalled as a function pointer. The hull pointer is passed by
        /// ref so the native side can set it, and hullSize is filled by the call.
        /// </summary>
        private unsafe delegate void ComputeConcavePolygonDelegate(
            [TypeName("SyraLor::Routing::Router*")] IntPtr routing,
            [TypeName("SyraLor::Routing::LinkCost")] LinkCost cost, 
            [MarshalSpec(UnmanagedType.FunctionPtr)] IntCallback progress,
            [TypeName("uint_point*")] ref void* _concaveHullPtr, 
            out UInt32 hullSize,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        /// <summary>
        /// This has exactly the same parameter list as the concave hull delegate; the two differ
        /// only in the export they are bound to.
        /// </summary>
        private unsafe delegate void ComputeConvexPolygonDelegate(
            [TypeName("SyraLor::Routing::Router*")] IntPtr routing,
            [TypeName("SyraLor::Routing::LinkCost")] LinkCost cost,
            [MarshalSpec(UnmanagedType.FunctionPtr)] IntCallback progress,
            [TypeName("uint_point*")] ref void* _convexHullPtr,
            out UInt32 hullSize,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        /// <summary>
        /// Receives a pointer of the uint_point* type named by the hull delegates, together with
        /// the usual error pair.
        /// </summary>
        private unsafe delegate void DeletePolygonDelegate(
            [TypeName("uint_point*")] void* _polygon,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        /// <summary>
        /// Returns an opaque native handle as IntPtr, which is later passed to the next and delete
        /// iterator exports.
        /// </summary>
        private delegate IntPtr CreateStreetLinkIteratorDelegate(
            [TypeName("SyraLor::Routing::Router*")] IntPtr routing,
            [TypeName("SyraLor::Routing::LinkCost")] LinkCost cost,
            [MarshalSpec(UnmanagedType.FunctionPtr)] IntCallback progress,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        private delegate void DeleteStreetLinkIteratorDelegate(
            IntPtr iHandle,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        /// <summary>
        /// Each call fills in one street link: feature info, link number, category, and an
        /// unmanaged pointer to nbPoint points. The Int32 result is handed back to the caller
        /// unchanged.
        /// </summary>
        private delegate Int32 StreetLinkIteratorNextDelegate(
            IntPtr iHandle,
            out FeatureInfo street,
            out UInt32 linkNo,
            out Int32 cat,
            out IntPtr points,
            out UInt32 nbPoint,

            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        /// <summary>
        /// Every binding uses the Cdecl convention and the library name syralor. The delegate
        /// signatures above must match the native exports exactly, because a mismatch shows up as
        /// wrong arguments rather than a clear managed error.
        /// </summary>
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaComputeNetwork"))]
        private static ComputeNetworkDelegate _interop_ReachableAreaComputeNetwork;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaComputeConcavePolygon"))]
        private static ComputeConcavePolygonDelegate _interop_ReachableAreaComputeConcavePolygon;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaComputeConvexPolygon"))]
        private static ComputeConvexPolygonDelegate _interop_ReachableAreaComputeConvexPolygon;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaDeletePolygon"))]
        private static DeletePolygonDelegate _interop_ReachableAreaDeletePolygon;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaCreateStreetLinkIterator"))]
        private static CreateStreetLinkIteratorDelegate _interop_ReachableAreaCreateStreetLinkIterator;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaDeleteStreetLinkIterator"))]
        private static DeleteStreetLinkIteratorDelegate _interop_ReachableAreaDeleteStreetLinkIterator;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = ("_interop_ReachableAreaStreetLinkIteratorNext"))]
        private static StreetLinkIteratorNextDelegate _interop_ReachableAreaStreetLinkIteratorNext;

        static ReachableAreaNative()
        {
            // A static constructor runs before any static member of the class is first used, so
            // the load attempt is made before any wrapper below can run.
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch block see an AccessViolationException
        /// raised inside native code, which would otherwise not reach managed catch blocks.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe void ComputeReachableNetwork(IntPtr routing, RouteStopFullUnmanaged* _start, LinkCost cost, IntPtr UnmanagedStrategy)
        {
            // A load failure stored in Settings.LoadError is thrown again on every call, so the
            // native function is never reached once loading has failed.
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                GBError gbErr;
                IntPtr delegateErrorMessage;
                // _start converts implicitly from RouteStopFullUnmanaged* to the delegate's void*,
                // and it must point at valid memory for the duration of the call.
                _interop_ReachableAreaComputeNetwork(routing, _start, cost, UnmanagedStrategy, out gbErr, out delegateErrorMessage);
                // The error pair is checked immediately after the call, so a native failure
                // reported there is raised before the method returns.
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
            }
            catch (AccessViolationException ave)
            {
                // The new exception carries only the message text, so the native frame's stack
                // trace is not kept.
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe void ComputeConcavePolygon(IntPtr routing, LinkCost cost, IntCallback progress, ref LatLon* _concaveHullPtr, out UInt32 hullSize)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                // C# will not pass a ref LatLon* where a ref void* is expected, so the pointer is
                // copied into a void* local, passed by ref, and cast back afterwards.
                void* _concaveHullPtrTmp_0 = _concaveHullPtr;
                GBError gbErr;
                IntPtr delegateErrorMessage;
                _interop_ReachableAreaComputeConcavePolygon(routing, cost, progress, ref _concaveHullPtrTmp_0, out hullSize, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
                // The write-back happens only after the error check, so if that check throws, the
                // caller's pointer keeps its earlier value. hullSize is an out parameter and is
                // assigned by the native call either way.
                _concaveHullPtr = (LatLon*)_concaveHullPtrTmp_0;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe void ComputeConvexPolygon(IntPtr routing, LinkCost cost, IntCallback progress, ref LatLon* _convexHullPtr, out UInt32 hullSize)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                // This uses the same copy-in, copy-back pattern as the concave hull, so the
                // caller's pointer changes only when the error check passes.
                void* _convexHullPtrTmp_0 = _convexHullPtr;
                GBError gbErr;
                IntPtr delegateErrorMessage;
                _interop_ReachableAreaComputeConvexPolygon(routing, cost, progress, ref _convexHullPtrTmp_0, out hullSize, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
                _convexHullPtr = (LatLon*)_convexHullPtrTmp_0;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe void DeletePolygon(LatLon* _polygon)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                // The LatLon* is widened to void* to fit the delegate signature. The native side
                // is given only the pointer, not a point count.
                void* _polygonTmp_0 = _polygon;
                GBError gbErr;
                IntPtr delegateErrorMessage;
                _interop_ReachableAreaDeletePolygon(_polygonTmp_0, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateStreetLinkIterator(IntPtr routing, LinkCost cost, IntCallback progress)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                IntPtr ___Result;
                ___Result = default(IntPtr);
                GBError gbErr;
                IntPtr delegateErrorMessage;
                // The handle returned here is the one NextStreetLink and DeleteStreetLinkIterator
                // expect, and this class keeps no reference to it.
                ___Result = _interop_ReachableAreaCreateStreetLinkIterator(routing, cost, progress, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
                return ___Result;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void DeleteStreetLinkIterator(IntPtr iHandle)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                GBError gbErr;
                IntPtr delegateErrorMessage;
                // Expects a handle produced by CreateStreetLinkIterator.
                _interop_ReachableAreaDeleteStreetLinkIterator(iHandle, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static Int32 NextStreetLink(IntPtr iHandle, out FeatureInfo street, out UInt32 linkNo, out Int32 cat, out IntPtr points, out UInt32 nbPoint)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                Int32 ___Result = 0;
                GBError gbErr;
                IntPtr delegateErrorMessage;
                // The out values are written by the native call before the error check, but the
                // caller only receives them when the method returns normally.
                ___Result = _interop_ReachableAreaStreetLinkIteratorNext(iHandle, out street, out linkNo, out cat, out points, out nbPoint, out gbErr, out delegateErrorMessage);
                ErrorHandler.ThrowForError(gbErr, delegateErrorMessage);
                return ___Result;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
            finally
            {
            }
        }
    }
}
