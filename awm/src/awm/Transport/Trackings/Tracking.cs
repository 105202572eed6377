/*
 * Holds one recorded vehicle trip as an ordered list of timestamped waypoints plus its metadata:
 * tour, vehicle, weighing events, log messages and state flags. All waypoint changes go through
 * the Add, Insert, Remove and indexer members. These keep each waypoint's Tracking back-reference
 * in step, mark the object dirty, drop the cached bounding box, mark shifted waypoints dirty and
 * raise the matching waypoint events. The inner BindingList's own ListChanged notifications are
 * forwarded as WaypointsChanged and a "Waypoints" property change while notifications are enabled.
 * Both the generic and the non-generic IList are implemented, so bindings and callers can treat
 * the tracking itself as the waypoint list.
 */
using Zennetia.SyraLor;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System;
using Zalnetec.Library.Data;
using System.ComponentModel;
using Zalnetec.Library.Controllers;
using System.Collections;
using System.Collections.Concurrent;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Gis;
using System.Xml.Serialization;
using Zalnetec.Library.Logging;
using zalnetec.awm.Waste.Weighing;
using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.ArcGis;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.ArcGis.Objects;

namespace zalnetec.awm.Transport.Trackings
{
	[FriendlyNameAttribute("Die", "Aufzeichnung", "Die", "Aufzeichnungen")]
	public class Tracking : LineObject, IPointBaseSequence<TrackingWaypoint>, IList<TrackingWaypoint>, IList
	{
		private string description = "";
		private string externalId = string.Empty;
		private Color color = Color.Transparent;
		private Loaders nrOfLoaders;
		private List<TrackingOrigin> origins = new List<TrackingOrigin>();
		private Tour tour;
		private BenchmarkState benchmarkState;
		private EditState editState;
		private bool benchmarkAccepted;
		private int minimumConnectionLength;
		private int dumpZone;
		private List<TrackingLogMessage> log;
		private List<WeighingEvent> weighingEvents = new List<WeighingEvent>();
		private DateTime recorded = DateTime.MinValue;
		private Vehicle vehicle;
		/// <summary>
		/// The single backing store for waypoints; each constructor attaches waypoints_ListChanged
		/// to it before anything is added.
		/// </summary>
		private BindingList<TrackingWaypoint> waypoints = new BindingList<TrackingWaypoint>();
		private int isExported;
		private long? isInvalid;
		/// <summary>
		/// Cached bounding box, where null means it must be recomputed; the waypoint mutators reset
		/// it and GetBoundingBox fills it lazily.
		/// </summary>
		private BoundingBox boundingBox = null;

		/// <summary>
		/// The handler is attached first so that waypoints added later are forwarded; Recorded is
		/// overwritten here with the local current time.
		/// </summary>
		public Tracking()
		{
			waypoints.ListChanged += waypoints_ListChanged;

			Recorded = DateTime.Now;
			Description = "";
			BenchmarkState = BenchmarkState.Unknown;
			Origins = new List<TrackingOrigin>();
		}

		/// <summary>
		/// The collection initializer resolves to the Add overload taking IReadOnlyCollection, so
		/// this is a batch add of fresh waypoints carrying only position and time. All other
		/// tracking fields stay at their defaults, and a source waypoint whose Time is
		/// DateTime.MinValue makes it throw ArgumentException.
		/// </summary>
		public static Tracking CreateWaypointCopy(IEnumerable<TrackingWaypoint> waypoints)
		{
			return new Tracking()
			{
				waypoints.Select(p => new TrackingWaypoint(p.Position, p.Time)).ToList()
			};
		}

		/// <summary>
		/// The setter also switches the binding list's RaiseListChangedEvents, so with
		/// notifications off the list raises nothing at all; the explicit mutators therefore set
		/// HasDirtyComponents themselves.
		/// </summary>
		public override bool IsPropertyChangedNotificationEnabled
		{
			get => base.IsPropertyChangedNotificationEnabled;
			set
			{
				base.IsPropertyChangedNotificationEnabled = value;
				this.waypoints.RaiseListChangedEvents = value;
			}
		}

