/*
 * Drives a moving-map navigation display. It wraps a Navigator, feeds it GPS points on a
 * background pump thread, and keeps a map control's zoom, heading, perspective and centre in step
 * with the vehicle, while drawing route, horizon, label, status and vehicle overlays. The
 * Navigator's Update event, subscribed only while resumed, wakes the pump thread. That thread adds
 * a point under the instance lock, raises the navigator's events and calls Invalidate, which
 * queues InvalidateImpl on the map control's thread to choose the view and refresh the status
 * panel. Navigator notifications call back into Announce and QuickBeep, which reach a lazily
 * created announcer. The instance lock guards rendering, view updates and point insertion, while
 * the zoomLevels list is the lock for the zoom table and the dynamic zoom tables.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Navigation.Announcements;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Navigation
{
	/// <summary>
	/// Must be disposed to stop its pump thread and to dispose the navigator and announcer.
	/// </summary>
	public class NavigationManager : IMapRenderer, IMapMouseHandler, IDisposable
	{
		/// <summary>
		/// NavigationZoom is the default SlowZoom and the first zoom level, MaxZoom is the second
		/// level, and OverviewZoom is the default FastZoom used above the crossover speed.
		/// </summary>
		const double StartZoom = 1.3;
		const double MaxZoom = 1.5;
		const double NavigationZoom = .2;
		const double OverviewZoom = .3;
		/// <summary>
		/// GpsInfo indexes this by PositionNumber modulo its length, so each new position shows the
		/// next character and the status line keeps changing while the fix holds.
		/// </summary>
		const string searchChars = "\t\t/|\\|";

		/// <summary>
		/// Chooses how InvalidateImpl sets the view: CrossoverZoom picks SlowZoom or FastZoom by
		/// speed, DynamicZooms scales a 2.5D level by the speed and distance tables, and the other
		/// cases take zoom, orientation and perspective from the selected level; ManualZoom never
		/// writes the map's zoom.
		/// </summary>
		public enum MapMode
		{
			CrossoverZoom,
			FixedZooms,
			DynamicZooms,
			ManualZoom
		}

		/// <summary>
		/// Raised on the map control's thread after arrival, with null sender and arguments.
		/// </summary>
		public event EventHandler Arrive;

		MapMode zoomMode = MapMode.CrossoverZoom;

		bool m_showMemoryStats = false;
		bool m_showGpsType = false;
		bool m_freeLook = false;

		bool disposed = false;

		Navigator m_navigator;

		Zennetia.SyraLor.Navigation.Announcements.IAnnouncer announcer;
		UnitSystem units;
		MessagesBundle lang;

		VehicleMarker vehicleIcon;

		HorizonRenderer horizon;

		/// <summary>
		/// Snapped location of the last reverse geocode; a new lookup runs only once the snapped
		/// position moves more than 5 metres from it.
		/// </summary>
		LatLon lastAddressCheck;
		GeoCodeFull geoCache;
		bool m_forceAnnouncement = false;

		TimeSpan lastMapTime;

		/// <summary>
		/// When set, overrides the perspective chosen by InvalidateImpl; null means automatic.
		/// </summary>
		MapPerspective? forcedPersp = null;

		/// <summary>
		/// Set by navigator_Update and by Dispose to wake the pump thread; because it auto-resets,
		/// several updates that arrive during one pump cycle wake it only once more.
		/// </summary>
		AutoResetEvent pumpEvent;

		/// <summary>
		/// Percentage zoom multipliers for DynamicZooms mode, selected by speed in km/h and by
		/// distance in metres to the current navigation event.
		/// </summary>
		ZoomOutSpeedTable highSpeedZooms;
		TimedStepList wideAngleZooms;

		IntersectionLabeller IntersectionLabeller = new IntersectionLabeller()
		{
			Font=new Font(FontFamily.GenericSansSerif, 10),
		};

		Font statsFont = new Font("Tahoma", 12, FontStyle.Regular);
		Brush statsPen = Brushes.Red;
		Brush statsBackground = new SolidBrush(Color.FromArgb(128, Color.White));
		/// <summary>
		/// Text of the arrival event, shown for 15 seconds of GPS time after arrival.
		/// </summary>
		string cachedPhrase;
		/// <summary>
		/// Set by SetStatus; while true, the automatic status messages from InvalidateImpl and
		/// route calculation are held back until ClearStatus.
		/// </summary>
		bool haveShownStatus;

		Zennetia.SyraLor.Routing.MovementRenderer movementRenderer = new MovementRenderer();
		/// <summary>
		/// Signalled at the end of each pump cycle, after the view has been invalidated.
		/// </summary>
		[Unobfuscated]
		internal AutoResetEvent PumpedEvent = new AutoResetEvent(false);

		bool showMovementArrow = true;
		/// <summary>
		/// Cleared by Dispose; the pump loop checks it before and after waiting, so the wake-up
		/// from Dispose ends the thread.
		/// </summary>
		bool pumpRunning = true;

		/// <summary>
		/// GPS time of the last arrival; MinValue until then.
		/// </summary>
		DateTime enteredNavigationMode = DateTime.MinValue;

		public NavigationManager(MapCtrl map, string langPath, string cultureName) : this(map, langPath, cultureName, false) { }

		public NavigationManager(MapCtrl map, string langPath, CultureInfo culture) : this(map, langPath, culture.Name) { }

		public NavigationManager(MapCtrl map, string langPath, CultureInfo culture, bool debugMode) : this(map, langPath, culture.Name, debugMode) { }

		/// <summary>
		/// Order matters: the zoom table is filled before Resume subscribes to updates, and the
		/// pump thread starts last, once every field it uses exists.
		/// </summary>
		public NavigationManager(MapCtrl map, string langPath, string cultureName, bool debugMode)
		{
			var bundle = new DirectoryMessagesBundle(langPath, "lang.xml", cultureName, debugMode);
			m_navigator = new Navigator(new StaticGps(34, -118), bundle);
			// The navigator does not raise events on its own; the pump thread calls RaiseEvents
			// after each AddPoint.
			m_navigator.AutoRaiseEvents = false;
			lang = bundle;

			this.langPath = langPath;
			this.cultureName = cultureName;
			this.debugMode = debugMode;

			MapCtrl = map;
			MapCtrl.Zoom = NavigationZoom;

			pumpEvent = new AutoResetEvent(false);

			vehicleIcon = new VehicleMarker(m_navigator);
			horizon = new HorizonRenderer();

			// Setting the property also queues an Invalidate; CreateAnnouncer later copies these
			// units into the announcer.
			Units = UnitSystem.Metric;

			// Subscribe to navigator events:
			m_navigator.RouteCalculating += new NotificationDelegate(m_navigator_OnRouteCalculating);
			// Route changes reuse the calculating handler, so both show the calculating message.
			m_navigator.RouteChanged += new NotificationDelegate(m_navigator_OnRouteCalculating);
			m_navigator.Arrived += new NotificationDelegate(m_navigator_OnArrive);

			// These call Announce on departure, at 3, 8 and 20 seconds before a turn, and in two
			// distance bands, given in metres, before a turn.
			m_navigator.AddNotification(new DepartureNotification(new NotificationDelegate(Announce)));
			m_navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(3), TimeSpan.Zero, new NotificationDelegate(Announce)));
			m_navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(8), TimeSpan.Zero, new NotificationDelegate(Announce)));
			m_navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(20), TimeSpan.Zero, new NotificationDelegate(Announce)));

			m_navigator.AddNotification(new BeforeTurnDistanceNotification(750, 450, DistanceUnit.METERS, new NotificationDelegate(Announce)));
			m_navigator.AddNotification(new BeforeTurnDistanceNotification(2000, 1750, DistanceUnit.METERS, new NotificationDelegate(Announce)));

			// Roundabout exits only beep, and only when the announcer's bell is on; the default
			// announcer is created with it off.
			m_navigator.AddNotification(new RoundaboutExitNotification(new NotificationDelegate(QuickBeep)));

			ShowGpsType = false;

			highSpeedZooms = new ZoomOutSpeedTable();
			wideAngleZooms = new TimedStepList();
			// DynamicZoomer edits the two tables above, so it is created after them.
			DynamicZoomSettings = new DynamicZoomer(this);

			// Speed table: zoom of 120, 140 and 160 percent at 45, 65 and 85 km/h, each with a
			// 3-second transition, in the argument order of DynamicZoomer.SetZoomAtSpeed.
			highSpeedZooms.AddLevel(120, 45, TimeSpan.FromSeconds(3));
			highSpeedZooms.AddLevel(140, 65, TimeSpan.FromSeconds(3));
			highSpeedZooms.AddLevel(160, 85, TimeSpan.FromSeconds(3));

			// Distance table: 75 percent zoom at 150 metres from the current event.
			wideAngleZooms.AddStep(75, 150, TimeSpan.FromSeconds(3));

			// Sets up the zoom table
			AddZoomLevel(new ZoomLevel(NavigationZoom, MapPerspective.TwoPointFiveD, MapOrientation.VehicleHeading));
			// The table is keyed by zoom value, so index 0 is the 0.2 heading-up 2.5D level, index
			// 1 the 1.5 heading-up 2D level and index 2 the 25 north-up 2D level.
			AddZoomLevel(new ZoomLevel(MaxZoom, MapPerspective.TwoD, MapOrientation.VehicleHeading));
			AddZoomLevel(new ZoomLevel(25, MapPerspective.TwoD, MapOrientation.North));

			// Subscribes to navigator updates; without it the pump thread never wakes.
			Resume();

			Thread t = GBThread.CreateThread(PumpWorkerThread, Repository.CurrentThreadRepository, "Navigator Pump Thread", ThreadPriority.Normal);
			t.Start();
		}

		#region IMapRenderer Implementation

		/// <summary>
		/// Union of the modes of the overlays Render can draw, so the map calls Render in each of
		/// those passes; the horizon's modes are included even when RenderHorizon is off.
		/// </summary>
		public RenderMode RequiredRendermodes
		{
			get
			{
				lock (this)
				{
					RenderMode rendermodes = Navigator.RequiredRendermodes | horizon.RequiredRendermodes;
					if (IntersectionLabeller != null)
						rendermodes |= IntersectionLabeller.RequiredRendermodes;
					if (statusInfo != null)
						rendermodes |= statusInfo.RequiredRendermodes;
					if (VehicleIcon != null)
						rendermodes |= VehicleIcon.RequiredRendermodes;

					return rendermodes;
				}
			}
		}

		public bool ShowMovementArrow
		{
			get { return showMovementArrow; }
			set
			{
				showMovementArrow = value;
				Invalidate();
			}
		}

		public MovementRenderer MovementArrow { get { return movementRenderer; } }

		/// <summary>
		/// Called once per render pass; each overlay draws only in the passes named by its
		/// RequiredRendermodes. The instance lock keeps the pump thread from adding a point and
		/// InvalidateImpl from changing the view during a draw.
		/// </summary>
		public void Render(Graphics graphics, RenderContext rc)
		{
			lock (this)
			{
				if (Navigator.Destination != null)
				{
					// Do directions before labels so that if map labelling choses
					// it can plot over us
					if ((rc.Mode & Navigator.RequiredRendermodes) != 0)
					{
						Navigator.Render(graphics, rc);
					}

					if (ShowMovementArrow && Navigator.Directions != null && Navigator.CurrentNavigationEvent != null)
					{
						if ((rc.Mode & movementRenderer.RequiredRendermodes) != 0)
						{
							movementRenderer.Movement = Navigator.CurrentNavigationEvent.Dir;
							movementRenderer.Render(graphics, rc);
						}
					}
				}

				if (RenderHorizon)
				{
					if ((rc.Mode & horizon.RequiredRendermodes) != 0)
						horizon.Render(graphics, rc);
				}

				// Intersection labels are drawn only when the map's own labels are off; while
				// navigation is suspended they follow the map centre and heading, and otherwise
				// this method does not move them.
				if (!rc.Map.RenderLabels)
				{
					if ((rc.Mode & IntersectionLabeller.RequiredRendermodes) != 0)
					{
						if (!m_navigationResumed)
							IntersectionLabeller.UpdatePosition(rc.Map.Center, rc.Map.Heading);
						IntersectionLabeller.Render(graphics, rc);
					}
				}

				if (statusInfo != null)
				{
					if ((rc.Mode & statusInfo.RequiredRendermodes) != 0)
					{
						statusInfo.Render(graphics, rc);
					}
				}

				if (VehicleIcon != null)
				{
					if ((rc.Mode & VehicleIcon.RequiredRendermodes) != 0)
						VehicleIcon.Render(graphics, rc);
				}

				// Memory stats take precedence over the GPS type; either one is drawn once, in the
				// PostLabelling pass, at the top-left corner over a half-transparent background.
				if (ShowMemoryStats && rc.Mode == RenderMode.PostLabelling)
				{
					string memory = MemoryStatus();

					var size = graphics.MeasureString(memory, statsFont);
					graphics.FillRectangle(statsBackground, 0, 0, size.Width, size.Height);
					graphics.DrawString(memory, statsFont, statsPen, 0, 0);
				}

				if (!ShowMemoryStats && ShowGpsType && rc.Mode == RenderMode.PostLabelling)
				{
					string gpsType;
					if (Navigator.Gps != null)
					{
						gpsType = Navigator.Gps.GetType().Name;
						// For a FilteredGps the wrapped device's type name is added in brackets,
						// or "(null)" when it wraps nothing.
						if (Navigator.Gps is FilteredGps)
						{
							if (((FilteredGps)Navigator.Gps).InnerGps != null)
							{
								gpsType += " (" + ((FilteredGps)Navigator.Gps).InnerGps.GetType().Name + ")";
							}
							else
							{
								gpsType += string.Format(" (null)");
							}
						}
					}
					else
					{
						gpsType = "null Gps";
					}
					var size = graphics.MeasureString(gpsType, statsFont);
					graphics.FillRectangle(statsBackground, 0, 0, size.Width, size.Height);
					graphics.DrawString(gpsType, statsFont, statsPen, 0, 0);
				}
			}
		}

		public MapMouseEventsHandler MapMouseEventsHandler { get { return null; } }

		#endregion //IMapRenderer Implementation

		#region IMapMouseHandler Implementation

		/// <summary>
		/// Only the status panel takes mouse input; without one this returns null.
		/// </summary>
		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			if (statusInfo != null)
				return statusInfo.HitTest(x, y, aMap);
			return null;
		}

		#endregion //IMapMouseHandler Implementation

		#region NavigationManager - One Stop Shop Implementation

		public void SetControls(LabelBox instructions, LabelBox address, LabelBox speed, TurnBox turn, LabelBox eta)
		{
			// A later ChangeCulture updates the bundle passed here.
			SetControls(new DefaultNavigationStatus(instructions, address, speed, turn, eta, lang));
		}

		private string langPath;
		private string cultureName;
		private bool debugMode;
		private readonly object announcerLock = new object();

		bool renderHorizon = true;

		public bool RenderHorizon
		{
			get { return renderHorizon; }
			set
			{
				renderHorizon = value;
				Invalidate();
			}
		}

		public HorizonRenderer HorizonRenderer { get { return horizon; } }

		double slowZoom = NavigationZoom;

		public double SlowZoom
		{
			get { return slowZoom; }
			set
			{
				slowZoom = value;
				Invalidate();
			}
		}

		double fastZoom = OverviewZoom;

		public double FastZoom
		{
			get { return fastZoom; }
			set
			{
				fastZoom = value;
				Invalidate();
			}
		}

		public MapCtrl MapCtrl
		{
			get { return mapControl; }
			set { mapControl = value; }
		}

		/// <summary>
		/// Created on first read. Each read reverse-geocodes the current location through Clean; if
		/// the location is not flagged, an existing TTSAnnouncer is disposed and replaced with
		/// CreateAnnouncer's result. After ChangeCulture, the next read builds an announcer for the
		/// new language.
		/// </summary>
		public Zennetia.SyraLor.Navigation.Announcements.IAnnouncer Announcer
		{
			get
			{
				if (!Clean && announcer is TTSAnnouncer)
				{
					DestroyAnnouncer();
				}
				if (announcer == null)
				{
					CreateAnnouncer();
				}
				return announcer;
			}
		}

		void DestroyAnnouncer()
		{
			lock (announcerLock)
			{
				if (announcer != null)
				{
					announcer.Dispose();
					announcer = null;
				}
			}
		}

		/// <summary>
		/// The null check is repeated inside announcerLock, so callers racing on the first read
		/// create only one announcer.
		/// </summary>
		void CreateAnnouncer()
		{
			lock (announcerLock)
			{
				if (announcer == null)
				{

					announcer = CreateAnnouncer(langPath, cultureName, debugMode);
					announcer.Units = Units;
				}
			}
		}

		/// <summary>
		/// Override to supply another announcer; the default has its bell off, so QuickBeep stays
		/// silent.
		/// </summary>
		protected virtual Zennetia.SyraLor.Navigation.Announcements.IAnnouncer CreateAnnouncer(string langPath, string cultureName, bool debugMode)
		{
			return new XmlWaveAnnouncer(langPath, cultureName, debugMode) { BellEnabled = false };
		}

		/// <summary>
		/// True only when the location reverse-geocodes to an address whose country is flagged by
		/// some SimpleRepository in the current thread's repository cascade; no address or no match
		/// gives false.
		/// </summary>
		private bool Clean
		{
			get
			{
				var addr = GeoCoder.ReverseGeoCode(m_navigator.Location);
				if (addr != null)
				{
					foreach (Repository repo in Repository.CurrentThreadRepository.CascadeOrder())
					{
						var staticRepo = repo as SimpleRepository;
						if (staticRepo != null && staticRepo.HasCountryFlag(addr.Country))
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public VehicleMarker VehicleIcon
		{
			get { return vehicleIcon; }
			set { vehicleIcon = value; Invalidate(); }
		}

		/// <summary>
		/// When false, TryAnnouncerMethod skips every announcement and beep without reading
		/// Announcer, so no announcer gets created.
		/// </summary>
		bool announcerEnabled = true;
		public bool AnnouncerEnabled
		{
			get { return announcerEnabled; }
			set { announcerEnabled = value; }
		}

		public Navigator Navigator { get { return m_navigator; } }

		/// <summary>
		/// Also updates an existing announcer; one created later copies this value in
		/// CreateAnnouncer.
		/// </summary>
		public UnitSystem Units
		{
			get { return units; }
			set
			{
				units = value;
				if (announcer != null)
				{
					announcer.Units = value;
				}
				Invalidate();
			}
		}

		MapOrientation orientation = MapOrientation.VehicleHeading;

		public MapOrientation Orientation
		{
			get { return orientation; }
			set { orientation = value; Invalidate(); }
		}

		public MapMode MapControlMode
		{
			get { return zoomMode; }
			set { zoomMode = value; Invalidate(); }
		}

		/// <summary>
		/// Index into zoomLevels' sorted values, or -1 while the table is empty.
		/// </summary>
		int zoom = -1;

		// All map controls
		internal MapCtrl mapControl;

		/// <summary>
		/// Keyed by zoom value, so levels stay in ascending zoom order and Zoom is a position in
		/// that order; adding a second level with the same zoom throws.
		/// </summary>
		internal SortedList<double, ZoomLevel> zoomLevels = new SortedList<double, ZoomLevel>();

		/// <summary>
		/// Clamps into range: with three levels, 5 becomes 2 and -4 becomes 0; with none, any value
		/// becomes -1.
		/// </summary>
		public int Zoom
		{
			get { return zoom; }
			set
			{
				lock (zoomLevels)
				{
					if (value >= zoomLevels.Count)
					{
						zoom = zoomLevels.Count - 1;
					}
					else if (value < 0)
					{
						zoom = Math.Min(0, zoomLevels.Count - 1);
					}
					else
					{
						zoom = value;
					}
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Null when the index is outside the table, as with -1 on an empty table.
		/// </summary>
		public ZoomLevel CurrentZoom
		{
			get
			{
				lock (zoomLevels)
				{
					if (Zoom >= 0 && Zoom < zoomLevels.Count)
					{
						return zoomLevels.Values[Zoom];
					}
				}

				return null;
			}
		}

		public bool ShowMemoryStats
		{
			get { return m_showMemoryStats; }
			set
			{
				m_showMemoryStats = value;
				Invalidate();
			}
		}

		public bool ShowGpsType
		{
			get { return m_showGpsType; }
			set
			{
				m_showGpsType = value;
				Invalidate();
			}
		}

		public TimeSpan LastMapTime { get { return lastMapTime; } }

		INavigationStatus statusInfo;

		public INavigationStatus StatusInfo { get { return statusInfo; } }

		public bool FreeLook
		{
			get { return m_freeLook; }
			set { m_freeLook = value; Invalidate(); }
		}

		/// <summary>
		/// Passed to SayMovement by Announce; ForceAnnounce passes true instead.
		/// </summary>
		protected bool ForceAnnouncement
		{
			get { return m_forceAnnouncement; }
			set { m_forceAnnouncement = value; }
		}

		/// <summary>
		/// Throws unless the manager is suspended. Disposes the announcer so the next Announcer
		/// read builds one from the new language path, and passes the new bundle to the navigator
		/// and to a DefaultNavigationStatus.
		/// </summary>
		public void ChangeCulture(string langPath, string cultureName, bool debugMode)
		{
			if (m_navigationResumed)
				throw new NavigationManagerNotSuspendedException("Cannot set change culture unless NavigationManager is suspended.");

			if (announcer != null)
			{
				announcer.Dispose();
				announcer = null;
			}

			this.langPath = langPath;
			this.cultureName = cultureName;
			this.debugMode = debugMode;

			lang = new DirectoryMessagesBundle(langPath, "lang.xml", cultureName, debugMode);

			if (m_navigator != null)
			{
				m_navigator.MessagesBundle = lang;
			}

			if (statusInfo != null && statusInfo is DefaultNavigationStatus)
			{
				(statusInfo as DefaultNavigationStatus).MessagesBundle = lang;
			}
		}

		public void ChangeCulture(string langPath, CultureInfo culture, bool debugMode)
		{
			ChangeCulture(langPath, culture.Name, debugMode);
		}

		/// <summary>
		/// True while subscribed to navigator updates; InvalidateImpl and navigator_Update do
		/// nothing while it is false.
		/// </summary>
		private bool m_navigationResumed;

		/// <summary>
		/// Resume the use of NavigationManager after Dispose() or Suspend()
		/// </summary>
		public void Resume()
		{
			// The guard makes repeated calls harmless, so the handler is never subscribed twice.
			if (m_navigationResumed || m_navigator == null)
				return;

			m_navigator.Update += new EventHandler(navigator_Update);

			m_navigationResumed = true;
		}

		/// <summary>
		/// Suspends use of the NavigationManager. Useful for destroying and recreating the navigation manager when the culture information
		/// is changed after it was initialzed
		/// </summary>
		public void Suspend()
		{
			if (!m_navigationResumed || m_navigator == null)
				return;

			m_navigationResumed = false;

			m_navigator.Update -= navigator_Update;
		}

		/// <summary>
		/// With no fix the dash count follows PositionNumber: 7 % 3 + 1 gives 2 dashes on each side
		/// of the searching text. With a destination but no directions, the drive-to-street text is
		/// shown; otherwise fix quality is formatted into the satellite text, followed by a
		/// changing character.
		/// </summary>
		string GpsInfo()
		{
			Position pos = m_navigator.Gps != null ? m_navigator.Gps.Position : m_navigator.Position;
			if (pos.quality.Mode == GpsFixType.FixNone)
				return string.Format("{0} {1} {0}",
					"-".PadLeft(pos.PositionNumber % 3 + 1, '-'),
					lang.GetString("Strings", "gb_searching_for_gps"));

			if (m_navigator.Destination != null && m_navigator.Directions == null)
				return lang.GetString("Strings", "gb_drive_to_street");

			return
				String.Format("{0} {1}",
				lang.GetString("Strings", "gb_num_satellites", pos.quality),
				searchChars[pos.PositionNumber % searchChars.Length]);
		}

		/// <summary>
		/// A level whose zoom value is already in the table makes the SortedList throw. Adding the
		/// first level moves Zoom from -1 to 0.
		/// </summary>
		public void AddZoomLevel(ZoomLevel zoom)
		{
			lock (zoomLevels)
			{
				zoomLevels.Add(zoom.Zoom, zoom);
				if (Zoom < 0) Zoom = 0;
			}
			Invalidate();
		}

		/// <summary>
		/// Removes by zoom value, so any level with that zoom goes; the index is pulled back if it
		/// now points past the end.
		/// </summary>
		public void RemoveZoomLevel(ZoomLevel zoom)
		{
			lock (zoomLevels)
			{
				zoomLevels.Remove(zoom.Zoom);
				if (Zoom >= zoomLevels.Count) Zoom = zoomLevels.Count - 1;
			}
			Invalidate();
		}

		/// <summary>
		/// The table is cleared before the order check, so unsorted input throws and leaves the
		/// table empty; initialZoom is clamped by the Zoom setter.
		/// </summary>
		public void ReplaceZoomLevels(ZoomLevel[] zooms, int initialZoom)
		{
			lock (zoomLevels)
			{
				zoomLevels.Clear();
				if (!isSorted(zooms))
					throw new UnexpectedArgumentException("zooms must be sorted in ascending order");
				for (int i = 0; i < zooms.Length; i++)
				{
					zoomLevels.Add(zooms[i].Zoom, zooms[i]);
				}
				Zoom = initialZoom;
			}
			Invalidate();
		}

		/// <summary>
		/// Requires strictly ascending zooms: 0.2, 1.5, 25 passes, while 0.2, 0.2 fails.
		/// </summary>
		private static bool isSorted(ZoomLevel[] zooms)
		{
			for (int i = 0; i < zooms.Length - 1; i++)
			{
				if (zooms[i].Zoom >= zooms[i + 1].Zoom)
					return false;
			}
			return true;
		}

		public IList<ZoomLevel> ZoomLevels
		{
			get
			{
				lock (zoomLevels)
				{
					// A snapshot taken under the lock; changing it leaves the table as it is.
					return new List<ZoomLevel>(zoomLevels.Values);
				}
			}
		}

		public void ClearZoomLevels()
		{
			lock (zoomLevels)
			{
				Zoom = -1;
				zoomLevels.Clear();
			}
			Invalidate();
		}

		/// <summary>
		/// Held in km/h; the accessors convert, so SetZoomCrossoverSpeed(31, MilesPerHour) stores
		/// about 50.
		/// </summary>
		double zoomCrossoverSpeed = 50;

		/// <summary>
		/// Retrieve the vehicle speed above which to use a different zoom (<see cref="Navigation.NavigationManager.FastZoom"/>)
		///  instead of <see cref="Navigation.NavigationManager.SlowZoom"/>
		/// </summary>
		/// <param name="units">The desired speed units of the return value.</param>
		/// <returns>The current crossover speed.</returns>
		public double GetZoomCrossoverSpeed(SpeedUnit units)
		{
			return MathUtil.ConvertUnits(zoomCrossoverSpeed, SpeedUnit.KilometersPerHour, units);
		}

		/// <summary>
		/// Set the vehicle speed above which to use a different zoom (<see cref="Navigation.NavigationManager.FastZoom"/>)
		///  instead of <see cref="Navigation.NavigationManager.SlowZoom"/>
		/// </summary>
		/// <param name="speed">The speed threshold.</param>
		/// <param name="units">The speed units of the speed parameter.</param>
		public void SetZoomCrossoverSpeed(double speed, SpeedUnit units)
		{
			zoomCrossoverSpeed = MathUtil.ConvertUnits(speed, units, SpeedUnit.KilometersPerHour);
			Invalidate();
		}

		/// <summary>
		///  Reset to auto mode (based on vehicle speed).
		/// </summary>
		public void UnforceMapPerspective()
		{
			forcedPersp = null;
			Invalidate();
		}

		/// <summary>
		/// Force the map to change Perspective.
		/// </summary>
		/// <param name="persp">The new perspective.</param>
		public void ForceMapPerspective(MapPerspective persp)
		{
			forcedPersp = persp;
			Invalidate();
		}

		/// <summary>
		/// Queues the action on the map control's thread without waiting; an error while queuing is
		/// logged rather than thrown, so a pump-thread caller carries on.
		/// </summary>
		private void Invoke(Action action)
		{
			try
			{
				MapCtrl.BeginInvoke(action);
			}
			catch (Exception e)
			{
				Log.LogException(e);
			}
		}
		/// <summary>
		/// Merges redraw requests: three Invalidate calls before the UI thread runs queue three
		/// InvalidateImpl calls, but the first one clears this flag, so one view update runs and
		/// the other two return at once.
		/// </summary>
		bool invalidating = false;

		/// <summary>
		/// Registers the map to be redrawn.
		/// </summary>
		public void Invalidate()
		{
			lock (this)
			{
				invalidating = true;
			}
			Invoke(InvalidateImpl);
		}

		/// <summary>
		/// Runs on the map control's thread: picks zoom, orientation and perspective for the mode,
		/// recentres when the fix is valid and free look is off, refreshes the cached reverse
		/// geocode, fills the status panel and requests a repaint.
		/// </summary>
		private void InvalidateImpl()
		{
			lock (this)
			{
				if (!invalidating)
					return;
				invalidating = false;
			}

			// Don't do mapping stuff if NavigationManager isn't active
			if (!m_navigationResumed)
				return;

			lock (this)
			{
				Position pos = m_navigator.Position;

				double targetZoom = MapCtrl.Zoom;
				double gpsSpeed = MathUtil.ConvertUnits(pos.speed, pos.units, SpeedUnit.KilometersPerHour);

				MapOrientation newMapOrientation = Orientation;
				// Default orientation comes from the Orientation property, and the perspective
				// follows it: north-up is 2D, heading-up is 2.5D.
				MapPerspective newMapPerspective = (Orientation == MapOrientation.North) ? MapPerspective.TwoD : MapPerspective.TwoPointFiveD;

				MapPerspective targetPerspective = MapPerspective.TwoD;

				// The selected level's perspective decides whether DynamicZooms scales the zoom;
				// with no levels it stays 2D.
				lock (zoomLevels)
				{
					if (zoomLevels.Count > 0)
					{
						ZoomLevel z = zoomLevels.Values[Zoom];
						if (z != null)
						{
							targetPerspective = z.Perspective;
						}
					}
				}

				// With the default 50 km/h crossover, 30 km/h uses SlowZoom and 60 km/h FastZoom,
				// and no fix, an invalid location or under 5 km/h uses SlowZoom. This branch also
				// runs whenever the table is empty, whatever the mode.
				if (MapControlMode == MapMode.CrossoverZoom || zoomLevels.Count == 0)
				{
					if (pos.quality.Mode == GpsFixType.FixNone || !pos.location.IsValid || gpsSpeed < 5)
						targetZoom = SlowZoom;
					else if (gpsSpeed < zoomCrossoverSpeed)
						targetZoom = SlowZoom;
					else
						targetZoom = FastZoom;
				}
				else if (MapControlMode == MapMode.DynamicZooms && targetPerspective == MapPerspective.TwoPointFiveD)
				{
					// With no current event, Double.MaxValue is passed as the distance.
					double eventPosition = Double.MaxValue;
					if (m_navigator.CurrentNavigationEvent != null)
						eventPosition = pos.location.DistanceTo(m_navigator.CurrentNavigationEvent.Dir.Location, DistanceUnit.METERS);

					lock (zoomLevels)
					{
						// Tables are selected under the zoomLevels lock, which DynamicZoomer also
						// takes when editing them.
						highSpeedZooms.SelectLevel(gpsSpeed);
						wideAngleZooms.SelectStepAt(eventPosition);
					}
					newMapOrientation = CurrentZoom.Orientation;
					newMapPerspective = CurrentZoom.Perspective;

					// The multipliers apply to a 2.5D level, or to any level when PerspectiveMode
					// is AnyPerspective; otherwise the level's zoom is used as it is.
					if (newMapPerspective == MapPerspective.TwoPointFiveD || DynamicZoomSettings.PerspectiveMode == DynamicZoomer.PerspectiveModes.AnyPerspective)
					{
						targetZoom = CurrentZoom.Zoom * highSpeedZooms.Value * wideAngleZooms.Value;
					}
					else
					{
						targetZoom = CurrentZoom.Zoom;
					}
				}
				else
				{
					lock (zoomLevels)
					{
						ZoomLevel z = zoomLevels.Values[Zoom];
						targetZoom = z.Zoom;
						newMapOrientation = z.Orientation;
						newMapPerspective = z.Perspective;
					}
				}

				// Free look and manual mode leave the user's zoom in place.
				if (targetZoom != MapCtrl.Zoom && !FreeLook && MapControlMode != MapMode.ManualZoom)
					MapCtrl.Zoom = targetZoom;

				// Tracking needs a fix and valid positions; without them the map keeps its last
				// centre, heading and perspective, and the geocode cache is left as it is.
				if (pos.quality.Mode != GpsFixType.FixNone && pos.location.IsValid)
				{
					if (m_navigator.Location.IsValid)
					{
						LatLon loc = m_navigator.Location;
						if (!FreeLook)
						{
							RecenterMap(m_navigator.Location, m_navigator.Heading, pos.speed, pos.units);
							if (newMapOrientation == MapOrientation.VehicleHeading)
							{
								MapCtrl.Heading = m_navigator.Heading;
							}
							else
							{
								MapCtrl.Heading = 0;
							}

							if (forcedPersp != null)
								MapCtrl.Perspective = forcedPersp.Value;
							else
								MapCtrl.Perspective = newMapPerspective;
						}
						lastMapTime = MapCtrl.LastMapTime;

						loc = m_navigator.SnapPoint(loc);

						// With 3 metres of drift from the last lookup, the cached address and
						// speed limit are reused.
						if (geoCache == null || !lastAddressCheck.IsValid || loc.DistanceTo(lastAddressCheck, DistanceUnit.METERS) > 5)
						{
							geoCache = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(loc) { Heading = pos.heading });
							lastAddressCheck = loc;
						}
					}
				}

				Address address = null;
				int speedLimit = -1;
				bool isPostedSpeed = false;
				// With no street data, the limit stays -1 and speed is shown in km/h for metric
				// units and mph otherwise; with street data, the unit follows the street's flags
				// and is mph unless they say km/h.
				SpeedUnit speedLimitUnit = units == UnitSystem.Metric ? SpeedUnit.KilometersPerHour : SpeedUnit.MilesPerHour;

				if (geoCache != null)
				{
					address = geoCache.Address;
					if (geoCache.StreetLink != null)
					{
						speedLimit = geoCache.StreetLink.Flags.ImpliedSpeedLimit;
						isPostedSpeed = geoCache.StreetLink.Flags.SpeedLimitSource == SpeedLimitSource.Posted;
						speedLimitUnit = SpeedUnit.MilesPerHour;
						if (geoCache.StreetLink.Flags.SPEED_UNITS == SpeedUnit.KilometersPerHour)
							speedLimitUnit = SpeedUnit.KilometersPerHour;
					}
				}

				if (statusInfo != null)
				{
					statusInfo.SetAddress(address, m_navigator.DisplayNameMode);
					statusInfo.SetGpsInfo(GpsInfo());
					// Vehicle speed is converted to the limit's unit and rounded, so 100 km/h on a
					// street marked in mph shows as 62.
					statusInfo.SetSpeed(speedLimit, isPostedSpeed, (int)Math.Round(MathUtil.ConvertUnits(pos.speed, pos.units, speedLimitUnit), 0), speedLimitUnit);


					if (m_navigator.CurrentNavigationEvent != null && m_navigator.Destination != null)
					{
						// Automatic status messages appear only until SetStatus is called.
						if (!haveShownStatus)
							statusInfo.SetStatusMessage(lang.GetString("Strings", "gb_ready"), "");

						// Distances are requested in radians and formatted in the current unit
						// system.
						statusInfo.SetInstruction(
							lang.GetString("Strings", "gb_dist", DistanceFormatter.Format(m_navigator.CurrentNavigationEvent.GetDistance(DistanceUnit.RADIANS), Units)),
							m_navigator.CurrentNavigationEvent.ToString());

						statusInfo.SetEta(m_navigator.TotalTimeRemaining, lang.GetString("Strings", "gb_dist", DistanceFormatter.Format(m_navigator.GetTotalDistanceRemaining(DistanceUnit.RADIANS), Units)));

						statusInfo.SetUpcomingTurn(m_navigator.CurrentNavigationEvent);
					}
					else
					{
						statusInfo.HideInstructions();
						statusInfo.HideEta();
						statusInfo.HideUpcomingTurn();

						if (m_navigator.Destination != null)
						{
							if (!haveShownStatus)
								statusInfo.SetStatusMessage(lang.GetString("Strings", "gb_calculating_route"), "");
						}
						else if (m_navigator.Gps != null && m_navigator.Gps.Position.time - enteredNavigationMode < TimeSpan.FromSeconds(15))
						{
							if (!haveShownStatus)
								statusInfo.SetStatusMessage("", cachedPhrase);
						}
						else
						{
							if (!haveShownStatus)
								statusInfo.SetStatusMessage(lang.GetString("Strings", "gb_ready"), "");

							statusInfo.SetNavigationOff();
						}
					}
				}
			}

			MapCtrl.Invalidate(false);
		}


		/// <summary>
		/// Reports the last map draw time, the zoom and the map size, using the current culture's
		/// number format.
		/// </summary>
		private string MemoryStatus()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(CultureInfo.CurrentCulture.NumberFormat,
				"\nPrevious Map Time: {0:0}ms\nMap Zoom: {1}\nMap Size: {2} {3}",
				MapCtrl.LastMapTime.TotalMilliseconds,
				MapCtrl.Zoom,
				MapCtrl.Width,
				MapCtrl.Height);

			return sb.ToString();
		}

		/// <summary>
		/// Moves the centre ahead of the vehicle along its heading. In 2.5D the offset is Height /
		/// 7 pixels: 480 / 7 gives about 68 pixels, or 136 m at 2 m per pixel. In 2D it is the
		/// smaller side / 10: 640 by 480 gives 48 pixels, or 96 m. With no pixel size, the vehicle
		/// itself becomes the centre.
		/// </summary>
		protected void RecenterMap(LatLon location, double heading, double speed, SpeedUnit speedUnits)
		{
			// We recenter the maps correctly
			int oldLoc_x, oldLoc_y, newLoc_x, newLoc_y;

			double pixSize = MapCtrl.PixelSizeMeters;

			LatLon newCenter;

			if (MapCtrl.Perspective == MapPerspective.TwoPointFiveD && pixSize > 0)
			{
				newCenter = MathUtil.MoveAhead(location, heading, MapCtrl.Height / 7 * pixSize, DistanceUnit.METERS);
			}
			else if (pixSize > 0)
			{
				newCenter = MathUtil.MoveAhead(location, heading, Math.Min(MapCtrl.Width, MapCtrl.Height) / 10 * pixSize, DistanceUnit.METERS);
			}
			else
			{
				newCenter = location;
			}

			MapCtrl.LatLontoXY(out oldLoc_x, out oldLoc_y, MapCtrl.Center);
			MapCtrl.LatLontoXY(out newLoc_x, out newLoc_y, newCenter);

			// A shift of less than one pixel is ignored.
			if (oldLoc_y == newLoc_y && oldLoc_x == newLoc_x)
				return;

			// In north-up 2D, the centre moves only when the new centre lies within
			// TwoDRecenterBorderSize pixels of an edge; with the default int.MaxValue the inside
			// test always fails, so the map recentres on every update.
			if (MapCtrl.Perspective == MapPerspective.TwoD &&
				Orientation == MapOrientation.North &&
				newLoc_x > TwoDRecenterBorderSize &&
				newLoc_x < MapCtrl.Width - TwoDRecenterBorderSize &&
				newLoc_y > TwoDRecenterBorderSize &&
				newLoc_y < MapCtrl.Height - TwoDRecenterBorderSize)
				return;

			if (!newCenter.IsValid)
				return;

			MapCtrl.Center = newCenter;
		}

		int twoDRecenterBorderSize = int.MaxValue;

		public int TwoDRecenterBorderSize
		{
			get { return twoDRecenterBorderSize; }
			set { twoDRecenterBorderSize = value; Invalidate(); }
		}

		/// <summary>
		/// Waits for an update, adds the GPS point under the instance lock, raises navigator events
		/// outside that lock, invalidates, and then signals PumpedEvent.
		/// </summary>
		private void PumpWorkerThread()
		{
			while (pumpRunning)
			{
				pumpEvent.WaitOne();

				// Make sure we don't try any more pump stuff after disposal
				if (!pumpRunning)
					return;

				try
				{
					lock (this)
					{
						m_navigator.AddPoint();
					}
					m_navigator.RaiseEvents();
				}
				catch (OutOfMemoryException)
				{ }
				catch (GeoStreamRPCException ex)
				{
					MessageBox.Show(ex.Message);
				}

				try
				{
					Invalidate();
				}
				catch (MessagesBundleException err)
				{
					MessageBox.Show(err.ToString());
				}
				PumpedEvent.Set();
			}
		}

		/// <summary>
		/// Only signals the pump thread, so the navigator's caller returns at once.
		/// </summary>
		private void navigator_Update(object sender, EventArgs e)
		{
			if (!m_navigationResumed)
				return;

			pumpEvent.Set();
			return;
		}

		/// <summary>
		/// Speaks the event together with the navigator's next event; ForceAnnouncement supplies
		/// the force flag.
		/// </summary>
		public void Announce(Object sender, NavigationEvent evt)
		{
			TryAnnouncerMethod(delegate
			{
				Announcer.SayMovement(evt, m_navigator.NextNavigationEvent, ForceAnnouncement);
			});
		}

		/// <summary>
		/// Like Announce, but the force flag is always true.
		/// </summary>
		public void ForceAnnounce(Object sender, NavigationEvent evt)
		{
			TryAnnouncerMethod(delegate
			{
				Announcer.SayMovement(evt, m_navigator.NextNavigationEvent, true);
			});
		}

		public void QuickBeep(Object sender, NavigationEvent evt)
		{
			TryAnnouncerMethod(delegate
			{
				if (Announcer.BellEnabled)
					Announcer.Bell();
			});
		}

		/// <summary>
		/// Announcer errors are swallowed, except in debug mode, where they are rethrown.
		/// </summary>
		void TryAnnouncerMethod(Action method)
		{
			if (AnnouncerEnabled)
			{
				try
				{
					method();
				}
				catch (Exception)
				{
					if (debugMode)
						throw;
				}
			}
		}

		/// <summary>
		/// The status update is queued on the map control's thread, since this handler runs on the
		/// thread that raises navigator events.
		/// </summary>
		void m_navigator_OnRouteCalculating(object sender, NavigationEvent evt)
		{
			Invoke(delegate
			{
				if (statusInfo != null)
					if (!haveShownStatus)
						statusInfo.SetStatusMessage("Calculating Route", "");

				MapCtrl.Invalidate(false);
			});
		}

		/// <summary>
		/// Speaks the arrival on the calling thread, records the phrase and the GPS time used for
		/// InvalidateImpl's 15-second display, and then raises Arrive on the map control's thread.
		/// </summary>
		void m_navigator_OnArrive(object sender, NavigationEvent evt)
		{
			TryAnnouncerMethod(delegate
			{
				Announcer.SayArrival(evt);
			});

			cachedPhrase = evt.ToString();
			enteredNavigationMode = m_navigator.Gps.Position.time;
			Invoke(delegate
				{
					if (Arrive != null)
						Arrive(null, null);
				});
		}

		/// <summary>
		/// Pins the message: InvalidateImpl stops replacing the status until ClearStatus. DoEvents
		/// processes pending UI messages so the text can appear while the caller keeps the UI
		/// thread busy.
		/// </summary>
		public void SetStatus(string text)
		{
			if (statusInfo != null)
			{
				statusInfo.SetStatusMessage(text, ""); haveShownStatus = true;
			}

			Application.DoEvents();
		}

		public void SetStatusPhrase(string phrase)
		{
			SetStatus(lang.GetString("Strings", phrase));
		}

		/// <summary>
		/// Leaves the shown text in place; it only lets the next view update replace it.
		/// </summary>
		public void ClearStatus()
		{
			haveShownStatus = false;
		}

		/// <summary>
		/// Moves the RequestDirections subscription from the old panel to the new one; null removes
		/// the panel.
		/// </summary>
		public void SetControls(INavigationStatus status)
		{
			if (statusInfo != null)
			{
				statusInfo.RequestDirections -= navInfo_OnGetDirections;
			}

			statusInfo = status;

			if (statusInfo != null)
			{
				statusInfo.RequestDirections += navInfo_OnGetDirections;
			}
		}

		public event EventHandler RequestDirections;

		void navInfo_OnGetDirections(object sender, EventArgs e)
		{
			// Copied first so an unsubscribe between the check and the call cannot leave a null
			// handler.
			var handler = RequestDirections;
			if (handler != null)
				handler(sender, e);
		}

		/// <summary>
		/// Set the GPS information for this NavigationManager to use.
		/// </summary>
		/// <param name="gps">The gps to assign.</param>
		public void SetGps(IGps gps)
		{
			if (m_navigator.Gps != null) m_navigator.Gps.PowerDown();
			m_navigator.Gps = gps;
			gps.PowerUp();
		}

		/// <summary>
		/// Sets the destination the the navigator will guide the user to.
		/// </summary>
		/// <param name="location">The location to navigate to.</param>
		public void SetDestination(LatLon location)
		{
			m_navigator.Destination = new RouteStop(location);
		}

		/// <summary>
		/// Sets route calculation weightings using a file.
		/// </summary>
		/// <param name="filename">The filename to load the weightings from.</param>
		/// <param name="country">The country to apply the weightings against.</param>
		public void LoadRoutingProfile(string filename, Country country)
		{
			// Format: the first line is a SpeedUnit name, matched ignoring case, with mph if it
			// doesn't parse. Up to six more lines follow, one for each speedIndex 1 to 6, each
			// with up to seven comma-separated speeds for hourIndex 1 to 7. A second line of
			// 30,35,40 sets hourIndex 1 to 3 of speedIndex 1. Numbers use the current culture, and
			// a bad one throws before the profile is applied.
			StreamReader sr = new StreamReader(filename);

			SpeedUnit speedunits = SpeedUnit.MilesPerHour;
			try
			{
				speedunits = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), sr.ReadLine(), true);
			}
			catch (ArgumentException)
			{
			}
			RoutingProfile rp = new RoutingProfile();
			for (int speedIndex = 1; speedIndex < 7 && !sr.EndOfStream; speedIndex++)
			{
				string s = sr.ReadLine();
				string[] speeds = s.Split(',');
				for (int hourIndex = 1; hourIndex < 8 && hourIndex - 1 < speeds.Length; hourIndex++)
				{
					double speed = double.Parse(speeds[hourIndex - 1]);
					rp.SetSpeed(hourIndex, speedIndex, speed, speedunits);
				}
			}
			// Applied for this country only after the whole file has been read.
			m_navigator.Strategy.SetProfile(country, rp);
			sr.Close();
		}

		/// <summary>
		/// Clears the destination being navigated to. Turn by turn or route error messages will cease to be given.
		/// </summary>
		public void Stop()
		{
			m_navigator.Destination = null;
		}

		/// <summary>
		/// Clears the currently assigned gps device.
		/// </summary>
		public void ClearGps()
		{
			if (m_navigator.Gps != null) m_navigator.Gps.PowerDown();
			m_navigator.Gps = null;
		}

		/// <summary>
		///  Unloads navigation data.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order: the loop flag is cleared and updates are unsubscribed, then the pump thread is
		/// woken so it sees the flag and exits, and only then are the navigator and announcer
		/// disposed. A finalizer call only marks the instance disposed.
		/// </summary>
		void Dispose(bool explicitDispose)
		{
			if (disposed)
				return;

			if (explicitDispose)
			{
				pumpRunning = false;
				Suspend();

				pumpEvent.Set();
				m_navigator.Dispose();

				if (announcer != null)
				{
					announcer.Dispose();
				}
			}

			disposed = true;
		}

		~NavigationManager()
		{
			Dispose(false);
		}

		#endregion

		public DynamicZoomer DynamicZoomSettings { get; private set; }

		/// <summary>
		/// Edits the DynamicZooms speed and distance tables, converting caller units to km/h and
		/// metres and taking the owner's zoomLevels lock, which InvalidateImpl holds while
		/// selecting from them.
		/// </summary>
		public class DynamicZoomer
		{
			private NavigationManager owner;
			PerspectiveModes perspectiveMode;
			SpeedValue hysteresisLimit;

			internal DynamicZoomer(NavigationManager navigationmanager)
			{
				owner = navigationmanager;
			}

			public PerspectiveModes PerspectiveMode
			{
				get
				{
					lock (owner.zoomLevels)
					{
						return perspectiveMode;
					}
				}
				set
				{
					lock (owner.zoomLevels)
					{
						perspectiveMode = value;
					}
				}
			}

			/// <summary>
			/// Kept as given, but applied to the speed table as a margin in km/h, so 10 mph becomes
			/// about 16.1.
			/// </summary>
			public SpeedValue HysteresisLimit
			{
				get { return hysteresisLimit; }
				set
				{
					hysteresisLimit = value;
					lock (owner.zoomLevels)
					{
						owner.highSpeedZooms.Margin = MathUtil.ConvertUnits(hysteresisLimit.Value, hysteresisLimit.Units, SpeedUnit.KilometersPerHour);
					}
				}
			}

			/// <summary>
			/// The speed is converted to km/h first, so 28 mph lands at about 45 km/h, next to the
			/// constructor's first level.
			/// </summary>
			public void SetZoomAtSpeed(int percentageZoom, SpeedValue zoomOutSpeed, TimeSpan transitionTime)
			{
				lock (owner.zoomLevels)
				{
					owner.highSpeedZooms.AddLevel(percentageZoom, MathUtil.ConvertUnits(zoomOutSpeed.Value, zoomOutSpeed.Units, SpeedUnit.KilometersPerHour), transitionTime);
				}
			}

			/// <summary>
			/// The distance is converted to metres before the step is added.
			/// </summary>
			public void SetZoomAtDistance(int percentageZoom, double fromEventValue, DistanceUnit fromEventUnits, TimeSpan transitionTime)
			{
				lock (owner.zoomLevels)
				{
					owner.wideAngleZooms.AddStep(percentageZoom, MathUtil.ConvertUnits(fromEventValue, fromEventUnits, DistanceUnit.METERS), transitionTime);
				}
			}


			/// <summary>
			/// AnyPerspective lets the dynamic multipliers apply even when the current level is not
			/// 2.5D.
			/// </summary>
			public enum PerspectiveModes
			{
				TwoPoint5DOnly,

				AnyPerspective
			}

			/// <summary>
			/// Also removes the default steps added by the constructor.
			/// </summary>
			public void Clear()
			{
				owner.highSpeedZooms.Clear();

				owner.wideAngleZooms.Clear();
			}
		}

		/// <summary>
		/// One entry of the zoom table: a map zoom plus the perspective and orientation to use at
		/// it. Zoom is the table key, so changing it after AddZoomLevel neither re-sorts nor
		/// re-keys the entry.
		/// </summary>
		public class ZoomLevel
		{
			public ZoomLevel(double zoom, MapPerspective perspective, MapOrientation orientation)
			{
				Zoom = zoom;
				Perspective = perspective;
				Orientation = orientation;
			}

			double zoom;
			MapPerspective perspective;
			MapOrientation orientation;

			public double Zoom
			{
				get { return zoom; }
				set { zoom = value; }
			}

			public MapPerspective Perspective
			{
				get { return perspective; }
				set { perspective = value; }
			}

			public MapOrientation Orientation
			{
				get { return orientation; }
				set { orientation = value; }
			}
		}
	}
}
