/*
 * Declares, as private static delegate fields of NativeRouting2, bindings to functions exported by
 * the native "syralor" library. Every field carries a NativeLibrary attribute with three things:
 * that library name, an exported symbol whose name begins with "_interop_", and the Cdecl calling
 * convention. The field's own delegate type supplies the managed signature for the call. None of
 * the fields has an initializer, so each holds null until it is assigned, and invoking one before
 * then throws NullReferenceException. Being private, they can be reached only from code inside
 * NativeRouting2.
 */
namespace NativeInterop {
  using System.Runtime.InteropServices;

  [BindNativeMethods]
  internal partial class NativeRouting2 {
    /// <summary>
    /// A field's delegate type does not have to share its entry point's name; here the symbol
    /// ending in GetNumVirtuals is held through GetRouterStatusDelegate. What counts is that the
    /// delegate's parameter and return types agree with the native function, because nothing in
    /// these declarations checks that. A mismatch shows up only at call time, as wrong values or a
    /// corrupted call.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetNumVirtuals", CallingConvention = CallingConvention.Cdecl)]
    private static GetRouterStatusDelegate routingGetNumVirtuals;

    /// <summary>
    /// Cdecl makes the caller remove the arguments from the stack after the call returns. The
    /// delegate type's argument list therefore has to match the native one exactly in count and
    /// size for the stack to stay balanced.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetVirtual", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetVirtualCallback routingGetVirtual;

    [NativeLibrary("syralor", EntryPoint = "_interop_LinkGetUniDetails", CallingConvention = CallingConvention.Cdecl)]
    private static GetLinkDetails linkGetUniDetails;

    /// <summary>
    /// The read and write exports for the same value are bound through two different delegate
    /// types, GetRouterResultDelegate here and RoutingSetCurrentTimeCallback below. If the native
    /// type of that value changes, both delegate declarations must change together.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetCurrentTime", CallingConvention = CallingConvention.Cdecl)]
    private static GetRouterResultDelegate routingGetCurrentTime;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetCurrentTime", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetCurrentTimeCallback routingSetCurrentTime;

    /// <summary>
    /// The keepout export has its own delegate type and shares none with the other setters. A
    /// change to its native parameters touches only RoutingSetKeepoutCallback.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetKeepout", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetKeepoutCallback routingSetKeepout;

    /// <summary>
    /// This field is typed LoadFileDelegate although its symbol ends in DumpNetwork. When tracing a
    /// call, search by field name or entry point string rather than by delegate type name.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingDumpNetwork", CallingConvention = CallingConvention.Cdecl)]
    private static LoadFileDelegate routingDumpNetwork;

    [NativeLibrary("syralor", EntryPoint = "_interop_LinkIsSuper", CallingConvention = CallingConvention.Cdecl)]
    private static FindPrevLinkDelegate linkIsSuper;

    /// <summary>
    /// The plain profile setter and the WithVehicleSpec variant below are separate exports with
    /// separate delegate types. Assigning one field does not make the other usable.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetProfile", CallingConvention = CallingConvention.Cdecl)]
    private static ApplyCountryProfile routingStrategySetProfile;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetProfileWithVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetProfileWithVehicleSpecCallback routingStrategySetProfileWithVehicleSpec;

    /// <summary>
    /// Speed is written through RoutingProfileSetSpeedCallback and read back through
    /// GetProfileSpeed, whose entry point names its unit as Kmh. These fields do no unit
    /// conversion, so callers must supply and expect whatever unit the native side uses.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingProfileSetSpeed", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingProfileSetSpeedCallback routingProfileSetSpeed;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingProfileGetSpeedKmh", CallingConvention = CallingConvention.Cdecl)]
    private static GetProfileSpeed routingProfileGetSpeedKmh;

    /// <summary>
    /// Three cost-model sections (StreetLinks, General, UTurn) each get their own read and write
    /// export, and all six fields have distinct delegate types. Any shared layout between the
    /// sections is not expressed here.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetCostModelDataStreetLinks", CallingConvention = CallingConvention.Cdecl)]
    private static GetStreetLinkCostModelDelegate routingStrategyGetCostModelDataStreetLinks;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetCostModelDataStreetLinks", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetCostModelDataStreetLinksCallback routingStrategySetCostModelDataStreetLinks;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetCostModelDataGeneral", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyGetCostModelDataGeneralCallback routingStrategyGetCostModelDataGeneral;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetCostModelDataGeneral", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetCostModelDataGeneralCallback routingStrategySetCostModelDataGeneral;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetCostModelDataUTurn", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyGetCostModelDataUTurnCallback routingStrategyGetCostModelDataUTurn;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetCostModelDataUTurn", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetCostModelDataUTurnCallback routingStrategySetCostModelDataUTurn;

