/*
 * Wraps native routing entry points behind static methods that all share one guarded call pattern.
 * Each first reads Settings.LoadError and throws that stored exception if it is set; otherwise it
 * invokes the field of matching name, hands the returned error code and message pointer to
 * ErrorHandler.ThrowForError, and only then returns. Most methods take an IntPtr handle first;
 * CreateRouting returns such a value and DeleteRouting passes one to the native delete entry. An
 * AccessViolationException raised during a call is replaced by a new one carrying only the
 * message. Settings.LoadError is only read here, never written.
 */
namespace NativeInterop
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ExceptionServices;
    using System.Security;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Routing;

    internal partial class NativeRouting2
    {
        /// <summary>
        /// Passes NetworkLoadingParamsData by value to the native setter for the given handle. The
        /// attribute lets this method catch an AccessViolationException raised by native code,
        /// which on .NET Framework would otherwise go straight past an ordinary catch block as a
        /// corrupted-state exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategySetNetworkLoadingParameters(IntPtr handle, NetworkLoadingParamsData parameters)
        {
            // A non-null Settings.LoadError short-circuits the call: the native entry is never
            // touched and the stored exception is thrown at the end of the method instead. Because
            // the same object is thrown each time, every wrapper here reports that identical
            // exception while it stays set.
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    // errorMessage is an IntPtr, not a string, so it reaches ThrowForError as a
                    // raw native pointer that this method never reads or frees itself.
                    IntPtr errorMessage;
                    routingStrategySetNetworkLoadingParameters.Invoke(handle, parameters, out error, out errorMessage);
                    // ThrowForError sees the code and message pointer before the method returns,
                    // so any failure it turns into an exception reaches the caller in place of a
                    // normal return.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    // The replacement exception is built from the message alone, so the original
                    // stack trace and inner details are not carried over. Because it is thrown
                    // from managed code, callers without the attribute can still catch it.
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            // Reached only when Settings.LoadError was non-null at the check above; the try block
            // either returns or throws, so control never falls through to this line from it.
            throw Settings.LoadError;
        }

        /// <summary>
        /// Fills parameters with the handle's lazy-loading settings through the native getter; the
        /// struct travels out, the opposite direction to the setter below.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyGetLazyNetworkLoadingParameters(IntPtr handle, out LazyNetworkLoadingParamsData parameters)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategyGetLazyNetworkLoadingParameters.Invoke(handle, out parameters, out error, out errorMessage);
                    // parameters is an out value, so C# requires it to be assigned on every normal
                    // return; the native call does that before ThrowForError runs.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Same guarded pattern as the getter above, but the struct goes in by value, so nothing
        /// the native side does changes the caller's own copy.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategySetLazyNetworkLoadingParameters(IntPtr handle, LazyNetworkLoadingParamsData parameters)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // The caller builds these parameters, often from a prior
                    // RoutingStrategyGetLazyNetworkLoadingParameters result. They go to the native side
                    // by value.
                    routingStrategySetLazyNetworkLoadingParameters.Invoke(handle, parameters, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Turns constraint handling on or off for the handle; enabled is forwarded as given, with
        /// no default or check on the managed side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyEnableConstraints(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This calls the constraint-enable entry.
                    routingStrategyEnableConstraints.Invoke(handle, enabled, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Sets whether preferred constraints are obeyed. This is a separate switch from
        /// RoutingStrategyEnableConstraints, and this wrapper neither calls nor checks that one.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyObeyPreferredConstraints(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategyObeyPreferredConstraints.Invoke(handle, enabled, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Forwards the driving-direction flag for the handle unchanged; the method returns nothing
        /// and reports failure only through ThrowForError.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyIgnoreDrivingDirection(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategyIgnoreDrivingDirection.Invoke(handle, enabled, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// value is unsigned, so a negative penalty cannot be expressed here; a caller holding an
        /// int must convert it first, and an unchecked cast of -1 would arrive as 4294967295.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategySetUTurnPenalty(IntPtr handle, uint value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategySetUTurnPenalty.Invoke(handle, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Returns the total memory usage reported for the handle as a UIntPtr, which is 32 bits
        /// wide in a 32-bit process and 64 bits in a 64-bit one; reading it with ToUInt64 gives the
        /// full value in either.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static UIntPtr RoutingGetTotalMemoryUsage(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    UIntPtr returnValue;
                    // The default assignment only gives the local a value before the call; the
                    // native result overwrites it.
                    returnValue = default(UIntPtr);
                    GBError error;
                    IntPtr errorMessage;
                    returnValue = routingGetTotalMemoryUsage.Invoke(handle, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    // The value is returned only after ThrowForError returns, so a reported error
                    // replaces the result rather than accompanying it.
                    return returnValue;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Adds no checks of its own: startLocation and wantValidConstraints go straight through.
        /// Because constraints and timeZone are ref arguments written in place, whatever the native
        /// side leaves in them is visible to the caller even if ThrowForError then throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingGetConstraints(IntPtr handle, LatLon startLocation, ref IntPtr constraints, uint times, ref Zennetia.SyraLor.TimeZone timeZone, bool wantValidConstraints)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // constraints and timeZone are passed by ref, so the native side may replace both.
                    // times is passed through unchanged.
                    routingGetConstraints.Invoke(handle, startLocation, ref constraints, times, ref timeZone, wantValidConstraints, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// entries is passed by value, so the pointer in the caller's variable is left as it was
        /// after this call; the wrapper does not zero it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingFreeConstraints(IntPtr handle, IntPtr entries)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This calls the free-constraints entry with entries. After a successful call,
                    // entries should be treated as released by the native side and not passed
                    // again.
                    routingFreeConstraints.Invoke(handle, entries, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Unlike most wrappers here, the managed name differs from the field it calls,
        /// routingGetIntersectionAppearance. appearance is passed by ref, so the caller provides
        /// the storage and receives the filled IntersectionAppearanceUnmanaged in that same
        /// variable; intersection is an IntPtr forwarded as given.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GetIntersectionAppearance(IntPtr handle, IntPtr intersection, ref IntersectionAppearanceUnmanaged appearance)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingGetIntersectionAppearance.Invoke(handle, intersection, ref appearance, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// value is an int rather than a bool and is forwarded unchanged, so which values are
        /// accepted is decided on the native side, not here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategySetTollRoads(IntPtr handle, int value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategySetTollRoads.Invoke(handle, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Reads the handle's vehicle spec into an out struct; ApplyVehicleSpec sends a VehicleSpec
        /// back through routingSetVehicleSpec, so these two methods together allow a read, edit and
        /// apply sequence.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingGetVehicleSpec(IntPtr handle, out VehicleSpec vehicleSpec)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingGetVehicleSpec.Invoke(handle, out vehicleSpec, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// The managed name ApplyVehicleSpec maps to the routingSetVehicleSpec field. vehicleSpec
        /// is passed by value, so the caller's struct is not changed by the call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ApplyVehicleSpec(IntPtr handle, VehicleSpec vehicleSpec)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingSetVehicleSpec.Invoke(handle, vehicleSpec, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// unsafe is needed only because links is a raw ulong pointer; the method does no pointer
        /// arithmetic itself and forwards links and linkCount exactly as received.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void RoutingSetBondedLinks(IntPtr handle, ulong* links, int linkCount)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // The pointer is handed over as it is, with no copy. The caller must keep the
                    // ulong data pinned and at least linkCount elements long for the whole call.
                    // linkCount is the number of elements, not bytes; for example, 3 links means 24
                    // bytes.
                    GBError error;
                    IntPtr errorMessage;
                    routingSetBondedLinks.Invoke(handle, links, linkCount, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// linkIds is a managed array with a separate linkCount; the wrapper does not compare the
        /// two, so keeping linkCount within linkIds.Length is left to the caller. fromLink, the
        /// three LatLon points and speedMph all go through by value.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingCreateConstraintWithSpeedLimit(IntPtr handle, ulong fromLink, ulong[] linkIds, int linkCount, LatLon startLocation, LatLon firstIntersectionLocation, LatLon endLocation, uint speedMph)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingCreateConstraintWithSpeedLimit.Invoke(handle, fromLink, linkIds, linkCount, startLocation, firstIntersectionLocation, endLocation, speedMph, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// The last argument, penaltyCentiseconds, counts hundredths of a second by its name, so a
        /// 2.5-second penalty would be passed as 250.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingCreateConstraintWithTimePenalty(IntPtr handle, ulong fromLink, ulong[] linkIds, int linkCount, LatLon startLocation, LatLon firstIntersectionLocation, LatLon endLocation, uint penaltyCentiseconds)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This differs from RoutingCreateConstraintWithSpeedLimit only in the native entry
                    // it calls, which is the time-penalty constraint.
                    routingCreateConstraintWithTimePenalty.Invoke(handle, fromLink, linkIds, linkCount, startLocation, firstIntersectionLocation, endLocation, penaltyCentiseconds, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// value is an int, unlike the bool on/off setters in this class, and it is forwarded
        /// without any range check.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyForbidRoadCrossing(IntPtr handle, int value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This calls the forbid-road-crossing entry with value.
                    routingStrategyForbidRoadCrossing.Invoke(handle, value, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Forwards the ferry flag for the handle; like the other bool setters here, it returns
        /// nothing and reports failure only through ThrowForError.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategySetUseFerries(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingStrategySetUseFerries.Invoke(handle, enabled, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// resetType is forwarded as is; nothing here checks that it is a defined RouteResetType
        /// member, so an integer cast to the enum also reaches the native side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingResetNetwork(IntPtr handle, RouteResetType resetType)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingResetNetwork.Invoke(handle, resetType, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// cancelHandle is passed by value and never read here; what it does during the cull is up
        /// to the native side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingCullRoute(IntPtr handle, ref IntPtr startAppearance, ref IntPtr finalAppearance, IntPtr cancelHandle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This calls the cull-route entry. The startAppearance and finalAppearance
                    // pointers may be replaced by the native side, so the caller must use the values
                    // that come back.
                    routingCullRoute.Invoke(handle, ref startAppearance, ref finalAppearance, cancelHandle, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// One of the wrappers with no routing handle: it works from the FeatureInfo street and
        /// linkNo. result is a by-ref gb_address the caller provides, and the native int comes back
        /// only if ThrowForError does not throw.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int SyraLorQueryLinkInfo(FeatureInfo street, uint linkNo, ref Zennetia.SyraLor.GBMarshalHelper.gb_address result, uint[] points, ref int pointCount, uint maxPoints)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnValue;
                    returnValue = 0;
                    GBError error;
                    IntPtr errorMessage;
                    // pointCount is passed by ref: the native side may update it as entries are
                    // written into points, and maxPoints bounds it. The points array should hold at
                    // least maxPoints entries.
                    returnValue = syraLorQueryLinkInfo.Invoke(street, linkNo, ref result, points, ref pointCount, maxPoints, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnValue;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Takes no routing handle. context is an opaque IntPtr passed alongside callback and never
        /// read here. If native code keeps callback after returning, the caller must keep the
        /// delegate reachable, since this method stores no reference to it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int InflatingBoxesQueryStreetLinksWithinRectangle(ref Rectangle rectangle, RouteLinkResultCallback callback, IntPtr context)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnValue;
                    returnValue = 0;
                    GBError error;
                    IntPtr errorMessage;
                    // rectangle is passed by ref, so the caller's Rectangle itself is what the
                    // native side sees and may write to.
                    returnValue = inflatingBoxesQueryStreetLinksWithinRectangle.Invoke(ref rectangle, callback, context, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnValue;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Takes the rectangle by value, unlike InflatingBoxesQueryStreetLinksWithinRectangle,
        /// which takes it by ref. data is an out struct filled by the native call, and the int
        /// result is returned after ThrowForError.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int NewLinkClassificationQueryStreetLinkRouteClass(ulong linkId, Rectangle rectangle, out NewClassificationData data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnValue;
                    returnValue = 0;
                    GBError error;
                    IntPtr errorMessage;
                    returnValue = newLinkClassificationQueryStreetLinkRouteClass.Invoke(linkId, rectangle, out data, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnValue;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Takes no input and returns the handle that most other methods in this class take first.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateRouting()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr returnValue;
                    returnValue = default(IntPtr);
                    GBError error;
                    IntPtr errorMessage;
                    // The new native routing handle belongs to the caller, who must release it
                    // with DeleteRouting. The second output is the error message pointer, kept
                    // apart from the returned handle.
                    returnValue = createRouting.Invoke(out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    // The handle is returned only when ThrowForError came back normally, so a
                    // reported failure surfaces as an exception rather than as a returned value.
                    return returnValue;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// handle is passed by value, so this call does not change the caller's copy of it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void DeleteRouting(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This deletes the native routing object. The handle must not be used again
                    // after this call, even by RoutingClearNetwork.
                    deleteRouting.Invoke(handle, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// Takes no reset type, unlike RoutingResetNetwork, which passes a RouteResetType to a
        /// separate native entry.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingClearNetwork(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This clears the loaded network but leaves the handle itself alive, unlike
                    // DeleteRouting.
                    routingClearNetwork.Invoke(handle, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// callback is a Route.RouteCallback delegate handed to the native side together with the
        /// handle. The wrapper keeps no reference to it, so if native code calls it after this
        /// method returns, the caller must keep the delegate reachable, because the garbage
        /// collector does not count references held by native code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RoutingSetOnLinkDone(IntPtr handle, Route.RouteCallback callback)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    routingSetOnLinkDone.Invoke(handle, callback, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            throw Settings.LoadError;
        }
    }
}
