/*
 * Wraps native routing calls as static methods over delegate fields of the same partial class. The
 * calls cover virtual intersections, link details, the routing clock, network dumps, speed
 * profiles, cost models, U-turn handling, search tuning flags and network loading parameters.
 * Every method has one shape: if Settings.LoadError is set, it throws that stored exception.
 * Otherwise it invokes the native delegate with the caller's arguments plus an error code and a
 * message pointer, and passes those two to ErrorHandler.ThrowForError before returning. Access
 * violations raised inside the call are caught and rethrown as new managed exceptions, and the
 * static constructor calls NativeMethods2.EnsureLoaded before any of these methods can run.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    internal partial class NativeRouting2
    {
        /// <summary>
        /// On .NET Framework, HandleProcessCorruptedStateExceptions lets the catch block below see
        /// an AccessViolationException raised in native code, which ordinary catch blocks would not
        /// receive. The count returned here comes straight from routingGetNumVirtuals, with no
        /// range check on this side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static int RoutingGetNumVirtuals(IntPtr handle)
        {
            // LoadError is tested on every call, not once. After a failed load, each caller gets
            // the stored exception instead of reaching the delegate invocation.
            if (Settings.LoadError == null)
            {
                // The try covers only the native call and its error check. The LoadError throw
                // below sits outside it and is never wrapped or converted.
                try
                {
                    // The zero is replaced by the Invoke result before anything reads it.
                    int val = 0;
                    GBError err;
                    IntPtr msgPtr;
                    // err and msgPtr are out parameters of the delegate call, and ThrowForError
                    // reads them right after it.
                    val = routingGetNumVirtuals.Invoke(handle, out err, out msgPtr);
                    // Any exception ThrowForError raises skips the return, so the caller never
                    // receives a count from a call whose error code caused a throw.
                    ErrorHandler.ThrowForError(err, msgPtr);
                    return val;
                }
                catch (AccessViolationException e)
                {
                    // The new exception is built from the message alone. The caller gets a fresh
                    // AccessViolationException without the original stack trace and without an
                    // inner exception.
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            // Reached only when LoadError is non-null. The stored exception object itself is
            // thrown, so repeated calls throw the same instance.
            throw Settings.LoadError;
        }
        /// <summary>
        /// Forwards index and intersection to the native routingGetVirtual call. The intersection is
        /// passed by reference, so the native side may read it, replace it, or both.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingGetVirtual(IntPtr handle, int index, ref IntPtr intersection)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // A by-reference IntPtr is written back to the caller's variable when Invoke
                    // returns. If ThrowForError then throws, intersection already holds whatever
                    // the native side wrote.
                    routingGetVirtual.Invoke(handle, index, ref intersection, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Fills all ref arguments from the native linkGetUniDetails call for one link. The flags
        /// come back as a native pointer; reading them is left to the caller.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void LinkGetUniDetails(IntPtr handle, IntPtr link, ref uint distance, ref ulong linkId, ref IntPtr flags, ref ushort linkNo, ref FeatureInfo street, ref IntPtr other, ref IntPtr prev, ref uint isMask)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // All eight ref arguments are written back when Invoke returns, before
                    // ThrowForError runs. If it throws, a caller that catches the exception finds
                    // these variables holding whatever the native side left in them.
                    linkGetUniDetails.Invoke(handle, link, ref distance, ref linkId, ref flags, ref linkNo, ref street, ref other, ref prev, ref isMask, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// currentTime is filled by the native routingGetCurrentTime call. As an out parameter it is
        /// always assigned before ThrowForError runs.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingGetCurrentTime(IntPtr handle, out double currentTime)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingGetCurrentTime.Invoke(handle, out currentTime, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
            // Throwing here also satisfies definite assignment for currentTime, since no path
            // leaves the method normally without Invoke having assigned it.
            throw Settings.LoadError;
        }
        /// <summary>
        /// Passes seconds straight to the native routingSetCurrentTime call. No range check is
        /// made here, so the native side decides which values are accepted.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingSetCurrentTime(IntPtr handle, double seconds)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // seconds is passed by value and unconverted, including NaN or infinities,
                    // which a double can carry.
                    routingSetCurrentTime.Invoke(handle, seconds, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Hands a managed RouteKeepOutFunc to native code. A marshaled function pointer stays
        /// valid only while its delegate is reachable, and this method keeps no reference to value.
        /// The caller must therefore hold the delegate for as long as the native strategy may
        /// invoke it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingSetKeepout(IntPtr strategy, RoutingStrategy.RouteKeepOutFunc value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingSetKeepout.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Sends path to native code as a NUL-terminated UTF-8 byte string; routed is passed
        /// unchanged. For example, "net.txt" becomes 8 bytes, its seven characters plus the
        /// appended zero, and a character outside ASCII takes two to four bytes. A null path
        /// concatenates to just "\0", so native code receives an empty string.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static unsafe void RoutingDumpNetwork(IntPtr handle, string path, bool routed)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // fixed pins the temporary byte array so the garbage collector cannot move it
                    // while native code reads through the pointer. The pin ends when the block
                    // closes, so the pointer is valid only for the duration of the Invoke.
                    fixed (byte* bytes = Encoding.UTF8.GetBytes((path + "\0")))
                    {
                        GBError err;
                        IntPtr msgPtr;
                        routingDumpNetwork.Invoke(handle, bytes, routed, out err, out msgPtr);
                        ErrorHandler.ThrowForError(err, msgPtr);
                    }
                    // The return comes after the fixed block has closed, so the pin has already
                    // been released by the time control returns.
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
        /// Returns the int result of the native linkIsSuper call. other and prev are passed by
        /// reference and may be updated by it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static int LinkIsSuper(IntPtr link, ref IntPtr other, ref IntPtr prev)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int val = 0;
                    GBError err;
                    IntPtr msgPtr;
                    // Unlike the handle-based calls, only the link pointer identifies what is
                    // queried. The int result is returned as-is, and what its values mean is left
                    // to callers.
                    val = linkIsSuper.Invoke(link, ref other, ref prev, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
                    return val;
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
        /// Applies a profile pointer to the strategy for the given Country. The profile memory
        /// stays with the caller, since nothing here frees it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetProfile(IntPtr strategy, Country country, IntPtr profile)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetProfile.Invoke(strategy, country, profile, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Takes exactly the same arguments as RoutingStrategySetProfile. On this side, the only
        /// difference is which native delegate is invoked.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetProfileWithVehicleSpec(IntPtr strategy, Country country, IntPtr profile)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetProfileWithVehicleSpec.Invoke(strategy, country, profile, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Sets one speed on the profile through the native routingProfileSetSpeed call. The speed
        /// category and functional class are passed through unchecked as uint keys.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingProfileSetSpeed(IntPtr profile, uint speedCategory, uint functionalClass, double speed)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // The setter's native name carries no unit, while the matching getter's native
                    // name says km/h. Nothing on this side converts between them, so speed reaches
                    // native code exactly as given.
                    routingProfileSetSpeed.Invoke(profile, speedCategory, functionalClass, speed, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Reads back through the native routingProfileGetSpeedKmh call, using the same speed
        /// category and functional class pair that the setter takes.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingProfileGetSpeedKmh(IntPtr profile, uint speedCategory, uint functionalClass, out double speedKmh)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // speedKmh is assigned only by Invoke. On the LoadError path the method throws
                    // instead, which is why leaving that out parameter unassigned there compiles.
                    routingProfileGetSpeedKmh.Invoke(profile, speedCategory, functionalClass, out speedKmh, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Copies the strategy's street link cost model into a managed CostModelDataStreetLinks
        /// through an out parameter. SetStreetLinkCostModel takes an IntPtr instead, so writing a
        /// model back requires the caller to place the struct in unmanaged memory first.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void GetStreetLinkCostModel(IntPtr strategy, out CostModelDataStreetLinks data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyGetCostModelDataStreetLinks.Invoke(strategy, out data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Takes the cost model as a raw pointer. The caller owns that memory and must keep it
        /// valid at least for the duration of the call, and nothing here frees it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetStreetLinkCostModel(IntPtr strategy, IntPtr data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetCostModelDataStreetLinks.Invoke(strategy, data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Follows the same get/set pairing as the street link model, for CostModelDataGeneral:
        /// this getter fills a struct, and SetGeneralCostModel takes a pointer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void GetGeneralCostModel(IntPtr strategy, out CostModelDataGeneral data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyGetCostModelDataGeneral.Invoke(strategy, out data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// data is an unmanaged pointer owned by the caller, as with the street link setter; no
        /// struct marshaling happens here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetGeneralCostModel(IntPtr strategy, IntPtr data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetCostModelDataGeneral.Invoke(strategy, data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Same pairing again, for CostModelDataUTurn: this getter fills a struct, while
        /// SetUTurnCostModel expects a pointer to caller-managed memory.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void GetUTurnCostModel(IntPtr strategy, out CostModelDataUTurn data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyGetCostModelDataUTurn.Invoke(strategy, out data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// The caller keeps ownership of the block data points to; nothing here frees it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetUTurnCostModel(IntPtr strategy, IntPtr data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetCostModelDataUTurn.Invoke(strategy, data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Sets the boolean U-turn flag through routingStrategyAllowUTurns. The dead end case has
        /// its own setter, SetDeadendUTurnBehavior, which takes an enum instead of a bool.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategyAllowUTurns(IntPtr strategy, bool value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyAllowUTurns.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// The managed and native names differ: the DeadendUTurnBehavior value goes to
        /// routingStrategyAllowUTurnsAtDeadend, so the enum's underlying numbers are what native
        /// code receives.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetDeadendUTurnBehavior(IntPtr strategy, DeadendUTurnBehavior value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyAllowUTurnsAtDeadend.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Value goes to the native routingStrategySetRoutePeripheralNonpenalizedRadiusKm call.
        /// RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm reads the same setting back.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm(IntPtr strategy, double value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // No check for negative, zero or non-finite values is made before the call, so
                    // any double reaches native code.
                    routingStrategySetRoutePeripheralNonpenalizedRadiusKm.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Returns the value stored by RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm, via
        /// routingStrategyGetRoutePeripheralNonpenalizedRadiusKm.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static double RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm(IntPtr strategy)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    double val = 0;
                    GBError err;
                    IntPtr msgPtr;
                    // The double comes back from native code unconverted. It is returned only if
                    // ThrowForError does not throw.
                    val = routingStrategyGetRoutePeripheralNonpenalizedRadiusKm.Invoke(strategy, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
                    return val;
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
        /// Writes the native A* speed setting, in metres per second as the native call's name says.
        /// RoutingStrategyGetAstarSpeedMetersPerSecond reads it back.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetAstarSpeedMetersPerSecond(IntPtr strategy, double value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // value must already be in metres per second. For example, a speed of 90 km/h
                    // is passed as 90 / 3.6 = 25.
                    routingStrategySetAstarSpeedMetersPerSecond.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Returns the value stored by RoutingStrategySetAstarSpeedMetersPerSecond.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static double RoutingStrategyGetAstarSpeedMetersPerSecond(IntPtr strategy)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    double val = 0;
                    GBError err;
                    IntPtr msgPtr;
                    // The result is returned unconverted, so a caller wanting km/h multiplies by
                    // 3.6: 25 becomes 90.
                    val = routingStrategyGetAstarSpeedMetersPerSecond.Invoke(strategy, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
                    return val;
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
        /// Toggles the native routingStrategySetEnableHeuristic flag. RoutingStrategyGetEnableHeuristic
        /// reads it back.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetEnableHeuristic(IntPtr strategy, bool value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // The bool is passed straight to the native delegate; no state is kept on the
                    // managed side, so the getter always asks native code.
                    routingStrategySetEnableHeuristic.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Reports the flag through an out bool rather than a return value, unlike the double
        /// getters. On the LoadError path, value stays unassigned because the method throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategyGetEnableHeuristic(IntPtr strategy, out bool value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyGetEnableHeuristic.Invoke(strategy, out value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Reads the native AlwaysExpandSuperLinks flag. RoutingStrategySetAlwaysExpandSuperLinks writes
        /// the same flag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategyGetAlwaysExpandSuperLinks(IntPtr strategy, out bool value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    // value is assigned by Invoke and read by the caller only if ThrowForError
                    // does not throw.
                    routingStrategyGetAlwaysExpandSuperLinks.Invoke(strategy, out value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Writes the flag that RoutingStrategyGetAlwaysExpandSuperLinks reads back. Nothing is
        /// cached here, so each read goes to the native strategy.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetAlwaysExpandSuperLinks(IntPtr strategy, bool value)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategySetAlwaysExpandSuperLinks.Invoke(strategy, value, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// Fills a NetworkLoadingParamsData from the strategy through an out parameter, in the same
        /// way as the cost model getters.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void GetNetworkLoadingParams(IntPtr strategy, out NetworkLoadingParamsData data)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError err;
                    IntPtr msgPtr;
                    routingStrategyGetNetworkLoadingParameters.Invoke(strategy, out data, out err, out msgPtr);
                    ErrorHandler.ThrowForError(err, msgPtr);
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
        /// A static constructor runs once, before any static method of NativeRouting2 executes, so
        /// NativeMethods2.EnsureLoaded has been called before the first LoadError check. If
        /// EnsureLoaded throws, type initialization fails, and every later use of the class raises
        /// TypeInitializationException.
        /// </summary>
        static NativeRouting2()
        {
            NativeMethods2.EnsureLoaded();
        }
    }
}
