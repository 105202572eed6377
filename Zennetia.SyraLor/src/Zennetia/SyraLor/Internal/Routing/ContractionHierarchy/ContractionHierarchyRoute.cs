using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;

using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Concurrency;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// A route that uses contraction hierarchies rather than locally loading files and performing Dijkstra's.
	/// </summary>
	[JSONSerializable]
	internal class ContractionHierarchyRoute : LocalRoute
	{
		private static readonly ILogger Logger = Log.WithCategory("ContractionHierarchyRoute");

		private const string CustomerId = "CustomerId";
		private bool disposed;

		/// <summary>
		/// Signature of the C++ function we register for Contraction Hierarchy route calculations.
		/// </summary>
		[TypeName("RouteContractionHierarchyRouteFunc")]
		internal delegate IntPtr ContractionHierarchyFunc(
			LatLon start,                // Start of the route
			LatLon end,                  // End of the route
			bool useCh,                  // Use CH on the server otherwise detour
			double seconds,              // Seconds into the route we are finding the route
			IntPtr constraints,          // void * cast of ConstraintLink* array representing constraints.
			out int length,              // Length of the array returned by the function
			out RunResult result,        // Return the success (or not) status of the Route calculation
			out IntPtr outLinkIds,       // Internal Link ids along the route 
			out IntPtr outFunctionClasses,// Function class along the route
			out int linkLength,          // Length of the Link id and function class arrays
			IntPtr cancelHandle          // Handle used to cancel the server request
			);

		private ContractionHierarchyFunc chDelegate;
		private NativeResource behavior;
		/// <summary>
		/// Owns every unmanaged buffer returned by GetPath until FreeChRoutes.
		/// </summary>
		private List<IntPtr> chPtrList = new List<IntPtr>();
		// A history of detours exact detours we've sent previously so we
		// don't waste time.
		Dictionary<DetourKey<LatLon, LatLon>, DateTime> chDetours = new Dictionary<DetourKey<LatLon, LatLon>, DateTime>();

		/// <summary>
		/// Create a ContractionHierarchy based route with no start or end
		/// </summary>
		public ContractionHierarchyRoute()
		{
			// The delegate is held in a field, so one instance outlives each handle built from it.
			chDelegate = GetPath;
			behavior = new NativeHandleOwner();
			// New routes start with the plain behavior, which means local search.
			NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
		}

		/// <summary>
		/// Create a ContractionHierarchy based route between the given start and end stops.
		/// </summary>
		public ContractionHierarchyRoute(RouteStop start, RouteStop end)
			: base(start, end)
		{
			chDelegate = GetPath;
			behavior = new NativeHandleOwner();
			NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
		}

		/// <summary>
		/// Should contraction hierarchies be used to calculate the routes?
		/// </summary>
		/// <term>
		/// If contraction hierarchies are disabled and there are no GB files, Dijkstra will
		/// take a very long time and is likely to crash. Ensure that you have some GB files
		/// for Europe and/or North America before using this function.
		/// </term>
		public override bool UseContractionHierarchies
		{
			set
			{
				// An unchanged value returns early, so the behavior is not replaced and no
				// recalculation is forced.
				if (_useContractionHierarchies == value)
					return;
				ForceRecalculate();
				_useContractionHierarchies = value;
				if (value)
				{
					// The flags go to the current behavior's handle, so they must be pushed after
					// the new handle exists and before it is registered.
					behavior = new ContractionHierarchyRouteHandle(chDelegate);
					UpdateDetourAndFallback();
				}
				else
				{
					behavior = new NativeHandleOwner();
				}
				NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
			}
		}

		/// <summary>
		/// Should this route fallback to Dijkstra's when connection to the contraction hierarchy server is lost?
		/// </summary>
		internal override bool ContractionHierarchyAllowFallback
		{
			set
			{
				if (_contractionHierarchyAllowFallback == value)
					return;
				_contractionHierarchyAllowFallback = value;

				// Flags are pushed only while the CH behavior is active. Turning CH on later
				// pushes them in the setter.
				if (UseContractionHierarchies)
					UpdateDetourAndFallback();
				ForceRecalculate();
			}
		}

		/// <summary>
		/// Should this route attempt to detour around roadblocks? 
		/// </summary>
		internal override bool ContractionHierarchyAllowDetour
		{
			set
			{
				if (_contractionHierarchyAllowDetour == value)
					return;
				_contractionHierarchyAllowDetour = value;

				if (UseContractionHierarchies)
					UpdateDetourAndFallback();
				ForceRecalculate();
			}
		}

		/// <summary>
		/// Sends the current fallback and detour flags to the active behavior's handle.
		/// </summary>
		private void UpdateDetourAndFallback()
		{
			// Pass the flags directly to the behavior, bypassing the SetBehavior function.
			NativeRouting2.BehaviorSetProperties(
				behavior.Handle,
				_contractionHierarchyAllowFallback,
				_contractionHierarchyAllowDetour
			);
		}

		/// <summary>
		/// Use Dijkstra's to find 'best' route overriding if necessary if Contraction Hierarchies are enabled
		/// </summary>
		public override Directions GetRouteHighlight(CancellationToken cancelToken)
		{
			try
			{
				// A plain behavior is installed so the base class runs local search. The finally
				// block restores the CH behavior even when the search throws.
				using (var b = new NativeHandleOwner())
				{
					// Override the CH behavior
					NativeRouting2.SetBehavior(routing.RoutingPtr, b.Handle);
					return base.GetRouteHighlight(cancelToken);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				// Set the CH behavior back.
				NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
			}
		}

		/// <summary>
		/// Load the most detailed files for the current region, or all relevant files that 
		/// are detailed enough for the routeType unless quick is specified.
		/// </summary>
		/// <param name="quick">Whether or not to load every file, or stop on the fastest file.</param>
		/// <param name="removeDupes">Should we remove dupes from each file as we load it in?</param>
		/// <param name="routeType">The route type to set.</param>
		/// <param name="cancelToken">An optional cancellation token to cancel the loading process.</param>
		internal override void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
		{
			// A null token is replaced so the base call always receives one.
			cancelToken = cancelToken ?? new CancellationToken();
			if (routeType == RouteTypes.PotentiallyHazardous)
			{
				base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
				return;
			}
			base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
		}

		/// <summary>
		/// Call Dispose
		/// </summary>
		~ContractionHierarchyRoute()
		{
			Dispose(false);
		}

		/// <summary>
		/// Frees all behaviors as well as the C++ object associated with this object
		/// </summary>
		/// <param name="disposing">Whether to free unmanaged resources</param>
		protected override void Dispose(bool disposing)
		{
			// Repeated calls do nothing. The behavior is disposed only from Dispose(true), but
			// native buffers are freed on both paths.
			if (disposed)
				return;
			if (disposing)
			{
				behavior.Dispose();
			}
			FreeChRoutes();
			disposed = true;
			base.Dispose(disposing);
		}

		internal Directions GetCHDirections(LocalRoute aRoute, out RunResult result, ICancellationSignal cancellationToken)
		{
			// A new server request clears the detour history, so earlier detours may be tried
			// again.
			chDetours.Clear();
			if (!UseContractionHierarchies)
			{
				// With CH off, an empty result is returned rather than contacting the server.
				result = RunResult.NoRoutesFound;
				return new Directions();
			}

			// An empty point list means the server found no possible route.
			Directions chRoute = new ContractionHierarchyDirections(aRoute, ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout, ContractionHierarchiesClientProperties, cancellationToken);
			if (chRoute.Points.Length == 0)
				result = RunResult.NoRoutesPossible;
			else
				result = RunResult.FoundRoute;
			return chRoute;
		}

		private Directions GetDetourDirections(LocalRoute aRoute, IntPtr voidConstraints, out RunResult result)
		{
			// The approach here is to attempt to detour around anything that the predicted server route had a problem with.
			// If there's a repeated request, let's just give up because we'll just get the same response again.
			var key = new DetourKey<LatLon, LatLon>(aRoute.Start.Location, aRoute.End.Location);
			// A repeated start/end pair gets the same constraints and answer again, so it is
			// refused at once. The history is cleared by GetCHDirections and FreeChRoutes.
			if (chDetours.TryGetValue(key, out DateTime date))
			{
				result = RunResult.NoRoutesFound;
				return new Directions();
			}
			chDetours.Add(key, aRoute.CurrentTime);

			var constraints = NativeRouting.MarshalConstraints(voidConstraints);
			foreach (ConstraintLinks y in constraints)
				aRoute.AddConstraint(y.fromLinkId, new List<ulong>(y.links), y.startLocation, y.endLocation, y.endLocation);
			// Recalculate so the constraints just added are applied before asking for directions.
			aRoute.ForceRecalculate();
			Directions directions;
			try
			{
				var cultureName = Thread.CurrentThread.CurrentCulture.Name;
				directions = aRoute.GetDirections(cultureName);
			}
			catch (RouteNotFoundException ex)
			{
				Logger.LogException(ex, "No detour found");
				result = RunResult.NoRoutesFound;
				return new Directions();
			}

			// A prohibited link in the final cost still returns the directions, but marked
			// ReachedMaxCost.
			if (directions.FinalAppearance.Cost.ProhibitedLink)
			{
				result = RunResult.ReachedMaxCost;
				return directions;
			}

			if (directions.Violations.Length > 0)
			{
				// Check if our best detour us any likely to result in a detour.   We do this by calculating if the constraints are still matching
				// In an acceptable way for the route to use them e.g the constraint isn't about being on a highway and isn't a turn marked
				// as too high a penalty to use.
				var allViolationsAcceptable = true;
				// If the later is true, we cannot avoid the restriction located below we unfortunately may need to use it.
				var turnPenalty = 0u;
				// The allowed penalty is the larger of the U-turn penalty, used only if some
				// U-turn is allowed, and the crossing penalty, used only if crossing is not
				// forbidden. For example, 3000 and 5000 give 5000.
				if (Strategy.AllowUTurn(true) || Strategy.AllowUTurn(false))
					turnPenalty = Strategy.InternalUTurnPenaltyCentiseconds;
				if (Strategy.RoadCrossingBehavior != RoadCrossingBehavior.Forbidden && Strategy.InternalCrossingTurnPenaltyCentiseconds > turnPenalty)
					turnPenalty = Strategy.InternalCrossingTurnPenaltyCentiseconds;
				foreach (ConstraintLinks constraint in directions.Violations)
				{
					// A violation is acceptable only if its speed is non-zero and its
					// TotalMilliseconds is no more than that penalty, turned from centiseconds into
					// milliseconds. With 5000, a penalty of 40000 ms passes and 60000 ms fails, and
					// one failure rejects the detour.
					if (constraint.milesPerHour == 0 || constraint.TimePenalty.TotalMilliseconds > turnPenalty * 10d)
					{
						allViolationsAcceptable = false;
						break;
					}
				}
				if (!allViolationsAcceptable)
				{
					result = RunResult.ReachedMaxCost;
					return directions;
				}
			}
			result = RunResult.FoundRoute;
			return directions;
		}

		/// <summary>
		/// Generates a valid LocalRoute from a start/end point and a time starting point. This can
		/// then be used in a call to ps_vector_route to obtain the correct path.
		/// </summary>
		internal LocalRoute GenerateLocalRouteForPS(LatLon start, LatLon end, double legDurationSoFar)
		{
			LocalRoute lRoute = new LocalRoute(new RouteStop(start), new RouteStop(end))
			{
				CustomRoutingAccessKeys = CustomRoutingAccessKeys
			};

			lRoute.Strategy = Strategy;
			lRoute.VehicleSpec = VehicleSpec;
			// The sub-route starts later by the elapsed leg time. For example, a CurrentTime of
			// 08:00 plus 900 seconds gives 08:15.
			lRoute.CurrentTime = CurrentTime.AddSeconds(legDurationSoFar);
			CopyAccessPathsToMatchingStops(lRoute);

			return lRoute;
		}

		private IntPtr GetPath(LatLon start, LatLon end, bool useCh, double seconds, IntPtr voidConstraints, out int length,
			out RunResult result, out IntPtr outLinkIds, out IntPtr outFunctionClasses, out int linkLength,
			IntPtr cancelHandle
			)
		{
			ICancellationSignal cancellationToken = new NativeCancellationView(cancelHandle);
			length = default(int);
			result = RunResult.NoRoutesFound;
			try
			{
				Directions chRoute;
				long[] points;
				// No path to free if no driving available but we'll need a terminating 0 at the end.
				var linkIds = new long[0];
				var functionClasses = new int[0];
				// Every array is filled inside this block, because the sub-route is disposed at
				// its end.
				using (var aRoute = GenerateLocalRouteForPS(start, end, seconds))
				{
					if (useCh)
					{
						chRoute = GetCHDirections(aRoute, out result, cancellationToken);
						// One extra slot is kept for the terminating 0. With no server points the
						// array holds only that 0.
						points = new long[chRoute.Points.Length + 1];
						if (chRoute.LinkIds != null)
							linkIds = ArrayUtils.ConvertAll(chRoute.LinkIds, i => (long)i);
						if (chRoute.FunctionalClasses != null)
							functionClasses = ArrayUtils.ConvertAll(chRoute.FunctionalClasses, f => ConvertFunctionClassToInt(f));
						for (var i = 0; i < chRoute.Points.Length; ++i)
							points[i] = (long)chRoute.Points[i].AsInt64;
					}
					else
					{
						chRoute = GetDetourDirections(aRoute, voidConstraints, out result);
						var dataLinks = chRoute.GetDirectionLinks();
						// With n detour links, this holds each link's first point, then the last
						// link's end point, then the terminator, so 3 links use 5 slots and report
						// length 4. No links leaves only the terminator.
						points = new long[dataLinks.Length > 0 ? dataLinks.Length + 2 : 1];
						for (var i = 0; i < dataLinks.Length; ++i)
							points[i] = (long)dataLinks[i].FirstPoint.AsInt64;
						if (dataLinks.Length > 0)
							points[dataLinks.Length] = (long)dataLinks[dataLinks.Length - 1].LastPoint.AsInt64;
					}
				}
				// Slot the terminating 0 at the end of the array; length excludes it. For example,
				// 5 server points give a 6-slot array and length 5, and an empty route gives one
				// slot and length 0.
				points[points.Length - 1] = 0;

				// points always has at least one element, so points[0] can be indexed for the
				// element size. The buffer stays valid for the native caller until FreeChRoutes
				// runs, because it is tracked in chPtrList.
				var chIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(points[0]) * points.Length);
				Marshal.Copy(points, 0, chIntPtr, points.Length);
				chPtrList.Add(chIntPtr);
				length = points.Length - 1;

				// Only non-empty arrays are copied out, since SizeOf needs an element. A zero
				// pointer tells the caller there is nothing.
				if (functionClasses.Length > 0)
				{
					var fcIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(functionClasses[0]) * functionClasses.Length);
					Marshal.Copy(functionClasses, 0, fcIntPtr, functionClasses.Length);
					chPtrList.Add(fcIntPtr);
					outFunctionClasses = fcIntPtr;
				}
				else
				{
					outFunctionClasses = IntPtr.Zero;
				}

				if (linkIds.Length > 0)
				{
					var liIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(linkIds[0]) * linkIds.Length);
					Marshal.Copy(linkIds, 0, liIntPtr, linkIds.Length);
					chPtrList.Add(liIntPtr);
					outLinkIds = liIntPtr;
				}
				else
				{
					outLinkIds = IntPtr.Zero;
				}
				// With no link ids this reports -1, the same value the failure path reports.
				linkLength = linkIds.Length > 0 ? linkIds.Length : -1;
				return chIntPtr;
			}
			catch (Exception e)
			{
				Logger.LogException(e);
				result = RunResult.NoRoutesFound;
				outLinkIds = IntPtr.Zero;
				outFunctionClasses = IntPtr.Zero;
				linkLength = -1;
				return IntPtr.Zero;
			}		
		}

		private static int ConvertFunctionClassToInt(string functionalClass)
		{
			switch (functionalClass)
			{
				case "Super": return 0;
				case "Major": return 1;
				case "Secondary": return 2;
				case "Arterial": return 3;
				case "Surface": return 4;
				// Unrecognised or null class names map to -1.
				default: return -1;
			}
		}

		/// <summary>
		/// Copies the access paths to any matching stops (locations).
		/// </summary>
		/// <param name="aRoute">The route to copy to.</param>
		private void CopyAccessPathsToMatchingStops(LocalRoute aRoute)
		{
			// Stops are matched by location only. If several source stops share a location, the
			// last one's approaches and departures win.
			RouteStop[] sourceStops = ArrayUtils.Concat(new[] { Start }, Stops, new[] { End });
			RouteStop[] destStops = ArrayUtils.Concat(new[] { aRoute.Start }, aRoute.Stops, new[] { aRoute.End });

			foreach (RouteStop source in sourceStops)
				foreach (RouteStop dest in destStops)
					if (source.Location == dest.Location)
					{
						dest.Approaches = source.Approaches;
						dest.Departures = source.Departures;
					}
		}

		private void FreeChRoutes()
		{
			// This frees every buffer handed to native code, so earlier returned pointers must not
			// be used afterwards.
			foreach (IntPtr ptr in chPtrList)
				Marshal.FreeHGlobal(ptr);
			chPtrList.Clear();
			// We've freed all previous CH paths so let's allow these detours to retry now.
			chDetours.Clear();
		}

		/// <summary>
		/// Frees any allocated memory for a matrix calculation.
		/// </summary>
		protected override void FinishCalculating()
		{
			// Buffers created during a calculation are released once it finishes.
			FreeChRoutes();
			base.FinishCalculating();
		}

		private long? TryGetCustomerId()
		{
			// The id stays null when the properties are missing, the key is absent, or the value
			// is not a boxed long; a boxed int, for example, gives null.
			long? customer = null;
			if (ContractionHierarchiesClientProperties != null
				 && ContractionHierarchiesClientProperties.ContainsKey(CustomerId))
				customer = ContractionHierarchiesClientProperties[CustomerId] as long?;
			return customer;
		}

		private void CalculateMatrixHelperDijkstra(
			RouteStopMarshaler stop,
			int stopNum,
			int maxStops,
			LinkCost maxCost,
			bool obeyConstraints,
			LatLon[] locationsToCalculate,
			CancellationToken cancelToken
			)
		{
			try
			{
				using (var b = new NativeHandleOwner())
				{
					// Override the CH behavior
					NativeRouting2.SetBehavior(routing.RoutingPtr, b.Handle);
					base.CalculateMatrixHelper(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
				}
			}
			finally
			{
				// Set the CH behavior back.
				NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
			}
		}

		internal override void CalculateMatrixHelper(
			RouteStopMarshaler stop,
			int stopNum,
			int maxStops,
			LinkCost maxCost,
			bool obeyConstraints,
			LatLon[] locationsToCalculate,
			CancellationToken cancelToken
			)
		{
			// Matrix rows always use local search, whatever UseContractionHierarchies is.
			CalculateMatrixHelperDijkstra(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
		}

		private void GetTimeAndDistanceDijkstra(DistanceUnit units, out double distance, out TimeSpan time,
			LinkCost maxCost, CancellationToken cancelToken)
		{
			try
			{
				using (var b = new NativeHandleOwner())
				{
					// Override the CH behavior
					NativeRouting2.SetBehavior(routing.RoutingPtr, b.Handle);
					base.GetTimeAndDistance(units, out distance, out time, maxCost, cancelToken);
				}
			}
			finally
			{
				// Set the CH behavior back.
				NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
			}
		}

		/// <summary>
		/// Gets the time and distance required to get from the start of this route to the end.
		/// This method should be used if only the distance and the time are required and
		/// the full response of GetDirections() is not needed.
		/// </summary>
		/// <param name="units">The distance units to use.</param>
		/// <param name="distance">The total distance of the route.</param>
		/// <param name="time">The total time to travel the route.</param>
		/// <param name="maxCost">Overrides the maximum cost calculated by the end of the route.</param>
		/// <param name="cancelToken">An optional cancellation token to cancel the calculation.</param>
		/// <exception cref="InvalidOperationException">When no routing data is available for the route.</exception>
		/// <exception cref="RouteNotFoundException">When no route could be found.</exception>
		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time,
			LinkCost maxCost, CancellationToken cancelToken)
		{
			// With contraction hierarchies off, the server is never contacted.
			if (!UseContractionHierarchies)
			{
				GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
				return;
			}
			try
			{
				// Get the minimum precision possible
				CreateFullStops(false, true);
				var chRoute = new Client(ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout, ContractionHierarchiesClientProperties);
				var totalTime = new TimeSpan(0);
				var totalDistance = 0d;
				var customerId = TryGetCustomerId();

				chRoute.PerformRequest(new PointToPointCostRequest(ArrayUtils.ConvertAll(FullStops, p => p.Stop), Strategy, VehicleSpec,
					costs =>
					{
						// The server returns one cost per consecutive pair of stops, so 4 stops
						// must yield 3 costs.
						if (costs.Length != FullStops.Length - 1)
							throw new InternalRoutingException("Incorrect CH response length");

						// This default stays in use unless the second request's callback supplies
						// a transcoder.
						IPenaltyTranscoder penaltyTranscoder = new NullPenaltyTranscoder();
						// Country and time zone come from the first stop only and apply to every
						// leg.
						var geoCode = GeoCoder.ReverseGeoCodeFull(FullStops[0].Stop.Location);
						var country = geoCode.Address.Country;

						chRoute.PerformRequest(new ContractionHierarchyRequest(country,
						                                                 Strategy,
						                                                 VehicleSpec,
						                                                 c => penaltyTranscoder = c,
						                                                 customerId), cancelToken);

						for (var i = 0; i < FullStops.Length - 1; i++)
						{
							totalDistance += costs[i].GetDistance(units);
							var convertedTime = CurrentTime;
							if (geoCode.TimeZone.HasValue)
								convertedTime = geoCode.TimeZone.Value.ConvertTime(CurrentTime);
							// The factor is floored at 1 so penalties only ever lengthen a leg.
							// For example, a 600 s leg with factor 1.5 becomes 900 s, while factor
							// 0.8 leaves it at 600 s.
							var factor = Math.Max(1, (double)penaltyTranscoder.GetPenaltyFactor(convertedTime, costs[i].Penalty));

							totalTime += TimeSpan.FromMilliseconds(costs[i].Time.TotalMilliseconds * factor);
						}
					},
					(strat, spec) =>
					{
						Strategy = strat;
						VehicleSpec = spec;
					},
					CurrentTime,
					customerId,
					InternalAPI.Routing.CostType.Distance,
					InternalAPI.Routing.CostType.Time,
					InternalAPI.Routing.CostType.Penalty)
				{
					CustomRoutingAccessKeys = CustomRoutingAccessKeys
				}, cancelToken);
				distance = totalDistance;
				time = totalTime;
			}
			catch (Exception e)
			{
				// When fallback is allowed, any failure of the server path is retried with local
				// search.
				if (_contractionHierarchyAllowFallback)
					GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
				else
					throw e;
			}
		}

		private void CalculateMatrixDijkstra(out double[][] costMatrix, out double[][] timeMatrix,
			LocalRoute.MatrixMode mode, int rowIndex, CancellationToken cancelToken)
		{
			try
			{
				using (var b = new NativeHandleOwner())
				{
					// Override the CH behavior
					NativeRouting2.SetBehavior(routing.RoutingPtr, b.Handle);
					base.CalculateMatrix(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				// Set the CH behavior back.
				NativeRouting2.SetBehavior(routing.RoutingPtr, behavior.Handle);
			}
		}

		/// <summary>
		/// Calculates the matrix for the route.
		/// </summary>
		/// <param name="costMatrix">The distance matrix to return.</param>
		/// <param name="timeMatrix">The time matrix to return.</param>
		/// <param name="mode">Whether to use constant speed/wait time or use speed/wait time
		/// according to the time of day of the route.</param>
		/// <param name="rowIndex">An optional index of a particular row for repair if one stop is changed
		/// or added to the end.</param>
		/// <param name="cancelToken">An optional cancellation token to cancel the matrix
		/// calculation.</param>
		override protected void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix,
			LocalRoute.MatrixMode mode, int rowIndex, CancellationToken cancelToken)
		{
			// Matrices always use local search, even when contraction hierarchies are on.
			CalculateMatrixDijkstra(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
		}

		/// <summary>
		/// A pair of values compared by value, used as the key of detours already attempted.
		/// </summary>
		private class DetourKey<TFirst, TSecond> : Pair<TFirst, TSecond>
		{
			/// <summary>
			/// Both values take part in equality and hashing. For hashes h1 and h2 the hash is
			/// (13*7 + h1)*7 + h2.
			/// </summary>
			public DetourKey(TFirst first, TSecond second)
				: base(first, second)
			{
			}

			public static bool operator ==(DetourKey<TFirst, TSecond> left, DetourKey<TFirst, TSecond> right)
			{
				return left.first.Equals(right.first) && left.second.Equals(right.second);
			}

			public static bool operator !=(DetourKey<TFirst, TSecond> left, DetourKey<TFirst, TSecond> right)
			{
				return !(left == right);
			}

			public override bool Equals(object obj)
			{
				// A null or differently typed object is never equal.
				return obj is DetourKey<TFirst, TSecond> && this == (obj as DetourKey<TFirst, TSecond>);
			}

			public override int GetHashCode()
			{
				int hash = 13;
				hash = hash * 7 + first.GetHashCode();
				hash = hash * 7 + second.GetHashCode();
				return hash;
			}
		}
	}
}
