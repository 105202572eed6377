/*
 * Calculates routes, cost and time matrices and optimised stop orders on the local machine by
 * driving the native routing session held in `routing`. CreateFullStops flattens Start, Stops and
 * End into FullStops, the stops that have a location, each given a FullStopIndex, and into
 * AllStops, which keeps every stop. LoadNetwork hands FullStops to the native session and reuses
 * the built network while NetworkValid holds for the same route type. Public entry points claim a
 * busy flag through BeginCalculating and release it in FinishCalculating. The internal Calculate
 * overloads split FullStops into super-legs at non-waypoint stops and route each through
 * CalculateSuperLeg with a shared retry budget, building Directions when asked. Temporary changes
 * to native state, such as the current time or the traffic override, are undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Text;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal.Routing;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Traffic;
using Log = Zennetia.SyraLor.Diagnostics.Log;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Concurrency;
using NativeInterop;


namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// Local routing will calculate a route locally using data on the client machine,
	/// only available after instantiation of Repository.
	/// </summary>
	[JSONSerializable]
	class LocalRoute : RouteBase
	{
		/// <summary>
		/// Native routing session that every calculation, journal and network call goes through; it
		/// is created with the route and disposed in Dispose.
		/// </summary>
		internal readonly IRoutingSession routing = new NativeRouting();
		/// <summary>
		/// Stops with a location, in route order, as last built by CreateFullStops or taken from a
		/// replayed journal; a stop's FullStopIndex is its position here.
		/// </summary>
		internal RouteStopMarshaler[] FullStops;
		/// <summary>
		/// Constraint segments applied to the native session by ApplyNativeHandle at the start of
		/// each Calculate run; Clear replaces the list with an empty one.
		/// </summary>
		internal List<RouteSegmentBase> Constraints = new List<RouteSegmentBase>();

		/// <summary>
		/// Every stop in route order, including stops with an empty location that FullStops leaves
		/// out; OptimizeStops works from this array.
		/// </summary>
		[Serialize] private RouteStop[] AllStops;
		/// <summary>
		/// Guards the check-and-set of calculating so that two threads cannot both start a
		/// calculation.
		/// </summary>
		private readonly object _padlock = new object();

		/// <summary>
		/// Busy flag set by BeginCalculating or CalculateMatrixHelper and cleared by
		/// FinishCalculating; Clear and Dispose throw RouteBusyException while it is set.
		/// </summary>
		private bool calculating;
		private bool disposed;
		/// <summary>
		/// Backing flag for NetworkValid; the getter also requires that the native session has not
		/// been culled.
		/// </summary>
		bool m_networkValid;


		public LocalRoute(RouteStop start, RouteStop end)
			: base(start, end)
		{
		}


		public LocalRoute()
		{
		}

		internal override string[] CustomRoutingAccessKeys
		{
			get { return base.CustomRoutingAccessKeys; }
			set
			{
				// The base setter is expected to update _previousHash, so comparing it before and
				// after tells whether the key set really changed; assigning the same keys again
				// leaves the native session and network untouched.
				int previousCustomHash = _previousHash;
				base.CustomRoutingAccessKeys = value;
				int newCustomHash = _previousHash;
				if (previousCustomHash != newCustomHash)
				{
					RoutingNativeBridge.InvokeWithAccessKeys(routing.RoutingPtr, Route.ConvertCustomRoutingAccessKeysFromStrings(value));
					// The loaded network was built with the old access keys, so it is cleared and
					// marked invalid to make the next LoadNetwork rebuild it.
					if (NetworkValid)
					{
						NetworkValid = false;
						routing.ClearNetwork();
					}
				}
			}
		}

		/// <summary>
		/// By default, adds to the list of constraints which will prevent a route from going through certain links
		/// </summary>
		/// <param name="firstLinkId">The first link Id from the list</param>
		/// <param name="LinkIds">List of the links that make a constraint</param>
		/// <param name="startLocation">The location on the first link where the constraint begins</param>
		/// <param name="firstInterLocation">Where on the first link the routing starts from</param>
		/// <param name="endLocation">The location for the end of the constraint</param>
		internal void AddConstraint
			(ulong firstLinkId, List<ulong> LinkIds, LatLon startLocation, LatLon firstInterLocation, LatLon endLocation)
		{
			// Builds the constraint segment, stores it and requests a recalculation; the segment
			// reaches the native session only on the next Calculate run.
			RouteSegmentBase c = new RouteKey(0u);
			c.Initialize(firstLinkId, LinkIds, startLocation, firstInterLocation, endLocation, true);
			Constraints.Add(c);
			ForceRecalculate();
		}


		protected internal override bool bCalculated
		{
			get { return base.bCalculated; }
			set
			{
				base.bCalculated = value;

				// Dropping the weak reference keeps the native session from pointing at Directions
				// that no longer match the route.
				if (value == false)
				{
					((NativeRouting)routing).weakDirsRef = new WeakReference(null);
				}
			}
		}

		/// <summary>
		/// Journal recording is held by the native session; AddStopsAndUpdateNetwork resumes and
		/// ends the journal around incremental stop additions when this is on.
		/// </summary>
		public bool RecordJournal
		{
			get { return routing.RecordJournal; }
			set { routing.RecordJournal = value; }
		}

		public string JournalFile
		{
			set { routing.JournalFile = value; }
		}

		/// <summary>
		///     Defines properties about Vehicle the route is made for.
		/// </summary>
		public override VehicleSpec VehicleSpec
		{
			get { return routing.VehicleSpec; }
			set
			{
				// Truck specs go through SyraLorLicense.RequireTruckAttributes before they are
				// handed to the native session.
				if ((value.VehicleType & VehicleType.Truck) != 0)
				{
					SyraLorLicense.RequireTruckAttributes();
				}

				routing.VehicleSpec = value;
			}
		}

		/// <summary>
		/// A callback that is called (from another thread) with the percentage
		/// complete (0.0 - 100.0) while calculation a route.
		/// </summary>
		public RouteProgress RouteProgress
		{
			// Stored on the native session; CalculateSuperLeg and Calculate invoke it with
			// routing.ProgressOffset and a message, ending with 100 on success.
			get { return routing.RouteProgress; }
			set { routing.RouteProgress = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc)
		{
			// The ulong array is copied into a new list before being passed to AddConstraint.
			AddConstraint(fromLink, new List<ulong>(linkids), startLoc, firstInterLoc, endLoc);
		}

		/// <summary>
		/// Receives the same array instance on each call, rearranged in place, so a callback that
		/// keeps a permutation must copy it.
		/// </summary>
		delegate void PermutationCallback(int[] arr);
		/// <summary>
		/// Sorts arr in place, then yields every distinct ordering in ascending lexicographic
		/// order. Each step finds the rightmost i with arr[i] &lt; arr[i + 1], reverses the tail
		/// after i into ascending order and swaps arr[i] with the first larger element in that
		/// tail. Trace for {1,2,3}: yield 123; i=1, reverse tail, swap gives 132; i=0, reverse
		/// gives 123, swap gives 213; the loop ends when no such i exists, after 321.
		/// </summary>
		void Permute(int[] arr, PermutationCallback yield)
		{
			Array.Sort(arr);

			while (true)
			{
				yield(arr);

				int i = arr.Length - 2;

				// Walks left past each position that is not followed by a larger value; reaching
				// index 0 without finding one means the array is in descending order and the last
				// permutation was yielded.
				while (!(arr[i] < arr[i + 1]))
				{
					if (i == 0)
					{
						return;
					}
					i--;
				}

				// The tail after i is descending, so reversing it makes it the smallest ascending
				// arrangement before the swap.
				Array.Reverse(arr, i + 1, arr.Length - i - 1);

				for (int j = i + 1; j < arr.Length; j++)
				{
					if (arr[i] < arr[j])
					{
						int k = arr[i];
						arr[i] = arr[j];
						arr[j] = k;

						break;
					}
				}
			}
		}





		internal ulong GetMemoryUsage()
		{
			return routing.GetMemoryUsage();
		}

		/// <summary>
		/// Runs a full matrix with the traffic speed override removed; the lambda writes into
		/// locals because out parameters cannot be captured.
		/// </summary>
		internal void CalculateCostAndTimeMatrixWithoutTraffic(out double[][] costMatrix, out double[][] timeMatrix)
		{
			double[][] tCostMatrix = null;
			double[][] tTimeMatrix = null;

			CalculateWithoutTraffic(() =>
				CalculateMatrix(out tCostMatrix, out tTimeMatrix, MatrixMode.Full, -1));

			costMatrix = tCostMatrix;
			timeMatrix = tTimeMatrix;
		}

		/// <summary>
		/// Computes one row in MatrixMode.Row, so the returned jagged arrays hold a single row at
		/// index 0.
		/// </summary>
		internal void CalculateMatrixRowAtTime(out double[] costMatrixRow, out double[] timeMatrixRow, DateTime time, int rowIndex)
		{
			// CurrentTime is changed only for this row, and the old value is put back afterwards.
			// If CalculateMatrix throws, the old value is still put back.
			DateTime oldTime = CurrentTime;
			CurrentTime = time;
			try
			{
				double[][] costMatrix;
				double[][] timeMatrix;

				CalculateMatrix(out costMatrix, out timeMatrix, MatrixMode.Row, rowIndex);
				costMatrixRow = costMatrix[0];
				timeMatrixRow = timeMatrix[0];
			}
			finally
			{
				CurrentTime = oldTime;
			}
		}

		delegate void CalculationAction();
		/// <summary>
		/// Saves the strategy's current traffic override pointer, strips traffic from the strategy,
		/// runs the calculation and reinstalls the pointer in finally, so an exception cannot leave
		/// the strategy without its traffic. If no override was set, nothing is restored.
		/// </summary>
		private void CalculateWithoutTraffic(CalculationAction calculation)
		{
			IntPtr trafficStrategy = NativeTrafficMethods.GetTrafficLinkSpeedOverride(Strategy.UnmanagedStrategy);

			Traffic.TrafficRouting.RemoveTrafficFromRouteStrategy(Strategy);
			try
			{
				calculation();
			}
			finally
			{
				// We have to reset the real traffic routing back
				if (trafficStrategy != IntPtr.Zero)
				{
					NativeTrafficMethods.SetTrafficLinkSpeedOverride(trafficStrategy, Strategy.UnmanagedStrategy);
				}
			}
		}

		/// <summary>
		/// Combines both temporary changes: traffic is removed, and CurrentTime is set to
		/// DateTime.MinValue only for this row and put back afterwards.
		/// </summary>
		internal void CalculateMatrixRowWithoutTraffic(out double[] costMatrixRow, out double[] timeMatrixRow, int rowIndex)
		{
			double[] tCostMatrixRow = null;
			double[] tTimeMatrixRow = null;

			CalculateWithoutTraffic(() =>
				CalculateMatrixRowAtTime(out tCostMatrixRow, out tTimeMatrixRow, DateTime.MinValue, rowIndex));

			costMatrixRow = tCostMatrixRow;
			timeMatrixRow = tTimeMatrixRow;
		}

		/// <summary>
		/// This is also not threadsafe.
		/// </summary>
		public override double[][] CalculateCostMatrix(CancellationToken cancelToken)
		{
			// Only the cost half of the result is returned; the time matrix is discarded.
			double[][] timeMatrix, costMatrix;
			CalculateMatrix(out costMatrix, out timeMatrix, MatrixMode.Full, -1, cancelToken);
			return costMatrix;
		}

		void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix,
			MatrixMode mode, int rowIndex)
		{
			CalculateMatrix(out costMatrix, out timeMatrix, mode, rowIndex, new CancellationToken());
		}

		/// <summary>
		/// Claims the busy flag, loads the network as a Matrix route and asks the native session
		/// for rows startRow..startRow+numRows-1. The results are read back from each
		/// RouteStopMarshaler's Costs and Times arrays. Example: 5 full stops in Row mode with
		/// rowIndex 2 gives startRow 2, numRows 1, so the result holds FullStops[2].Costs; Full
		/// mode gives 5 rows.
		/// </summary>
		protected virtual void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix,
			MatrixMode mode, int rowIndex, CancellationToken cancelToken)
		{
			BeginCalculating();
			try
			{
				// quick and removeDupes are both false here, so duplicate locations stay in
				// FullStops and each keeps its own row and column.
				LoadNetwork(false, false, RouteTypes.Matrix, cancelToken);

				if (FullStops.Length > 1)
				{
					int startRow = mode == MatrixMode.Row ? rowIndex : 0;
					int numRows = mode == MatrixMode.Row ? 1 : FullStops.Length;

					routing.CalculateFullMatrixCosts(FullStops, Strategy, true, startRow, numRows, cancelToken);

					double[][] newCostMatrix = new double[numRows][];
					double[][] newTimeMatrix = new double[numRows][];

					for (int itRow = 0; itRow < numRows; itRow++)
					{
						newCostMatrix[itRow] = FullStops[startRow + itRow].Costs;
						newTimeMatrix[itRow] = FullStops[startRow + itRow].Times;
					}

					timeMatrix = newTimeMatrix;
					costMatrix = newCostMatrix;
				}
				else
				{
					timeMatrix = null;
					costMatrix = null;
				}
			}
			finally
			{
				// Runs on success and on failure, so an exception from LoadNetwork or the native
				// call still releases the busy flag.
				FinishCalculating();
			}
		}

		/// <summary>
		/// Unlike the other matrix paths, this neither loads the network nor claims the busy flag,
		/// so FullStops must already be built and loaded by the caller.
		/// </summary>
		internal void CalculateMatrixHelper(CancellationToken cancelToken)
		{
			routing.CalculateFullMatrixCosts(FullStops, Strategy, true, 0, FullStops.Length, cancelToken);
		}

		internal virtual void CalculateMatrixHelper(RouteStopMarshaler stop,
			int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
		{
			// The busy check, the cancellation check and setting the flag happen under one lock,
			// so a cancelled token fails before the route is marked busy.
			lock (_padlock)
			{
				if (calculating)
				{
					throw new RouteBusyException();
				}
				if (cancelToken.IsCancellationRequested)
				{
					throw new RouteCanceledException();
				}
				calculating = true;
			}
			try
			{
				routing.CalculateMatrix(FullStops, stop, stopNum,
					Strategy, true, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
			}
			finally
			{
				FinishCalculating();
			}
		}

		/// <summary>
		/// Point-to-point calculation and optimisation reject routes containing waypoints by
		/// throwing WaypointException on the first one found.
		/// </summary>
		void CheckForWaypoints()
		{
			foreach (RouteStop stop in Stops)
			{
				if (stop is Waypoint)
				{
					throw new WaypointException();
				}
			}
		}

		#region Route Optimization

		internal override OptimizeResult OptimizeStops(DateTime StartTime,
			OptimizeStopOptions options,
			int numberThreads)
		{
            // The base call runs first and its result is discarded; this override builds its own
            // result.
            base.OptimizeStops(StartTime, options, numberThreads);

			CheckForWaypoints();

			// When the strategy carries a traffic override, window-based optimisation is upgraded
			// to timed traffic so travel costs depend on time of day.
			if (NativeTrafficMethods.GetTrafficLinkSpeedOverride(Strategy.UnmanagedStrategy) != IntPtr.Zero &&
				options == OptimizeStopOptions.UseWindows)
			{
				options = OptimizeStopOptions.UseTimedTraffic;
			}

			CreateFullStops(false, true);

			// Runs after the traffic upgrade, so a route where no stop has a valid window start or
			// end is optimised with no options even when traffic is present.
			if (Array.TrueForAll(AllStops, stop => !OptimizeResult.IsTimeValid(stop.WindowStart) && !OptimizeResult.IsTimeValid(stop.WindowEnd)))
			{
				options = OptimizeStopOptions.None;
			}

			// No stops yields null and a single stop yields a one-entry result at that stop's
			// WindowStart, without building a cost provider.
			if (AllStops.Length == 0)
			{
				return null;
			}
			else if (AllStops.Length == 1)
			{
				return new OptimizeResult(new OptimizedStop[] { new OptimizedStop(AllStops[0], AllStops[0].WindowStart) });
			}
			else if (Array.TrueForAll(AllStops, stop => stop.Location == LatLon.Empty))
			{
				throw new ArgumentException("Cannot optimize Route made up only of Breaks with no location");
			}
			else
			{
				// Timed traffic uses a RouteCostCache built with the thread count; otherwise costs
				// come from a PrecomputedCostProvider over this route.
				if (options == OptimizeStopOptions.UseTimedTraffic)
				{
					m_RouteCostProvider = new RouteCostCache(this, numberThreads);
				}
				else
				{
					m_RouteCostProvider = new PrecomputedCostProvider(this);
				}

				// The list holds the route's own RouteStop objects, so converting the window times
				// to UTC here also changes the stops themselves.
				List<RouteStop> stopsList = new List<RouteStop>();
				for (int i = 0; i < AllStops.Length; i++)
				{
					stopsList.Add(AllStops[i]);

					// Certainly for the end stop, these values were in local time and will cause routing to crash
					stopsList[i].WindowStart = stopsList[i].WindowStart.ToUniversalTime();
					stopsList[i].WindowEnd = stopsList[i].WindowEnd.ToUniversalTime();
				}

				// StartTime is converted to UTC as well, so all times handed to the optimizer
				// share one time basis.
				RouteOptimizer m_constraints = new RouteOptimizer(
					stopsList.ToArray(), StartTime.ToUniversalTime(), m_RouteCostProvider, Strategy, options);

				List<OptimizedStop> result = m_constraints.Optimize(m_start != null, m_end != null, 5);

				// Finish is called only after Optimize returns; an exception from Optimize skips
				// it.
				m_RouteCostProvider.Finish();

				// Remove Start and end stops from stop list if they are not already there
				m_Stops.Clear();
				// Rebuilds m_Stops from the optimized order, leaving out the first entry when
				// Start is set and the last when End is set, since those stay in Start and End.
				// Example: with both set and a 5-entry result, entries 1 to 3 become the new
				// Stops.
				for (int i = 0; i < result.Count; i++)
				{
					if ((i == 0 && m_start != null) ||			// First stop is start stop
						(i + 1 == result.Count && m_end != null))
					{
						// Last stop is end stop, or only stop is start and end stop
					}
					else
					{
						m_Stops.Add(result[i].RouteStop);
					}
				}
				NumberStops();
				// FullStops is rebuilt with duplicate removal after renumbering so that later
				// calculations see the new order.
				CreateFullStops(true, true);

				return new OptimizeResult(result.ToArray());
			}
		}
		#endregion

		protected override void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next)
		{
			if (stop != null)
			{
				// A stop with no reverse-geocode result throws only if it has a real location;
				// stops with LatLon.Empty pass. A stop that does resolve and is a Waypoint is
				// moved onto the street.
				GeocodeContext gr = GBMarshalHelper.ReverseGeoCodeFull(new ReverseGeoCodeArgs(stop.Location), GBMarshalHelper.ReverseGeocodeMode.Default);
				if (gr == null && stop.Location != LatLon.Empty)
				{
					throw new NoStreetDataException("Can not find route to this stop (no street data in this location)", stop);
				}
				else if (stop is Waypoint)
				{
					((Waypoint)stop).SnapToStreet();
				}
			}
		}

		/// <summary>
		/// Extends an already loaded network with extra stops: they are appended to m_Stops,
		/// FullStops is rebuilt without duplicate removal, and only the new stops' nodes and nearby
		/// street links are added, instead of reloading the whole network.
		/// </summary>
		internal void AddStopsAndUpdateNetwork(RouteTypes routeType, RouteStop[] stops, CancellationToken cancelToken)
		{
			BoundingBox bb = new BoundingBox();
			foreach (RouteStopMarshaler fs in FullStops)
			{
				bb.Add(fs.Stop.Location);
			}

			m_Stops.AddRange(stops);
			CreateFullStops(false, true);

			// Journal recording is resumed before the native changes so they are captured, and
			// after them FullStops is stored on the session before the journal is ended.
			if (RecordJournal)
			{
				routing.ResumeJournal();
			}

			foreach (RouteStop stop in stops)
			{
				routing.AddStopNode(stop, cancelToken);
			}

			routing.AddStreetLinksAroundLocations(routeType, ArrayUtils.ConvertAll<RouteStop, RouteStopMarshaler>(stops, s => new RouteStopMarshaler(s)), false, cancelToken);

			if (RecordJournal)
			{
				routing.FullStops = FullStops;
				routing.EndJournal();
			}
		}

		/// <summary>
		/// Builds FullStops and AllStops from Start, Stops and End, validating each one unless
		/// performValidation is false. Every stop goes into AllStops; only stops with a location go
		/// into FullStops and get a FullStopIndex, while intermediate stops without one get -1.
		/// </summary>
		protected void CreateFullStops(bool removeDupes, bool performValidation = true)
		{
			var fullStops = new List<RouteStopMarshaler>();
			var allStops = new List<RouteStop>();

			int stopIndex = 0;
			if (Start != null)
			{
				if (performValidation)
				{
					ValidateStop(Start);
				}
				Start.FullStopIndex = stopIndex++;
				fullStops.Add(new RouteStopMarshaler(Start));
				allStops.Add(Start);
			}

			// Stays true until the first intermediate stop is added to FullStops, so the duplicate
			// check never compares the first intermediate stop with Start. Example with
			// removeDupes: Start at X and Stops at X, X, Y keeps Start, the first X and Y and
			// skips the second X.
			bool stopsAreEmpty = true;

		    for (int i = 0; i < Stops.Length; ++i)
			{
				int prevIdx = PreviousFullStopIndex(i);
				var prev = prevIdx >= 0 ? Stops[prevIdx] : Start;
				int nextIdx = NextFullStopIndex(i);
				var next = nextIdx < Stops.Length ? Stops[nextIdx] : End;

				var stop = Stops[i];

				if (performValidation)
				{
					ValidateStop(stop, prev, next);
				}
				allStops.Add(stop);

				stop.FullStopIndex = -1;
				if (stop.Location != LatLon.Empty)
				{
					// Skips a stop whose location equals the previous full stop's; it stays in
					// AllStops with FullStopIndex -1.
					if (removeDupes && !stopsAreEmpty && stop.Location.Equals(fullStops[fullStops.Count - 1].Stop.Location))
					{
						continue;
					}

					stopsAreEmpty = false;
					stop.FullStopIndex = stopIndex++;
					fullStops.Add(new RouteStopMarshaler(stop));
				}
			}
			
			if (End != null)
			{
				if (performValidation)
				{
					ValidateStop(End);
				}
				allStops.Add(End);

				// End is left out of FullStops only when removeDupes is on, at least one full stop
				// exists and the last full stop has the same location.
				if (!removeDupes || stopIndex == 0 || !End.Location.Equals(fullStops[fullStops.Count - 1].Stop.Location))
				{
					End.FullStopIndex = stopIndex++;
					fullStops.Add(new RouteStopMarshaler(End));
				}
			}

			FullStops = fullStops.ToArray();
			AllStops = allStops.ToArray();
		}

		public int WriteNetworkToFile(string filename)
		{
			// Reads an instruction file and applies each Instruction element in document order, so
			// later SetStrategy or SetVehicleSpec entries override earlier ones; the network is
			// then written for the region and flags gathered from the Setup entry.
			XmlDocument document = new XmlDocument();
			// With no XmlResolver, external DTDs and entities referenced by the file are not
			// fetched.
			document.XmlResolver = null;
			document.Load(filename);

			XmlNodeList nodes = document.SelectSingleNode("Instructions").SelectNodes("Instruction");

			RoutingStrategy strat;
			VehicleSpec va;

			bool isEdgeBased = false;
			bool includeConstraints = false;

			BoundingBox region = new BoundingBox();
			region.AllowCrossAntimeridian = true;
			// Each Instruction element must carry an action attribute; an unknown action is
			// ignored.
			foreach (XmlNode node in nodes)
			{
				XmlElement element = node as XmlElement;
				string action = element.SelectSingleNode("@action").Value;
				if (action == "SetStrategy")
				{
					strat = RoutingStrategyXml.StrategyFromXml(element.SelectSingleNode("Strategy"));
					Strategy = strat;
					routing.Strategy = strat;
				}
				else if (action == "SetVehicleSpec")
				{
					va = VehicleSpecXml.FromXml(element.SelectSingleNode(VehicleSpecXml.RootElementName));
					VehicleSpec = va;
					routing.VehicleSpec = va;
				}
				else if (action == "SetDataFiles")
				{
					// SetDataFiles replaces Repository.Default, which affects every user of the
					// default repository, not only this route.
					MultiRepository multi = new MultiRepository();
					XmlNodeList repositories = node.SelectSingleNode("DataFiles").SelectNodes("DataFile");

					foreach (XmlNode repNode in repositories)
					{
						SimpleRepository simpleRep = new SimpleRepository(repNode.InnerText);
						multi.AddRepository(simpleRep);
					}

					Repository.Default = multi;
				}
				else if (action == "Setup")
				{
					// Setup may appear more than once; each occurrence adds its corners to the
					// same bounding box, which allows crossing the antimeridian.
					isEdgeBased = bool.Parse(element.SelectSingleNode("IsEdgeBased").InnerText);
					includeConstraints = bool.Parse(element.SelectSingleNode("IncludeConstraints").InnerText);
					XmlNode regionNode = element.SelectSingleNode("Region");

					// Attribute values are parsed with float.Parse, which uses the current
					// culture, then widened to double; y values are latitudes and x values
					// longitudes.
					region.Add(new LatLon((double)float.Parse(regionNode.Attributes["y_low"].Value), (double)float.Parse(regionNode.Attributes["x_low"].Value)));
					region.Add(new LatLon((double)float.Parse(regionNode.Attributes["y_high"].Value), (double)float.Parse(regionNode.Attributes["x_high"].Value)));
				}
				else if (action == "SetCustomRoutingAccessKeys")
				{
					XmlNodeList customRoutingAccessKeysNodes = node.SelectSingleNode("CustomRoutingAccessKeys").SelectNodes("CustomRoutingAccessKey");
					var customRoutingAccessKeys = new List<string>();

					foreach (XmlNode customRoutingAccessKeyNode in customRoutingAccessKeysNodes)
					{
						customRoutingAccessKeys.Add(customRoutingAccessKeyNode.InnerText);
					}

					// Goes through the property setter, so a changed key set is pushed to the
					// native session and any valid network is cleared.
					CustomRoutingAccessKeys = customRoutingAccessKeys.ToArray();
				}
			}

			// isEdgeBased, includeConstraints and region keep their defaults if the file has no
			// Setup instruction.
			return routing.WriteNetworkToFile(region, filename, isEdgeBased, includeConstraints);
		}

		/// <summary>
		/// Returns at once when a valid network of the same route type is loaded; otherwise it
		/// rebuilds FullStops and initialises the native network. Any failure in initialisation
		/// clears FullStops, the native network and the valid flag before rethrowing, so a
		/// half-built network is never reused.
		/// </summary>
		internal virtual void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
		{
			if (NetworkValid && NetworkValidType == routeType)
			{
				return;
			}
			// A new network invalidates any earlier result and drops the native session's
			// reference to old Directions.
			bCalculated = false;

			// Highlight routes skip stop validation, so no reverse geocoding or waypoint snapping
			// happens for them.
			bool performValidation = routeType != RouteTypes.Highlight;
			CreateFullStops(removeDupes, performValidation);

			// Counts stops with a location after optional duplicate removal, so two stops at the
			// same place also fail here when removeDupes is on.
			if (FullStops == null || FullStops.Length < 2)
			{
				throw new NotEnoughStopsException("Must have two or more different stops to route");
			}

			try
			{
				routing.Strategy = Strategy;
				routing.FullStops = FullStops;

				routing.InitNetwork(FullStops, quick, routeType, cancelToken);
			}
			catch
			{
				this.FullStops = null;
				routing.FullStops = null;
				NetworkValid = false;
				routing.ClearNetwork();
				throw;
			}
			// Set only after InitNetwork succeeds, recording the route type so a later call for a
			// different type rebuilds.
			NetworkValid = true;
			NetworkValidType = routeType;
		}

		/// <summary>
		/// Load a route from journal.
		/// </summary>
		public void LoadJournal(CancellationToken cancelToken)
		{
			// Replays the recorded journal into the native session, then takes FullStops from the
			// session and rebuilds m_Stops from their stops in the same order.
			routing.Strategy = Strategy;
			routing.ReplayJournal(cancelToken);
			FullStops = routing.FullStops;
			m_Stops = new List<RouteStop>(FullStops.Length);
			foreach (var stop in FullStops)
			{
				m_Stops.Add(stop.Stop);
			}
		}

		/// <summary>
		/// Starts a DirectionBuilder over the current directions; for a two-stop route, culling is
		/// bounded by the directions' start and final appearances.
		/// </summary>
		internal DirectionBuilder BeginGenerator()
		{
			DirectionBuilder g = directions.BeginGenerator(routing, new TimeSpan());

			if (FullStops.Length == 2)
			{
				g.CullFrom = directions.StartAppearance;
				g.CullTo = directions.FinalAppearance;
			}

			return g;
		}

		/// <summary>
		/// Throws RouteBusyException if a calculation is already running; every successful call
		/// must be paired with FinishCalculating in a finally block.
		/// </summary>
		private void BeginCalculating()
		{
			lock (_padlock)
			{
				if (calculating)
				{
					throw new RouteBusyException();
				}
				calculating = true;
			}
		}

		/// <summary>
		/// Clears the flag without taking _padlock.
		/// </summary>
		protected virtual void FinishCalculating()
		{
			calculating = false;
		}

        /// <summary>
        /// Full computes every row of the matrix; Row computes the single row given by rowIndex.
        /// </summary>
        protected enum MatrixMode
        {
            Full, Row
        }

		/// <summary>
		/// Flag values tested with bitwise AND in Calculate, so Optimise and WithDirections can be
		/// combined.
		/// </summary>
		internal enum CalculationMode : byte
		{
			None = 0,
			Optimise = 1,
			WithDirections = 2
		}

		/// <summary>
		/// Computes totals without a messages bundle and with a default cancellation token.
		/// </summary>
		internal void Calculate(CalculationMode mode, RouteTypes routeType,
			out TimeSpan totaltime,
			out double totaldist,
			LinkCost maxCost,
			IAsyncDirectionsHandler handler)
		{
			Calculate(mode, routeType, out totaltime, out totaldist, maxCost, handler, null, new CancellationToken());
		}

		internal void Calculate(CalculationMode mode, RouteTypes routeType,
			out TimeSpan totaltime,
			out double totaldist,
			LinkCost maxCost,
			IAsyncDirectionsHandler handler,
			CancellationToken cancelToken)
		{
			Calculate(mode, routeType, out totaltime, out totaldist, maxCost, handler, null, cancelToken);

		}

		/// <summary>
		/// Core route calculation. It does not claim the busy flag, so public callers wrap it in
		/// BeginCalculating and FinishCalculating. It loads the network, applies constraints,
		/// splits FullStops into super-legs and routes each in turn, summing time and distance and
		/// linking each leg's start appearance to the previous leg's end. Directions are built only
		/// when WithDirections is set.
		/// </summary>
		internal void Calculate(CalculationMode mode, RouteTypes routeType,
			out TimeSpan totaltime, // calculated by each leg
			out double totaldist, // Calculated by each leg
			LinkCost maxCost,
			IAsyncDirectionsHandler handler,
			MessagesBundle messagesBundle,
			CancellationToken cancelToken)
		{
			IStopwatch watch = StopwatchFactory.Create();
			watch.Start();

			// Example: mode 3 sets both optimise and getDirections; mode 0 computes totals only.
			bool optimise = (mode & CalculationMode.Optimise) != 0;
			bool getDirections = (mode & CalculationMode.WithDirections) != 0;

			// Any route type with the PointToPoint bit rejects waypoints before any network work.
			if ((routeType & RouteTypes.PointToPoint) > 0)
			{
				CheckForWaypoints();
			}

			try
			{
				routing.Strategy = Strategy;
				AddOverlayToDuplicatedRouteStops();
				// Optimised runs load the network with quick set to false; all runs here remove
				// duplicate consecutive locations.
				LoadNetwork(!optimise, true, routeType, cancelToken);

				routing.InterDescs = null;							// Clear the Intersection Descriptions because we're about to replace the Directions

				routing.FullStops = FullStops;

				// Put all Constraints into the network
				foreach (RouteSegmentBase c in Constraints)
				{
					// Constraints are re-applied to the native session on every run, since the
					// network may have been rebuilt since the last one.
					c.ApplyNativeHandle(routing.RoutingPtr);
				}

				bool result = false;
				// One retry budget shared by all super-legs, passed by reference, so retries spent
				// on one leg are no longer available to later legs.
				int retriesLeft = 25;
				totaltime = new TimeSpan(0);
				totaldist = 0;
				// SuperLegs are a list of routes split at the stops that are not waypoints
				List<RowCounter> superLegs = GetSuperLegs(routeType);

				// If we're not getting directions we still need arrays for route calcs.
				IntersectionAppearance[] startApp = new IntersectionAppearance[superLegs.Count];
				IntersectionAppearance[] endApp = new IntersectionAppearance[superLegs.Count];

				IntersectionAppearance firstApp = null;
				IntersectionAppearance lastApp = null;

				// Progress reporting starts at 40; CalculateSuperLeg adds each leg's share on top
				// of this.
				routing.ProgressOffset = 40;
				directions = null;

				if (getDirections)
				{
					directions = new Directions(messagesBundle);
				}

				// Turn off or on all directions handling to native routing
				routing.GotDirections = getDirections;

				for (int currentLeg = 0; currentLeg < superLegs.Count; currentLeg++)
				{
					if (cancelToken.IsCancellationRequested)
					{
						throw new RouteCanceledException();
					}
					
					// Each super-leg starts from a fully reset native network state.
					routing.ResetNetwork(RouteResetType.Full);

					DirectionLink currentDl = null;
					if (getDirections != false)
					{
						currentDl = directions.m_Current;
					}
					double distance;
					TimeSpan time;

					// Value is the index in FullStops where the super-leg starts and Generation
					// the number of legs it spans.
					result = CalculateSuperLeg(
						superLegs[currentLeg].Value,
						superLegs[currentLeg].Generation,
						ref retriesLeft,
						optimise,
						getDirections,
						totaltime,
						routeType,
						maxCost,
						handler,
						out distance,
						out time,
						out firstApp,
						out lastApp,
						cancelToken);

					if (!result)
					{
						break;
					}

					// The leg's own travel time is added first; dwell time follows for stops
					// between super-legs.
					totaltime = totaltime.Add(time);

					// Every super-leg but the last ends at a stop, and that stop's AverageTime is
					// added to the total. Example: super-legs from 0 spanning 2 and from 2
					// spanning 1 add FullStops[2].Stop.AverageTime once.
					if (currentLeg < superLegs.Count - 1)
					{
						int allStopIdx = superLegs[currentLeg].Value + superLegs[currentLeg].Generation;
						totaltime += FullStops[allStopIdx].Stop.AverageTime;
					}

					totaldist += distance;
					startApp[currentLeg] = firstApp;
					endApp[currentLeg] = lastApp;

					if (currentLeg != 0)
					{
						// Chains appearances across legs so the second and later legs' start
						// appearances refer back to the previous leg's end.
						startApp[currentLeg].Route = endApp[currentLeg - 1];
					}
					if (directions != null)
					{
						directions.UpdateTimesAndDistances(currentLeg, time, distance, DistanceUnit.METERS);
					}
				}

				// If any super-leg gave up after its retries, the loop breaks and start
				// appearances, final appearance and the completion callback are not set.
				if (result)
				{
					if (routeType != RouteTypes.Highlight)
					{
						firstApp = startApp[0];
					}
					else
					{
						firstApp = null;
						lastApp = null;
					}
					routing.StartAppearance = firstApp;
					if (directions != null)
					{
						directions.StartAppearance = firstApp;
						directions.FinalAppearance = lastApp;
						directions.Optimised = optimise;
					}

					if (RouteProgress != null)
					{
						RouteProgress(100, "Route Complete");
					}

				}

				((NativeRouting)routing).weakDirsRef = new WeakReference(directions);
				// Set once the loop finishes, whether or not every super-leg succeeded.
				bCalculated = true;
			}
			catch (RouteCanceledException)
			{
				throw;
			}

			watch.Stop();

			// Runs taking over 60 seconds are logged with a serialized copy of the route. A run
			// that throws skips this, since the timer is stopped only after the try block.
			if (watch.ElapsedMilliseconds > 60000)
			{
				LogLongRoute((int)watch.ElapsedMilliseconds/1000);
			}
		}

		private void LogLongRoute(int elaspedSeconds)
		{
			try
			{
				Log.Warn("Route took {0}s to complete - details on next line", elaspedSeconds);
				
				// GetBuffer with the stream's Length reads the serialized bytes without copying
				// them to a new array.
				using (MemoryStream stream = new MemoryStream())
				{
					StreamSerializer.SerializeToStream(stream, this);
					Log.Warn("{0}", Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length));
				}
			}
			catch (Exception e)
			{
				// Serialization failures are only logged, so logging a slow route never throws to
				// the caller.
				Log.Info("Serializing route to log failed: " + e.Message);
			}
		}


		/// <summary>
		/// Always adds WithDirections to the given mode and uses LinkCost.Infinite, so callers such
		/// as GetQuickDirections and highlighting get Directions even when passing
		/// CalculationMode.None.
		/// </summary>
		internal void Calculate(
			CalculationMode mode,
			RouteTypes routeType,
			IAsyncDirectionsHandler handler,
			MessagesBundle messagesBundle,
			CancellationToken cancelToken)
		{
			double distance;
			TimeSpan time;

			Calculate(mode | CalculationMode.WithDirections, routeType, out time, out distance,
				LinkCost.Infinite,
				handler,
				messagesBundle,
				cancelToken);
		}

		public override void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
		{
			Calculate(units, handler, new CancellationToken());
		}

		/// <summary>
		/// Reuses cached Directions when the route is calculated and the units match: optimised
		/// directions are returned as they are, and unoptimised ones with a generator are optimised
		/// in place. Otherwise it runs a full optimised calculation under the busy flag.
		/// </summary>
		public override void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
		{
		    // Applied before the cache check so that changed access keys clear a valid network
		    // first.
		    UpdateCustomRoutingAccessKeys();
			if (bCalculated && directions != null && directions.Units == units)
			{
				// Returning early here leaves the handler without any completion callback.
				if (directions.Optimised)
				{
					// Return cached Directions
					return;
				}
				else if (directions.Generator != null)
				{
					// Optimise Directions in place
					directions.Optimise(routing, new TimeSpan(), null, null, null,
						true, handler, 0, FullStops, DirectionsCompletion, cancelToken);

					if (handler != null)
					{
						handler.OnDirectionsCompleted(new AsyncDirectionsEventArgs() {
							Directions = directions, UncommittedIndex = directions.Count
						});
					}

					return;
				}
			}

			// The cached paths above do not take the busy flag; only a full calculation does.
			BeginCalculating();
			try
			{
				// Calculate full Directions from scratch
				Calculate(CalculationMode.Optimise, RouteTypes.PointToPoint, handler, null, cancelToken);

				if (directions != null)
					directions.Units = units;
			}
			finally
			{
				// Unless PersistNetwork is set, the native network is freed after each full
				// calculation, so the next calculation reloads it.
				if (!PersistNetwork)
				{
					NetworkValid = false;
					routing.ClearNativeNetwork();
				}
				FinishCalculating();
			}
		}

		public override void Clear()
		{
			// This check is not taken under _padlock.
			if (calculating)
			{
				throw new RouteBusyException();
			}
			base.Clear();

			routing.ClearNetwork();
			// Constraints are dropped along with the stops and the native network.
			Constraints = new List<RouteSegmentBase>();
		}

		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost)
		{
			GetTimeAndDistance(units, out distance, out time, maxCost, new CancellationToken());
		}

		/// <summary>
		/// Calculates without directions or optimisation, converts the distance from meters to the
		/// requested unit, and then discards the network and the calculated state, so a later
		/// Directions request recalculates from scratch.
		/// </summary>
		public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost,
			CancellationToken cancelToken)
		{
			// The token is a reference type here, so a null token is replaced with a fresh one.
			cancelToken = cancelToken ?? new CancellationToken();
			BeginCalculating();
			try
			{
				routing.Strategy = Strategy;

				Calculate(CalculationMode.None, RouteTypes.PointToPoint, out time, out distance, maxCost, null, cancelToken);
				distance = MathUtil.ConvertUnits(distance, DistanceUnit.METERS, units);

				bCalculated = false;
				// Null out since our costs changed
				NetworkValid = false;
				routing.ClearNetwork();

			}
			catch
			{
				throw;
			}
			finally
			{
				FinishCalculating();
			}
		}

		public override Directions GetQuickDirections(CancellationToken cancelToken)
		{
			BeginCalculating();
			try
			{
				// Calculate full Directions from scratch
				routing.Strategy = Strategy;
				// The five-argument overload adds WithDirections, so directions are built but not
				// optimised.
				Calculate(CalculationMode.None, RouteTypes.PointToPoint, null, null, cancelToken);
				return directions;
			}
			catch
			{
				throw;
			}
			finally
			{
				FinishCalculating();
			}
		}

		/// <summary>
		/// Gets full directions and then replaces their directs list with an empty ArrayList.
		/// </summary>
		public override Directions GetPath(CancellationToken cancelToken)
		{
			var d = GetDirections(cancelToken);
			d.directs = new ArrayList();
			return d;
		}

		/// <summary>
		/// Turns direction links into logical street links, adding one only when the link id
		/// differs from the previous direction link's id, so consecutive links on the same street
		/// link collapse into one entry.
		/// </summary>
		internal static LogicalStreetLink[] GetLogicalStreetLinksFromDirections(Directions directions)
		{
			var results = new List<LogicalStreetLink>();
			ulong prevId = 0;

			foreach (var directionLink in directions.GetDirectionLinks())
			{
				StreetLink streetLink = directionLink.GetStreetLink();
				if (streetLink.LinkId != prevId)
				{
					results.Add(LogicalStreetLink.Get(streetLink));
				}
				prevId = streetLink.LinkId;
			}

			return results.ToArray();
		}

		public override LogicalStreetLink[] GetPathLogicalStreetLinks()
		{
			var directions = GetQuickDirections();
			return GetLogicalStreetLinksFromDirections(directions);
		}

		public override LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken)
		{
			var directions = GetQuickDirections(cancelToken);
			return GetLogicalStreetLinksFromDirections(directions);
		}

		public override Directions GetRouteHighlight()
		{
			return GetRouteHighlight(new CancellationToken());
		}

		/// <summary>
		/// Loads the network as a Highlight route with quick set, which skips stop validation, then
		/// calculates a single super-leg across all stops with directions and no optimisation.
		/// </summary>
		void CalculateRouteHighlight(CancellationToken cancelToken)
		{
			LoadNetwork(true, false, RouteTypes.Highlight, cancelToken);
			Calculate(CalculationMode.None, RouteTypes.Highlight, null, null, cancelToken);
		}

		public override Directions GetRouteHighlight(CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();
			BeginCalculating();
			try
			{
				routing.Strategy = Strategy;
				CalculateRouteHighlight(cancelToken);
				return directions;
			}
			catch
			{
				throw;
			}
			finally
			{
				FinishCalculating();
			}
		}

		/// <summary>
		/// Rebuilds m_Stops from clustered stops and returns the original array. A clustered stop
		/// is kept if it is the first or its TimeSincePreviousStop exceeds maxGroupWaitTime minus
		/// the wait gathered since the last kept stop; the gathered wait is then added to it. Other
		/// stops only add their wait to the running total.
		/// </summary>
		private RouteStop[] RemoveCloseStops()
		{
			RouteStop[] originalList = this.Stops;

			int maxGroupWaitTime = 10;
			maxGroupWaitTime = -1;

			double maxCircleRadius = 10.0;
			maxCircleRadius = -1;

			List<RouteStop> newList = ClusterStopsByDistance(originalList, maxCircleRadius);

			this.ClearStops();

			int deltaWaitTime = 0;
			bool compile = false;
			bool firstDeltaZero = true;
			foreach (RouteStop r in newList)
			{
				if ((firstDeltaZero) || (r.TimeSincePreviousStop > maxGroupWaitTime - deltaWaitTime))
				{
					r.TimeSincePreviousStop = r.TimeSincePreviousStop + deltaWaitTime;
					deltaWaitTime = 0;
					m_Stops.Add(r);
					compile = true;
					firstDeltaZero = false;
				}
				else
				{
					deltaWaitTime = deltaWaitTime + r.TimeSincePreviousStop;
					compile = false;
				}
			}

			// If the last clustered stop was not kept, it is appended anyway, so the final stop is
			// always present when any stop exists.
			if ((!compile) && (newList.Count > 0))
			{
				m_Stops.Add(newList[newList.Count - 1]);
			}

			// Stops are renumbered after m_Stops is rebuilt.
			NumberStops();

			return originalList;
		}

		/// <summary>
		/// Groups consecutive stops lying within maxCircleRadius meters of a moving group centre
		/// and outputs one clone per group: the element at index floor(count/2), with
		/// TimeSincePreviousStop set to the sum over the group. Example: a group of 4 outputs a
		/// clone of its third stop. Input stops are not changed.
		/// </summary>
		private List<RouteStop> ClusterStopsByDistance(RouteStop[] inputStops, double maxCircleRadius)
		{
			List<RouteStop> outputStops = new List<RouteStop>();

			if (inputStops.Length == 0)
			{
				return outputStops;
			}

			List<RouteStop> currentGroup = new List<RouteStop>();
			RouteStop clippedStop;
			RouteStop keeper;
			RouteStop currentStop;
			double maxDist = 0.0;
			double currentDistance = 0.0;
			double interpolationIndex;
			int stopIndex;
			int deltaWaitTime = 0;
			currentStop = inputStops[0];

			currentGroup.Add(currentStop);
			deltaWaitTime = currentStop.TimeSincePreviousStop;
			LatLon groupLocation = currentStop.Location;
			for (int i = 1; i < inputStops.Length; i++)
			{
				currentStop = inputStops[i];

				currentDistance = currentStop.Location.QuickDistanceTo(groupLocation, DistanceUnit.METERS);

				// A stop farther than the radius closes the current group and starts a new one
				// centred on that stop.
				if (currentDistance > maxCircleRadius)
				{
					//Insert group into new sequence, remove group from current sequence and start a new group
					stopIndex = Convert.ToInt32(Math.Floor(currentGroup.Count / 2.0));
					keeper = currentGroup[stopIndex];
					clippedStop = keeper.Clone();
					clippedStop.TimeSincePreviousStop = deltaWaitTime;
					outputStops.Add(clippedStop);

					currentGroup.Clear();
					maxDist = 0.0;
					currentGroup.Add(currentStop);
					deltaWaitTime = currentStop.TimeSincePreviousStop;
					groupLocation = currentStop.Location;
				}
				else if (currentDistance > maxDist)
				{
					// Example: maxDist 0 and a stop 10 m away gives maxDist 5 and an interpolation
					// fraction 1 - 5/10 = 0.5 passed to MathUtil.Interpolate for the new group
					// centre.
					maxDist = (currentDistance + maxDist) / 2.0; //Keep track of max distance but use averaging to reduce spikes
					interpolationIndex = 1.0 - (maxDist / currentDistance);

					groupLocation = MathUtil.Interpolate(groupLocation, currentStop.Location, interpolationIndex);

					deltaWaitTime = deltaWaitTime + currentStop.TimeSincePreviousStop;
					currentGroup.Add(currentStop);
				}
				else
				{
					deltaWaitTime = deltaWaitTime + currentStop.TimeSincePreviousStop;
					currentGroup.Add(currentStop);
				}
			}

			// The last group is never empty here, because every path through the loop leaves at
			// least the current stop in it.
			if (currentGroup.Count > 0)
			{
				//Insert group in to new sequence and remove data from old sequence
				stopIndex = Convert.ToInt32(Math.Floor(currentGroup.Count / 2.0));
				keeper = currentGroup[stopIndex];
				clippedStop = keeper.Clone();
				clippedStop.TimeSincePreviousStop = deltaWaitTime;
				outputStops.Add(clippedStop);

				currentGroup.Clear();
				maxDist = 0.0;
			}

			return outputStops;
		}

		public override Directions GetRouteHighlight(string dataUrl)
		{
			return GetRouteHighlight(dataUrl, new CancellationToken());
		}

		/// <summary>
		/// Local routing has no data URL source, so both URL overloads always throw
		/// NotSupportedException.
		/// </summary>
		public override Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken)
		{
			throw new NotSupportedException("Cannot obtain route highlight data from URL when routing in local mode.");
		}

		/// <summary>
		/// The time is stored on the native session; CalculateMatrixRowAtTime sets it temporarily
		/// for one row.
		/// </summary>
		public override DateTime CurrentTime
		{
			get { return routing.CurrentTime; }
			set { routing.CurrentTime = value; }
		}


		/// <summary>
		/// A second call does nothing. During explicit disposal a running calculation throws
		/// RouteBusyException before anything is released, and disposed stays false so disposal can
		/// be tried again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				if (calculating)
				{
					throw new RouteBusyException();
				}
				routing.Dispose();
			}
			base.Dispose(disposing);
			disposed = true;
		}

		internal List<ConstraintLinks> GetConstraints(LatLon latLon, TimeZone tz, bool validOnly )
		{
			return routing.GetConstraints(latLon, 0, tz, validOnly);
		}

		/// <summary>
		/// Routes one super-leg from FullStops[startLegIndex] to FullStops[startLegIndex +
		/// numberOfLegs]. When optimising with directions, the directions are optimised after
		/// routing; if they come out illegal, the leg's direction links are rolled back and the leg
		/// is recalculated as a retry until it succeeds, retriesLeft reaches 0 or cancellation is
		/// seen. Returns whether the final attempt was legal.
		/// </summary>
		bool CalculateSuperLeg(int startLegIndex, int numberOfLegs, ref int retriesLeft, bool doOptimize,
			bool getDirections, TimeSpan startTimeOffset, RouteTypes routeType,
			LinkCost maxCost, IAsyncDirectionsHandler handler, out double dist, out TimeSpan time,
			out IntersectionAppearance startApp, out IntersectionAppearance endApp, CancellationToken cancelToken)
		{

			cancelToken = cancelToken ?? new CancellationToken();

			double ourWeight;
			double optimiseWeight;
			RouteStop fromStop = this.FullStops[startLegIndex].Stop;
			RouteStop toStop = this.FullStops[startLegIndex + numberOfLegs].Stop;

			// Progress weights: optimised runs give routing 20 and optimisation 40, others give
			// routing 60; on top of the 40 already set, a full run adds up to 60.
			if (doOptimize)
			{
				ourWeight = 20.0;
				optimiseWeight = 40.0;
			}
			else
			{
				ourWeight = 60.0;
				optimiseWeight = 0.0;
			}

			// Allocate weighting per segment
			if (routeType != RouteTypes.Highlight)
			{
				// Divide weighting by total segment count
				ourWeight = ourWeight/(FullStops.Length - 1);
			}
			// Example: 4 full stops and optimising gives 20/3 ≈ 6.67 for routing and 40/3 ≈ 13.33
			// for optimisation per leg. Highlight runs keep the whole 60 for routing, so their
			// single super-leg takes progress from 40 to 100.
			optimiseWeight = optimiseWeight/(FullStops.Length - 1);

			string progressMessage =
				String.Format("Routing from {0:0.0000},{1:0.0000} to {2:0.0000},{3:0.0000}",
					fromStop.Location.Lat, fromStop.Location.Lon, toStop.Location.Lat, toStop.Location.Lon);


			// If the calculation catches on streetLinks to travel in an order which leads to an obstruction, we
			// give it more attempts to by trying alternatives
			bool isRetry = false;
			bool directionsLegal = true;

			while (true)
			{
				routing.SegmentWeight = ourWeight;
				if (RouteProgress != null)
				{
					RouteProgress(routing.ProgressOffset, progressMessage);
				}

				// Records the current direction link and the link count before this attempt, so an
				// illegal result can be cut back to exactly this point.
				DirectionLink selectedDl = null;
				int potentialPoppedDirectionLinks = 0;
				if (getDirections)
				{
					selectedDl = directions.m_Current;
					potentialPoppedDirectionLinks = directions.directs.Count;
				}

				if (directions != null)
				{
					// A retry first clears the previous attempt's leg links before adding a new
					// leg.
					if (isRetry)
					{
						directions.ClearLastLegDirLinks();
					}
					directions.AddLegForDirLinks();
				}

				if (cancelToken.IsCancellationRequested)
				{
					throw new RouteCanceledException();
				}
				
				// Calculate a SuperRoute
				try
				{
					// isRetry tells the native calculation that this is another attempt for the
					// same leg.
					dist = routing.CalculateRoute(directions, this.Strategy, startLegIndex, numberOfLegs, startTimeOffset, routeType, maxCost, out time,
						out startApp, out endApp, isRetry, cancelToken);
				}
				catch (RouteCanceledException)
				{
					throw;
				}
				catch
				{
					// Any failure other than cancellation marks the network invalid so the next
					// calculation reloads it.
					NetworkValid = false;
					throw;
				}

				routing.ProgressOffset += ourWeight;
				routing.SegmentWeight = optimiseWeight;

				if (cancelToken.IsCancellationRequested)
				{
					throw new RouteCanceledException();
				}

				// Without optimisation directionsLegal stays true, so the loop runs once.
				bool canceled = cancelToken.IsCancellationRequested;
				if (getDirections && doOptimize)
				{
					// The flag passed as (retriesLeft == 0) tells Optimise whether this is the
					// final attempt.
					directionsLegal = directions.Optimise(routing, startTimeOffset, RouteProgress, selectedDl,
						progressMessage, (retriesLeft == 0), handler, startLegIndex, FullStops, DirectionsCompletion, cancelToken);
					
					canceled = cancelToken.IsCancellationRequested;
					// Cancellation during optimisation counts as legal, so no retry starts;
					// Calculate then throws RouteCanceledException before the next leg.
					directionsLegal |= canceled;

					HandleIntersectionDescriptionManagement(directions, directionsLegal);

					if (directionsLegal)
					{
						if (handler != null)
						{
							handler.OnDirectionsCommitted(new AsyncDirectionsEventArgs()
							{
								Directions = directions,
								UncommittedIndex = directions.Count
							});
						}
					}
					else
					{
						// Remove all the illegal stuff for this segment
						int removedCount = directions.directs.Count - potentialPoppedDirectionLinks;
						// Removes the direction links added by this attempt and restores the
						// previous current link, cutting its forward link so the rolled-back chain
						// is not reachable.
						directions.directs.RemoveRange(potentialPoppedDirectionLinks, removedCount);
						directions.m_Current = selectedDl;

						if (selectedDl != null && selectedDl.Next != null)
						{
							selectedDl.Next.Prev = null;
							selectedDl.Next = null;
						}

						directions.ClearPointsCache();
						if (handler != null && removedCount > 0) {
							// Notify that that the last few segments need to be removed.
							handler.OnDirectionsClearUncommitted(new AsyncDirectionsEventArgs() {
								Directions = directions, UncommittedIndex = directions.Count
							});
						}
					}
				}
				// A legal leg adds its optimisation share to the progress offset; an illegal one
				// takes back its routing share before retrying, so the offset does not grow across
				// attempts.
				if (directionsLegal)
				{
					routing.ProgressOffset += optimiseWeight;
					break;
				}
				else
				{
					if (retriesLeft == 0 || canceled) break;
					routing.ProgressOffset -= ourWeight;
					retriesLeft--;
					isRetry = true;
				}

			}
			return directionsLegal;

		}

		/// <summary>
		/// Two purposes:
		/// 1. If the IntersectionDescriptions of the Directions are correct (as they should be) then
		/// They are already connected in a LIFO linked list.  IntersectionDescriptions cannot be
		/// destroyed using the regular destructor because they are linked to their 'Last, and
		/// there should be no Description at the end of the LIFO queue with a next.  Once the
		/// queue has been determined to be completely legal, it is important to destroy all the
		/// links between the IntersectionDescriptions so that later destruction of the rest
		/// of the Directions wil not cause a recursive destruction of the entire Routing
		///
		/// 2. If the IntersectionDescriptions are NOT correct, they need to be removed from the
		/// the Directions for a retry.  If retries run out, then the destructor will NOT be appropriate
		/// for them anyway.  They need to be removed because their 'last will point past the
		/// truncated Directions, making it circular, which also is not good for destruction
		/// </summary>
		private void HandleIntersectionDescriptionManagement(Directions directions, bool legal)
		{
			// On a legal result, the newest serialized description is linked to the generator's
			// start description, unless the first serialized description already points back to
			// it.
			if (legal)
			{
				IntersectionDescription inter = directions.Generator.StartDescription;

				if (directions.SerializedIntersectionDescription[0].last != inter)
				{
					// In case someone calls serializeIntersectionDescriptions repeatedly
					IntersectionDescription lastInter = directions.SerializedIntersectionDescription[directions.SerializedIntersectionDescription.Length - 1];
					lastInter.m_next = inter;
					inter.m_last = lastInter;
				}
			}
			else
			{
				// Get rid of them for second runs
				directions.RemoveReferencesToIntersectionDescriptionsForLastKnownRun();
			}
		}

		/// <summary>
		/// Splits FullStops into super-legs. Each non-waypoint intermediate stop ends one super-leg
		/// and starts the next at its index, while each waypoint adds one to the current
		/// super-leg's Generation. Highlight routes get one super-leg from index 0 spanning
		/// FullStops.Length - 1 legs. A waypoint as first or last full stop throws
		/// WaypointStartEndException.
		/// </summary>
		private List<RowCounter> GetSuperLegs(RouteTypes routeType)
		{
			List<RowCounter> sl = new List<RowCounter>();
			RowCounter current = new RowCounter(0);

			// Check if start or end of the route is a waypoint, those are illegal
			if ((FullStops[0].Stop is Waypoint) || (FullStops[FullStops.Length - 1].Stop is Waypoint))
			{
				throw new WaypointStartEndException();
			}

			if (routeType == RouteTypes.Highlight)
			{
				current.Generation = (FullStops.Length - 1);	//removes waypoint functionality
				sl.Add(current);
			}
			else
			{
				for (int i = 1; i < FullStops.Length - 1; i++)
				{
					if (FullStops[i].Stop is Waypoint)
					{
						current.Generation++;
					}
					else
					{
						sl.Add(current);
						current = new RowCounter(i);
					}
				}
				sl.Add(current);

				return sl;
			}

			return sl;
		}

		/// <summary>
		/// Reads as false after the native session has been culled, even if m_networkValid is still
		/// set, which makes LoadNetwork rebuild.
		/// </summary>
		protected internal override bool NetworkValid
		{
			get
			{
				return m_networkValid && !routing.BeenCulled;
			}
			set
			{
				m_networkValid = value;
			}
		}

		internal RouteCalcInfo CalcInfo
		{
			get
			{
				return routing.GetCalcInfo();
			}
		}

		/// <summary>
		/// Always throws InvalidOperationException.
		/// </summary>
		public virtual void SetContractionHierarchyBehaviorProperties(bool allowsFallback, bool allowsDetour)
		{
			throw new InvalidOperationException("Behavior properties are immutable");
		}
	}
}
