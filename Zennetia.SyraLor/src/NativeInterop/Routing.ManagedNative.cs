/*
 * Declares the managed delegate signatures for calls into the native router, its routing strategy,
 * profiles, iterators and link database, and defines RouteKey, the managed form of a speed-limit
 * constraint. Every delegate ends with an out GBError and an out IntPtr message, so each native
 * call reports failure through that pair. RouteKey values are built by FromDirectionLinks or
 * FromLinkPair and compared by value through Equals and GetHashCode. They are checked against
 * ConstraintLinks by Matches and handed to native code by ApplyNativeHandle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Routing;
namespace NativeInterop
{
	internal partial class NativeRouting2
	{
		/// <summary>
		/// Each stop array and the index list are passed with their element counts in separate int
		/// parameters. aStop is passed by reference, so native code reads and writes the caller's
		/// own stop record. cancelHandle is typed as a pointer to a const int, so native code only
		/// reads through it.
		/// </summary>
		private delegate void CalculateStopsDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, ref RouteStopFullUnmanaged aStop, int stopNum, [TypeName("RoutingStrategy*")] IntPtr strat, bool CalcTimeDist, int maxStops, [TypeName("SyraLor::Routing::LinkCost")] LinkCost maxCost, bool obeyConstraints, int[] indexesToCalculate, int numIndexesToCalculate, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// ContractionHierarchyFunc is marshalled as a function pointer, so the managed delegate
		/// behind it must stay reachable for as long as native code may call it; otherwise the
		/// collector can free the thunk.
		/// </summary>
		private delegate IntPtr ContractionHierarchyFuncDelegate([MarshalSpec(UnmanagedType.FunctionPtr)] ContractionHierarchyRoute.ContractionHierarchyFunc func, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void LinkEditDatabaseDelegate([TypeName("LinkEditDatabase*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetStreetLinkCostModelDelegate([TypeName("RoutingStrategy*")] IntPtr strat, [TypeName("CostModelDataStreetLinks")] out CostModelDataStreetLinks costModelDataStreeLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// other and prev are ref pointers: their current values go in and native code may replace
		/// them, while the int result comes back as the return value.
		/// </summary>
		private delegate int FindPrevLinkDelegate([TypeName("Link*")] IntPtr link, [TypeName("Intersection*")] ref IntPtr other, [TypeName("Link*")] ref IntPtr prev, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Here the function pointer is already a raw IntPtr, so the caller, not the marshaller,
		/// produces it and keeps its target alive.
		/// </summary>
		private delegate void RectangleHandleDelegate(Rectangle rec, [MarshalSpec(UnmanagedType.FunctionPtr)] IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetUTurnPenaltyCallback([TypeName("RoutingStrategy*")] IntPtr strat, uint penalty, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate int GetRouterStatusDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// _stops is a raw pointer to RouteStopFull records, so that memory must stay pinned or
		/// fixed for the whole call and hold at least numStops entries.
		/// </summary>
		private unsafe delegate void RouteStopsDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, RouteTypes routeType, [TypeName("RouteStopFull*")] void* _stops, int numStops, bool quick, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DeleteRoutingCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingGetVehicleSpecCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingEndJournalCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("RouteStopFull*")] IntPtr fullStops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// UIntPtr matches the native size type, so the returned size is 32 or 64 bits wide
		/// depending on the process.
		/// </summary>
		private delegate UIntPtr GetRouterSizeDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyGetLazyNetworkLoadingParametersCallback([TypeName("RoutingStrategy*")] IntPtr strat, [TypeName("LazyNetworkLoadingParamsDataGen")] out LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetAstarSpeedMetersPerSecondCallback([TypeName("RoutingStrategy*")] IntPtr strat, double aStarMetresPerSecond, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr CreateHandleDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DisposeRouterDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingGetIntersectionAppearanceCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("IntersectionAppearance*")] IntPtr appearance, ref IntersectionAppearanceUnmanaged marshalledAppearance, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The link ids travel as a ulong array with its length passed beside it. The penalty is an
		/// unsigned count of centiseconds, so 1500 means 15 seconds.
		/// </summary>
		private delegate void RoutingCreateConstraintWithTimePenaltyCallback([TypeName("SyraLor::Routing::Router*")] IntPtr router, [TypeName("uint64")] ulong fromLink, [TypeName("uint64*")] ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint penaltyCentiseconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetNetworkLoadingParametersCallback([TypeName("RoutingStrategy*")] IntPtr strat, NetworkLoadingParamsData networkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingSetRouteProgressCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [MarshalSpec(UnmanagedType.FunctionPtr)] NativeRouting.RouteProgressCallback progress, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// useTolls is an int rather than a bool, as are shouldRecord and boolval further on; the
		/// bool parameters elsewhere use the default delegate marshalling, a four-byte Win32 BOOL.
		/// </summary>
		private delegate void RoutingStrategySetTollRoadsCallback([TypeName("RoutingStrategy*")] IntPtr strat, int useTolls, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetAlwaysExpandSlinksDelegate([TypeName("RoutingStrategy*")] IntPtr strat, out bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// A NativeTimeCostCallback delegate is handed over as the native KeyAccessPredicate
		/// function pointer, and it follows the same lifetime rule as the other marshalled
		/// callbacks.
		/// </summary>
		private delegate void RoutingSetStrategyKeyAccessPredicateCallback([TypeName("RoutingStrategy*")] IntPtr UnmanagedStrategy, [MarshalSpec(UnmanagedType.FunctionPtr)] [TypeName("KeyAccessPredicate")] NativeTimeCostCallback value, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate double GetStrategyValueDelegate([TypeName("RoutingStrategy*")] IntPtr strat, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DestroyBehaviorDelegate([TypeName("AbstractRouterBehavior*")] IntPtr behavior, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyObeyPreferredConstraintsCallback([TypeName("RoutingStrategy*")] IntPtr strat, bool obeyPreferredConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// _customRoutingAccessKeys is an untyped pointer, so the caller must guarantee its layout
		/// and keep it alive for the duration of the call.
		/// </summary>
		private unsafe delegate void RoutingSetCustomRoutingAccessKeysCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, void* _customRoutingAccessKeys, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetUseFerriesCallback([TypeName("RoutingStrategy*")] IntPtr strat, bool value, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr CreateStrategyDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingSetRecordJournalCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, int shouldRecord, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetRouterResultDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, out double result, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetStopCountDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("RoutingStrategy*")] IntPtr strat, out int numStops, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DisposeIteratorDelegate([TypeName("NetworkIterator*")] IntPtr iIter, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyEnableConstraintsCallback([TypeName("RoutingStrategy*")] IntPtr strat, bool enableConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr CreateSuperLinkIteratorDelegate(bool useAllSuperLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr CreateIteratorDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyExtraProcessingRatioCallback([TypeName("RoutingStrategy*")] IntPtr routing, float val, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingSetStrategyCustomFuncCallback([TypeName("RoutingStrategy*")] IntPtr UnmanagedStrategy, [MarshalSpec(UnmanagedType.FunctionPtr)] RouteCustomEvalCallback value, IntPtr customObj, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetHeuristicEnabledDelegate([TypeName("RoutingStrategy*")] IntPtr strat, out bool enableHeuristic, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingSetCurrentTimeCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, double seconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DisposeStrategyDelegate([TypeName("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyAllowUTurnsAtDeadendCallback([TypeName("RoutingStrategy*")] IntPtr strat, DeadendUTurnBehavior allowUTurns, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetVehicleTypeDelegate([TypeName("RoutingStrategy*")] IntPtr strat, uint funcClass, out VehicleType vt, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingGetVirtualCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, int index, [TypeName("Intersection*")] ref IntPtr inter, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingBuildStopNodesCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingProfileSetSpeedCallback([TypeName("RoutingProfile*")] IntPtr profile, uint speedCat, uint funcClass, double speed, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingGetFullStopsCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("RouteStopFull*")] IntPtr stops, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The file name travels as a byte pointer, so the caller must encode the string into bytes
		/// and keep that buffer fixed for the call.
		/// </summary>
		private unsafe delegate void LoadFileDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, byte* _fname, bool routed, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// startAppPtr, endAppPtr, seconds and violations are ref, so their current values go in
		/// and native code may overwrite them. violations is a pointer to a LinkConstraintData
		/// pointer. culled is only an output, and the int result is the return value.
		/// </summary>
		private delegate int CalculateLegsDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("RoutingStrategy*")] IntPtr strategy, int startLegIndex, int numberOfLegs, int legStartSecs, RouteTypes routeType, [TypeName("SyraLor::Routing::LinkCost")] LinkCost maxCost, int maxMemoryUsage, [TypeName("IntersectionAppearance*")] ref IntPtr startAppPtr, [TypeName("IntersectionAppearance*")] ref IntPtr endAppPtr, ref double seconds, bool illegal_retry, [TypeName("LinkConstraintData**")] ref IntPtr violations, out int culled, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingSetOnLinkDoneCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [MarshalSpec(UnmanagedType.FunctionPtr)] Route.RouteCallback del, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingGetIntersectionCallback([TypeName("SyraLor::Routing::Router*")] IntPtr routing, [TypeName("Intersection*")] IntPtr start, ref IntersectionUnmanaged iu, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void GetDiscardBadApsDelegate([TypeName("RoutingStrategy*")] IntPtr strat, out bool discardBadAPs, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetAlwaysExpandSuperLinksCallback([TypeName("RoutingStrategy*")] IntPtr strat, bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyEnhanceShortestRoutingCallback([TypeName("RoutingStrategy*")] IntPtr routing, int boolval, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr GetEntryDelegate([TypeName("SyraLor::Routing::Router*")] IntPtr routing, int entryIdx, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyIgnoreDrivingDirectionCallback([TypeName("RoutingStrategy*")] IntPtr strat, bool ignoreDrivingDirection, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void SetRadiusDelegate([TypeName("RoutingStrategy*")] IntPtr strat, double radius, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingUnmanagedProfileSetSpeedsKmhCallback([TypeName("RoutingProfile*")] IntPtr profile, double[] speedsKmh, out GBError delegateError, out IntPtr delegateErrorMessage);
	}
	/// <summary>
	/// A route key identifies a constraint by its locations, its ordered link list and a
	/// speed limit (mph), so two keys are equal only when all of these agree.
	/// </summary>
	internal class RouteKey : RouteSegmentBase
	{
		/// <summary>
		/// The speed limit in miles per hour. It is zero for keys built by FromLinkPair, and it
		/// takes part in Equals, GetHashCode and Matches.
		/// </summary>
		private readonly uint _speedLimitMph;
		internal RouteKey(uint speedLimitMph)
		{
			_speedLimitMph = speedLimitMph;
		}
		/// <summary>
		/// Adds nothing to the base trace; it only forwards the message and the log set.
		/// </summary>
		internal override void TraceLinks(string message, DebugLogSet logSet = DebugLogSet.RouteDetail)
		{
			base.TraceLinks(message, logSet);
		}
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// Comparing exact runtime types stops a RouteKey from equalling an instance of a
			// derived class, which keeps Equals symmetric.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			RouteKey other = (RouteKey)obj;
			// The cheap field checks run first, including the link counts, so the per-link loop
			// below runs only when both lists have the same length and cannot index past either
			// list.
			if (StartLocation != other.StartLocation || FirstInterLocation != other.FirstInterLocation || EndLocation != other.EndLocation || FirstLinkId != other.FirstLinkId || _linkIds.Count != other._linkIds.Count || _speedLimitMph != other._speedLimitMph)
			{
				return false;
			}
			// Links are compared position by position, so the same ids in a different order give
			// unequal keys; for example, [5, 7] and [7, 5] differ.
			for (int i = 0; i < _linkIds.Count; i++)
			{
				if (other._linkIds[i] != _linkIds[i])
				{
					return false;
				}
			}
			return true;
		}
		public override int GetHashCode()
		{
			// The hash leaves out FirstLinkId and the link ids, so keys that differ only in their
			// links share a bucket and are told apart by Equals. It uses GetHashCode2 for
			// EndLocation but plain GetHashCode for the other two locations.
			return StartLocation.GetHashCode() ^ FirstInterLocation.GetHashCode() ^ EndLocation.GetHashCode2() ^ _speedLimitMph.GetHashCode();
		}
		/// <summary>
		/// The speed limit is checked against the milesPerHour field first, so keys for
		/// different speed values never match even over the same links.
		/// </summary>
		public override bool Matches(ConstraintLinks constraintLinks)
		{
			// A null ConstraintLinks skips the speed check and goes straight to the base
			// comparison. Otherwise a key of 0 mph matches only entries whose milesPerHour is also
			// 0.
			if (constraintLinks != null && _speedLimitMph != constraintLinks.milesPerHour)
			{
				return false;
			}
			return base.Matches(constraintLinks);
		}
		internal override void ApplyNativeHandle(IntPtr handle)
		{
			// ToArray passes a copy of the link list and its Count is sent as the length, so the
			// native side receives the same ids in order, together with the three locations and
			// the mph value.
			NativeRouting2.RoutingCreateConstraintWithSpeedLimit(handle, FirstLinkId, _linkIds.ToArray(), _linkIds.Count, StartLocation, FirstInterLocation, EndLocation, _speedLimitMph);
		}
		internal static RouteKey FromDirectionLinks(DirectionLink fromLink, DirectionLink toLink, uint speedLimitMph)
		{
			RouteKey key = new RouteKey(speedLimitMph);
			// The constructor fixes only the speed limit; the links and locations come from
			// SetLinksFrom on the two direction links.
			key.SetLinksFrom(fromLink, toLink);
			return key;
		}
		internal static RouteKey FromLinkPair(DirectionLink fromLink, DirectionLink toLink)
		{
			// A link-pair key always carries a speed limit of zero and a single link, running
			// from the start of the first link through its end to the end of the second.
			RouteKey key = new RouteKey(0u);
			List<ulong> linkIds = new List<ulong>();
			linkIds.Add(toLink.LinkId);
			// fromLink's id becomes the first link and toLink's id the only entry in the list. The
			// locations are fromLink's first point as the start, fromLink's last point as the
			// first intersection, and toLink's last point as the end.
			key.Initialize(fromLink.LinkId, linkIds, fromLink.FirstPoint, fromLink.LastPoint, toLink.LastPoint, true);
			return key;
		}
	}
}
