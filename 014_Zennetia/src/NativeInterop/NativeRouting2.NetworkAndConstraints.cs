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
        /// The attribute lets the catch below see an AccessViolationException raised inside native
        /// code; on .NET 4 such corrupted-state exceptions otherwise pass by managed catch blocks.
        /// Every wrapper in this class has the same shape: check the load state, call the native
        /// entry, turn its error output into an exception, and rethrow access violations.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void LoadNetwork(IntPtr handle, NetworkLoadingParamsData parameters)
        {
            // A non-null Settings.LoadError means the native engine failed to load, so no native
            // entry is called. The stored exception is thrown at the end of the method instead.
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The native call reports failure only through the error code and the message
                    // pointer, never by throwing. They must be passed to ThrowForError before
                    // anything returns.
                    routingStrategySetNetworkLoadingParameters.Invoke(handle, parameters, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    // This must run right after the native call. If it is skipped, a failed load
                    // returns as if it succeeded.
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
                    return;
                }
                catch (AccessViolationException e)
                {
                    // Only the message is carried over. The new exception has no inner exception
                    // and starts a fresh stack trace, so the native fault location is not kept.
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            // The same stored exception instance is rethrown on every call while the engine is
            // unloaded, so every wrapper fails the same way.
            throw Settings.LoadError;
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void CreateLazyNetwork(IntPtr handle, out LazyNetworkLoadingParamsData parameters)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The out parameter is filled by the native side. If ThrowForError throws, the
                    // caller gets no usable value, because the exception ends the call before it
                    // returns.
                    routingStrategyGetLazyNetworkLoadingParameters.Invoke(handle, out parameters, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void LoadLazyNetwork(IntPtr handle, LazyNetworkLoadingParamsData parameters)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The caller builds these parameters, often from a prior CreateLazyNetwork
                    // result. They go to the native side by value.
                    routingStrategySetLazyNetworkLoadingParameters.Invoke(handle, parameters, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetNetworkFlag(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the constraint-enable entry, whatever the wrapper's name says.
                    routingStrategyEnableConstraints.Invoke(handle, enabled, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetRouteFlag(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the preferred-constraints entry; enabled is passed through
                    // unchanged.
                    routingStrategyObeyPreferredConstraints.Invoke(handle, enabled, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetTrafficFlag(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the ignore-driving-direction entry, so true means the driving
                    // direction is ignored.
                    routingStrategyIgnoreDrivingDirection.Invoke(handle, enabled, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetCacheSize(IntPtr handle, uint value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The value goes to the U-turn penalty entry. It is unsigned, so negative
                    // penalties cannot be expressed.
                    routingStrategySetUTurnPenalty.Invoke(handle, value, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static UIntPtr GetHandleCount(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    UIntPtr _SystemUIntPtr;
                    _SystemUIntPtr = default(UIntPtr);
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The result is the native total memory usage, kept as UIntPtr so its width
                    // follows the process bitness. It is read before the error check, but it is
                    // returned only when no error was reported.
                    _SystemUIntPtr = routingGetTotalMemoryUsage.Invoke(handle, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
                    return _SystemUIntPtr;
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ConvertToLocalTime(IntPtr handle, LatLon location, ref IntPtr buffer, uint count, ref Zennetia.SyraLor.TimeZone timeZone, bool flag)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The buffer and timeZone are passed by ref, so the native side may replace
                    // both. The count is taken to describe how many entries the buffer holds.
                    routingGetConstraints.Invoke(handle, location, ref buffer, count, ref timeZone, flag, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void BindHandle(IntPtr handle, IntPtr other)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the free-constraints entry with other. After a successful call,
                    // other should be treated as released by the native side and not passed again.
                    routingFreeConstraints.Invoke(handle, other, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void GetIntersectionAppearance(IntPtr handle, IntPtr intersection, ref IntersectionAppearanceUnmanaged appearance)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The appearance struct is filled in place, so the caller must pass an
                    // initialised variable.
                    routingGetIntersectionAppearance.Invoke(handle, intersection, ref appearance, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetIntOption(IntPtr handle, int value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The toll-road setting is passed as an int, so its meaning is defined by the
                    // native side.
                    routingStrategySetTollRoads.Invoke(handle, value, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void CreateVehicleSpec(IntPtr handle, out VehicleSpec vehicleSpec)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The vehicle spec is read out of the engine. Pair it with ApplyVehicleSpec to
                    // change a setting and write it back.
                    routingGetVehicleSpec.Invoke(handle, out vehicleSpec, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ApplyVehicleSpec(IntPtr handle, VehicleSpec vehicleSpec)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The spec goes by value. Changes the caller makes afterwards have no effect
                    // until this is called again.
                    routingSetVehicleSpec.Invoke(handle, vehicleSpec, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void SetRawBuffer(IntPtr handle, ulong* values, int count)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // The pointer is handed over as it is, with no copy. The caller must keep the
                    // ulong data pinned and at least count elements long for the whole call. The
                    // count is the number of elements, not bytes; for example, 3 links means 24
                    // bytes.
                    void* _SystemVoidPtr = (void*)values;
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    routingSetBondedLinks.Invoke(handle, _SystemVoidPtr, count, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ComputeRouteWithWaypoints(IntPtr handle, ulong linkId, ulong[] linkIds, int linkCount, LatLon location, LatLon from, LatLon to, uint amount)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the speed-limit constraint entry. The linkCount is passed
                    // separately and should not exceed linkIds.Length.
                    routingCreateConstraintWithSpeedLimit.Invoke(handle, linkId, linkIds, linkCount, location, from, to, amount, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ComputeRouteWithWaypointsSecondary(IntPtr handle, ulong linkId, ulong[] linkIds, int linkCount, LatLon location, LatLon from, LatLon to, uint amount)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This differs from ComputeRouteWithWaypoints only in the native entry it
                    // calls, which is the time-penalty constraint.
                    routingCreateConstraintWithTimePenalty.Invoke(handle, linkId, linkIds, linkCount, location, from, to, amount, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetMaxResults(IntPtr handle, int value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the forbid-road-crossing entry with value, whatever the wrapper's
                    // name says.
                    routingStrategyForbidRoadCrossing.Invoke(handle, value, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetOptimizeFlag(IntPtr handle, bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the use-ferries entry, so enabled turns ferry use on or off.
                    routingStrategySetUseFerries.Invoke(handle, enabled, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ResetRoute(IntPtr handle, RouteResetType resetType)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The resetType chooses what the native network reset clears.
                    routingResetNetwork.Invoke(handle, resetType, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void GetNearestEdge(IntPtr handle, ref IntPtr first, ref IntPtr second, IntPtr context)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This calls the cull-route entry. The first and second pointers may be
                    // replaced by the native side, so the caller must use the values that come
                    // back.
                    routingCullRoute.Invoke(handle, ref first, ref second, context, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static int GetFeatureAddresses(FeatureInfo feature, uint index, ref Zennetia.SyraLor.GBMarshalHelper.gb_address address, uint[] ids, ref int count, uint maxCount)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int _SystemInt32;
                    _SystemInt32 = 0;
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The count is passed by ref: the native side may update it as entries are
                    // written into ids, and maxCount bounds it. The ids array should hold at least
                    // maxCount entries.
                    _SystemInt32 = syraLorQueryLinkInfo.Invoke(feature, index, ref address, ids, ref count, maxCount, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
                    return _SystemInt32;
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

        [HandleProcessCorruptedStateExceptions]
        internal static int QueryRectangle(ref Rectangle rectangle, RouteLinkResultCallback callback, IntPtr context)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int _SystemInt32;
                    _SystemInt32 = 0;
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The callback may be invoked during this call with context passed back
                    // unchanged. The return value comes from the native query and is returned only
                    // when no error was reported.
                    _SystemInt32 = inflatingBoxesQueryStreetLinksWithinRectangle.Invoke(ref rectangle, callback, context, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
                    return _SystemInt32;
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

        [HandleProcessCorruptedStateExceptions]
        internal static int ClassifyRectangle(ulong linkId, Rectangle rectangle, out NewClassificationData data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int _SystemInt32;
                    _SystemInt32 = 0;
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // The data output is valid only when the call returns normally.
                    _SystemInt32 = newLinkClassificationQueryStreetLinkRouteClass.Invoke(linkId, rectangle, out data, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
                    return _SystemInt32;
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

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateHandle2()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _SystemIntPtr;
                    _SystemIntPtr = default(IntPtr);
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr2;
                    // The new native routing handle belongs to the caller, who must release it
                    // with DisposeHandle. The second output is the error message pointer, kept
                    // apart from the returned handle.
                    _SystemIntPtr = createRouting.Invoke(out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr2);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr2);
                    return _SystemIntPtr;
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

        [HandleProcessCorruptedStateExceptions]
        internal static void DisposeHandle(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This deletes the native routing object. The handle must not be used again
                    // after this call, even by ReleaseHandle.
                    deleteRouting.Invoke(handle, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void ReleaseHandle(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // This clears the loaded network but leaves the handle itself alive, unlike
                    // DisposeHandle.
                    routingClearNetwork.Invoke(handle, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SetRouteOptions(IntPtr handle, Route.RouteCallback callback)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _ZennetiaSyraLorInternalGBError;
                    IntPtr _SystemIntPtr;
                    // If the native side stores this callback for later link-done notifications,
                    // the caller must keep the delegate reachable until it is replaced or the
                    // handle is deleted. Otherwise it could be collected while native code still
                    // holds it.
                    routingSetOnLinkDone.Invoke(handle, callback, out _ZennetiaSyraLorInternalGBError, out _SystemIntPtr);
                    ErrorHandler.ThrowForError(_ZennetiaSyraLorInternalGBError, _SystemIntPtr);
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