		/// <summary>
		/// For an ItemChanged event the changed waypoint is reported through WaypointChanged before
		/// the general WaypointsChanged and "Waypoints" notifications. The dirty flag is set
		/// whether or not forwarding is enabled.
		/// </summary>
		private void waypoints_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (IsPropertyChangedNotificationEnabled)
			{
				if (e.ListChangedType == ListChangedType.ItemChanged) { OnWaypointChanged(waypoints[e.NewIndex]); }
				OnWaypointsChanged();
				OnPropertyChanged("Waypoints");
			}
			HasDirtyComponents = true;
		}

		/// <summary>
		/// Copies under Id -1 with a "Kopie von" name prefix. Origins, Tour and Vehicle are the
		/// same instances as the source, and WeighingEvents is a new list holding the same event
		/// objects. Waypoints are copied one by one through Add, which reparents each copy and
		/// throws on a MinValue time. Log, Color, EditState, BenchmarkAccepted, IsExported and
		/// IsInvalid are not copied.
		/// </summary>
		public Tracking(Tracking tracking)
		{
			waypoints.ListChanged += waypoints_ListChanged;
			Id = -1;
			NrOfLoaders = tracking.NrOfLoaders;
			Origins = tracking.Origins;
			Recorded = tracking.Recorded;
			Name = "Kopie von " + tracking.Name;
			Description = tracking.Description;
			Vehicle = tracking.Vehicle;
			MinimumConnectionLength = tracking.MinimumConnectionLength;
			DumpZone = tracking.DumpZone;
			Tour = tracking.Tour;
			BenchmarkState = tracking.BenchmarkState;
			ExternalId = tracking.ExternalId;
			WeighingEvents = tracking.WeighingEvents.ToList();
			foreach (var wp in tracking.waypoints)
			{
				Add(new TrackingWaypoint(wp));
			}
		}

