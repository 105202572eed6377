using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Routing
{
	using System.Linq;

	/// <summary>
	/// Abstract base class of Route and ShortestPath which handles general stop tasks
	/// </summary>
    [JSONSerializable(SerializeAs = "Zennetia.SyraLor.Routing.Route")]
    internal abstract class RouteBase : IRoute, IMapRenderer, IMapMouseHandler, IDisposable
    {
        /// <summary> List of stops between the start and end stops (exclusive)
        /// ie. exluding the start and end stops </summary>
        protected internal List<RouteStop> m_Stops = new List<RouteStop>();
        /// <summary> Start stop </summary>
        protected internal RouteStop m_start;
        /// <summary> End stop </summary>
        protected internal RouteStop m_end;
        /// <summary> Indicates whether the number have been calculated yet </summary>
        private bool m_calculated;

        internal RouteTypes NetworkValidType;
        internal ITimeCostCalculator m_RouteCostProvider;

        /// <summary> Indicates whether the route/path has a valid network to
        /// work with, if false a new network needs recalculating </summary>
        protected internal abstract bool NetworkValid { get; set; }
        /// <summary> Directions used </summary>
        protected internal Directions directions;
        /// <summary> VehicleSpec to use </summary>
        public abstract VehicleSpec VehicleSpec { get; set; }
        /// <summary> Time to travel from the start pt </summary>
        public abstract DateTime CurrentTime { get; set; }
        /// <summary> Internal stop validation </summary>
        protected abstract void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next);

        /// <summary>
		/// Used to store a hashcode of data for calculating, so when new data is set,
		/// the route is automatically flagged as not calculated.
		/// </summary>
		protected int _previousHash;

		/// <summary>
		/// Abstract base class of Route and ShortestPath which handles
		/// general stop tasks.
		/// </summary>
		internal RouteBase() { }

        /// <summary>
		/// Constructs a route with the specified start and end stop.
		/// </summary>
		/// <param name="start">Start stop.</param>
		/// <param name="end">End stop.</param>
		internal RouteBase(RouteStop start, RouteStop end)
			: this()
        {
            // Goes through the setters, so both stops are validated and numbered. Start is set
            // first, so passing the same stop for both throws when End is assigned.
            Start = start;
            End = end;
        }

        /// <summary>
		/// Renders all stops between start, end and the intermediate stops
		/// given map.
		/// </summary>
        /// <param name="graphics"> Graphics object to use when rendering </param>
        /// <param name="rc">render context</param>
	    public virtual void Render(Graphics graphics, RenderContext rc)
		{
			// Drawing order is start, intermediate stops, then end, so later stops are painted
			// over earlier ones.
			if (Start != null)
				Start.Render(graphics, rc);
			for (int i = 0; i < m_Stops.Count; i++)
			{
				RouteStop routestop = (RouteStop)m_Stops[i];
				routestop.Render(graphics, rc);
			}
			if (End != null)
				End.Render(graphics, rc);
		}

        /// <summary>
        /// <see cref="RenderMode.PostLabelling"/>.
        /// </summary>
	    public RenderMode RequiredRendermodes { get { return RenderMode.PostLabelling; } }

        /// <summary>
		/// Checks if the mouse is over a our route stops.
		/// </summary>
		/// <param name="x">Horizontal coordinate on map.</param>
		/// <param name="y">Vertical coordinate on map.</param>
		/// <param name="aMap">The map this event occured on.</param>
		/// <returns>Mouse handler if the mouse is over one of our route stops
		/// otherwise null.</returns>
		public virtual IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			// Stops are checked in drawing order and the first hit wins. Where symbols overlap,
			// the stop drawn underneath is returned.
			IMapMouseHandler hitTest;
			if (Start != null)
				if ((hitTest = Start.HitTest(x, y, aMap)) != null)
					return hitTest;

			for (int i = 0; i < m_Stops.Count; i++)
				if ((hitTest = m_Stops[i].HitTest(x, y, aMap)) != null)
					return hitTest;

			if (End != null)
				if ((hitTest = End.HitTest(x, y, aMap)) != null)
					return hitTest;

			return null;
		}

        /// <summary>
        /// <see cref="Zennetia.SyraLor.IMapMouseHandler.MapMouseEventsHandler"/>
        /// </summary>
	    public virtual MapMouseEventsHandler MapMouseEventsHandler { get { return null; } }

        /// <summary>
        /// Returns or sets whether or not our route/path is seen as being calculated,
        /// </summary>
		protected internal virtual bool bCalculated
		{
			get { return m_calculated;  }
			set
			{
				m_calculated = value;
				// Directions are dropped whenever the route is marked uncalculated. GetDirections
				// therefore never returns directions built for an older stop list.
				if (!m_calculated)
					directions = null;
			}
		}

        /// <summary>
        /// Shifts stops that share a location by a small overlay offset so they can be told apart.
        /// </summary>
        internal void AddOverlayToDuplicatedRouteStops()
        {
            // Keyed by each stop's location as read before it is shifted. Only intermediate stops
            // take part; start and end are never shifted.
            Dictionary<LatLon, uint> overlayCounts = new Dictionary<LatLon, uint>();
            LatLon previous = LatLon.Empty;
            // Stops returns a new array on each access, but its elements are the route's own stop
            // objects, so the assignments below change the route.
            for (int i = 0; i < Stops.Length; i++)
            {
                if (!overlayCounts.ContainsKey(Stops[i].Location))
                {
                    overlayCounts[Stops[i].Location] = 0u;
                }
                else
                {
                    LatLon previousPlain = previous.WithNoOverlay;
                    LatLon current = Stops[i].Location;
                    // A repeat that directly follows a stop with the same location (overlay
                    // removed) keeps the current count, so a run of neighbouring duplicates shares
                    // one offset. Any other repeat raises the count, which stops at 15.
                    if (previousPlain != current.WithNoOverlay && overlayCounts[Stops[i].Location] < 15u)
                        overlayCounts[Stops[i].Location]++;
                }
                // The location is copied, changed and assigned back as a whole so that the stop's
                // Location setter receives the new value.
                LatLon location = Stops[i].Location;
                // The added offset counts earlier repeats of this location that did not directly
                // follow a stop at the same plain location, capped at 15. For intermediate stops
                // at A, X, A, Y, A the added values are 0, 0, 1, 0, 2. Two stops at A in a row
                // both get the same value.
                location._y = overlayCounts[Stops[i].Location] + Stops[i].Location._y;
                Stops[i].Location = location;
                previous = Stops[i].Location;
            }
        }

        /// <summary>
        /// Numbers run from 1 in route order: Start, the intermediate stops, then End. With a
        /// start, three stops and an end they are 1 to 5. Without a start the first intermediate
        /// stop is 1. Call this after any change to the stop list, or numbers go stale.
        /// </summary>
        internal void NumberStops()
        {
            int stopNumber = 1;
            if (Start != null)
                Start.StopNumber = stopNumber++;
            for (int i = 0; i < m_Stops.Count; i++)
                m_Stops[i].StopNumber = stopNumber++;
            if (End != null)
                End.StopNumber = stopNumber++;
        }

        /// <summary>
        /// Forces the route to not do any extra validation work when adding a stop.
        /// </summary>
        /// <remarks>Setting this close to <c>true</c> is riskly and will almost certainly cause odd behavior.</remarks>
        public bool DisableValidationOnAddStop { get; set; }

        #region Advanced Routing Spec Setter

        /// <summary>
        /// Gets or sets the custom routing keys. The keys available are documented
        /// within the CustomRoutingAccessKeys class.
        /// </summary>
        /// <value>The custom routing access keys.</value>
        [OptionalMember, Serialize]
        internal virtual string[] CustomRoutingAccessKeys
        {
            get
            {
                return ArrayUtils.ToArray(Strategy.CustomRoutingAccessKeys);
            }
            set
            {
                Strategy.CustomRoutingAccessKeys = new Set<string>(value);
                int newHash = Strategy.CustomRoutingAccessKeys.GetHashCode();
				// Recalculation is forced only when the hash of the new key set differs from the
				// last stored one. Setting equal keys again leaves the route calculated.
				if (newHash != _previousHash)
				{
					ForceRecalculate();
					_previousHash = newHash;
				}
            }
        }

        #endregion Advanced Routing Spec Setter
        #region IDisposable Members

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            // The owned strategy is disposed only on an explicit Dispose. From the finalizer it is
            // left alone, because it may already have been finalized. _disposed makes repeated
            // calls do nothing.
            if (disposing && _strategyIsOwnedByMe)
            {
                _strategy.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// Performs all needed cleanup of the Route and any unsubscribes it from events.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once cleanup has run, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        ~RouteBase()
        {
            Dispose(false);
        }

        #endregion IDisposable Members

        /// <summary>
        /// Walks back to the closest intermediate stop that has a location. With a Start it can
        /// return -1, meaning Start. Without one it stops at index 0 whether or not that stop has a
        /// location. From index 0 it returns -1 in both cases.
        /// </summary>
        internal int PreviousFullStopIndex(int currentIndex)
        {
            int previousStopIndex = Start == null ? 0 : -1;
            int i;
            for (i = currentIndex - 1; i > previousStopIndex; i--)
                if (m_Stops[i].Location != LatLon.Empty)
                    break;

            return i;
        }

        /// <summary>
        /// Walks forward to the closest intermediate stop that has a location. With an End it can
        /// return m_Stops.Count, meaning End. Without one it stops at the last index whatever its
        /// location. From the last index it returns m_Stops.Count in both cases.
        /// </summary>
        internal int NextFullStopIndex(int currentIndex)
        {

            int nextStopIndex = End == null ? m_Stops.Count - 1 : m_Stops.Count;
            int j;
            for (j = currentIndex + 1; j < nextStopIndex; j++)
                if (m_Stops[j].Location != LatLon.Empty)
                    break;

            return j;
        }

        /// <summary>The start stop.</summary>
        [Serialize]
        public virtual RouteStop Start
        {
            get { return m_start; }
            set
            {
                // All checks run before any state changes, so a rejected value leaves the route
                // unchanged. Null clears the start and passes every check.
                if (value is Break)
                    throw new BreakStartEndException();

                if (value != null)
                    if (value == End || m_Stops.Contains(value))
                        throw new DuplicateRouteStopException(value);

                // DisableValidationOnAddStop skips only the routability check. Breaks and
                // duplicates are always rejected.
                if (!DisableValidationOnAddStop && value != null)
                    if (!value.IsRoutable())
                        throw new RouteStopTooFarAwayException(value);

                // Clearing the calculated flag also drops the cached directions.
                bCalculated = false;
                NetworkValid = false;
                m_start = value;
                if (value != null)
                    value.Start = true;
                NumberStops();
            }
        }

        /// <summary>
        /// A copy of the intermediate stops (excluding start and end).
        /// </summary>
        [Serialize]
        public virtual RouteStop[] Stops
        {
            get
            {
                // Returns a new array on each call. Reordering or replacing its elements does not
                // change the route, but the stop objects are shared with it.
                return m_Stops.ToArray();
            }
        }
        /// <summary>
        /// The End stop.
        /// </summary>
        [Serialize]
        public virtual RouteStop End
        {
            get { return m_end; }
            set
            {
                // Same checks, order and state changes as the Start setter.
                if (value is Break)
                    throw new BreakStartEndException();

                if (value != null)
                    if (value == Start || m_Stops.Contains(value))
                        throw new DuplicateRouteStopException(value);

                if (!DisableValidationOnAddStop && value != null)
                    if (!value.IsRoutable())
                        throw new RouteStopTooFarAwayException(value);

                bCalculated = false;
                NetworkValid = false;
                m_end = value;
                if (value != null)
                    value.End = true;
                NumberStops();
            }
        }

        /// <summary>
        /// Should large requests instruct the server to persist the network and renew the lease.
        /// </summary>
        public bool PersistNetwork
        {
            get { return _persistNetwork; }
            set { _persistNetwork = value; }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.82.1.0")]
        internal DirectionsCompletionRequest DirectionsCompletion
        {
            // A null backing field reads as Full, so an unset value requests full directions.
            get { return _directionsCompletion ?? DirectionsCompletionRequest.Full; }
            set { _directionsCompletion = value; }
        }

        #region Contraction Hierarchies

        [OptionalMember, Serialize]
        public String ContractionHierarchyServerHostName
        {
            get { return _contractionHierarchyServerHostName; }
            set
            {
                // Every assignment forces recalculation, even of the same value. The port setter
                // behaves the same way.
                ForceRecalculate();
                _contractionHierarchyServerHostName = value;
            }
        }

        [OptionalMember, Serialize]
        public Int32 ContractionHierarchyServerPort
        {
            get { return _contractionHierarchyServerPort; }
            set
            {
                ForceRecalculate();
                _contractionHierarchyServerPort = value;
            }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.79.0.0")]
        internal virtual bool ContractionHierarchyAllowFallback
        {
            get { return _contractionHierarchyAllowFallback; }
            set 
            {                
                // The fallback and detour flags do not force recalculation.
                _contractionHierarchyAllowFallback = value;
            }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.79.0.0")]
        internal virtual bool ContractionHierarchyAllowDetour
        { 
            get { return _contractionHierarchyAllowDetour; }
            set 
            {                
                _contractionHierarchyAllowDetour = value;
            }
        }

        /// <summary>
        /// Sets and Gets a value indicating if we want ot use Contraction Hierarchies.
        /// </summary>
        [Serialize(StartAtVersion = "4.79.0.0"), OptionalMember]
        public virtual bool UseContractionHierarchies
        {
            get { return _useContractionHierarchies; }
            // Recalculation is forced only on an actual change.
            set { if (value != _useContractionHierarchies) { _useContractionHierarchies = value; ForceRecalculate(); } } 
        }

        /// <summary>
        /// Gets and sets a deadline by which the Contraction Hierarchies feature must return its response, or fallback is performed.
        /// </summary>
        [Serialize(StartAtVersion = "4.79.0.0"), OptionalMember]
        public virtual TimeSpan ContractionHierarchiesTimeout
        {
            get { return _contractionHierarchiesTimeout; }
            // Changing the deadline does not force recalculation. The default is
            // TimeSpan.MaxValue.
            set { if (value != _contractionHierarchiesTimeout) { _contractionHierarchiesTimeout = value; } }
        }

        /// <summary>
        /// Sets and Gets a Dictionary of Client properties to send when doing queries that use Contraction Hierarchies.
        /// </summary>
        [OptionalMember, Serialize(StartAtVersion = "4.80.0.0")]
        internal virtual Dictionary<String, object> ContractionHierarchiesClientProperties
        {
            get { return _contractionHierarchiesClientInformation; }
            set { if (value != _contractionHierarchiesClientInformation) { _contractionHierarchiesClientInformation = value; } }
        }

        #endregion Contraction Hierarchies

        /// <summary> Add a Stop to the Route.</summary>
        /// <exception cref="DuplicateRouteStopException">
        /// If the stop already exists.
        /// </exception>
        /// <param name="stop">The new Stop.</param>
        public virtual void AddStop(RouteStop stop)
        {
            VerifyStopToAdd(stop);

            // Counts the intermediate stops plus start and end when present. In the search below,
            // index -1 stands for Start and m_Stops.Count for End, so minIndex..maxIndex covers
            // every stop that can be a neighbour.
            int surroundingStops = StopCount;
            int minIndex = 0;

            int maxIndex = m_Stops.Count - 1;

            if (Start != null)
            {
                surroundingStops++;
                minIndex = -1;
            }
            if (End != null)
            {
                surroundingStops++;
                maxIndex = m_Stops.Count;
            }

            // With fewer than two surrounding stops there is nothing to fit between. A stop
            // without a location cannot be measured. In both cases the stop is appended after the
            // last intermediate stop.
            if (surroundingStops < 2 || stop.Location == LatLon.Empty)
            {
                m_Stops.Add(stop);
            }
            else
            {
                int middlePos = 0;
                double currMin = double.MaxValue;
                // Finds the nearest stop that has a location, skipping stops with an empty one.
                // Distances in radians are only compared, so the unit does not change the outcome.
                // On a tie the earlier stop wins because the comparison is strict.
                for (int i = minIndex; i <= maxIndex; i++)
                {
                    RouteStop routestop;
                    if (i == -1)
                        routestop = Start;
                    else
                        if (i == m_Stops.Count)
                            routestop = End;
                        else
                            routestop = m_Stops[i];
                    if (routestop.Location != LatLon.Empty)
                    {
                        double curr = stop.Location.DistanceTo(routestop.Location, DistanceUnit.RADIANS);
                        if (curr < currMin)
                        {
                            middlePos = i;
                            currMin = curr;
                        }
                    }
                }
                // Closest located stops before and after the nearest one, skipping stops without a
                // location. -1 means Start and m_Stops.Count means End.
                int prev = PreviousFullStopIndex(middlePos);
                int next = NextFullStopIndex(middlePos);

                int newstopLocation;

                // The nearest stop has neighbours on both sides, so the new stop goes on the side
                // of the closer located neighbour. Inserting at middlePos puts it just before the
                // nearest stop. Inserting at next puts it just before the following located stop,
                // after any location-less stops in between.
                if (middlePos > minIndex && middlePos < maxIndex)
                {
                    RouteStop stop2;
                    if (prev >= 0)
                        stop2 = (RouteStop)m_Stops[prev];
                    else
                        stop2 = Start;
                    RouteStop stop3;
                    if (next < m_Stops.Count)
                        stop3 = (RouteStop)m_Stops[next];
                    else
                        stop3 = End;
                    double dist1 = stop.Location.DistanceTo(stop2.Location, DistanceUnit.RADIANS);
                    double dist2 = stop.Location.DistanceTo(stop3.Location, DistanceUnit.RADIANS);
                    if (dist1 < dist2)
                        newstopLocation = middlePos;
                    else
                        newstopLocation = next;
                }
                else
                    if (middlePos == minIndex)
                    {
                        // The nearest stop is Start, so the new stop becomes the first
                        // intermediate stop.
                        if (middlePos == -1)
                            newstopLocation = 0;
                        else
                        {
                            RouteStop stop2 = (RouteStop)m_Stops[middlePos];
                            RouteStop stop3;
                            if (next < m_Stops.Count)
                                stop3 = (RouteStop)m_Stops[next];
                            else
                                stop3 = End;
                            // There is no Start here, so the nearest stop is the first
                            // intermediate one. If the new stop lies farther from the following
                            // stop than the nearest stop does, it goes before it and becomes
                            // first. Example on a line: nearest at 0, following at 5 and new at -2
                            // gives 7 > 5, so index 0.
                            double dist1 = stop2.Location.DistanceTo(stop3.Location, DistanceUnit.RADIANS);
                            double dist2 = stop.Location.DistanceTo(stop3.Location, DistanceUnit.RADIANS);
                            if (dist2 > dist1)
                                newstopLocation = middlePos;
                            else
                                newstopLocation = next;
                        }
                    }
                    else
                        if (middlePos == maxIndex)
                        {
                            // The nearest stop is End, so the new stop goes last, just before End.
                            if (middlePos == m_Stops.Count)
                                newstopLocation = middlePos;
                            else
                            {
                                RouteStop stop2 = (RouteStop)m_Stops[middlePos];
                                RouteStop stop3;
                                if (prev >= 0)
                                    stop3 = (RouteStop)m_Stops[prev];
                                else
                                    stop3 = Start;
                                // There is no End here, so the nearest stop is the last
                                // intermediate one. If the new stop lies farther from the
                                // preceding stop than the nearest stop does, it goes after it and
                                // becomes last. Otherwise it goes just before it.
                                double dist1 = stop2.Location.DistanceTo(stop3.Location, DistanceUnit.RADIANS);
                                double dist2 = stop.Location.DistanceTo(stop3.Location, DistanceUnit.RADIANS);
                                if (dist2 > dist1)
                                    newstopLocation = next;
                                else
                                    newstopLocation = middlePos;
                            }
                        }
                        else
                            throw new InternalRoutingException("Serious bug!");

                // The insertion index is always in the range 0..m_Stops.Count.
                m_Stops.Insert(newstopLocation, stop);
            }
            // Renumbering follows every insertion, so stop numbers always match list order.
            NumberStops();
            NetworkValid = false;
        }

        /// <summary>
        /// Validates the stop for this object type.
        /// </summary>
        /// <param name="stop">The stop to be validated.</param>
        protected void ValidateStop(RouteStop stop)
        {
            // Validates without neighbours; both are passed as null.
            ValidateStop(stop, null, null);
        }

        internal void VerifyStopToAdd(RouteStop stop)
        {
            // -1 is passed when the stop has no requested position.
            const int stopIndex = -1;
            VerifyStopToAdd(stop, stopIndex);
        }

        internal void VerifyStopToAdd(RouteStop stop, int stopIndex)
        {
            if (stop != null)
                if (stop == Start || stop == End || m_Stops.Contains(stop))
                    throw new DuplicateRouteStopException(stop, stopIndex);

            // A stop without a location skips the routability check here, unlike Start and End.
            if (!DisableValidationOnAddStop && stop != null)
                if (stop.Location != LatLon.Empty && !stop.IsRoutable())
                    throw new RouteStopTooFarAwayException(stop, stopIndex);

            // Reached only for an accepted stop. The route is marked uncalculated before
            // insertion, so an out-of-range index in AddStop(stop, at) still leaves it
            // uncalculated.
            bCalculated = false;
            NetworkValid = false;
        }

        /// <summary> Add a stop at the given position. </summary>
        /// <exception cref="DuplicateRouteStopException">
        /// If the stop already exists.
        /// </exception>
        /// <param name="stop">The stop.</param>
        /// <param name="at">
        /// Position of the new stop in between all the intermediate stops.
        /// </param>
        /// <remarks>A position of 0 means just after the start stop while
        /// a position equal to Count means just before the End stop.</remarks>
        public virtual void AddStop(RouteStop stop, int at)
        {
            // at must be in 0..StopCount; List.Insert throws ArgumentOutOfRangeException
            // otherwise.
            AddStopNoNumber(stop, at);
            NumberStops();
        }

        /// <summary>
        /// Leaves numbering to the caller so that a batch is renumbered once.
        /// </summary>
        internal virtual void AddStopNoNumber(RouteStop stop, int at)
        {
            VerifyStopToAdd(stop, at);
            m_Stops.Insert(at, stop);
        }

        ///<summary>
        /// Add stops at the end of the chain.
        ///</summary>
        ///<param name="stops">The stops.</param>
        public virtual void AddStops(params RouteStop[] stops)
        {

            // Each stop is appended at the current count, which keeps the given order. If one is
            // rejected, the stops before it stay added.
            for (int i = 0; i < stops.Length; i++)
            {
                AddStopNoNumber(stops[i], StopCount);
            }
            NumberStops();
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        public virtual void Calculate()
        {
            Calculate(Settings.Units, null, new CancellationToken());
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        /// <param name="cancelToken">Cancellation Token for cancelation.</param>
        public virtual void Calculate(CancellationToken cancelToken)
        {
            Calculate(Settings.Units, null, cancelToken);
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        /// <param name="units">Unit system for travel distances.</param>
        public virtual void Calculate(UnitSystem units)
        {
            Calculate(units, null, new CancellationToken());
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        /// <param name="units">Unit system for travel distances.</param>
        /// <param name="cancelToken">Cancellation Token for cancelation.</param>
        public virtual void Calculate(UnitSystem units, CancellationToken cancelToken)
        {
            Calculate(units, null, cancelToken);
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        /// <param name="units">Unit system for travel distances.</param>
        /// <param name="handler">Asynchronous Directions handler</param>
        public virtual void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
        {
            Calculate(units, handler, new CancellationToken());
        }

        /// <summary>
        /// Calculates the network for this object.
        /// </summary>
        /// <param name="units">Unit system for travel distances.</param>
        /// <param name="handler">Asynchronous Directions handler</param>
        /// <param name="cancelToken">Cancellation Token for cancelation.</param>
        public abstract void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken);

        public abstract Directions GetQuickDirections(CancellationToken cancelToken);
        public virtual Directions GetQuickDirections()
        {
            return GetQuickDirections(new CancellationToken());
        }

        public abstract Directions GetPath(CancellationToken cancelToken);
        public virtual Directions GetPath()
        {
            return GetPath(new CancellationToken());
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract LogicalStreetLink[] GetPathLogicalStreetLinks();
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken);

        public abstract void GetTimeAndDistance(DistanceUnit units, out double distance,
                                        out TimeSpan time, LinkCost maxCost);
        public abstract void GetTimeAndDistance(DistanceUnit units, out double distance,
                                        out TimeSpan time, LinkCost maxCost,
                                        CancellationToken cancelToken);
        public virtual void GetTimeAndDistance(DistanceUnit units, out double distance,
                                      out TimeSpan time)
        {
            // LinkCost.Infinite places no cap on cost.
            GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite,
                               new CancellationToken());
        }
        public virtual void GetTimeAndDistance(DistanceUnit units, out double distance,
                                      out TimeSpan time, CancellationToken cancelToken)
        {
            GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite,
                               cancelToken);
        }

        public abstract double[][] CalculateCostMatrix(CancellationToken cancelToken);
        public virtual double[][] CalculateCostMatrix()
        {
            return CalculateCostMatrix(new CancellationToken());
        }

        public abstract void CreateConstraint(ulong fromLink, ulong[] linkids, int length,
            LatLon startLoc, LatLon firstInterLoc, LatLon endLoc);

        /// <summary>
        /// Used to return a highlighted path of a calculated route.
        /// </summary>
        public abstract Directions GetRouteHighlight();
        public abstract Directions GetRouteHighlight(CancellationToken cancelToken);
        /// <summary>
        /// Used to return a highlighted path of a calculated route.
        /// </summary>
        public abstract Directions GetRouteHighlight(string dataUrl);
        public abstract Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken);

        /// <summary> Clear all the Stops </summary>
        public virtual void ClearStops()
        {
            bCalculated = false;
            NetworkValid = false;
            m_Stops.Clear();
            NumberStops();
        }

        ///<summary>
        /// Clear all stops, including the start stop and end stop.
        ///</summary>
        public virtual void Clear()
        {
            ClearStops();
            // Assigns End first, then Start, both to null. Null passes all validation in the
            // setters.
            Start = End = null;
        }

        /// <summary> Count the number of stops inbetween start and end. </summary>
        /// <returns>Number of stops inbetween start and end</returns>
        public virtual int StopCount
        {
            get
            {
                return m_Stops.Count;
            }
        }

        ///<summary>
        /// Get the Stop in the position specified.
        ///</summary>
        ///<param name="number">The Order index of the stops.</param>
        ///<returns>The Stop at the position specified in Intermediate stops</returns>
        public virtual RouteStop GetStop(int number)
        {
            // number is a 0-based index into the intermediate stops only; start and end cannot be
            // reached here.
            return m_Stops[number];
        }

        /// <summary> Deletes a stop. (start, end or intermediate) </summary>
        public virtual void DeleteStop(RouteStop aStop)
        {
            try
            {

                // The route is marked uncalculated even when the stop turns out not to belong to
                // it.
                bCalculated = false;
                NetworkValid = false;

                // Casting to object forces a reference comparison.
                if (Start != null && (object)aStop == (object)Start)
                {
                    // Goes through the setter, which also renumbers.
                    Start = null;
                    return;
                }

                if (End != null && aStop == End)
                {
                    End = null;
                    return;
                }

                for (int i = 0; i < m_Stops.Count; i++)
                {
                    if ((object)m_Stops[i] == (object)aStop)
                    {
                        m_Stops.RemoveAt(i);
                        return;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the not-found path, so numbering is refreshed
                // before StopNotFoundException is thrown.
                NumberStops();
            }

            throw new StopNotFoundException("Stop not found");
        }

        /// <summary> Indicates whether the number have been calculated yet </summary>
        /// <returns>
        /// True if the number have been calculated yet,
        /// false if the network used isn't completely calculated.
        /// </returns>
        public virtual bool Calculated
        {
            get { return bCalculated; }
        }

        ///<summary>
        /// Forces the route to recalculate no matter it's current state.
        ///</summary>
        public virtual void ForceRecalculate()
        {
            bCalculated = false;
        }

		protected void UpdateCustomRoutingAccessKeys()
        {
            CustomRoutingAccessKeys = ArrayUtils.ToArray(Strategy.CustomRoutingAccessKeys);
        }

        /// <summary> Get the directions of the network.</summary>
        public virtual Directions GetDirections()
        {
            // These two overloads return directions straight from Calculate, without applying a
            // culture or notifying a handler.
            Calculate(Settings.Units, null, new CancellationToken());
            return directions;
        }

        /// <summary> Get the directions of the network.</summary>
        public virtual Directions GetDirections(CancellationToken cancelToken)
        {
            Calculate(Settings.Units, null, cancelToken);
            return directions;
        }

        /// <summary> Get the directions of the network.</summary>
        /// <param name="units">Unit system</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units)
        {
            return GetDirections(units, null, null, new CancellationToken());
        }

        /// <summary> Get the directions of the network.</summary>
        /// <param name="units">Unit system</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units, CancellationToken cancelToken)
        {
            return GetDirections(units, null, null, cancelToken);
        }

        /// <summary>Get the directions of the network.</summary>
        /// <param name="culture">Language to use for directions</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(string culture)
        {
            return GetDirections(Settings.Units, culture, null, new CancellationToken());
        }

        /// <summary>Get the directions of the network.</summary>
        /// <param name="culture">Language to use for directions</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(string culture, CancellationToken cancelToken)
        {
            return GetDirections(Settings.Units, culture, null, cancelToken);
        }


        /// <summary>Get the directions of the network.</summary>
        /// <param name="units">Unit System</param>
        /// <param name="culture">Language to use for directions</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units, string culture)
        {
            return GetDirections(units, culture, null, new CancellationToken());
        }

        /// <summary>Get the directions of the network.</summary>
        /// <param name="units">Unit System</param>
        /// <param name="culture">Language to use for directions</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units, string culture,
                                        CancellationToken cancelToken)
        {
            return GetDirections(units, culture, null, cancelToken);
        }

        /// <summary>Get the directions of the network.</summary>
        /// <param name="units">Unit System</param>
        /// <param name="culture">Language to use for directions</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units, string culture,
                                        IAsyncDirectionsHandler handler)
        {
            return GetDirections(units, culture, handler, new CancellationToken());
        }

        /// <summary>Get the directions of the network.</summary>
        /// <param name="units">Unit System</param>
        /// <param name="culture">Language to use for directions</param>
        /// <param name="cancelToken">Cancellation Token for cancelation.</param>
        /// <returns>The directions of our network</returns>
        public Directions GetDirections(UnitSystem units, string culture,
                                        IAsyncDirectionsHandler handler, 
                                        CancellationToken cancelToken)
        {
            // Calculation fills directions before the culture and the handler use it.
            GetDirectionsImpl(units, culture, handler, cancelToken); 
            // The culture is applied only when the language folder exists and has at least one
            // subfolder. Otherwise directions keep their default language.
            if (culture != null && Directory.Exists(Settings.GetLangsPath()) &&
                Directory.GetDirectories(Settings.GetLangsPath()).Length > 0)
            {
                directions.SetCulture(culture);
            }
            if (handler != null)
            {
                // UncommittedIndex equal to Count reports every entry as committed.
                var eventArgs = new AsyncDirectionsEventArgs
                                    {
                                        Directions = directions,
                                        IsCompleted = true,
                                        UncommittedIndex = directions.Count
                                    };
                handler.OnDirectionsCompleted(eventArgs);
            }
            return directions;
        }

        /// <summary>
        /// Get Directions Async
        /// </summary>
        public Directions GetDirectionsAsync(UnitSystem units, string culture)
        {
            return null;
        }

        protected virtual void GetDirectionsImpl(UnitSystem units, string culture, 
                                                 IAsyncDirectionsHandler handler, 
                                                 CancellationToken cancelToken)
        {
            Calculate(units, handler, cancelToken);
        }

        /// <summary> Optimize the order
        /// in which stops are visited
        /// </summary>
        public void OptimizeStops()
        {
            // No time windows and a single thread.
            OptimizeStops(DateTime.MinValue, OptimizeStopOptions.None, 1);
        }

        /// <summary>Optimize the current route by caring about time windows and stop times. </summary>
        public OptimizeResult OptimizeStops(DateTime startTime)
        {
            return OptimizeStops(startTime,OptimizeStopOptions.UseWindows,1);
        }

        internal virtual OptimizeResult OptimizeStops(DateTime StartTime, OptimizeStopOptions options, 
                                                      int numberThreads)
        {
            // Only the time-window option needs the licence check.
            if (options == OptimizeStopOptions.UseWindows)
            {
                SyraLorLicense.RequireRouteTimeWindows();
            }
            bCalculated = false;
            return null; 
        }

        private RoutingStrategy _strategy = new RoutingStrategyFastest();
        private bool _strategyIsOwnedByMe = true;
        protected bool _persistNetwork = false;

        [Serialize]
        public RoutingStrategy Strategy
        {
            get { return _strategy; }
            set
            {
                // The strategy created by this class is owned and is disposed when a different one
                // replaces it. Ownership is never regained afterwards, so strategies supplied from
                // outside are never disposed by the route. Setting the same instance disposes
                // nothing.
                if (_strategyIsOwnedByMe && _strategy != value)
                {
                    _strategy.Dispose();
                    _strategyIsOwnedByMe = false;
                }
                // Re-applies the new strategy's keys through CustomRoutingAccessKeys, which forces
                // recalculation when their hash differs from the previous one.
                _strategy = value; UpdateCustomRoutingAccessKeys();
            }
        }

        internal DirectionsCompletionRequest _directionsCompletion;

        protected bool _contractionHierarchyAllowFallback = true;
        protected bool _contractionHierarchyAllowDetour = true;
        private String _contractionHierarchyServerHostName;
        private int _contractionHierarchyServerPort;

        protected bool _useContractionHierarchies = false;
        protected TimeSpan _contractionHierarchiesTimeout = TimeSpan.MaxValue;
        protected Dictionary<String, object> _contractionHierarchiesClientInformation;

    }
}
