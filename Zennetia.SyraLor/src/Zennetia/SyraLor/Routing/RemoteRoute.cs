/*
 * A route whose work is all done on a server. Each query sends this route, or highlight data, to a
 * stateless method on Route.ashx through QueryHelper. QueryHelper keeps the current JSONCall in
 * m_pendingJsonCall so that AbortComputation or a cancelled token can abort it. Two busy gates are
 * held around each query. Computed directions are cached in directions with bCalculated, and every
 * change to stops, start or end clears that flag so the next request goes back to the server.
 * _padlock guards the pending call and the writes to the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using JetBrains.Annotations;
using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;
using Server = Zennetia.SyraLor.GeoStream.Server;

namespace Zennetia.SyraLor.Routing
{
	[JSONSerializable(SerializeAs = "Zennetia.SyraLor.Routing.Route")]
	internal class RemoteRoute : RouteBase
	{
		private VehicleSpec vehicleSpec;
		/// <summary>
		/// Guards m_pendingJsonCall and the paired writes to directions and bCalculated.
		/// </summary>
		private object _padlock = new object();
		/// <summary>
		/// Defaults to the time the route object was created.
		/// </summary>
		private DateTime mTime = DateTime.Now;

		[Serialize]
		public override DateTime CurrentTime
		{
			get { return mTime; }
			set { mTime = value; }
		}

		[Serialize]
		public override VehicleSpec VehicleSpec
		{
			get { return vehicleSpec; }
			set
			{
				// The truck licence check runs before the value is stored, so a truck spec is kept
				// only after the check returns.
				if ((value.VehicleType & VehicleType.Truck) != 0)
					SyraLorLicense.RequireTruckAttributes();
				vehicleSpec = value;
			}
		}

		public RemoteRoute()
		{
		}

		public RemoteRoute(RouteStop start, RouteStop end)
			:
				base(start, end)
		{
		}

		public override void Render([NotNull] Graphics graphics, [NotNull] RenderContext rc)
		{
			base.Render(graphics, rc);
		}

		private readonly BusyGate<RouteBusyException> _queryLock = new BusyGate<RouteBusyException>();
		/// <summary>
		/// Both gates are taken, query gate first, around each server query; AbortComputation uses
		/// _cancellationLock being held as the sign that a computation is running.
		/// </summary>
		private readonly BusyGate<RouteBusyException> _cancellationLock = new BusyGate<RouteBusyException>();

		/// <summary>
		/// Aborts the pending server call of the current computation.
		/// </summary>
		internal void AbortComputation()
		{
			lock (_padlock)
			{
				// Aborts only while a gated query is running and a call is still pending.
				if (_cancellationLock.IsLocked && m_pendingJsonCall != null)
					m_pendingJsonCall.Abort();
			}
		}

		public override void AddStop([NotNull] RouteStop stop)
		{
			// Clearing bCalculated makes the next directions request query the server instead of
			// using the cache.
			bCalculated = false;
			base.AddStop(stop);
		}

		public override void AddStop([NotNull] RouteStop stop, int at)
		{
			bCalculated = false;
			base.AddStop(stop, at);
		}

		public override void Calculate(UnitSystem units, [CanBeNull] IAsyncDirectionsHandler handler)
		{
			Calculate(units, handler, new CancellationToken());
		}

		public override void Calculate([CanBeNull] UnitSystem units, [CanBeNull] IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
			GetDirectionsWork(units, null, cancelToken);
		}

		public override void ForceRecalculate()
		{
			base.ForceRecalculate();
		}

		/// <summary>
		/// Stops are not validated locally.
		/// </summary>
		protected override void ValidateStop([NotNull] RouteStop stop, [CanBeNull] RouteStop prev, [CanBeNull] RouteStop next)
		{
		}

		[CanBeNull]
		public override double[][] CalculateCostMatrix()
		{
			return CalculateCostMatrix(new CancellationToken());
		}

		[CanBeNull]
		public override double[][] CalculateCostMatrix([CanBeNull] CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				// With fewer than two stops the method returns null without contacting the server.
				if (StopCount < 2)
					return null;

				// The server returns nested object arrays; each row is sized from its own length
				// and converted element by element, so [[0, 12.5], [11, 0]] becomes a 2×2 double
				// array.
				var outer = (object[])QueryHelper("Route.ashx", "CalculateCostMatrixStateless", cancelToken, new object[] {this});
				var dOuter = new double[outer.Length][];
				for (var i = 0; i < outer.Length; i++)
				{
					dOuter[i] = new double[((object[])outer[i]).Length];
					for (var j = 0; j < ((object[]) outer[i]).Length; j++)
					{
						dOuter[i][j] = Convert.ToDouble(((object[]) outer[i])[j]);
					}
				}
				return dOuter;
			}
		}

		private JSONCall m_pendingJsonCall;

		private object QueryHelper([NotNull] string target, [NotNull] string method)
		{
			return QueryHelper(target, method, new CancellationToken(), new object[0]);
		}

		private object QueryHelper([NotNull] string target, [NotNull] string method, [NotNull] object[] args)
		{
			return QueryHelper(target, method, new CancellationToken(), args);
		}

		private object QueryHelper([NotNull] string target, [NotNull] string method, CancellationToken cancelToken)
		{
			// The shorter overloads fill in a fresh token, GeoStreamMode.NotSpecified and an empty
			// argument array.
			return QueryHelper(target, method, GeoStreamMode.NotSpecified, cancelToken, new object[0]);
		}

		private object QueryHelper([NotNull] string target, [NotNull] string method, CancellationToken cancelToken, [NotNull] object[] args)
		{
			return QueryHelper(target, method, GeoStreamMode.NotSpecified, cancelToken, args);
		}

		private object QueryHelper([NotNull] string target, [NotNull] string method, GeoStreamMode gsMode, CancellationToken cancelToken)
		{
			return QueryHelper(target, method, gsMode, cancelToken, new object[0]);
		}

		private object QueryHelper([NotNull] string target, [NotNull] string method, GeoStreamMode gsMode, [CanBeNull] CancellationToken cancelToken, [NotNull] object[] args)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			lock (_padlock)
			{
				// Each call attaches a handler, so cancelling the token aborts the call through
				// AbortComputation.
				cancelToken.CancelledHandler += (sender, eventArgs) => AbortComputation();

				m_pendingJsonCall = new JSONCall(target);
				// A token that is already cancelled clears the pending call and throws
				// RouteCanceledException before any request is sent.
				if (cancelToken.IsCancellationRequested)
				{
					m_pendingJsonCall = null;
					throw new RouteCanceledException();
				}
			}

			// This is null when the current thread's repository is not a GeoStreamRepository.
			var wr = Repository.CurrentThreadRepository as GeoStreamRepository;

			try
			{
				return m_pendingJsonCall.Invoke(wr, method, gsMode, args);
			}
			catch (GeoStreamRequestAbortedException)
			{
				// A server request aborted by AbortComputation reaches callers as
				// RouteCanceledException.
				throw new RouteCanceledException();
			}
			finally
			{
				// The pending call is cleared whether the call succeeds or fails, so a later abort
				// finds nothing to abort.
				m_pendingJsonCall = null;
			}
		}

		private void OptimizeStopsOld()
		{
			// No gate is taken here; OptimizeStops calls this while it holds _queryLock.
			var optimized = (object[]) QueryHelper("Route.ashx", "OptimizeStateless", new RemoteRoute[] {this});
			var stopsOptimized = new List<RouteStop>(optimized.Length);
			foreach (RouteStop s in optimized)
			{
				stopsOptimized.Add(s);
			}

			// The stop list is replaced in the server's order and then renumbered.
			m_Stops.Clear();
			m_Stops.AddRange(stopsOptimized);
			NumberStops();

			bCalculated = false;
		}

		internal override OptimizeResult OptimizeStops(DateTime startTime, OptimizeStopOptions options, int numberThreads)
		{
			using (_queryLock.Lock())
			{
				// The base step runs with one thread before the server call.
				base.OptimizeStops(startTime, options, 1);
				if (options == OptimizeStopOptions.None)
				{
					//Use the old optimization style for random stop lists for backwards compatibility
					OptimizeStopsOld();
					return null;
				}

				var result = (OptimizeResult) QueryHelper("Route.ashx", "OptimizeStatelessWithWindows", new object[] {this, startTime, options});
				if (result != null)
				{
					var lstOptimized = new List<RouteStop>(result.m_stops.Length);
					// The server's list includes the start and end when they are set; those
					// entries are skipped, so they keep their places outside m_Stops.
					for (var i = 0; i < result.m_stops.Length; i++)
					{
						//Preserve original start and end stops
						if (m_start != null && i == 0) continue;
						if (m_end != null && i == result.m_stops.Length - 1) continue;
						var os = result.m_stops[i];
						// Each server stop is matched to a local stop ignoring stop numbers;
						// removing the match lets an equal stop later in the list match the next
						// local copy.
						var stop = m_Stops.Find(s => s.EqualsIgnoreStopNumber(os.RouteStop));
						lstOptimized.Add(stop);
						m_Stops.Remove(stop);
					}

					m_Stops.Clear();
					m_Stops.AddRange(lstOptimized);
					NumberStops();
				}

				// The cache is cleared whether or not the server returned a result.
				bCalculated = false;
				return result;
			}
		}

		public override void Clear()
		{
			base.Clear();
			bCalculated = false;
		}

		public override void ClearStops()
		{
			base.ClearStops();
			bCalculated = false;
		}

		public override void DeleteStop([NotNull] RouteStop aStop)
		{
			int i = m_Stops.IndexOf(aStop);
			// Only stops in the list, or the start or end, are deleted; the cache is cleared only
			// when the stop had a real location.
			if (i != -1 || aStop == Start || aStop == End)
			{
				base.DeleteStop(aStop);
				if (aStop.Location != LatLon.Empty)
					bCalculated = false;
			}
		}

		[CanBeNull]
		public override RouteStop End
		{
			get { return base.End; }
			set
			{
				base.End = value;
				bCalculated = false;
			}
		}

		[CanBeNull]
		public override RouteStop Start
		{
			get { return base.Start; }
			set
			{
				base.Start = value;
				bCalculated = false;
			}
		}

		/// <summary>
		/// Get a directions object quickly, with less accuracy
		/// </summary>
		[CanBeNull]
		public override Directions GetQuickDirections(CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				// Cached directions are returned whichever method produced them; quick
				// directions themselves are not cached.
				if (bCalculated && directions != null)
					return directions;

				var obj = QueryHelper(
					"Route.ashx",
					"GetQuickDirectionsStateless",
					cancelToken,
					new object[] {this});
				var quick = (Directions) obj;
				quick.Remote = true;

				return quick;
			}
		}

		[CanBeNull]
		public override Directions GetPath(CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				if (bCalculated && directions != null)
					return directions;
				var obj = QueryHelper(
					"Route.ashx",
					"GetPathStateless",
					cancelToken,
					new object[] {this});
				// Unlike quick directions, the path result is stored and marked calculated.
				directions = (Directions) obj;
				directions.Remote = true;
				bCalculated = true;

				return directions;
			}
		}

		[NotNull]
		public override LogicalStreetLink[] GetPathLogicalStreetLinks()
		{
			return GetPathLogicalStreetLinks(new CancellationToken());
		}

		[NotNull]
		public override LogicalStreetLink[] GetPathLogicalStreetLinks([CanBeNull] CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				// Link results are cast element by element and are not cached.
				var outer = (object[]) QueryHelper(
					"Route.ashx",
					"GetPathLogicalStreetLinks",
					cancelToken,
					new object[] {this});
				var lsls = new LogicalStreetLink[outer.Length];
				for (var i = 0; i < outer.Length; i++)
					lsls[i] = (LogicalStreetLink) outer[i];
				return lsls;
			}
		}

		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost)
		{
			GetTimeAndDistance(units, out distance, out time, maxCost, new CancellationToken());
		}

		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				// Units are sent as an int; the result is not cached.
				var td = (Server.JSONRoute.TimeAndDistance) QueryHelper("Route.ashx", "GetTimeAndDistanceStateless", cancelToken, new object[] {this, (int) units, maxCost});
				distance = td.distance;
				time = td.time;
			}
		}

		[NotNull]
		public override Directions GetRouteHighlight()
		{
			return GetRouteHighlight(new CancellationToken());
		}

		[NotNull]
		public override Directions GetRouteHighlight(CancellationToken cancelToken)
		{
			// This cache check runs before any gate is taken; on a miss, highlight data is built
			// from this route's own stops.
			if (bCalculated && directions != null)
				return directions;

			var data = new RouteHighlightData(this);

			return GetRouteHighlight(data, cancelToken);
		}

		[NotNull]
		public override Directions GetRouteHighlight(string dataUrl)
		{
			return GetRouteHighlight(dataUrl, new CancellationToken());
		}

		[NotNull]
		public override Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken)
		{
			// Built from a data URL rather than this route's stops, so the result leaves
			// the cached directions alone.
			var data = new RouteHighlightData(dataUrl, Strategy, CustomRoutingAccessKeys);
			cancelToken = cancelToken ?? new CancellationToken();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				var highlight = (Directions) QueryHelper("Route.ashx", "GetRouteHighlightStateless", cancelToken, new object[] {data});
				highlight.Remote = true;
				return highlight;
			}
		}

		[NotNull]
		private Directions GetRouteHighlight(RouteHighlightData data, CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				var obj = QueryHelper(
					"Route.ashx",
					"GetRouteHighlightStateless",
					cancelToken,
					new object[] {data});
				// The result and bCalculated are written together under _padlock.
				lock (_padlock)
				{
					directions = (Directions) obj;
					directions.Remote = true;
					bCalculated = true;

					return directions;
				}
			}
		}

		[CanBeNull]
		public override Directions GetDirections()
		{
			return GetDirections(new CancellationToken());
		}

		[CanBeNull]
		public override Directions GetDirections(CancellationToken cancelToken)
		{
			return GetDirectionsWork(Settings.Units, null, cancelToken);
		}

		[NotNull]
		public Directions GetDirectionsNavigation()
		{
			return GetDirectionsNavigation(new CancellationToken());
		}

		[NotNull]
		internal Directions GetDirectionsNavigation(CancellationToken cancellationToken)
		{
			// Navigation uses its own server method and GeoStreamMode.Navigation, the mode in
			// which TurnMovementEvent.InterDesc is serialized.
			return GetDirectionsWork(Settings.Units, null, SERVER_METHOD_NAVIGATION, GeoStreamMode.Navigation, cancellationToken);
		}

		private const string SERVER_METHOD_NORMAL = "GetDirectionsStateless";

		private const string SERVER_METHOD_NAVIGATION = "GetDirectionsStatelessNavigation";

		protected override void GetDirectionsImpl(UnitSystem units, [CanBeNull] string culture, [CanBeNull] IAsyncDirectionsHandler handler,
			CancellationToken cancelToken)
		{
			GetDirectionsWork(units, culture, cancelToken);
		}

		[CanBeNull]
		public Directions GetDirectionsWork([CanBeNull] UnitSystem? units, [CanBeNull] string culture, CancellationToken cancelToken)
		{
			return GetDirectionsWork(units, culture, SERVER_METHOD_NORMAL, GeoStreamMode.NotSpecified, cancelToken);
		}

		[CanBeNull]
		internal Directions GetDirectionsWork([CanBeNull] UnitSystem? units, [CanBeNull] string culture, [NotNull] string serverMethod, GeoStreamMode geoStreamMode, [CanBeNull] CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();

			UpdateCustomRoutingAccessKeys();
			using (_queryLock.Lock())
			using (_cancellationLock.Lock())
			{
				// A cache hit needs matching units; for example, directions cached in metric then
				// requested in imperial cause a new query. The cache does not record which server
				// method produced it.
				if (bCalculated && directions != null)
				{
					if (directions.Units == units)
						return directions;
				}
				object obj;
				// Culture is sent as a third argument only when given.
				if (culture != null)
				{
					obj = QueryHelper(
						"Route.ashx",
						serverMethod,
						geoStreamMode,
						cancelToken,
						new object[] {this, units, culture});
				}
				else
				{
					obj = QueryHelper(
						"Route.ashx",
						serverMethod,
						geoStreamMode,
						cancelToken,
						new object[] {this, units});
				}

				lock (_padlock)
				{
					directions = (Directions) obj;

					// A null result is still marked calculated, but the next call misses the cache
					// because directions is null.
					if (directions != null)
						directions.Remote = true;

					bCalculated = true;

					return directions;
				}
			}
		}

		[CanBeNull]
		public override RouteStop GetStop(int number)
		{
			return base.GetStop(number);
		}

		public override void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc,
			LatLon endLoc)
		{
			throw new NotSupportedException(
				"CreateConstraint is not supported over GeoStream"
			);
		}

		/// <summary>
		/// Always reports an invalid network; assignments are ignored.
		/// </summary>
		protected internal override bool NetworkValid
		{
			get { return false; }
			set
			{
			}
		}
	}
}