		/// <summary>
		/// Also reports dirty when the referenced tour or vehicle is dirty itself or has dirty
		/// components; the setter writes only the base flag.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public override bool HasDirtyComponents
        {
			get
            {
				if (base.HasDirtyComponents) return true;
				if (Tour != null)
				{
					if (Tour.IsDirty || Tour.HasDirtyComponents) return true;
				}
				if (Vehicle != null)
				{
					if (Vehicle.IsDirty || Vehicle.HasDirtyComponents) return true;
				}
				return false;
            }
			protected set => base.HasDirtyComponents = value;
        }
        public override List<LatLon> GetCoordinates()
        {
			return waypoints.GetCoordinates();
        }
        /// <summary>
        /// The persisted properties call SetDirty with the old and new value before storing; Color,
        /// NrOfLoaders and Origins skip that call and only raise PropertyChanged.
        /// </summary>
        public string Description {
			get => description;
			set
			{
				SetDirty(description, value);
				description = value;
				OnPropertyChanged("Description");
			}
		}
		public string ExternalId {
			get => externalId;
			set
			{
				SetDirty(externalId, value);
				externalId = value;
				OnPropertyChanged("ExternalId");
			}
		}
		public Color Color {
			get => color;
			set
			{
				color = value;
				OnPropertyChanged("Color");
			}
		}
		public Loaders NrOfLoaders {
			get => nrOfLoaders;
			set
			{
				nrOfLoaders = value;
				OnPropertyChanged("NrOfLoaders");
			}
		}
		public List<TrackingOrigin> Origins {
			get => origins;
			set
			{
				origins = value;
				OnPropertyChanged("Origins");
			}
		}
		public Tour Tour {
			get => tour;
			set
			{
				SetDirty(tour, value);
				tour = value;
				OnPropertyChanged("Tour");
			}
		}
		public BenchmarkState BenchmarkState {
			get => benchmarkState;
			set
			{
				SetDirty(benchmarkState, value);
				benchmarkState = value;
				OnPropertyChanged("BenchmarkState");
			}
		}
		public EditState EditState {
			get => editState;
			set
			{
				SetDirty(editState, value);
				editState = value;
				OnPropertyChanged("EditState");
			}
		}
		public bool BenchmarkAccepted {
			get => benchmarkAccepted;
			set
			{
				SetDirty(benchmarkAccepted, value);
				benchmarkAccepted = value;
				OnPropertyChanged("BenchmarkAccepted");
			}
		}
		/// <summary>
		/// Negative values throw before any state changes; zero is accepted and, as the message
		/// says, selects the default from the settings. DumpZone below follows the same rule.
		/// </summary>
		public int MinimumConnectionLength {
			get => minimumConnectionLength;
			set
			{
				if (value < 0) throw new Exception("Der Wert muss größer als 0 sein oder 0 wenn Sie den Standardwert aus den Einstellungen verwenden wollen");
				SetDirty(minimumConnectionLength, value);
				minimumConnectionLength = value;
				OnPropertyChanged("MinimumConnectionLength");
			}
		}
		public int DumpZone {
			get => dumpZone;
			set
			{
				if (value < 0) throw new Exception("Der Wert muss größer als 0 sein oder 0 wenn Sie den Standardwert aus den Einstellungen verwenden wollen");
				SetDirty(dumpZone, value);
				dumpZone = value;
				OnPropertyChanged("DumpZone");
			}
		}
		public List<TrackingLogMessage> Log {
			get => log;
			set
			{
				SetDirty(log, value);
				log = value;
				OnPropertyChanged("Log");
			}
		}
		/// <summary>
		/// Creates the log on first use through the Log setter, so that setter's SetDirty and
		/// PropertyChanged run too; the message is stamped with the local current time.
		/// </summary>
		public TrackingLogMessage LogMessage(string userAccount, string msg)
		{
			var message = new TrackingLogMessage(this, DateTime.Now, userAccount, msg);
			if (Log == null)
			{
				Log = new List<TrackingLogMessage>();
			}
			Log.Add(message);
			return message;
		}
		public List<WeighingEvent> WeighingEvents {
			get => weighingEvents;
			set
			{
				SetDirty(weighingEvents, value);
				weighingEvents = value;
				OnPropertyChanged("WeighingEvents");
			}
		}
		/// <summary>
		/// Nets up the weighing events whose FractionId equals the tour's first fraction id; with
		/// no tour or fraction the lambda compares against null instead of throwing.
		/// </summary>
		public double FirstFractionWeight => weighingEvents.Where(x => x.FractionId == Tour?.FirstFraction?.Id).Sum(x => x.WeightNet);
		public double SecondFractionWeight => weighingEvents.Where(x => x.FractionId == Tour?.SecondFraction?.Id).Sum(x => x.WeightNet);
		public DateTime Recorded
		{
			get => recorded;
			set
			{
				SetDirty(recorded, value);
				recorded = value;
				OnPropertyChanged("Recorded");
			}
		}
		public Vehicle Vehicle
		{
			get => vehicle;
			set
			{
				SetDirty(vehicle, value);
				vehicle = value;
					OnPropertyChanged("Vehicle");
			}
		}
		public int IsExported
		{
			get => isExported;
			set
			{
				SetDirty(isExported, value);
				isExported = value;
				OnPropertyChanged("IsExported");
			}
		}
		public long? IsInvalid
		{
			get => isInvalid;
			set
			{
				SetDirty(isInvalid, value);
				isInvalid = value;
				OnPropertyChanged("IsInvalid");
			}
		}
		/// <summary>
		/// The waypoints in order, read-only; changes go through Add, Insert and Remove.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public IReadOnlyList<TrackingWaypoint> Waypoints => waypoints;