    /// <summary>
    /// The two AllowUTurns exports and the SetUTurnPenalty export further down are three
    /// independent symbols. A caller that wants them consistent has to invoke each one itself.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyAllowUTurns", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyAllowUTurnsCallback routingStrategyAllowUTurns;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyAllowUTurnsAtDeadend", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyAllowUTurnsAtDeadendCallback routingStrategyAllowUTurnsAtDeadend;

    /// <summary>
    /// The entry point names give this radius in kilometres, and the setter and getter use
    /// unrelated delegate type names (SetRadiusDelegate, GetSpeedFactor). Nothing here converts
    /// units or ties the two signatures together.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm", CallingConvention = CallingConvention.Cdecl)]
    private static SetRadiusDelegate routingStrategySetRoutePeripheralNonpenalizedRadiusKm;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm", CallingConvention = CallingConvention.Cdecl)]
    private static GetSpeedFactor routingStrategyGetRoutePeripheralNonpenalizedRadiusKm;

    /// <summary>
    /// The entry point names give this speed in metres per second, while the profile speed getter
    /// above names kilometres per hour. The two values are separate exports, and no conversion
    /// between them happens in this class.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetAstarSpeedMetersPerSecond", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetAstarSpeedMetersPerSecondCallback routingStrategySetAstarSpeedMetersPerSecond;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetAstarSpeedMetersPerSecond", CallingConvention = CallingConvention.Cdecl)]
    private static GetStrategyValueDelegate routingStrategyGetAstarSpeedMetersPerSecond;

    /// <summary>
    /// The heuristic flag is written and read through different delegate types. Any boolean
    /// marshalling width is fixed by those delegate declarations, not by this attribute.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetEnableHeuristic", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetEnableHeuristicCallback routingStrategySetEnableHeuristic;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetEnableHeuristic", CallingConvention = CallingConvention.Cdecl)]
    private static GetHeuristicEnabledDelegate routingStrategyGetEnableHeuristic;

    /// <summary>
    /// The getter for this flag is declared before its setter, the reverse of most pairs here.
    /// Declaration order has no effect on binding or on the order of calls.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetAlwaysExpandSuperLinks", CallingConvention = CallingConvention.Cdecl)]
    private static GetAlwaysExpandSlinksDelegate routingStrategyGetAlwaysExpandSuperLinks;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetAlwaysExpandSuperLinks", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetAlwaysExpandSuperLinksCallback routingStrategySetAlwaysExpandSuperLinks;

    /// <summary>
    /// Both the eager and the lazy network-loading parameters get a read and a write export, four
    /// distinct symbols in all. Changing one set has no effect on the other through these fields.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetNetworkLoadingParameters", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyGetNetworkLoadingParametersCallback routingStrategyGetNetworkLoadingParameters;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetNetworkLoadingParameters", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetNetworkLoadingParametersCallback routingStrategySetNetworkLoadingParameters;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetLazyNetworkLoadingParameters", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyGetLazyNetworkLoadingParametersCallback routingStrategyGetLazyNetworkLoadingParameters;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetLazyNetworkLoadingParameters", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetLazyNetworkLoadingParametersCallback routingStrategySetLazyNetworkLoadingParameters;

    /// <summary>
    /// Enabling constraints and obeying preferred constraints are separate symbols with separate
    /// delegate types. Setting one does not set the other.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyEnableConstraints", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyEnableConstraintsCallback routingStrategyEnableConstraints;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyObeyPreferredConstraints", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyObeyPreferredConstraintsCallback routingStrategyObeyPreferredConstraints;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyIgnoreDrivingDirection", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyIgnoreDrivingDirectionCallback routingStrategyIgnoreDrivingDirection;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetUTurnPenalty", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetUTurnPenaltyCallback routingStrategySetUTurnPenalty;

