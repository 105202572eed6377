/*
 * Declares the native function signatures of a routing interop layer, plus static wrappers that
 * call native routing functions through delegate fields. Each wrapper follows one path: if
 * Settings.LoadError holds an exception, throw it without calling native code; otherwise invoke
 * the delegate, pass the returned error code and message pointer to ErrorHandler.ThrowForError,
 * and replace a caught AccessViolationException with a new one carrying its message. Values
 * produced by a call reach the caller only after ThrowForError has run. Three wrappers read
 * discarded AP entries from one router handle: a count, a pointer per int index, and a message
 * copied into a caller buffer.
 */
namespace NativeInterop {
    [BindNativeMethods]
    internal partial class NativeRouting2 {
        /// <summary>
        /// Every signature in this class ends with the same pair: an out GBError code and an out
        /// IntPtr to a native message. The wrappers hand that pair straight to
        /// ErrorHandler.ThrowForError, so a new signature must keep both trailing out parameters in
        /// this order. The TypeName strings name the native type behind each IntPtr or pointer.
        /// Managed code sees only untyped handles, so passing a strategy handle where a router
        /// handle is expected still compiles.
        /// </summary>
        private delegate System.IntPtr GetHandleWithError(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingEnsureIntersectionExistsCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.LatLon loc, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetCostModelDataUTurnCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("CostModelDataUTurn*")] System.IntPtr costModelDataUTurn, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategyAllowUTurnsCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, bool allowUTurns, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// Both appearance pointers are passed by ref, so native code receives their current values
        /// and can write other pointers back into the caller's variables. cancelHandle is passed by
        /// value.
        /// </summary>
        private delegate void RouteBetweenAppearances([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("IntersectionAppearance*")] ref System.IntPtr startApp, [TypeName("IntersectionAppearance*")] ref System.IntPtr finalApp, [TypeName("const int *")] System.IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// The file name crosses as a raw byte pointer rather than a string, so the caller produces
        /// the bytes and must keep them fixed in memory while the call runs. The int result comes
        /// back alongside the error pair.
        /// </summary>
        private unsafe delegate int RoutingWriteNetworkToFileCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("RoutingStrategy*")] System.IntPtr strategy, Zennetia.SyraLor.Rectangle bounds, byte* _filename, bool includeTurnCosts, bool includeConstraints, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate double GetSpeedFactor([TypeName("RoutingStrategy*")] System.IntPtr strat, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategyGetNetworkLoadingParametersCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, out Zennetia.SyraLor.Routing.NetworkLoadingParamsData networkLoadingParams, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetProfileWithVehicleSpecCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, Zennetia.SyraLor.Country country, [TypeName("RoutingProfile*")] System.IntPtr profile, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingSetVehicleSpecCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void BehaviorSetPropertiesCallback([TypeName("AbstractRouterBehavior*")] System.IntPtr behavior, bool allowsFallback, bool allowsDetour, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr CreateVehicleCostModel([TypeName("RoutingStrategy*")] System.IntPtr strat, Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.UIntPtr GetRouterSize([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// maxSize travels beside the managedMessage pointer. RoutingGetDiscardedAPMessage below
        /// passes the same pointer-plus-size pair.
        /// </summary>
        private delegate void CopyEntryMessage([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, int entryIdx, [TypeName("char*")] System.IntPtr managedMessage, int maxSize, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategyGetCostModelDataUTurnCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("CostModelDataUTurn")] out Zennetia.SyraLor.Routing.CostModelDataUTurn costModelDataUTurn, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetLazyNetworkLoadingParametersCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("LazyNetworkLoadingParamsDataGen")] Zennetia.SyraLor.Routing.LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// Eight values are passed by ref, so C# requires the caller to assign each one before the
        /// call. The link id is 64-bit (uint64 natively), and flags, other and prev arrive as raw
        /// native pointers.
        /// </summary>
        private delegate void GetLinkDetails([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("Link*")] System.IntPtr link, ref uint distance, [TypeName("uint64")] ref ulong linkid, [TypeName("const link_flags*")] ref System.IntPtr flags, ref ushort linkno, ref Zennetia.SyraLor.FeatureInfo street, [TypeName("Intersection*")] ref System.IntPtr other, [TypeName("Link*")] ref System.IntPtr prev, ref uint isMask, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// handle is an IntPtr already holding a function pointer, so no delegate is marshaled
        /// here. The caller decides where that pointer comes from and how long it stays valid.
        /// </summary>
        private delegate void RegisterRectangleCallback(Zennetia.SyraLor.Rectangle rec, [MarshalSpec(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] System.IntPtr handle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private unsafe delegate void LoadRouter([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, byte* _filename, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate int GetLinkSpeed([TypeName("LinkEditDatabase*")] System.IntPtr native, ulong linkid, Zennetia.SyraLor.Traffic.TrafficDirectionType direction, out int out_speed, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// Stops arrive as an untyped pointer plus numStops. Nothing on the managed side ties the
        /// two, so numStops must match the number of RouteStopFull records the pointer addresses.
        /// </summary>
        private unsafe delegate void CalculateRoute([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("RouteStopFull*")] void* _stops, int numStops, [TypeName("RoutingStrategy*")] System.IntPtr strat, bool quick, Zennetia.SyraLor.Routing.RouteTypes routeType, [TypeName("const int *")] System.IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void GetAddressForLocation([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.LatLon loc, ref Zennetia.SyraLor.GBMarshalHelper.gb_address gba, ref Zennetia.SyraLor.GBMarshalHelper.ExtendedAddressInfo gei, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void CancelRouting([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("const int *")] System.IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// linkids is a managed array and length is a separate int. The marshaler does not link
        /// them, so length must not exceed linkids.Length.
        /// </summary>
        private delegate void CalculateLinkPath([TypeName("SyraLor::Routing::Router*")] System.IntPtr router, [TypeName("uint64")] ulong fromLink, [TypeName("uint64*")] ulong[] linkids, int length, Zennetia.SyraLor.LatLon startLoc, Zennetia.SyraLor.LatLon firstInterLoc, Zennetia.SyraLor.LatLon endLoc, uint speedMph, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr CreateRouteFromLocation([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.LatLon loc, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr LinkEditCreateCallback(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate int GetIntersectionCount([TypeName("Intersection*")] System.IntPtr intersection, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void CreateCompositeLinksAndSaveForGBFSCallback(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingGetCalcInfoCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("RouteCalcInfo*")] System.IntPtr info, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// As with CalculateLinkPath, the count numRadii is passed apart from the radii array and
        /// must not exceed radii.Length.
        /// </summary>
        private delegate void ClassifyLinks(Zennetia.SyraLor.Internal.LinkClassifierParams parameters, int numRadii, uint[] radii, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void ClearRouter([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// forbid is an int, not a bool like the neighbouring strategy setters, so the value passes
        /// to native code without bool marshaling.
        /// </summary>
        private delegate void RoutingStrategyForbidRoadCrossingCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, int forbid, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void ApplyCountryProfile([TypeName("RoutingStrategy*")] System.IntPtr strat, Zennetia.SyraLor.Country country, [TypeName("RoutingProfile*")] System.IntPtr profile, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingSetBehaviorCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("AbstractRouterBehavior*")] System.IntPtr UnmanagedBehavior, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void CompileLinkEdits([TypeName("LinkEditDatabase*")] System.IntPtr native, [TypeName("TransactionalRepository*")] System.IntPtr transactionalRepo, [TypeName("LinkEditDatabase::WarningDelegate")] Zennetia.SyraLor.Routing.LinkEdit.CompiledLinkEdits.WarningCallback warnDel, [TypeName("LinkEditDatabase::PolygonQueryDelegate")] Zennetia.SyraLor.Routing.LinkEdit.CompiledLinkEdits.PolygonQueryCallback polyDel, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void GetProfileSpeed([TypeName("RoutingProfile*")] System.IntPtr profile, uint speedCat, uint funcClass, out double speedKmh, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategyGetCostModelDataGeneralCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("CostModelDataGeneral")] out Zennetia.SyraLor.Routing.CostModelDataGeneral costModelDataGeneral, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingUnmanagedProfileSetVehicleSpecCallback([TypeName("RoutingProfile*")] System.IntPtr profile, Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// points is a managed uint array, num_points is passed by ref (read in and written back),
        /// and max_points is a separate bound. max_points must not exceed points.Length.
        /// </summary>
        private delegate int SyraLorQueryLinkInfoCallback(Zennetia.SyraLor.FeatureInfo street, uint link_no, ref Zennetia.SyraLor.GBMarshalHelper.gb_address result, uint[] points, ref int num_points, uint max_points, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private unsafe delegate void RoutingAddStopNodeCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("RouteStopFull*")] void* _stop, int stopIndex, bool isWaypoint, [TypeName("const int *")] System.IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetEnableHeuristicCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, bool enableHeuristic, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr CreateRouterHandle([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// cb is a managed delegate marshaled as a native function pointer, and userObj is
        /// forwarded unchanged as an opaque pointer. The marshaler keeps cb reachable only while
        /// this call runs.
        /// </summary>
        private delegate int ForEachInRectangle(ref Zennetia.SyraLor.Rectangle rect, [MarshalSpec(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] RouteLinkResultCallback cb, System.IntPtr userObj, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void CalculateStopTimeDistance(ref Zennetia.SyraLor.Routing.RouteStopFullUnmanaged stop, bool calcTimeAndDist, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetDiscardBadAPsCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, bool discardBadAPs, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetLinkEditsCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("LinkEditDatabase*")] System.IntPtr linkEdits, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// The NetworkIterator&amp; native parameter crosses as a plain IntPtr, so the caller
        /// supplies the address of the iterator.
        /// </summary>
        private delegate System.IntPtr GetNextNetworkIterator([TypeName("NetworkIterator&")] System.IntPtr iIter, [TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void ResetRouting([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.Routing.RouteResetType type, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// entries has the same LinkConstraintData** type that RoutingGetConstraintsCallback fills
        /// through its ref constraints parameter.
        /// </summary>
        private delegate void RoutingFreeConstraintsCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, [TypeName("LinkConstraintData**")] System.IntPtr entries, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate int ClassifyNewLink([TypeName("uint64")] ulong linkid, Zennetia.SyraLor.Rectangle rect, out Zennetia.SyraLor.Internal.NewClassificationData ncData, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void ResetProfile([TypeName("RoutingProfile*")] System.IntPtr profile, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetCostModelDataStreetLinksCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("CostModelDataStreetLinks*")] System.IntPtr costModelDataStreeLinks, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// The base name crosses as a byte pointer, so the caller keeps those bytes fixed for the
        /// call.
        /// </summary>
        private unsafe delegate void OpenRepository(byte* _iBaseName, uint iRepoId, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetCostModelDataGeneralCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [TypeName("CostModelDataGeneral*")] System.IntPtr costModelDataGeneral, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// func is a managed delegate marshaled as a function pointer. If native code keeps that
        /// pointer after the call returns, the delegate instance must stay referenced from managed
        /// code, because the garbage collector does not see references held by native code.
        /// </summary>
        private delegate void RoutingSetKeepoutCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, [MarshalSpec(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] Zennetia.SyraLor.Routing.RoutingStrategy.RouteKeepOutFunc func, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RoutingStrategySetAllowedVehicleTypesCallback([TypeName("RoutingStrategy*")] System.IntPtr strat, uint funcClass, Zennetia.SyraLor.Routing.VehicleType vt, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// constraints and tz are passed by ref, so both carry values in and can be overwritten by
        /// the native call.
        /// </summary>
        private delegate void RoutingGetConstraintsCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.LatLon startLoc, [TypeName("LinkConstraintData**")] ref System.IntPtr constraints, uint times, ref Zennetia.SyraLor.TimeZone tz, bool wantValidConstraints, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr CreateRoutingCallback(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate System.IntPtr CreateRouteHandleAt([TypeName("SyraLor::Routing::Router*")] System.IntPtr routing, Zennetia.SyraLor.LatLon loc, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate System.IntPtr CreateSuperLinkHandle(Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec, bool useAllSuperLinks, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// Links arrive as an untyped pointer to uint64 values plus numLinks. The count must match
        /// the number of values the pointer addresses.
        /// </summary>
        private unsafe delegate void RoutingSetBondedLinksCallback([TypeName("SyraLor::Routing::Router*")] System.IntPtr router, [TypeName("uint64*")] void* _links, int numLinks, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// Sets two flags on a native behavior object. On .NET Framework, the attribute lets the
        /// catch below see an AccessViolationException raised in native code, which otherwise could
        /// not be caught here.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static void BehaviorSetProperties(System.IntPtr behavior, bool allowsFallback, bool allowsDetour) {
            // When Settings.LoadError holds an exception, no native call is made and that stored
            // object is thrown as is. Because the same instance is thrown again on every call, its
            // stack trace shows the latest throw.
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // Invoke fills delegateError and delegateErrorMessage. ThrowForError runs
                    // right after, before anything else uses the call's results.
                    behaviorSetProperties.Invoke(behavior, allowsFallback, allowsDetour, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    // Only the message is carried over; the original exception is not kept as an
                    // inner exception. Because the new exception is created in managed code,
                    // callers can catch it without the attribute.
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a pointer to a CustomRoutingAccessKeyList to the router. The caller owns the list
        /// and must keep it fixed in memory for the whole call, for example inside a fixed block or
        /// in unmanaged memory.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static unsafe void RoutingSetCustomRoutingAccessKeys(System.IntPtr routing, RoutingNativeBridge.CustomRoutingAccessKeyList* customRoutingAccessKeys) {
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    // The typed pointer converts implicitly to the void* of the native signature; the
                    // data is not copied.
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    routingSetCustomRoutingAccessKeys.Invoke(routing, customRoutingAccessKeys, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Reads a strategy's DiscardBadAPs flag into discardBadAPs, which the native call writes
        /// directly. If ThrowForError then throws, the caller never gets the value. When LoadError
        /// is set, the method throws before anything is assigned.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingStrategyGetDiscardBadAPs(System.IntPtr strategy, out bool discardBadAPs) {
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    routingStrategyGetDiscardBadAPs.Invoke(strategy, out discardBadAPs, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Counterpart of RoutingStrategyGetDiscardBadAPs. It takes the same strategy handle, but
        /// passes the flag by value instead of out.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static void RoutingStrategySetDiscardBadAPs(System.IntPtr strategy, bool discardBadAPs) {
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    routingStrategySetDiscardBadAPs.Invoke(strategy, discardBadAPs, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the native pointer for one discarded AP entry of a router. entryIndex is an int,
        /// while RoutingGetNumberOfDiscardedAPEntries reports a UIntPtr, so a caller looping over
        /// entries converts the count first. The wrapper checks no range and passes the index
        /// unchanged.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr RoutingGetDiscardedAPsPtr(System.IntPtr routing, int entryIndex) {
            // This IntPtr.Zero is never what a caller receives. Every path either returns the
            // invoked value from inside the try or throws.
            var returnValue = default(System.IntPtr);
            
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    returnValue = routingGetDiscardedAPsPtr.Invoke(routing, entryIndex, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    // Because the return sits inside the try after ThrowForError, the pointer
                    // leaves only once the error pair has been checked.
                    return returnValue;
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Copies the message of one discarded AP entry into the buffer at message. Nothing is
        /// allocated here; message and maxSize pass through unchanged, so the caller allocates the
        /// buffer, chooses its size and reads it afterwards.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static void RoutingGetDiscardedAPMessage(System.IntPtr routing, int entryIndex, System.IntPtr message, int maxSize) {
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    routingGetDiscardedAPMessage.Invoke(routing, entryIndex, message, maxSize, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the number of discarded AP entries as a UIntPtr, which is 32 bits wide in a
        /// 32-bit process and 64 bits in a 64-bit one. A count above int.MaxValue cannot be turned
        /// into the int entryIndex that the two neighbouring wrappers take.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static System.UIntPtr RoutingGetNumberOfDiscardedAPEntries(System.IntPtr routing) {
            var returnValue = default(System.UIntPtr);
            
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // The count is stored before ThrowForError runs, but it leaves the method only
                    // on the return below.
                    returnValue = routingGetNumberOfDiscardedAPEntries.Invoke(routing, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return returnValue;
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes jarg1 and jarg2, in that order, to the routingStitchMultiCountrySuperLinks
        /// delegate and checks its error pair like the other wrappers. It returns nothing and reads
        /// no other value from the two pointers.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        internal static void Attach(System.IntPtr jarg1, System.IntPtr jarg2) {
            if ((Zennetia.SyraLor.Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // The delegate field's name differs from the method name, so a search for the
                    // native binding has to use routingStitchMultiCountrySuperLinks rather than
                    // Attach.
                    routingStitchMultiCountrySuperLinks.Invoke(jarg1, jarg2, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                } catch (System.AccessViolationException ave) {
                    throw new System.AccessViolationException(ave.Message);
                }
            } else {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
    }
}