		public event EventHandler WaypointsChanged;
		protected void OnWaypointsChanged()
		{
			if (WaypointsChanged != null)
			{
				WaypointsChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// A reset goes through the same ListChanged handler, so it reaches the listeners only
		/// while list events are enabled.
		/// </summary>
		public void RaiseListChangedEvent()
		{
			waypoints.ResetBindings();
		}
		public event DataEventHandler<TrackingWaypoint> WaypointChanged;
		protected void OnWaypointChanged(TrackingWaypoint waypoint)
		{
			if (WaypointChanged != null)
			{
				WaypointChanged(this, waypoint);
			}
		}
		public event DataEventHandler<TrackingWaypoint> WaypointRemoved;
		protected void OnWaypointRemoved(TrackingWaypoint waypoint)
		{
			if (WaypointRemoved != null)
			{
				WaypointRemoved(this, waypoint);
			}
		}
		public event DataEventHandler<TrackingWaypoint> WaypointAdded;
		protected void OnWaypointAdded(TrackingWaypoint waypoint)
		{
			if (WaypointAdded != null)
			{
				WaypointAdded(this, waypoint);
			}
		}
		public event DataEventHandler<IEnumerable<TrackingWaypoint>> WaypointsRemoved;
		protected void OnWaypointsRemoved(IEnumerable<TrackingWaypoint> waypoints)
		{
			if (WaypointsRemoved != null)
			{
				WaypointsRemoved(this, waypoints);
			}
		}
		public event DataEventHandler<IEnumerable<TrackingWaypoint>> WaypointsAdded;
		protected void OnWaypointsAdded(IEnumerable<TrackingWaypoint> waypoints)
		{
			if (WaypointsAdded != null)
			{
				WaypointsAdded(this, waypoints);
			}
		}
		/// <summary>
		/// Rejects a MinValue time with ArgumentException and an already contained waypoint with
		/// InvalidOperationException. Appending shifts no other waypoint, so no later waypoints
		/// need marking dirty. WaypointAdded is raised after the back-reference is set.
		/// </summary>
		public void Add(TrackingWaypoint waypoint)
		{
			if (waypoint.Time.Equals(DateTime.MinValue))
				throw new ArgumentException("Ein Wegpunkt mit Time.MinValue darf nicht hinzugefügt werden");
			if (waypoints.Contains(waypoint))
				throw new InvalidOperationException("Der Wegpunkt ist bereits in der Aufzeichnung enthalten");
			waypoints.Add(waypoint);
			HasDirtyComponents = true;
			boundingBox = null;
			waypoint.Tracking = this;
			OnWaypointAdded(waypoint);
		}
		/// <summary>
		/// List events are suppressed for the loop and switched back on in finally, so listeners
		/// get a single WaypointsAdded and no WaypointsChanged. If an element has a MinValue time,
		/// the earlier elements stay added and WaypointsAdded is not raised. Unlike the single Add,
		/// no Contains check is done.
		/// </summary>
		public void Add(IReadOnlyCollection<TrackingWaypoint> list)
		{
			try
            {
				waypoints.RaiseListChangedEvents = false;
				List<TrackingWaypoint> added = new List<TrackingWaypoint>();
				foreach (var c in list)
				{
					if (c.Time.Equals(DateTime.MinValue)) throw new ArgumentException("Ein Wegpunkt mit Time.MinValue darf nicht hinzugefügt werden");
					waypoints.Add(c);
					added.Add(c);
					boundingBox = null;
					c.Tracking = this;
					HasDirtyComponents = true;
				}
                OnWaypointsAdded(added);
			}
			finally
            {
				waypoints.RaiseListChangedEvents = true;
			}
			
		}
		/// <summary>
		/// Inserting shifts every later waypoint, so all from index onward are marked dirty;
		/// inserting at 3 into 10 waypoints dirties indices 3 to 10, the new one included.
		/// </summary>
		public void Insert(int index, TrackingWaypoint waypoint)
		{
			if (waypoint.Time.Equals(DateTime.MinValue))
				throw new ArgumentException("Ein Wegpunkt mit Time.MinValue darf nicht hinzugefügt werden");
			waypoints.Insert(index, waypoint);
			HasDirtyComponents = true;
			boundingBox = null;
			waypoint.Tracking = this;
			SetWaypointsDirty(index);
			OnWaypointAdded(waypoint);
		}

		/// <summary>
		/// A negative start, or a start at or past Count, marks nothing.
		/// </summary>
		private void SetWaypointsDirty(int startIndex)
		{
			if (startIndex < 0) return; // Nichts geändert
			for (var i=startIndex;i < waypoints.Count; i++)
            {
				waypoints[i].SetDirty();
            }
		}
		/// <summary>
		/// Waypoints not in this tracking are skipped. The lowest index found decides where
		/// dirty-marking starts; removing the waypoints at indices 7 and 2 dirties everything from
		/// index 2 of the shortened list. Back-references are cleared before removal, and with
		/// nothing found nothing happens.
		/// </summary>
		public void Remove(IReadOnlyCollection<TrackingWaypoint> removedRange)
		{
			List<TrackingWaypoint> removed = new List<TrackingWaypoint>();
			int index = int.MaxValue;
			foreach (var p in removedRange)
			{
				int i = waypoints.IndexOf(p);
				if (i >= 0)
				{
					removed.Add(p);
					p.Tracking = null;
					if (i < index) index = i;
				}
			}
			if (removed.Count > 0)
			{
				waypoints.RaiseListChangedEvents = false;
				waypoints.RemoveRange(removed);
				waypoints.RaiseListChangedEvents = true;
				HasDirtyComponents = true;
				boundingBox = null;
				SetWaypointsDirty(index);
				OnWaypointsRemoved(removed);
				OnWaypointsChanged();
				OnPropertyChanged("Count");
			}
		}
		/// <summary>
		/// Returns false without side effects when the waypoint is absent.
		/// </summary>
		public bool Remove(TrackingWaypoint waypoint)
		{
			int index = waypoints.IndexOf(waypoint);
			if (index >= 0)
			{
				waypoints.Remove(waypoint);
				HasDirtyComponents = true;
				boundingBox = null;
				waypoint.Tracking = null;
				SetWaypointsDirty(index);
				OnWaypointRemoved(waypoint);
				OnWaypointsChanged();
				OnPropertyChanged("Count");
				return true;
			}
			return false;
		}
		/// <summary>
		/// Out-of-range or reversed bounds return false instead of throwing. Removal runs from the
		/// last index down, so the lower indices stay valid; (2, 4) removes 4, 3, then 2. Each step
		/// goes through RemoveAt and raises its own WaypointRemoved, then one WaypointsRemoved
		/// follows with the list in that reverse order.
		/// </summary>
		public bool RemoveRange(int firstIndexToRemove, int lastIndexToRemove)
		{
			if (firstIndexToRemove >= 0 && lastIndexToRemove < Count && firstIndexToRemove <= lastIndexToRemove)
			{
				List<TrackingWaypoint> removed = new List<TrackingWaypoint>();
				for (int i = lastIndexToRemove; i >= firstIndexToRemove; i--)
				{
					TrackingWaypoint waypoint = this[i];
					RemoveAt(i);
					removed.Add(waypoint);
					waypoint.Tracking = null;
				}
				HasDirtyComponents = true;
				boundingBox = null;
				SetWaypointsDirty(firstIndexToRemove);
				OnWaypointsRemoved(removed);
				OnWaypointsChanged();
				OnPropertyChanged("Count");
				return true;
			}
			return false;
		}
		/// <summary>
		/// An invalid index throws from the indexer before anything changes; the waypoint is
		/// unlinked before it leaves the list.
		/// </summary>
		public void RemoveAt(int index)
		{
			TrackingWaypoint waypoint = waypoints[index];
			waypoint.Tracking = null;
			waypoints.RemoveAt(index);
			HasDirtyComponents = true;
			boundingBox = null;
			SetWaypointsDirty(index);
			OnWaypointRemoved(waypoint);
		}
		public int Count
		{
			get => waypoints.Count;
		}
		public TrackingWaypoint this[int index]
		{
			get => waypoints[index];
			set
			{
				// Unlike Add and Insert, a MinValue time is logged and ignored here rather than
				// thrown.
				if (value.Time.Equals(DateTime.MinValue))
				{
					Log4NetExtensions.GetLogger<Tracking>(this).Error("Wegpunkt mit DateTime.MinValue wurde ignoriert!");
					return;
				}	
				waypoints[index] = value;
				HasDirtyComponents = true;
				boundingBox = null;
				OnPropertyChanged("Waypoints");
			}
		}
		public IReadOnlyCollection<TrackingWaypoint> GetRange(int first, int last)
		{
			return waypoints.GetRange(first, last);
		}
		public override double GetLength(DistanceUnit unit = DistanceUnit.KILOMETERS, bool considerAltitude = false)
		{
			return waypoints.Distance(unit, considerAltitude);
		}
		/// <summary>
		/// Last time minus first time, for example 08:00 to 08:45 gives 45 minutes. It relies on
		/// time order, which SortWaypoints restores; with fewer than two waypoints it returns zero.
		/// </summary>
		public TimeSpan GetDuration()
		{
			if (waypoints != null && waypoints.Count > 1)
				return new TimeSpan(waypoints[waypoints.Count - 1].Time.Ticks - waypoints[0].Time.Ticks);
			return TimeSpan.Zero;
		}
		public override BoundingBox GetBoundingBox()
		{
			if (boundingBox == null)
			{
				boundingBox = waypoints.GetBoundingBox();
			}
			return boundingBox;
		}
		/// <summary>
		/// Not cached; computed from the waypoints on every read.
		/// </summary>
		public override Envelope Extent => waypoints.Extent();
		public override string ToString()
		{
			return $"{Name} [{Count}]";
		}

		public void Clear()
		{
			this.waypoints.Clear();
			HasDirtyComponents = true;
			OnPropertyChanged("Waypoints");
		}

		/// <summary>
		/// Matches are collected first and removed afterwards through the batch Remove, so the list
		/// is not changed while being enumerated.
		/// </summary>
		public void ClearZeroTimeWaypoints()
		{
			List<TrackingWaypoint> list = new List<TrackingWaypoint>();
			foreach (TrackingWaypoint waypoint in this)
			{
				if (waypoint.Time.Equals(DateTime.MinValue))
					list.Add(waypoint);
			}
			Remove(list);
		}
		public IEnumerator<TrackingWaypoint> GetEnumerator()
		{
			return this.waypoints.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return waypoints.GetEnumerator();
		}
		public bool Contains(TrackingWaypoint item)
		{
			return waypoints.Contains(item);
		}
		public void CopyTo(TrackingWaypoint[] array, int arrayIndex)
		{
			this.waypoints.CopyTo(array, arrayIndex);
		}



		public int IndexOf(TrackingWaypoint item)
		{
			return waypoints.IndexOf(item);
		}
		public bool IsReadOnly
		{
			get => false;
		}

		/// <summary>
		/// A value that is not a TrackingWaypoint becomes null, and the Add it is passed to then
		/// fails on reading Time; on success Count - 1 is the appended item's index.
		/// </summary>
		public int Add(object value)
		{
			Add(value as TrackingWaypoint);
			return this.Count - 1;
		}
		public bool Contains(object value)
		{
			return waypoints.Contains(value as TrackingWaypoint);
		}
		public int IndexOf(object value)
		{
			return waypoints.IndexOf(value as TrackingWaypoint);
		}
		public void Insert(int index, object value)
		{
			Insert(index, value as TrackingWaypoint);
		}
		public bool IsFixedSize
		{
			get => false;
		}
		public void Remove(object value)
		{
			Remove(value as TrackingWaypoint);
		}
		object IList.this[int index]
		{
			get => this[index];
			set => this[index] = value as TrackingWaypoint;
		}
		/// <summary>
		/// Always throws NotSupportedException; use the typed CopyTo.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}
		public bool IsSynchronized
		{
			get => false;
		}
		private object syncRoot = new object();
		public object SyncRoot
		{
			get => syncRoot;
		}

		/// <summary>
		/// Rebuilds the list in time order. List.Sort is not stable, so waypoints with equal times
		/// may swap places. Re-adding goes straight to the binding list, bypassing Add's checks and
		/// back-reference handling. Every waypoint is marked dirty because any of them may have
		/// moved.
		/// </summary>
		public void SortWaypoints()
		{
			List<TrackingWaypoint> list = new List<TrackingWaypoint>(waypoints);
			list.Sort((a,b)=>a.Time.CompareTo(b.Time));
			waypoints.Clear();
			foreach(var e in list)
            {
				waypoints.Add(e);
				e.SetDirty();
            }
		}
		/// <summary>
		/// Scans backward from the waypoint just before index and returns -1 when no earlier
		/// waypoint has one of the types; GetNextOccurenceOf scans forward the same way.
		/// </summary>
		public int GetPreviousOccurenceOf(int index, IList<PointBaseType> types)
		{
			for (int i = index - 1; i >= 0; i--)
			{
				if (types.Contains(this[i].Type)) return i;
			}
			return -1;
		}
		public int GetNextOccurenceOf(int index, IList<PointBaseType> types)
		{
			for (int i = index + 1; i < Count; i++)
			{
				if (types.Contains(this[i].Type)) return i;
			}
			return -1;
		}
		/// <summary>
		/// With a begin marker at index 2 and an end marker at 5, the waypoint at 3 gets start 2
		/// and end 5 and is inside; a waypoint not in this tracking returns false.
		/// </summary>
		public bool IsInDumpZone(TrackingWaypoint waypoint)
		{
			int i = IndexOf(waypoint);
			if (i > -1)
			{
				int start = GetPreviousOccurenceOf(i, new List<PointBaseType> { PointBaseType.ENTLADESTELLE_BEGINN });
				int end = GetNextOccurenceOf(i, new List<PointBaseType> { PointBaseType.ENTLADESTELLE_ENDE });
				// Strict on both sides, and -1 for a missing marker on either side fails, so a waypoint
				// is in the dump zone only between an earlier begin marker and a later end marker;
				// the marker waypoints themselves count as outside.
				return (start > -1) && (start < i) && (i < end);
			}
			return false;
		}

        /// <summary>
        /// Tags at most one waypoint: only when no waypoint carries NR_OF_LOADERS yet, the first
        /// UNKNOWN-tagged one receives the loader count as NrOfLoaders.ToString(). Repeated calls
        /// change nothing, and with no UNKNOWN waypoint nothing is tagged.
        /// </summary>
        public void AddNumberOfLoadersMetaData()
        {
			var alreadyHasWorkerMeta = waypoints.Any(wp => wp.MetaTag == MetaTag.NR_OF_LOADERS);

            if (alreadyHasWorkerMeta)
            {
				return;
            }

			var firstUnknown = waypoints.FirstOrDefault(wp => wp.MetaTag == MetaTag.UNKNOWN);
			if (firstUnknown == null)
			{ 
				return;
			}

			firstUnknown.MetaTag = MetaTag.NR_OF_LOADERS;
			firstUnknown.MetaValue = NrOfLoaders.ToString();
		}

        public TrackingAnalysisResult LatestAnalysis { get; set; }
    }
}
