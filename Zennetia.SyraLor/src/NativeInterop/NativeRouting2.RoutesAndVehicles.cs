/*
 * Wraps a set of native routing, stop and vehicle-profile entry points in managed static methods
 * that all follow one pattern. Each method first checks Settings.LoadError and throws that stored
 * exception if it is set; otherwise it calls the matching Invoker member, which fills an error
 * code and an error context through out parameters. Those two values go to
 * ErrorHandler.ThrowForError, and a result is returned only if that call comes back normally. An
 * AccessViolationException raised during the call is caught and thrown again as a new exception.
 * The wrappers keep no state of their own, so every IntPtr handle is passed through unchanged and
 * its lifetime stays with the caller.
 */
namespace NativeInterop
{
    internal partial class NativeRouting2
    {
        /// <summary>
        /// Hands a managed callback and an opaque userData pointer to native code. The wrapper
        /// keeps no reference to the delegate once it returns, so the caller must keep it reachable
        /// for as long as native code may call it. Otherwise the garbage collector can reclaim it
        /// while native code still holds the function pointer.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetRoutingOptions(System.IntPtr handle,
            RouteCustomEvalCallback callback,
            System.IntPtr userData)
        {
            // The load check comes before any native work, so a library that failed to load never
            // reaches the invoker. Every wrapper in this class starts with the same check.
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The invoker assigns error and errorContext through out parameters. They are
                    // read only after the native call has fully returned.
                    SetRoutingOptionsInvoker.Invoke(handle,
                        callback, userData, out error,
                        out errorContext);
                    // Nothing runs after this call, so it is what turns a native error code into
                    // managed behaviour for this setter.
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    // The new exception carries only the original message, not the original object
                    // or its stack trace. On .NET Framework, the
                    // HandleProcessCorruptedStateExceptions attribute on the method is what lets
                    // this catch see an access violation at all.
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                // The same stored exception instance is thrown on every call while the load error
                // is set. Throwing an existing object again replaces its stack trace with this
                // throw site.
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Registers a NativeTimeCostCallback against the given handle; unlike SetRoutingOptions,
        /// no user-data pointer is passed. The same reachability rule applies: the delegate is not
        /// stored here, so the caller must keep it alive while native code may invoke it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetRouteFlags(System.IntPtr handle,
            NativeTimeCostCallback callback)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Only the handle and the callback go in. The two out values are the whole
                    // error channel for this call.
                    SetRouteFlagsInvoker.Invoke(handle,
                        callback, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Attaches a RouteProgressCallback to a router handle. The delegate type comes from the
        /// Routing.NativeRouting class, so callers pass the same delegate type that class declares.
        /// As with the other callback setters, this method keeps no reference to the delegate.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetRouteSearchOptions(System.IntPtr router,
            Zennetia.SyraLor.Routing.NativeRouting.RouteProgressCallback progressCallback)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Any AccessViolationException thrown by the native side during registration
                    // is caught below and thrown again.
                    SetRouteSearchOptionsInvoker.Invoke(router,
                        progressCallback, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Sends a managed array of RouteStopFullUnmanaged to native code along with a separate
        /// count. The count is not checked against stops.Length here, so the caller must keep
        /// stopCount within the array bounds.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetRouteStops(System.IntPtr router,
            Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops, int stopCount)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Standard interop marshals the array for the duration of this call only.
                    // Native code must not keep a pointer into it after the call returns.
                    SetRouteStopsInvoker.Invoke(router,
                        stops, stopCount, out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// The widest stop-array call in this file: it takes the stops, an output stop passed by
        /// ref, a strategy handle, several flags and options, a LinkCost value, and an index array
        /// with its own count. All values are forwarded in declaration order, and the error out
        /// parameters are appended last.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void ComputeRoute(System.IntPtr router,
            Zennetia.SyraLor.Routing.RouteStopFullUnmanaged[] stops, int stopCount,
            ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged resultStop, int resultIndex,
            System.IntPtr strategy, bool firstFlag, int option,
            Zennetia.SyraLor.Routing.LinkCost linkCost, bool secondFlag,
            int[] indices, int indexCount, System.IntPtr callbackContext)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Because resultStop is passed by ref, whatever the native side writes into it
                    // is visible to the caller once the call returns. This holds even if
                    // ThrowForError then throws, since the write happens first.
                    ComputeRouteInvoker.Invoke(router,
                        stops, stopCount, ref resultStop,
                        resultIndex, strategy, firstFlag,
                        option, linkCost, secondFlag,
                        indices, indexCount, callbackContext,
                        out error, out errorContext);
                    // Any value written to resultStop is already in place when this check runs, so
                    // a caller that catches the resulting exception may see a partly updated stop.
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Lets native code fill or reset a single RouteStopFullUnmanaged in place through a ref
        /// parameter. The bool is forwarded unchanged, and the caller's struct is the storage the
        /// native side writes to.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void InitializeStop(ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged stop,
            bool flag)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The ref argument points directly at the caller's variable, so no copy has to
                    // be made back afterwards.
                    InitializeStopInvoker.Invoke(ref stop, flag,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes a raw pointer rather than an array, so the caller owns pinning. The memory behind
        /// stop must stay fixed and hold at least count elements until the call returns. A count of
        /// zero is passed through as is, and this method does not check it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal unsafe static void UpdateStopBuffer(System.IntPtr router,
            Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stop, int count,
            bool flag, System.IntPtr callbackContext)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // The typed pointer is converted to void* because the invoker takes an untyped
                    // buffer; the address is unchanged.
                    void* stopsPointer = stop;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // callbackContext is an opaque pointer passed straight through, and this
                    // wrapper never reads it.
                    UpdateStopBufferInvoker.Invoke(router,
                        stopsPointer, count, flag,
                        callbackContext, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Pointer-based like UpdateStopBuffer: stops must point to stopCount valid, fixed elements
        /// for the length of the call. The strategy handle, the flag, the RouteTypes value and the
        /// callback context are all forwarded unchanged.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal unsafe static void FindRoutes(System.IntPtr router,
            Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stops, int stopCount,
            System.IntPtr strategy, bool flag,
            Zennetia.SyraLor.Routing.RouteTypes routeType, System.IntPtr callbackContext)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // Converted to void* to match the invoker signature; the
                    // RouteStopFullUnmanaged layout is what the native side is given.
                    void* stopsPointer = stops;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // No result comes back from this call; any output is through the stop memory
                    // or the native router state.
                    FindRoutesInvoker.Invoke(router,
                        stopsPointer, stopCount, strategy,
                        flag, routeType, callbackContext,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the invoker's int result and also fills three IntPtr refs, a double total cost
        /// through ref, and resultCount through out. The refs start with whatever the caller
        /// passed, so the native side can read them as inputs as well as write them.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal unsafe static int ComputeRouteCount(System.IntPtr router,
            System.IntPtr network, int fromIndex, int toIndex,
            int limit, Zennetia.SyraLor.Routing.RouteTypes routeType,
            Zennetia.SyraLor.Routing.LinkCost linkCost, int option,
            ref System.IntPtr firstResult, ref System.IntPtr secondResult,
            ref double totalCost, bool flag, ref System.IntPtr thirdResult,
            out int resultCount, System.IntPtr callbackContext)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // The initial zero is always overwritten by the invoker's return value before
                    // it is used.
                    int result = 0;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // resultCount is an out parameter, so it is definitely assigned once this call
                    // returns, even if ThrowForError throws afterwards.
                    result = ComputeRouteCountInvoker.Invoke(router,
                        network, fromIndex, toIndex,
                        limit, routeType, linkCost,
                        option, ref firstResult, ref secondResult,
                        ref totalCost, flag, ref thirdResult,
                        out resultCount, callbackContext, out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    // Reached only when ThrowForError returns normally. In every other case the
                    // caller gets an exception and no count.
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Same pointer contract as FindRoutes, with the RouteTypes argument placed before the stop
        /// buffer. Argument order here follows the invoker's signature, not the other stop methods.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal unsafe static void SolveRoute(System.IntPtr router,
            Zennetia.SyraLor.Routing.RouteTypes routeType,
            Zennetia.SyraLor.Routing.RouteStopFullUnmanaged* stops, int stopCount,
            bool flag, System.IntPtr callbackContext)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // The caller must keep the buffer pinned until the native call returns.
                    void* stopsPointer = stops;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    SolveRouteInvoker.Invoke(router,
                        routeType, stopsPointer, stopCount,
                        flag, callbackContext,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a filter string to native code as a null-terminated UTF-8 byte buffer. For
        /// example, "ab" becomes the three bytes 61 62 00. A null filter turns into the string "\0"
        /// through concatenation, so native code receives an empty C string rather than a null
        /// pointer.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal unsafe static int CountInRectangle(System.IntPtr router,
            System.IntPtr network, Zennetia.SyraLor.Rectangle bounds,
            string filter, bool firstFlag, bool secondFlag)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    // The trailing "\0" is appended before encoding, so the terminator is always
                    // part of the array. The fixed statement pins that temporary array only until
                    // the block ends, so native code must not keep filterBytes after it returns.
                    // Multi-byte characters expand: "é" gives two bytes plus the terminator.
                    fixed (byte* filterBytes = System.Text.Encoding.UTF8.GetBytes(filter + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError error;
                        System.IntPtr errorContext;
                        // The Rectangle is passed by value together with both bools. The int
                        // returned here is the method's result.
                        result = CountInRectangleInvoker.Invoke(router,
                            network, bounds, filterBytes,
                            firstFlag, secondFlag,
                            out error, out errorContext);
                        ErrorHandler.ThrowForError(error,
                            errorContext);
                    }
                    // The return sits outside the fixed block because the count is a plain int and
                    // no longer needs the pinned buffer.
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Reads data for one intersection handle into a caller-owned IntersectionUnmanaged through
        /// a ref parameter. The method itself returns nothing; the struct is the result.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void GetIntersection(System.IntPtr router,
            System.IntPtr intersectionHandle, ref Zennetia.SyraLor.Routing.IntersectionUnmanaged intersection)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Writes through the ref go straight into the caller's struct and stay there
                    // even if an error is reported afterwards.
                    GetIntersectionInvoker.Invoke(router,
                        intersectionHandle, ref intersection, out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Looks up a node handle for a LatLon and returns it as a raw IntPtr. The wrapper does not
        /// check that value, so a zero pointer coming back is handed to the caller unchanged.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr FindNearestNode(System.IntPtr router,
            Zennetia.SyraLor.LatLon location)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    // The default assignment is replaced by the invoker result on the next
                    // statement. It only gives result a value before the call.
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = FindNearestNodeInvoker.Invoke(router,
                        location, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Same shape as FindNearestNode, using a separate invoker, and the returned IntPtr is
        /// passed through unchecked.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr FindNearestLink(System.IntPtr router,
            Zennetia.SyraLor.LatLon location)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = FindNearestLinkInvoker.Invoke(router,
                        location, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the invoker's int for one handle. The value is returned only after ThrowForError
        /// has seen the error code.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int GetCount(System.IntPtr handle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // Only the handle goes in, and the count comes back as the return value rather
                    // than through an out parameter.
                    result = GetCountInvoker.Invoke(handle,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Creates a native object from a single bool and returns its IntPtr. Ownership of that
        /// pointer passes to the caller, since the wrapper keeps no copy.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateContext(bool useAllSupers)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The useAllSupers flag is forwarded unchanged; nothing is checked in managed
                    // code.
                    result = CreateContextInvoker.Invoke(useAllSupers,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Applies a VehicleSpec to an existing profile handle. The struct is passed by value, so
        /// the native side works on a copy and the caller's spec is not changed.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetVehicleSpec(System.IntPtr profile,
            Zennetia.SyraLor.Routing.VehicleSpec spec)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    SetVehicleSpecInvoker.Invoke(profile,
                        spec, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a managed double array to native code with no separate length argument. How many
        /// elements native code reads is therefore up to the native side, and the caller must
        /// supply an array of the size it expects.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetVehicleWeights(System.IntPtr profile, double[] weights)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The array is marshalled only for the duration of this call and is not kept
                    // in managed code.
                    SetVehicleWeightsInvoker.Invoke(profile,
                        weights, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Builds a new profile from a VehicleSpec and a bool and returns the resulting IntPtr.
        /// Like the other Create methods, it stores nothing, so the caller holds the only managed
        /// reference to the handle.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateVehicleProfile(Zennetia.SyraLor.Routing.VehicleSpec spec,
            bool useAllSupers)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The spec is passed by value, so later changes to the caller's struct do not
                    // affect the created profile through this call.
                    result = CreateVehicleProfileInvoker.Invoke(spec,
                        useAllSupers, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Combines an existing strategy handle with a VehicleSpec and returns a new IntPtr. The
        /// strategy handle must stay valid for the call; this method does not check it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateVehicleRoute(System.IntPtr strategy,
            Zennetia.SyraLor.Routing.VehicleSpec spec)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = CreateVehicleRouteInvoker.Invoke(strategy,
                        spec, out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no arguments; only the error out parameters are passed. The returned IntPtr is the
        /// caller's to manage.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateDefault()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = CreateDefaultInvoker.Invoke(out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Same parameterless pattern as CreateDefault, backed by its own invoker.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateInstance()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = CreateInstanceInvoker.Invoke(out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// A third parameterless factory with the same pattern. Each of these three calls creates
        /// and returns its own handle with no caching here.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateHandle()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result;
                    result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    result = CreateHandleInvoker.Invoke(out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a handle back to native code for release. Nothing in managed code clears or
        /// tracks it, so the caller must not use the same IntPtr afterwards.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void Release(System.IntPtr profile)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // The release goes through the same error channel as every other call, so a
                    // native failure here still reaches ThrowForError.
                    ReleaseInvoker.Invoke(profile, out error,
                        out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a network handle to native code for disposal. It is a static wrapper rather than
        /// an IDisposable implementation, so nothing guards against calling it twice with the same
        /// pointer.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void Dispose(System.IntPtr network)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorContext;
                    // After this call returns, the caller must treat the network pointer as no
                    // longer valid.
                    DisposeInvoker.Invoke(network,
                        out error, out errorContext);
                    ErrorHandler.ThrowForError(error,
                        errorContext);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
    }
}