    /// <summary>
    /// GetRouterSize, used here, and GetRouterSizeDelegate, used for the discarded-entry count near
    /// the end, are two different delegate types despite their similar names. Editing one does not
    /// change the other.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetTotalMemoryUsage", CallingConvention = CallingConvention.Cdecl)]
    private static GetRouterSize routingGetTotalMemoryUsage;

    /// <summary>
    /// The entry point names pair GetConstraints with FreeConstraints, and the two are bound
    /// through separate delegate types. Whatever one returns has to be accepted by the other's
    /// parameter list.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetConstraints", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetConstraintsCallback routingGetConstraints;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingFreeConstraints", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingFreeConstraintsCallback routingFreeConstraints;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetIntersectionAppearance", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetIntersectionAppearanceCallback routingGetIntersectionAppearance;

    /// <summary>
    /// The toll-road setter has its own delegate type, distinct from every other strategy setter
    /// declared in this class.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetTollRoads", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetTollRoadsCallback routingStrategySetTollRoads;

    /// <summary>
    /// The vehicle spec is read and written through separate exports. The profile and strategy
    /// variants that take a vehicle spec elsewhere in this class are further separate symbols.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetVehicleSpecCallback routingGetVehicleSpec;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetVehicleSpecCallback routingSetVehicleSpec;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetBondedLinks", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetBondedLinksCallback routingSetBondedLinks;

    /// <summary>
    /// Two constraint constructors exist, one per entry point suffix, and the speed-limit variant
    /// is typed CalculateLinkPath. Search by entry point when following a call to either.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCreateConstraintWithSpeedLimit", CallingConvention = CallingConvention.Cdecl)]
    private static CalculateLinkPath routingCreateConstraintWithSpeedLimit;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCreateConstraintWithTimePenalty", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingCreateConstraintWithTimePenaltyCallback routingCreateConstraintWithTimePenalty;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyForbidRoadCrossing", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyForbidRoadCrossingCallback routingStrategyForbidRoadCrossing;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetUseFerries", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetUseFerriesCallback routingStrategySetUseFerries;

    /// <summary>
    /// ResetNetwork and the ClearNetwork export further down are distinct symbols, bound through
    /// ResetRouting and ClearRouter respectively. Calling one does not stand in for the other.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingResetNetwork", CallingConvention = CallingConvention.Cdecl)]
    private static ResetRouting routingResetNetwork;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCullRoute", CallingConvention = CallingConvention.Cdecl)]
    private static RouteBetweenAppearances routingCullRoute;

    /// <summary>
    /// Some entry points carry a namespaced form ("_interop_SyraLor_...") instead of the shorter
    /// Routing or Link prefix. The field names drop that form, so grep the entry point string to
    /// match a field to its export.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLinkInfo", CallingConvention = CallingConvention.Cdecl)]
    private static SyraLorQueryLinkInfoCallback syraLorQueryLinkInfo;

    /// <summary>
    /// The rectangle query and the route-class query below live under different namespaced segments
    /// of the export names. They are typed ForEachInRectangle and ClassifyNewLink.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Routing_InflatingBoxesNetworkBuilder_QueryStreetLinksWithinRectangle", CallingConvention = CallingConvention.Cdecl)]
    private static ForEachInRectangle inflatingBoxesQueryStreetLinksWithinRectangle;

    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Routing_NewLinkClassificationNetworkBuilder_QueryStreetLinkRouteClass", CallingConvention = CallingConvention.Cdecl)]
    private static ClassifyNewLink newLinkClassificationQueryStreetLinkRouteClass;

    /// <summary>
    /// The entry point names pair CreateRouting with DeleteRouting through two distinct delegate
    /// types. Whatever the first yields has to fit the second's parameter list.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_CreateRouting", CallingConvention = CallingConvention.Cdecl)]
    private static CreateRoutingCallback createRouting;

    [NativeLibrary("syralor", EntryPoint = "_interop_DeleteRouting", CallingConvention = CallingConvention.Cdecl)]
    private static DeleteRoutingCallback deleteRouting;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingClearNetwork", CallingConvention = CallingConvention.Cdecl)]
    private static ClearRouter routingClearNetwork;

