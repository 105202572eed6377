namespace Zennetia.SyraLor.Navigation
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;

	using NativeInterop;

	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Diagnostics;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Internationalization;
	using Zennetia.SyraLor.Repositories;
	using Zennetia.SyraLor.Routing;

	using System.Drawing;


	/// <summary>
	/// This is the main class for navigation.
	/// It is responsible for ensuring that the chosen <see cref="Zennetia.SyraLor.Navigation.IRouteCalculator"/> calculates the correct route,
	/// that the <see cref="Navigator.Gps"/> and <see cref="Navigator.RouteProgress"/> as well as the <see cref="Navigator.RouteCalculator"/> are configured correctly.
	/// </summary>
	public class Navigator : IMapRenderer, IDisposable
	{
		const double DistanceToIntersectionThreshold = 75;

		const int RoadsBeforeClosest = 1;
		const int MaxRoadsToAnalyse = 5;
		const double MAX_ANGLE = 180;

		static readonly ILogger logger = Log.WithCategory( "nav" );

		internal static StringMessagesBundle defaultMessages = new StringMessagesBundle(
			(string) new ComponentResourceManager( typeof( LocalizedStrings ) ).GetObject( "en_US", CultureInfo.InvariantCulture ) );

		readonly object m_syncRoot = new object();
		List<DeferredNotification> eventRecords = new List<DeferredNotification>();
		RoutingStrategy m_routingStrategy = new RoutingStrategyFastest();
		TimeSpan m_unalignedDeviationGraceTime = TimeSpan.FromSeconds( 0.5 );
		TimeSpan m_deviationGraceTime = TimeSpan.FromSeconds( 1.5 );
		double m_deviationThreshold = 30;
		double m_unalignedDeviationThreshold = 30;
		double m_reverseGeoCodeRadius = 500;
		ArrayList notifications = new ArrayList();
		DistanceMeter m_eventAccumulator = new DistanceMeter();
		double MinCrossTurnDelay = 2;
		double ArrivalRadius = MathUtil.UnitsToRadians( 20, DistanceUnit.METERS );

		Exception m_AsyncException;
		RouteStop m_temporaryRouteStart;
		RouteStop m_destination;
		IRouteCalculator m_routeCalculator;
		RouteProgress m_routeProgress;
		bool route_should_be_recalculated;
		MessagesBundle m_messagesBundle;
		Directions m_directions;
		IGps m_gps;
		Position m_position;
		LatLon m_location;
		double m_heading;
		GeoCodeFull m_geocode;
		GpsQuality m_quality;
		int m_tickCount;
		bool m_isAligned;
		bool m_headingAligned;
		int m_ticksAtLastTemporaryRoute;
		IntersectionDescription m_lastIntersection;
		uint m_eventTime;
		uint m_eventDistance;
		NavigationEvent m_currentEvent;
		NavigationEvent m_upcomingEvent;
		IntersectionDescription m_nextIntersection;
		double m_remainingDistance;
		double m_timeRemaining;
		DisplayNameMode m_displayNameMode;
		bool m_IsDisposed;

		/// <summary>
		/// Creates a Navigator that uses the built-in messages.
		/// </summary>
		/// <param name="gps">The <see cref="IGps"/> to use</param>
		[Obsolete]
		public Navigator( IGps gps )
			: this( gps, (MessagesBundle) defaultMessages )
		{
		}

		/// <summary>
		/// Creates a Navigator that loads its messages from a language directory.
		/// </summary>
		/// <param name="gps">The <see cref="IGps"/> to use</param>
		/// <param name="langPath">The directory holding the language files</param>
		/// <param name="culture">The culture of the messages</param>
		public Navigator( IGps gps, string langPath, CultureInfo culture )
			: this( gps, langPath, culture, false )
		{
		}

		/// <summary>
		/// Creates a Navigator that loads its messages from a language directory.
		/// </summary>
		/// <param name="gps">The <see cref="IGps"/> to use</param>
		/// <param name="langPath">The directory holding the language files</param>
		/// <param name="culture">The culture of the messages</param>
		/// <param name="debugMode">Whether the messages are loaded in debug mode</param>
		public Navigator( IGps gps, string langPath, CultureInfo culture, bool debugMode )
			: this( gps, (MessagesBundle) null )
		{
			SyraLorLicense.RequireNavigation();
			MessagesBundle = new DirectoryMessagesBundle( langPath, "lang.xml", culture, debugMode );
		}

		/// <summary>
		/// Creates a Navigator that uses the given messages.
		/// </summary>
		/// <param name="gps">The <see cref="IGps"/> to use</param>
		/// <param name="messagesBundle">The <see cref="MessagesBundle"/> to use for messages</param>
		public Navigator( IGps gps, MessagesBundle messagesBundle )
		{
			SyraLorLicense.RequireNavigation();
			AutoRaiseEvents = true;
			Gps = gps;
			m_position = Gps.Position;
			m_messagesBundle = messagesBundle;
			DoSetRepository( Repository.CurrentThreadRepository );
		}

		/// <summary>
		/// Renders the current route.
		/// </summary>
		public void Render( Graphics graphics, RenderContext renderContext )
		{
			Directions directions = Directions;
			if( directions != null && directions.Count != 0 && Destination != null )
				directions.Render( graphics, renderContext );
		}

		/// <summary>
		/// The render modes required to render the current route.
		/// </summary>
		public RenderMode RequiredRendermodes
		{
			get
			{
				Directions directions = Directions;
				if( directions != null && directions.Count != 0 && Destination != null )
					return directions.RequiredRendermodes;
				return RenderMode.None;
			}
		}

		/// <summary>Raised when the Navigator's GPS has a new position.</summary>
		public event EventHandler Update;
		/// <summary>Raised when the Navigator considers itself on course.</summary>
		public event NotificationDelegate OnCourse;
		/// <summary>Raised when the Navigator considers itself off course.</summary>
		public event NotificationDelegate OffCourse;
		/// <summary>Raised before the Navigator calculates a new route.</summary>
		public event NotificationDelegate RouteCalculating;
		/// <summary>Raised when <see cref="Navigator.Directions"/> changes.</summary>
		public event NotificationDelegate RouteChanged;
		/// <summary>Raised when a new route was calculated.</summary>
		public event NotificationDelegate NewRoute;
		/// <summary>Raised when the navigation notifications change.</summary>
		public event NotificationDelegate MovementListChanged;
		/// <summary>Raised when the navigators GPS quality has changed.</summary>
		public event NotificationDelegate GpsQuality;
		/// <summary>Raised when the navigator has arrived at its destination.</summary>
		public event NotificationDelegate Arrived;
		/// <summary>Raised when the navigator is unable to calculate a path from the GPS position to the current destination.
		/// This happens when you specify a destination that is not routeable. When <see cref="Navigator.AutoRaiseEvents"/> is false it is raised by <see cref="Navigator.RaiseEvents"/>.</summary>
		public event ExceptionHandler RouteFailed;

		/// <summary>
		/// When set to false events are queued instead of being immediately raised as they normally would.
		/// Events will be raised in the same order that they were raised.
		/// The <see cref="Navigator.RaiseEvents"/> method is used to raise the queued events.
		/// </summary>
		public bool AutoRaiseEvents
		{
			get { return m_AutoRaiseEvents; }
			set { m_AutoRaiseEvents = value; }
		}

		bool m_AutoRaiseEvents;

		/// <summary>
		/// This overrides the default RouteProgress created by the Navigator.
		/// </summary>
		public RouteProgress RouteProgress
		{
			get
			{
				lock( m_syncRoot )
				{
					return m_routeProgress;
				}
			}
			set
			{
				lock( m_syncRoot )
				{
					m_routeProgress = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Zennetia.SyraLor.Navigation.IRouteCalculator"/>.
		/// </summary>
		public IRouteCalculator RouteCalculator
		{
			get
			{
				lock( m_syncRoot )
				{
					return m_routeCalculator;
				}
			}
			set
			{
				lock( m_syncRoot )
				{
					// Setting the same calculator again is ignored, so it is not disposed and
					// re-subscribed.
					if( m_routeCalculator == value )
						return;

					// Null does not leave the navigator without a calculator; a new one is made
					// for the current thread's repository.
					if( value == null )
						DoSetRepository( Repository.CurrentThreadRepository );
					else
					{
						if( m_routeCalculator != null )
						{
							// The vehicle spec is carried over to the new calculator before the
							// old one is disposed.
							VehicleSpec spec = m_routeCalculator.VehicleSpec;
							m_routeCalculator.Dispose();
							m_routeCalculator = value;
							m_routeCalculator.VehicleSpec = spec;
						}
						else
						{
							m_routeCalculator = value;
						}

						m_routeCalculator.MessagesBundle = m_messagesBundle;
					}
					// Subscribes to async errors. Each different calculator set here adds one
					// subscription.
					var session = m_routeCalculator as IRouteCalculatorSession;
					if( session != null )
						session.ErrorOccurred +=
							OnCalculatorExceptionThrown;
				}
			}
		}

		void OnCalculatorExceptionThrown( Exception obj )
		{
			// In queued mode only the latest async exception is kept, and RaiseEvents reports it
			// first.
			if( AutoRaiseEvents )
			{
				ExceptionHandler handler = RouteFailed;
				if( handler != null )
					handler( obj );
			}
			else
			{
				m_AsyncException = obj;
			}
		}

		/// <summary>
		/// Gets or sets the language permutation file to use for messages
		/// </summary>
		public MessagesBundle MessagesBundle
		{
			get
			{
				return m_messagesBundle;
			}
			set
			{
				m_messagesBundle = value;
				if( m_routeCalculator != null )
					m_routeCalculator.MessagesBundle = m_messagesBundle;
			}
		}

		/// <summary>
		/// The current <see cref="Zennetia.SyraLor.Routing.Directions"/>.
		/// </summary>
		public Directions Directions
		{
			get
			{
				return m_directions;
			}
			private set
			{
				if( m_directions != value )
				{
					m_directions = value;
					CallAndRaise( RouteChanged );
					if( m_directions != null )
					{
						// NewRoute is raised only for a non-null route, and the distance table is
						// built right after it.
						CallAndRaise( NewRoute );
						SerializeDirections( m_directions );
					}
					else
					{
						// Clearing the route also drops the cumulative distance table and the
						// final intersection.
						m_descriptionCumDist = null;
						m_finalIntersection = null;
					}
				}
			}
		}

		/// <summary>
		/// How long off course the Navigator must be before giving the offcourse notification.
		/// </summary>
		public TimeSpan UnalignedDeviationGraceTime
		{
			get
			{
				return m_unalignedDeviationGraceTime;
			}
			set
			{
				m_unalignedDeviationGraceTime = value;
			}
		}

		/// <summary>
		/// How long on course the Navigator must be before giving the oncourse notification.
		/// </summary>
		public TimeSpan DeviationGraceTime
		{
			get
			{
				return m_deviationGraceTime;
			}
			set
			{
				m_deviationGraceTime = value;
			}
		}

		/// <summary>
		/// Whether the Navigator is currently off course.
		/// </summary>
		public bool IsOffCourse
		{
			get
			{
				return !m_isAligned;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Zennetia.SyraLor.Routing.RoutingStrategy"/>.
		/// </summary>
		public RoutingStrategy Strategy
		{
			get
			{
				return m_routingStrategy;
			}
			set
			{
				m_routingStrategy = value;
			}
		}

		/// <summary>
		/// The <see cref="Zennetia.SyraLor.Navigation.RouteStop"/> that is the current destination.
		/// Setting this to null stops all notifications except for <see cref="Navigator.Update"/>.
		/// </summary>
		public RouteStop Destination
		{
			get
			{
				return m_destination;
			}
			set
			{
				lock( m_syncRoot )
				{
					// Any simulated GPS ends its current drive before a new destination is set.
					ISimulatedGps simGps = FindSimulatedGps();
					if( simGps != null )
					{
						simGps.EndNavigation();
					}
					OnUpdateDestination( value );
				}
			}
		}

		/// <summary>
		/// The <see cref="Zennetia.SyraLor.Navigation.IGps"/> to use.  Setting it attaches events to the new gps and detaches events from the old.
		/// </summary>
		public IGps Gps
		{
			get
			{
				return m_gps;
			}
			set
			{
				lock( m_syncRoot )
				{
					if( m_gps != null )
					{
						m_gps.Update -= OnPositionUpdate;
						m_gps.GPSException -= gps_GpsException;
					}

					m_gps = value;
					logger.Info( "Gps set to {0}", value == null ? "<null>" : value.GetType().Name );

					if( m_gps != null )
					{
						Position gpsPosition = m_gps.Position;
						// The initial location and address are taken only when the GPS already has
						// a valid fix with units set.
						if( gpsPosition.location.IsValid && gpsPosition.units != 0 )
						{
							m_location = gpsPosition.location;
							m_heading = gpsPosition.heading;
							m_geocode = ReverseGeoCode(
								m_location, m_heading,
								gpsPosition.speed, gpsPosition.units );
						}
						m_gps.Update += OnPositionUpdate;
						m_gps.GPSException += gps_GpsException;
					}
				}
			}
		}

		/// <summary>
		/// Gets or Sets the <see cref="VehicleSpec"/> of the <see cref="RouteCalculator"/>.
		/// </summary>
		public VehicleSpec VehicleSpec
		{
			get { return RouteCalculator.VehicleSpec; }
			set { RouteCalculator.VehicleSpec = value; }
		}

		/// <summary>
		/// The current NavigationEvent.  The one most recently triggered if there is any.
		/// </summary>
		public NavigationEvent CurrentNavigationEvent
		{
			get
			{
				return m_currentEvent;
			}
		}

		/// <summary>
		/// The next NavigationEvent.  Either an upcoming instruction, or a terminator event.
		/// </summary>
		public NavigationEvent NextNavigationEvent
		{
			get
			{
				return m_upcomingEvent;
			}
		}

		/// <summary>
		/// The current position of the Navigator.
		/// </summary>
		public LatLon Location
		{
			get
			{
				return m_location;
			}
		}

		/// <summary>
		/// The <see cref="Zennetia.SyraLor.Position"/> of the Navigator.
		/// </summary>
		public Position Position
		{
			get
			{
				return m_position;
			}
		}

		/// <summary>
		/// The heading of the Navigator.
		/// </summary>
		public double Heading
		{
			get
			{
				return m_heading;
			}
		}

		/// <summary>
		/// A <see cref="Zennetia.SyraLor.GeoCodeFull"/> representing the current address of the Navigator.
		/// </summary>
		public GeoCodeFull Address
		{
			get
			{
				return m_geocode;
			}
		}

		/// <summary>
		/// Exactly the same as the Strategy.AllowUTurns, this is here for convenience.
		/// </summary>
		public bool AllowUTurns
		{
			get
			{
				return Strategy.AllowUTurns;
			}
			set
			{
				Strategy.AllowUTurns = value;
			}
		}

		/// <summary>
		/// The total time remaining.
		/// </summary>
		public TimeSpan TotalTimeRemaining
		{
			get
			{
				return TimeSpan.FromSeconds( m_timeRemaining );
			}
		}

		/// <summary>
		/// Raises all of the events that were queued. This happens when AutoRaiseEvents is set to false.
		/// </summary>
		public void RaiseEvents()
		{
			// Nothing is queued while AutoRaiseEvents is true, so this returns immediately.
			if( AutoRaiseEvents )
				return;

			if( m_AsyncException != null )
			{
				ExceptionHandler handler = RouteFailed;
				if( handler != null )
					handler( m_AsyncException );

				m_AsyncException = null;
			}

			foreach( DeferredNotification record in eventRecords )
				record.RaiseDeferred();

			eventRecords.Clear();
		}

		/// <summary>
		/// Adds a notification to the notifications list.
		/// </summary>
		/// <param name="n">The notification to be added to the notifications list</param>
		public void AddNotification( Notification n )
		{
			notifications.Add( n );
		}

		/// <summary>
		/// Removes a notification from the notifications list.
		/// </summary>
		/// <param name="n">The notification to removed</param>
		public void RemoveNotification( Notification n )
		{
			notifications.Remove( n );
		}

		/// <summary>
		/// Clears the notifications list.
		/// </summary>
		public void ClearNotifications()
		{
			notifications.Clear();
		}

		/// <summary>Sets the repository to use for calculating routes.</summary>
		/// <param name="repository">A route calculator that uses the passed in repository will be created.
		/// if a <see cref="GeoStreamRepository"/> is given the <see cref="GeoStreamRouteCalculator"/> will be used.
		/// If <see cref="LocalRepository"/> is given then either <see cref="LocalPenaltyRouteCalculator"/> or <see cref="LocalRouteCalculator"/>.</param>
		public void SetRepository( Repository repository )
		{
			if( m_IsDisposed )
				throw new ObjectDisposedException( "Navigator has already been disposed" );

			lock( m_syncRoot )
			{
				DoSetRepository( repository );
			}
		}

		void DoSetRepository( Repository repo )
		{
			IRouteCalculator newCalculator = null;
			if( repo is GeoStreamRepository )
				newCalculator = new GeoStreamRouteCalculator( (GeoStreamRepository) repo, m_messagesBundle );
			else if( repo is LocalRepository )
			{
				// A positive crossing-turn penalty selects the penalty-aware local calculator.
				if( m_routingStrategy.InternalCrossingTurnPenaltyCentiseconds > 0 )
					newCalculator = new LocalPenaltyRouteCalculator( (LocalRepository) repo, m_messagesBundle );
				else
					newCalculator = new LocalRouteCalculator( (LocalRepository) repo, m_messagesBundle );
			}
			else
				throw new ArgumentException( "Repository repo" );

			// The old calculator's vehicle spec is kept, and the old calculator is disposed before
			// it is replaced.
			if( m_routeCalculator != null )
			{
				newCalculator.VehicleSpec = m_routeCalculator.VehicleSpec;
				m_routeCalculator.Dispose();
			}
			m_routeCalculator = newCalculator;
		}

		/// <summary>
		/// Sets the amount of deviation allowed off route before a off course is triggered.
		/// When aligned the value deviationUnit will be used, when unaligned the value unalignedDeviationUnit will be used.
		/// Default values are compatible with uncertainty value of GPS.
		/// </summary>
		/// <param name="unit">The <see cref="DistanceUnit"/> for the value parameter</param>
		/// <param name="unalignedAmount">The distance from the current route where a Navigator is considered off course</param>
		/// <param name="alignedAmount">The distance from the current route where a Navigator is considered on course</param>
		public void SetDeviationThreshold( DistanceUnit unit, double unalignedAmount, double alignedAmount )
		{
			m_unalignedDeviationThreshold = MathUtil.ConvertUnits( unalignedAmount, unit, DistanceUnit.METERS );
			m_deviationThreshold = MathUtil.ConvertUnits( alignedAmount, unit, DistanceUnit.METERS );
		}

		[Obsolete( "OffRouteSnapDistance is now based on SetDeviationThreshold" )]
		public void SetOffRouteSnapDistance( DistanceUnit unit, double amount )
		{
			SetDeviationThreshold( unit, amount, amount );
		}

		void gps_GpsException( Exception obj )
		{
			Log.LogException( obj );
		}

		void OnPositionUpdate( object Sender, EventArgs e )
		{
			EventHandler handler = Update;
			if( handler != null )
				handler( this, null );
		}

		/// <summary>
		/// Forces the Navigator to recalculate the route.
		/// </summary>
		public void RecalculateRoute()
		{
			lock( m_syncRoot )
			{
				route_should_be_recalculated = true;
			}
		}

		/// <summary>
		/// Examines GPS and calculates new heading, speed, Directions, and notifications.
		/// </summary>
		/// <remarks>
		/// This method must be called whether an external PostLocation has been performed or if the <see cref="Navigator.Update"/> event is in use.
		/// </remarks>
		public bool AddPoint()
		{
			lock( m_syncRoot )
			{
				m_position = m_gps.Position;
				m_tickCount = m_position.TickCount;
				logger.Debug( "GPS type:{0} no:{1} loc:{2} heading:{3} speed:{4} units:{5} mode:{6} sats:{7} hdop:{8} vdop:{9} pdop:{10} ticks:{11}",
					m_gps.GetType().Name, m_position.PositionNumber,
					m_position.location, m_position.heading,
					m_position.speed.ToString( "0.00" ), m_position.units,
					m_position.quality.Mode, m_position.quality.NumSats,
					m_position.quality.hdop.ToString( "0.00" ), m_position.quality.vdop.ToString( "0.00" ), m_position.quality.pdop.ToString( "0.00" ),
					m_position.TickCount );
				SetGpsQuality();

				// Bad fixes are ignored. A good fix that cannot be matched to a route is shown
				// unsnapped.
				if( m_position.IsGoodFix && ! DoFix() )
				{
					DisassociateWithRoad();
				}
				return true;
			}
		}

		void OnUpdateDestination( RouteStop dest )
		{
			logger.Info( "Destination set to {0}", dest == null ? "null" : dest.Location.ToString() );
			m_destination = dest;
			m_currentEvent = null;
			m_upcomingEvent = null;
			route_should_be_recalculated = true;
			// Clearing the destination also resets the calculator to a fresh one for the current
			// thread's repository.
			if( m_destination == null ) RouteCalculator = null;
		}

		void SetGpsQuality()
		{
			var gpsQualityDelegate = GpsQuality;
			// The handler is raised and the new quality stored only when a subscriber exists; with
			// no subscriber, m_quality is left as it was.
			if( gpsQualityDelegate != null && ! m_quality.Equals( m_position.quality ) )
			{
				gpsQualityDelegate( this, m_currentEvent );
				m_quality = m_position.quality;
			}
		}

		GeoCodeFull ReverseGeoCode( LatLon loc, double heading, double speed, SpeedUnit speedUnit )
		{
			ReverseGeoCodeArgs args = new ReverseGeoCodeArgs( loc );
			args.MaxDistance = MathUtil.ConvertUnits( m_reverseGeoCodeRadius, DistanceUnit.METERS, DistanceUnit.DEGREES );
			args.CrossStreetDist = 0;
			args.UseRoadWidth = true;
			args.Global = false;
			double mph = MathUtil.ConvertUnits( speed, speedUnit, SpeedUnit.MilesPerHour );
			// Heading and speed are only given to the
			// geocoder above 5 mph.
			if( mph > 5 )
			{
				args.Heading = heading;
				args.Speed = mph;
			}

			GeoCodeFull geocode = GeoCoder.ReverseGeoCodeFull( args );

			return geocode;
		}

		void DisassociateWithRoad()
		{
			m_location = m_position.location;
			m_heading = m_position.heading;
			m_geocode = ReverseGeoCode( m_location, m_heading, m_position.speed, m_position.units );
			m_isAligned = false;
			m_headingAligned = false;
			m_remainingDistance = 0;
			m_timeRemaining = 0;
			m_currentEvent = null;
			m_upcomingEvent = null;

			ArrayList callers = new ArrayList();
			// In this path notification handlers get the navigator as sender and no event, and
			// each handler is called once.
			for( int i = 0; i < notifications.Count; i++ )
				if( !callers.Contains(
					    ( notifications[i] as Notification ).Handler ) &&
				    ( notifications[i] as Notification ).ShouldRaiseMapFollow( m_position, m_location ) )
				{
					callers.Add(( notifications[i] as Notification ).Handler );
					( notifications[i] as Notification ).Handler( this, null );
				}
		}

		/// <summary>
		/// The total distance remaining in the specified units.
		/// </summary>
		/// <param name="unit">The <see cref="DistanceUnit"/> to convert to.</param>
		/// <returns>The most recently calculated distance remaining, accounting for missed turns</returns>
		public double GetTotalDistanceRemaining( DistanceUnit unit )
		{
			return MathUtil.ConvertUnits( m_remainingDistance, DistanceUnit.RADIANS, unit );
		}

		bool UpdateNavigatorToPosition( int minIterations )
		{
			int startTicks = Environment.TickCount;
			// Keeps going while fewer than minIterations steps have run or 500 ms have not yet
			// passed, and stops early as soon as a step reports nothing more to do.
			for( int i = 0; i < minIterations || Environment.TickCount <= startTicks + 500; i++ )
				if( ! UpdateNavInternal() ) break;

			return IsRouteLegal();
		}

		bool UpdateNavInternal()
		{
			ILazyRouteCalculator lazyCalc = RouteCalculator as ILazyRouteCalculator;
			if( lazyCalc == null ) return false;
			if( lazyCalc.DescribeNext() && Directions != null )
				UpdateSerializedDirections();

			if( ! lazyCalc.IsRouteLegal() ) return false;

			return ! lazyCalc.Completed;
		}

		void UpdateNextMovement()
		{
			if( Directions != null && m_upcomingEvent != null )
			{
				m_currentEvent = m_upcomingEvent;
				m_upcomingEvent = null;
				if( m_currentEvent != null )
					m_upcomingEvent = GetNextMovement( m_currentEvent, Directions );
			}
		}

		NavigationEvent GetNextMovement( NavigationEvent lastEvent, Directions directions )
		{
			while( GetNextMovement( lastEvent.Dir, directions ) == null && UpdateNavInternal() ) ;
			Movement nextMovement = GetNextMovement( lastEvent.Dir, directions );
			if( nextMovement == null )
				return null;

			return GetNavigationEvent( nextMovement );
		}

		NavigationEvent GetNavigationEvent( Movement movement )
		{
			return new NavigationEvent( movement, m_messagesBundle ) { DisplayNameFunc = () => DisplayNameMode };
		}

		Movement GetNextMovement( Movement current, Directions directions )
		{
			IList movements = directions.directs;
			int i = movements.IndexOf( current ) + 1;
			for( int j = i; j < movements.Count; j++ )
				if( movements[j] is Movement )
					return (Movement) movements[j];
			return null;
		}

		Dictionary<IntersectionDescription, double> m_descriptionCumDist;
		IntersectionDescription m_finalIntersection;

		void SerializeDirections( Directions directions )
		{
			m_descriptionCumDist = new Dictionary<IntersectionDescription, double>();
			double counter = 0;
			foreach( IntersectionDescription desc in directions.SerializedIntersectionDescription )
			{
				// Each entry holds the running total in metres of inbound road lengths up to and
				// including that intersection.
				counter += desc.inbound.Distance( DistanceUnit.METERS );
				m_descriptionCumDist[desc] = counter;
				if( desc.next == null ) // Record the last valid intersection
					m_finalIntersection = desc;
			}
		}

		void UpdateSerializedDirections()
		{
			IntersectionDescription[] directionsArray = Directions.SerializedIntersectionDescription;
			if( directionsArray.Length == 0 ) return;
			// A first entry that is not in the table means Directions was replaced, so the
			// cumulative distances are built again from scratch.
			if( ! m_descriptionCumDist.ContainsKey( directionsArray[0] ) )
				SerializeDirections( Directions );

			if( m_descriptionCumDist.ContainsKey( directionsArray[directionsArray.Length - 1] ) ) return;

			// Resumes from the last entry that already has a cumulative distance and appends only
			// the newly described intersections. Entry 0 is known to be present at this point.
			int floor = directionsArray.Length - 1;
			while( floor > 0 && ! m_descriptionCumDist.ContainsKey( directionsArray[floor] ) ) floor--;
			double d = m_descriptionCumDist[directionsArray[floor]];

			floor++;
			for( ; floor < directionsArray.Length; floor++ )
			{
				IntersectionDescription desc = directionsArray[floor];
				d += desc.inbound.Distance( DistanceUnit.METERS );
				m_descriptionCumDist[desc] = d;
				if( desc.next == null ) // Record the last valid intersection
					m_finalIntersection = desc;
			}
		}

		bool DoFix()
		{
			if( m_destination == null )
			{
				Directions = null;
				return false;
			}
			RouteCalculator.UpdatePosition( m_position );
			// A recalculation request resets the temporary start, so the route is built from the
			// current position and not from an earlier start point.
			if( Directions == null || IsRouteLegal() == false || route_should_be_recalculated == true )
			{
				if( route_should_be_recalculated == true ) m_temporaryRouteStart = null;

				route_should_be_recalculated = false;

				CalculateTemporaryRouteStart();
				if( Directions == null ) return false;
			}

			// On each fix, the lazy calculator is given at least 3 steps and up to about 500 ms to
			// describe more of the route before snapping.
			if( ! UpdateNavigatorToPosition( 3 ) )
			{
				Directions = null;
				return false;
			}

			SnapCandidate candidate = GetNavInfo();
			CalculateOnCourseStatus( candidate );
			UpdateLocation( candidate );
			if( m_isAligned )
			{
				FillEventInfo( candidate );
				UpdateRouteRemainingData( candidate );
				CheckForArrival();
				UpdateCommonNotifications();
			}

			return true;
		}

		void CalculateTemporaryRouteStart()
		{
			if( m_destination == null ) return;

			// A temporary start equal to the destination is rebuilt from the current position. If
			// the position is already at the destination, the destination is dropped and no route
			// is calculated.
			if( m_temporaryRouteStart == null || m_temporaryRouteStart.Location == m_destination.Location )
			{
				m_temporaryRouteStart = new RouteStop( m_position.location );
				// The start heading is only passed above 5 mph, matching the heading rule used
				// when snapping.
				if( MathUtil.ConvertUnits( m_position.speed, m_position.units, SpeedUnit.MilesPerHour ) > 5 )
					m_temporaryRouteStart.Heading = (float)m_position.heading;
				if( m_temporaryRouteStart.Location.EqualsNoZ( m_destination.Location ) )
				{
					m_destination = null;
					return;
				}
			}
			Directions routeToDestination;
			try
			{
				CallAndRaise( RouteCalculating );

				if( RouteCalculator is IAsyncRouteCalculator )
				{
					var asyncCalc = RouteCalculator as IAsyncRouteCalculator;
					if( ! asyncCalc.RecalculateRouteAsync( m_temporaryRouteStart, m_destination, m_routingStrategy, RouteProgress ) )
						return;
				}

				// An async calculator was already started above. The synchronous call is made only
				// for other calculators, so the route is never calculated twice.
				if( ! ( RouteCalculator is IAsyncRouteCalculator ) &&
					! RouteCalculator.RecalculateRoute( m_temporaryRouteStart, m_destination, m_routingStrategy, RouteProgress ) )
					return;

				routeToDestination = RouteCalculator.Directions;
				if( routeToDestination == null )
					return;
			}
			catch( Exception ex )
			{
				// A calculation failure clears the destination and route. RouteFailed is raised
				// now, or kept for RaiseEvents when events are queued.
				Log.LogException( ex );
				Destination = null;

				Directions = null;

				OnCalculatorExceptionThrown( ex );

				return;
			}
			SetMovement( routeToDestination );
		}

		void SetMovement( Directions newDirections )
		{
			if( ! UpdateNavigatorToPosition( 10 ) )
			{
				Directions = null;
				return;
			}

			do
			{
			}
			while( newDirections.GetFirstMovement() == null && UpdateNavInternal() );

			Movement firstMovement = newDirections.GetFirstMovement();
			if( firstMovement == null )
			{
				Directions = null;
				return;
			}

			m_currentEvent = GetNavigationEvent( firstMovement );
			m_upcomingEvent = GetNextMovement( m_currentEvent, newDirections );

			// The events are set before Directions, so RouteChanged and NewRoute handlers see the
			// new current event.
			Directions = newDirections;
			m_ticksAtLastTemporaryRoute = m_tickCount;
			m_lastIntersection = firstMovement.Dir.inter;

			// Figure out where the entrance to the road we are calculating the route from
			while( m_lastIntersection.last != null )
				m_lastIntersection = m_lastIntersection.last;

			ISimulatedGps sim = FindSimulatedGps();
			if( sim != null )
			{
				sim.BeginNavigation( Directions.Points );
			}

			m_eventAccumulator.ClearFull();

			logger.Debug( "Instruction: {0}", m_currentEvent );
			CallAndRaise( OnCourse );
			CallAndRaise( MovementListChanged );
			UpdateCommonNotifications();
		}

		ISimulatedGps FindSimulatedGps()
		{
			IGps gps = m_gps;
			// Unwraps GPS wrappers until a simulated GPS or a non-wrapper is found, so a simulator
			// wrapped by filters still receives route start and end.
			while( gps is IGpsWrapper && ! ( gps is ISimulatedGps ) )
				gps = ( (IGpsWrapper) gps ).InnerGps;
			return gps as ISimulatedGps;
		}

		bool IsRouteLegal()
		{
			var lazyCalc = RouteCalculator as ILazyRouteCalculator;
			return lazyCalc == null || lazyCalc.IsRouteLegal();
		}

		void UpdateRouteRemainingData( SnapCandidate candidate )
		{
			if( m_currentEvent != null )
			{
				// The last node of the current instruction has been reached or passed, so the next
				// movement becomes current and the distance meter restarts for it.
				if( GetTotalDistanceRemaining( m_currentEvent.Dir.LastNode.inter ) <= 0 )
				{
					logger.Debug( "Finished instruction: {0}", m_currentEvent );
					UpdateNextMovement();
					m_eventAccumulator.ClearFull();
					m_nextIntersection = m_lastIntersection.next;
					logger.Debug( "Instruction: {0}", m_currentEvent );
					CallAndRaise( MovementListChanged );
				}
				m_currentEvent.distance =
					Math.Max( 0, GetTotalDistanceRemaining( m_currentEvent.Dir.Dir.inter ) );

				m_currentEvent.timeSeconds =
					Math.Max( 0, AtTimeRemaining( m_currentEvent.Dir.Dir.inter ) );

				m_currentEvent.gpsQuality = m_position.quality;
			}

			m_eventAccumulator.Add( candidate.snappedPoint );
			SkipTinyMovementsAtEvent();
		}

		/// <summary>
		/// Skips intersections that follow the current turn too closely, so that turns taken there in the same direction are counted.
		/// </summary>
		void SkipTinyMovementsAtEvent()
		{
			// Only turn instructions with a count above 1 are reduced. m_Number never drops below
			// 1 here.
			if( m_nextIntersection == null || m_currentEvent == null || m_currentEvent.m_Number <= 1 )
			{
				return;
			}
			MovementType evType = m_currentEvent.Dir.MovementType;

			if( ( evType & MovementType.Turn ) == 0 )
			{
				return;
			}

			// An intersection reached within MinCrossTurnDelay seconds (2 s) is treated as part of
			// the same manoeuvre.
			if( AtTimeRemaining( m_nextIntersection ) >= MinCrossTurnDelay )
			{
				return;
			}


			bool evtLeft = ( evType & MovementType.Left ) != 0;
			bool evtRight = ( evType & MovementType.Right ) != 0;


			// A side road on the turn side that lies so close to the turn lowers the turn count by
			// one. The check then moves on to the next intersection, one per fix.
			if( evtLeft && m_nextIntersection.HasLeft || evtRight && m_nextIntersection.HasRight )
				m_currentEvent.m_Number--;
			m_nextIntersection = m_nextIntersection.next;
		}

		void CheckForArrival()
		{
			if( m_currentEvent != null && m_currentEvent.Dir.Dir is ArrivalMovementEvent )
			{
				// On the arrival instruction, the remaining distance and time are those of the
				// current event, already clamped at zero.
				m_remainingDistance = m_currentEvent.distance;
				m_timeRemaining = m_currentEvent.timeSeconds;
			}
			else
			{
				m_remainingDistance = Math.Max( 0, GetTotalDistanceRemaining( m_finalIntersection ) );
				m_timeRemaining = Math.Max( 0, AtAndAfterTimeRemaining( m_finalIntersection ) );
			}

			// ArrivalRadius is in radians, the same unit as m_remainingDistance, with 20 m
			// converted once at construction.
			if( m_remainingDistance < ArrivalRadius )
			{
				var destination = Destination;
				logger.Debug( "Arrived" );

				CallAndRaise( Arrived );
				// An Arrived handler may have set a new destination. It is cleared only when the
				// destination is still the one reached.
				if( Destination == destination )
				{
					OnUpdateDestination( null );
				}
			}
		}

		void FillEventInfo( SnapCandidate candidate )
		{
			double ratio = GetProgressAlongRoad( candidate.intersection, candidate.segmentIndex, candidate.snappedPoint );
			uint startDistance = Convert.ToUInt32( m_descriptionCumDist[candidate.intersection] );
			uint startTime = candidate.intersection.inbound.Time;
			// Requires the matched intersection to have a next entry that is already in
			// m_descriptionCumDist; otherwise the dictionary lookup throws.
			uint endDistance = Convert.ToUInt32( m_descriptionCumDist[candidate.intersection.next] );
			uint endTime = candidate.intersection.next.inbound.Time;

			// Interpolates cumulative distance and time between the matched intersection and the
			// next one by the fraction already driven. Example: start 1000 m, end 1400 m, ratio
			// 0.25 gives 1100 m.
			m_eventDistance = (uint)( startDistance * ( 1 - ratio ) + endDistance * ratio );
			m_eventTime = (uint)( startTime * ( 1 - ratio ) + endTime * ratio );
		}

		double AtAndAfterTimeRemaining( IntersectionDescription cur )
		{
			// Route times are in hundredths of a second, so the difference is divided by 100 to
			// give seconds. The cast to long keeps a negative result from wrapping.
			return ( (long)cur.inbound.Time - m_eventTime ) / 100.0;
		}

		double AtTimeRemaining( IntersectionDescription cur )
		{
			double timeRemaining = AtAndAfterTimeRemaining( cur );
			Position position = Position;
			// When moving, the straight-line distance divided by speed may give a smaller
			// estimate, and the smaller of the two is returned.
			if( position.speed > 0 )
			{
				double newTimeRemaining =
					position.location.DistanceTo( cur.loc, DistanceUnit.METERS ) /
						MathUtil.ConvertUnits( position.speed, position.units, SpeedUnit.MetersPerSecond );

				if( newTimeRemaining < timeRemaining )
					return newTimeRemaining;
			}
			return timeRemaining;
		}

		double GetTotalDistanceRemaining( IntersectionDescription cur )
		{
			// The cast to long avoids unsigned wraparound when the position has passed cur. The
			// result can be negative, and callers clamp it with Math.Max.
			return MathUtil.UnitsToRadians( (long) m_descriptionCumDist[cur] - m_eventDistance, DistanceUnit.METERS );
		}

		double GetProgressAlongRoad( IntersectionDescription intersection, int segmentIndex, LatLon point )
		{
			DistanceMeter travelledMeter = new DistanceMeter();
			DistanceMeter remainingMeter = new DistanceMeter();

			for( int i = 0; i <= segmentIndex; i++ )
				travelledMeter.Add( intersection.outbound.Points[i] );
			travelledMeter.Add( point );

			remainingMeter.Add( point );
			for( int i = segmentIndex + 1; i < intersection.outbound.Points.Length; i++ )
				remainingMeter.Add( intersection.outbound.Points[i] );

			double travelled = travelledMeter.Distance( DistanceUnit.METERS );
			double remaining = remainingMeter.Distance( DistanceUnit.METERS );
			// A zero-length road would divide by zero, so it counts as fully travelled.
			if( travelled + remaining != 0 )
				return travelled / ( travelled + remaining );
			return 1;
		}

		void UpdateLocation( SnapCandidate candidate )
		{
			// The snapped point is used only when on course; the heading is snapped only when both
			// heading and offset match.
			m_location = m_isAligned ? candidate.snappedPoint : m_position.location;
			m_heading = m_headingAligned ? candidate.matchedHeading : m_position.heading;
			m_geocode = ReverseGeoCode( m_location, m_heading, m_position.speed, m_position.units );
		}

		void CalculateOnCourseStatus( SnapCandidate candidate )
		{
			// The heading choice picks which threshold and grace time apply. Aligned is under 45
			// degrees, using m_deviationThreshold and m_deviationGraceTime.
			bool headingMatches = candidate.headingDifference < 45;
			double threshold = headingMatches ? m_deviationThreshold : m_unalignedDeviationThreshold;
			int graceMs = headingMatches
				? (int) m_deviationGraceTime.TotalMilliseconds
				: (int) m_unalignedDeviationGraceTime.TotalMilliseconds;

			bool withinThreshold = candidate.offsetDistance < threshold;
			// The grace timer is restarted on every in-threshold fix, so a recalculation needs
			// graceMs of continuous deviation, measured in position ticks.
			if( withinThreshold )
				m_ticksAtLastTemporaryRoute = m_tickCount;

			m_headingAligned = headingMatches & withinThreshold;
			// Example: last in-threshold tick 10000, grace 1500 ms, current tick 11200 gives
			// withinGraceTime true and no recalculation yet.
			bool withinGraceTime = m_tickCount < m_ticksAtLastTemporaryRoute + graceMs;

			// Flips only when the aligned state disagrees with the threshold test, so OnCourse and
			// OffCourse fire once per transition and not on every fix.
			if( m_isAligned == ! withinThreshold )
			{
				m_isAligned = withinThreshold;
				CallAndRaise( m_isAligned ? OnCourse : OffCourse );
			}

			// Recalculation is held back while the geocoded intersection lies within
			// DistanceToIntersectionThreshold (75 m) of the location, as this code sets it up; a
			// position near an intersection is not enough on its own to force a reroute.
			if( ! NeedApproxValues && ! m_isAligned && ! withinGraceTime )
				route_should_be_recalculated = true;
		}

		void CallAndRaise( NotificationDelegate handler )
		{
			if( handler == null )
				return;

			if( AutoRaiseEvents )
				handler( this, m_currentEvent );
			else
				eventRecords.Add( new DeferredNotification( handler, this, m_currentEvent ) );
		}

		SnapCandidate GetNavInfo()
		{
			SnapCandidate bestMatch = null;

			DistanceMeter distanceFromStart = new DistanceMeter();
			distanceFromStart.Add( m_position.location );

			IntersectionDescription cur = m_lastIntersection;
			int q = 0;
			for( ; q < RoadsBeforeClosest; q++ )
			{
				if( cur.last == null ) break;
				cur = cur.last;
			}

			// Walks forward from up to RoadsBeforeClosest roads behind the last matched
			// intersection, so a position that slipped back onto the previous road can still be
			// matched; i starts at -q so that at most MaxRoadsToAnalyse roads past the last match
			// are examined, plus the q behind it.
			for( int i = -q; i < MaxRoadsToAnalyse && cur != null && cur.outbound != null; i++, cur = cur.next )
			{
				LatLon[] pointPairSegment = cur.outbound.Points;
				if( pointPairSegment.Length > 1 )
				{
					int pointInR;
					double distToExit = MathUtil
						.DistToUnits(
							MathUtil.Distance( pointPairSegment, out pointInR, m_position.location ),
							DistanceUnit.METERS );

					LatLon from = pointPairSegment[pointInR];
					LatLon to = pointPairSegment[pointInR + 1];

					// Stays at 180 when the vehicle is slow or the segment has zero length, so a
					// stationary or jittering heading is scored as the worst match instead of a
					// random one.
					double angleFromHeading = MAX_ANGLE;
					double gpsHeading = m_position.heading;

					// Below 5 mph the GPS heading is not used, because heading reported at low
					// speed is not dependable.
					bool isGpsMoving = MathUtil.ConvertUnits( m_position.speed, m_position.units, SpeedUnit.MilesPerHour ) > 5;

					if( isGpsMoving )
					{
						if( from != to )
						{
							gpsHeading = MathUtil.GetHeading( from, to );
							angleFromHeading = Math.Abs( MathUtil.HeadingDiff( gpsHeading, m_position.heading ) );
						}
					}

					SnapCandidate newInfo = new SnapCandidate
					{
						intersection = cur,
						travelledDistance = distanceFromStart.Distance( DistanceUnit.METERS ),
						offsetDistance = distToExit,
						headingDifference = angleFromHeading,
						matchedHeading = gpsHeading,
						snappedPoint = MathUtil.QuickClosestPointOnLine( m_position.location, from, to ),
						segmentIndex = pointInR
					};
					// Lower score wins. Offset counts 0.9 per metre, distance along the route 0.1
					// per metre, and heading difference is clamped to 30..180, so any difference
					// under 30 degrees scores the same as 30.
					if( bestMatch == null || newInfo.Score < bestMatch.Score )
						bestMatch = newInfo;

					// Distance is accumulated only for roads after the first one ahead, so the
					// roads behind and the current road all start at zero travelled distance and
					// do not lose the match through this term.
					if( i > 0 )
						distanceFromStart.AddPoints( cur.outbound.Points );
				}
			}

			// No road had two or more points. The match advances one intersection and snaps to the
			// raw position, with the offset measured to that intersection.
			if( bestMatch == null )
			{
				if( m_lastIntersection.next != null )
					m_lastIntersection = m_lastIntersection.next;
				bestMatch = new SnapCandidate
				{
					intersection = m_lastIntersection,
					travelledDistance = 0,
					offsetDistance = m_position.location.DistanceTo( m_lastIntersection.loc, DistanceUnit.METERS ),
					headingDifference = 0,
					snappedPoint = m_position.location,
					segmentIndex = 0
				};
			}
			m_lastIntersection = bestMatch.intersection;

			return bestMatch;
		}

		/// <summary>
		/// Snaps a point to the road the Navigator is currently travelling on.
		/// </summary>
		/// <param name="point">The point to snap</param>
		/// <returns>The snapped point, or the given point when there is no current route</returns>
		public LatLon SnapPoint( LatLon point )
		{
			if( m_destination == null || m_lastIntersection == null )
				return point;
			LatLon[] lls = m_lastIntersection.outbound.points;
			// A one-point road snaps to that point, since there is no segment to project onto.
			if( lls.Length == 1 )
				return lls[0];
			int pointInR;
			MathUtil.Distance( lls, out pointInR, point );
			return MathUtil.QuickClosestPointOnLine( point, lls[pointInR], lls[pointInR + 1] );
		}

		bool NeedApproxValues
		{
			get
			{
				// With no address, values are treated as approximate, so off-course recalculation
				// stays suppressed.
				return m_geocode == null || m_geocode.Intersection.DistanceTo( m_location, DistanceUnit.METERS ) > DistanceToIntersectionThreshold;
			}
		}

		void UpdateCommonNotifications()
		{
			if( m_currentEvent == null )
				return;

			ArrayList callers = new ArrayList();
			// Each handler is called at most once per fix, even when it is registered through
			// several notifications.
			for( int i = 0; i < notifications.Count; i++ )
				if( !callers.Contains(
					    ( notifications[i] as Notification ).Handler ) &&
				    ( notifications[i] as Notification ).ShouldRaise( 
						m_currentEvent, m_position, m_location, m_eventAccumulator ) )
				{
					// Queued notifications keep their own sender and event, so RaiseEvents replays
					// them exactly as they would have been raised.
					if( AutoRaiseEvents )
						( notifications[i] as Notification ).Handler( notifications[i], m_currentEvent );
					else
						eventRecords.Add( new DeferredNotification( (
							notifications[i] as Notification ).Handler, notifications[i], m_currentEvent ) );
					callers.Add(( notifications[i] as Notification ).Handler );
				}
		}

		/// <summary>
		/// Gets or sets how road names are displayed in navigation events.
		/// </summary>
		public DisplayNameMode DisplayNameMode
		{
			get
			{
				return m_displayNameMode;
			}
			set
			{
				m_displayNameMode = value;
			}
		}

		/// <summary>
		/// Detaches from the GPS and releases the route calculator and the routing strategy.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		void Dispose( bool disposing )
		{
			if( m_IsDisposed )
				return;

			m_IsDisposed = true;
			// Finalization is suppressed here as well, so a direct Dispose(true) also skips the
			// finalizer.
			GC.SuppressFinalize( this );

			if( disposing )
			{
				if( m_gps != null )
				{
					m_gps.Update -= OnPositionUpdate;
					m_gps.GPSException -= gps_GpsException;
				}

				if( m_routeCalculator != null )
				{
					m_routeCalculator.Dispose();
					m_routeCalculator = null;
				}

				m_routingStrategy.Dispose();
			}
		}

		~Navigator()
		{
			Dispose( false );
		}

		class DeferredNotification
		{
			NotificationDelegate handler;
			object sender;
			NavigationEvent navigationEvent;

			public DeferredNotification( NotificationDelegate handler, object sender, NavigationEvent navigationEvent )
			{
				this.handler = handler;
				this.sender = sender;
				this.navigationEvent = navigationEvent;
			}

			public void RaiseDeferred()
			{
				handler( sender, navigationEvent );
			}
		}

		class SnapCandidate
		{
			public IntersectionDescription intersection;
			public double offsetDistance;
			public double travelledDistance;
			public double headingDifference;
			public LatLon snappedPoint;
			public double matchedHeading;
			public int segmentIndex;

			public double Score
			{
				get
				{
					// Example: 10 m offset, 100 m travelled and 10 degrees heading difference
					// gives 9 + 10 + 30 = 49.
					return
						offsetDistance * 0.9 +
							travelledDistance * 0.1 +
								MathUtil.Clamp( headingDifference, 30.0, 180.0 ) * 1.0;
				}
			}
		}
	}
}