    /// <summary>
    /// These setters register functions with native code. If a managed delegate is passed through
    /// any of them, it must stay referenced for as long as native code may call it, because the
    /// garbage collector does not see native references and may otherwise collect it.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetOnLinkDone", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetOnLinkDoneCallback routingSetOnLinkDone;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetStrategyCustomFunc", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetStrategyCustomFuncCallback routingSetStrategyCustomFunc;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetStrategyKeyAccessPredicate", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetStrategyKeyAccessPredicateCallback routingSetStrategyKeyAccessPredicate;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetRouteProgress", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetRouteProgressCallback routingSetRouteProgress;

    /// <summary>
    /// The stop-node, matrix and stop-cost exports are separate symbols. Note that
    /// routingFreeStopCosts is typed CalculateStopTimeDistance, not a name that matches its entry
    /// point.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingBuildStopNodes", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingBuildStopNodesCallback routingBuildStopNodes;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCalculateMatrix", CallingConvention = CallingConvention.Cdecl)]
    private static CalculateStopsDelegate routingCalculateMatrix;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingFreeStopCosts", CallingConvention = CallingConvention.Cdecl)]
    private static CalculateStopTimeDistance routingFreeStopCosts;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingAddStopNode", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingAddStopNodeCallback routingAddStopNode;

    /// <summary>
    /// Field names follow the entry points but delegate names do not. routingInitNetwork is typed
    /// CalculateRoute, while routingCalculateRoute is typed CalculateLegsDelegate, which is easy to
    /// confuse when reading call sites.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingInitNetwork", CallingConvention = CallingConvention.Cdecl)]
    private static CalculateRoute routingInitNetwork;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCalculateRoute", CallingConvention = CallingConvention.Cdecl)]
    private static CalculateLegsDelegate routingCalculateRoute;

    /// <summary>
    /// The street-links-around-locations export is typed RouteStopsDelegate, and the
    /// network-writing export has its own callback type.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingAddStreetLinksAroundLocations", CallingConvention = CallingConvention.Cdecl)]
    private static RouteStopsDelegate routingAddStreetLinksAroundLocations;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingWriteNetworkToFile", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingWriteNetworkToFileCallback routingWriteNetworkToFile;

    /// <summary>
    /// Three intersection lookups are bound here. Each has a different delegate type:
    /// RoutingGetIntersectionCallback, CreateRouteFromLocation and CreateRouteHandleAt.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetIntersection", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetIntersectionCallback routingGetIntersection;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetOrCreateIntersectionAtPoint", CallingConvention = CallingConvention.Cdecl)]
    private static CreateRouteFromLocation routingGetOrCreateIntersectionAtPoint;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingQueryIntersectionAtPoint", CallingConvention = CallingConvention.Cdecl)]
    private static CreateRouteHandleAt routingQueryIntersectionAtPoint;

    /// <summary>
    /// The dead-end check is typed GetIntersectionCount. Its return marshalling is whatever that
    /// delegate declares.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingIntersectionIsDeadend", CallingConvention = CallingConvention.Cdecl)]
    private static GetIntersectionCount routingIntersectionIsDeadend;

    /// <summary>
    /// Profiles are obtained from several exports: plain, WithVehicleSpec, and a Find variant. Each
    /// export has its own delegate type, and the SetVehicleSpec and SetSpeedsKmh exports in between
    /// take their own signatures.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedProfile", CallingConvention = CallingConvention.Cdecl)]
    private static CreateSuperLinkIteratorDelegate routingUnmanagedProfile;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedProfileSetVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingUnmanagedProfileSetVehicleSpecCallback routingUnmanagedProfileSetVehicleSpec;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedProfileSetSpeedsKmh", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingUnmanagedProfileSetSpeedsKmhCallback routingUnmanagedProfileSetSpeedsKmh;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedProfileWithVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static CreateSuperLinkHandle routingUnmanagedProfileWithVehicleSpec;

    [NativeLibrary("syralor", EntryPoint = "_interop_FindRoutingUnmanagedProfileWithVehicleSpec", CallingConvention = CallingConvention.Cdecl)]
    private static CreateVehicleCostModel findRoutingUnmanagedProfileWithVehicleSpec;

    /// <summary>
    /// Three strategy exports (Fastest, Shortest, ForPedestrian) are bound through three unrelated
    /// delegate type names. All three are declared with the same library and convention as the
    /// rest.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedStrategyFastest", CallingConvention = CallingConvention.Cdecl)]
    private static CreateIteratorDelegate routingUnmanagedStrategyFastest;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedStrategyShortest", CallingConvention = CallingConvention.Cdecl)]
    private static CreateStrategyDelegate routingUnmanagedStrategyShortest;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedStrategyForPedestrian", CallingConvention = CallingConvention.Cdecl)]
    private static CreateHandleDelegate routingUnmanagedStrategyForPedestrian;

    /// <summary>
    /// The entry point names pair these deletes with the profile and strategy exports above. The
    /// delete delegates are typed ResetProfile and DisposeStrategyDelegate.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingDeleteProfile", CallingConvention = CallingConvention.Cdecl)]
    private static ResetProfile routingDeleteProfile;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingDeleteStrategy", CallingConvention = CallingConvention.Cdecl)]
    private static DisposeStrategyDelegate routingDeleteStrategy;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetIntersectionInfo", CallingConvention = CallingConvention.Cdecl)]
    private static GetAddressForLocation routingGetIntersectionInfo;

    /// <summary>
    /// Six journal exports are declared: record, set file, replay, get full stops, resume, end.
    /// Their delegate types include LoadRouter, GetStopCountDelegate and DisposeRouterDelegate, so
    /// match them by entry point, not by type name.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetRecordJournal", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetRecordJournalCallback routingSetRecordJournal;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetJournalFile", CallingConvention = CallingConvention.Cdecl)]
    private static LoadRouter routingSetJournalFile;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingReplayJournal", CallingConvention = CallingConvention.Cdecl)]
    private static GetStopCountDelegate routingReplayJournal;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetFullStops", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetFullStopsCallback routingGetFullStops;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingResumeJournal", CallingConvention = CallingConvention.Cdecl)]
    private static DisposeRouterDelegate routingResumeJournal;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingEndJournal", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingEndJournalCallback routingEndJournal;

    /// <summary>
    /// The ensure-intersection export is separate from the get-or-create and query exports above,
    /// with its own callback type.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingEnsureIntersectionExists", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingEnsureIntersectionExistsCallback routingEnsureIntersectionExists;

    /// <summary>
    /// The enhance-shortest and extra-processing-ratio exports each take their own delegate type.
    /// Neither is tied to the shortest strategy export by anything in this class.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyEnhanceShortestRouting", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyEnhanceShortestRoutingCallback routingStrategyEnhanceShortestRouting;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyExtraProcessingRatio", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategyExtraProcessingRatioCallback routingStrategyExtraProcessingRatio;

    /// <summary>
    /// The entry point names give a create, a delete and a next export for the network iterator.
    /// Their delegate types are CreateRouterHandle, DisposeIteratorDelegate and
    /// GetNextNetworkIterator.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingCreateNetworkIterator", CallingConvention = CallingConvention.Cdecl)]
    private static CreateRouterHandle routingCreateNetworkIterator;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingDeleteNetworkIterator", CallingConvention = CallingConvention.Cdecl)]
    private static DisposeIteratorDelegate routingDeleteNetworkIterator;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingNetworkIteratorNext", CallingConvention = CallingConvention.Cdecl)]
    private static GetNextNetworkIterator routingNetworkIteratorNext;

    /// <summary>
    /// Setting link edits on a strategy is a separate export from the link-edit database exports
    /// that follow.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetLinkEdits", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetLinkEditsCallback routingStrategySetLinkEdits;

    /// <summary>
    /// Four link-edit exports are named Create, Build, Lookup and Delete. The lookup is typed
    /// GetLinkSpeed and the delete LinkEditDatabaseDelegate.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_LinkEditCreate", CallingConvention = CallingConvention.Cdecl)]
    private static LinkEditCreateCallback linkEditCreate;

    [NativeLibrary("syralor", EntryPoint = "_interop_LinkEditBuild", CallingConvention = CallingConvention.Cdecl)]
    private static CompileLinkEdits linkEditBuild;

    [NativeLibrary("syralor", EntryPoint = "_interop_LinkEditLookup", CallingConvention = CallingConvention.Cdecl)]
    private static GetLinkSpeed linkEditLookup;

    [NativeLibrary("syralor", EntryPoint = "_interop_LinkEditDelete", CallingConvention = CallingConvention.Cdecl)]
    private static LinkEditDatabaseDelegate linkEditDelete;

    /// <summary>
    /// The classifier, the composite-link export and the R-tree utility use the namespaced
    /// "_interop_SyraLor_Routing_" form. The utility field is typed OpenRepository.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Routing_LinkClassifier_Classify", CallingConvention = CallingConvention.Cdecl)]
    private static ClassifyLinks linkClassifierClassify;

    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Routing_CreateCompositeLinksAndSaveForGBFS", CallingConvention = CallingConvention.Cdecl)]
    private static CreateCompositeLinksAndSaveForGBFSCallback createCompositeLinksAndSaveForGBFS;

    /// <summary>
    /// The super-link and new-link-classification info queries are typed RectangleHandleDelegate
    /// and RegisterRectangleCallback. Those names do not echo their entry points.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingQuerySuperLinkInfo", CallingConvention = CallingConvention.Cdecl)]
    private static RectangleHandleDelegate routingQuerySuperLinkInfo;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingQueryNewLinkClassificationInfo", CallingConvention = CallingConvention.Cdecl)]
    private static RegisterRectangleCallback routingQueryNewLinkClassificationInfo;

    [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Routing_Utils_RTreeIdxToWKT", CallingConvention = CallingConvention.Cdecl)]
    private static OpenRepository utilsRTreeIdxToWKT;

    /// <summary>
    /// Allowed vehicle types are written and read through distinct delegate types. Any flag or
    /// bitmask width is fixed by those signatures.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetAllowedVehicleTypes", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetAllowedVehicleTypesCallback routingStrategySetAllowedVehicleTypes;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetAllowedVehicleTypes", CallingConvention = CallingConvention.Cdecl)]
    private static GetVehicleTypeDelegate routingStrategyGetAllowedVehicleTypes;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetCalcInfo", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingGetCalcInfoCallback routingGetCalcInfo;

    /// <summary>
    /// Two behavior constructors (Dijkstra, ContractionHierarchy) are bound alongside set, delete
    /// and set-properties exports for behaviors.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedBehaviorDijkstra", CallingConvention = CallingConvention.Cdecl)]
    private static GetHandleWithError routingUnmanagedBehaviorDijkstra;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingUnmanagedBehaviorContractionHierarchy", CallingConvention = CallingConvention.Cdecl)]
    private static ContractionHierarchyFuncDelegate routingUnmanagedBehaviorContractionHierarchy;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetBehavior", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetBehaviorCallback routingSetBehavior;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingDeleteBehavior", CallingConvention = CallingConvention.Cdecl)]
    private static DestroyBehaviorDelegate routingDeleteBehavior;

    [NativeLibrary("syralor", EntryPoint = "_interop_BehaviorSetProperties", CallingConvention = CallingConvention.Cdecl)]
    private static BehaviorSetPropertiesCallback behaviorSetProperties;

    /// <summary>
    /// The custom access keys setter is a different export from the key access predicate setter
    /// declared earlier.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingSetCustomRoutingAccessKeys", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingSetCustomRoutingAccessKeysCallback routingSetCustomRoutingAccessKeys;

    /// <summary>
    /// The discarded access-point exports cover a read flag, a write flag, a pointer, a per-entry
    /// message and an entry count, each with its own delegate type.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategyGetDiscardBadAPs", CallingConvention = CallingConvention.Cdecl)]
    private static GetDiscardBadApsDelegate routingStrategyGetDiscardBadAPs;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStrategySetDiscardBadAPs", CallingConvention = CallingConvention.Cdecl)]
    private static RoutingStrategySetDiscardBadAPsCallback routingStrategySetDiscardBadAPs;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetDiscardedAPsPtr", CallingConvention = CallingConvention.Cdecl)]
    private static GetEntryDelegate routingGetDiscardedAPsPtr;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetDiscardedAPMessage", CallingConvention = CallingConvention.Cdecl)]
    private static CopyEntryMessage routingGetDiscardedAPMessage;

    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingGetNumberOfDiscardedAPEntries", CallingConvention = CallingConvention.Cdecl)]
    private static GetRouterSizeDelegate routingGetNumberOfDiscardedAPEntries;

    /// <summary>
    /// The last binding is typed CancelRouting even though its entry point names stitching of
    /// multi-country super links.
    /// </summary>
    [NativeLibrary("syralor", EntryPoint = "_interop_RoutingStitchMultiCountrySuperLinks", CallingConvention = CallingConvention.Cdecl)]
    private static CancelRouting routingStitchMultiCountrySuperLinks;
  }
}
