using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Navigation
{
	/// <summary>
	/// Defines options for navigation.
	/// You can change these values but it is recomended that you
	/// send values to the SyraLor coders first so they can test it in the field.
	/// </summary>
	[Obsolete]
	public class NavigatorKnobs
	{
		public NavigatorKnobs() { }

		/// <summary>
		/// Gets or sets the number of (mi/km) that there are side roads between turns.  
		/// This number is used to determine when to raise the SidestreetWarning
		/// </summary>
		public double sideStreetWarning = 2.0;
	}

	/// <summary>
	/// Provides a container for various ways of being notified of changes while navigating.
	/// These can each then be attached to a IBackgroundNavigator and will then fire while performing navigation.
	/// </summary>
	public abstract class Notification
	{
		protected NotificationDelegate m_Handler;
		
        /// <summary>
        /// Checks whether to raise the notification. This is used when navigating in AutoFlow mode
        /// </summary>
		public abstract bool ShouldRaiseMapFollow(Position pos, LatLon loc);

        /// <summary>
        /// Checks whether to raise the notification.
        /// </summary>
        public abstract bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist);

		/// <summary>
		/// Gets the <see cref="NotificationDelegate"/> that gets fired when this notification is trigged.
		/// </summary>
		public NotificationDelegate Handler
		{
			get { return m_Handler; }
		}
	}

    /// <summary>
    /// Base class for any <see cref="Notification"/> which is based in time.
    /// </summary>
	public abstract class TimeNotification : Notification
	{
	}

    /// <summary>
    /// A notification that is raised at a specific time before a turn.
    /// </summary>
	public class BeforeTurnTimeNotification : TimeNotification
	{
		protected TimeSpan earliest;
		protected TimeSpan latest;
		protected NavigationEvent lastEvent;

        /// <summary>
        /// Instantiates a time based turn notification.
        /// </summary>
		public BeforeTurnTimeNotification(TimeSpan earliest, TimeSpan latest, NotificationDelegate handler)
		{
			// Earliest is the larger time-to-turn; the window is strict on both ends, so earliest
			// 30 s and latest 10 s fires only for times between them exclusive.
			if (earliest < latest)
				throw new UnexpectedArgumentException("earliest must be greater than latest");
			if (latest < TimeSpan.Zero)
				throw new UnexpectedArgumentException("earliest and latest must both be greater than zero");

			this.earliest = earliest;
			this.latest = latest;
			this.m_Handler = handler;
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) { return false; }

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			// Remembers the last event raised so each event fires at most once; an event that
			// leaves and re-enters the window does not fire again.
			if (desc == lastEvent) return false;
			if (desc.Time < earliest && desc.Time > latest)
			{
				lastEvent = desc;
				return true;
			}
			return false;
		}
	}

    /// <summary>
    /// Base class for any <see cref="Notification"/> which is based on distance.
    /// </summary>
	public abstract class DistanceNotification : Notification
	{
	}

    /// <summary>
    /// A notification that is raised at a specific distance before a turn.
    /// </summary>
	public class BeforeTurnDistanceNotification : DistanceNotification
	{
		protected double earliest;
		protected double latest;
		protected DistanceUnit units;
		protected NavigationEvent lastEvent;

        /// <summary>
        /// nstantiates a distance based turn notification.
        /// </summary>
        public BeforeTurnDistanceNotification(double earliest, double latest, DistanceUnit units, NotificationDelegate handler)
		{
			// Same ordering as the time version: earliest is the larger remaining distance, in the
			// given units.
			if (earliest < latest)
				throw new UnexpectedArgumentException("earliest must be greater than latest");
			if (latest < 0)
				throw new UnexpectedArgumentException("earliest and latest must both be greate than zero");

			this.earliest = earliest;
			this.latest = latest;
			this.units = units;
			m_Handler = handler;
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) { return false; }

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			if (desc == lastEvent) return false;
			// Both bounds are exclusive, so with earliest equal to latest this can never fire.
			if (desc.GetDistance(units) < earliest && desc.GetDistance(units) > latest)
			{
				lastEvent = desc;
				return true;
			}
			return false;
		}
	}

    /// <summary>
    /// A notification that is raised after reaching a turn by a specified distance.
    /// </summary>
	public class AfterTurnDistanceNotification : DistanceNotification
	{
		protected double distance;
		protected DistanceUnit units;
		protected NavigationEvent lastEvent;

        /// <summary>
        /// Instantiates a notification that is raised after the turn ics reached by a provided distance.
        /// </summary>
		public AfterTurnDistanceNotification(double distance, DistanceUnit units, NotificationDelegate handler)
		{
			if (distance < 0)
				throw new UnexpectedArgumentException("distance must be greater than or equal to zero");

			this.distance = distance;
			this.units = units;
			m_Handler = handler;
		}

        /// <summary>
        /// Instantiates a notification that is raised after the turn is reached.
        /// </summary>
		public AfterTurnDistanceNotification(NotificationDelegate handler)
			: this(0, DistanceUnit.RADIANS, handler)
		{
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) { return false; }

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			if (lastEvent == desc) return false;
			// interDist is the distance travelled since the turn; with the parameterless
			// constructor distance is zero, so it fires on the first call for each new event.
			if (interDist.Distance(units) >= distance)
			{
				lastEvent = desc;
				return true;
			}
			return false;
		}
	}

    /// <summary>
    /// A notification that is raised at a given distance interval
    /// </summary>
	public class DistanceIntervalNotification : DistanceNotification
	{
		protected double distance;
		protected DistanceUnit units;
		/// <summary>
		/// Starts at an invalid position so the first fix only records a location and never fires.
		/// </summary>
		protected LatLon lastloc = new LatLon(-180, -180);

        /// <summary>
        /// Instantiates a distance interval notification
        /// </summary>
		public DistanceIntervalNotification(double distance, DistanceUnit units, NotificationDelegate handler)
		{
			if (distance < 0)
				throw new UnexpectedArgumentException("distance must be greater than or equal to zero");

			this.distance = distance;
			this.units = units;
			m_Handler = handler;
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
		{
			if (!lastloc.IsValid)
			{
				lastloc = loc;
				return false;
			}
			// The reference point moves only when the interval is reached, so each raise marks a
			// step of at least distance from the previous one.
			if (lastloc.DistanceTo(loc, units) >= distance)
			{
				lastloc = loc;
				return true;
			}
			return false;
		}

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			return ShouldRaiseMapFollow(pos, loc);
		}
	}

    /// <summary>
    /// A notification that is raised after a roundabout.
    /// </summary>
	public class RoundaboutExitNotification : Notification
	{
		private RoundAboutMovementEvent rae;
		private double exitDistRad;

        /// <summary>
        /// Instantiates a notification that is raised after a roundabout.
        /// </summary>
		public RoundaboutExitNotification(NotificationDelegate handler)
		{
			m_Handler = handler;
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) { return false; }

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			// On first seeing a roundabout, walk its intersections from just after the entry up to
			// the exit, accumulating distance; exitDistRad ends up as the distance to the last
			// single-branch intersection whose link can be taken.
			if (rae == null && desc.Dir.Dir is RoundAboutMovementEvent)
			{
				rae = (RoundAboutMovementEvent)desc.Dir.Dir;
				exitDistRad = 0;
                var meter = new DistanceMeter();

                for (var i = rae.Entry.next; i != rae.inter; i = i.next)
                {
                    foreach (var ll in i.inbound.points)
                        meter.Add(ll);

                    if (i.OtherLinks.Count == 1)
                    {
                        var link = i.OtherLinks[0];

                        if (i.LinkCanBeTraversedFromHere(link))
                            exitDistRad = meter.Distance(DistanceUnit.RADIANS);
                    }
                }
			}
			else if (rae != null && rae != desc.Dir.Dir)
			{
				if (desc.GetDistance(DistanceUnit.RADIANS) > exitDistRad)
				{
					rae = null;
					return true;
				}
			}

			return false;
		}
	}

    /// <summary>
    /// A notification that is raised on departure.
    /// </summary>
	public class DepartureNotification : Notification
	{
        /// <summary>
        /// Instantiates a notification that is raised on departure.
        /// </summary>
		public DepartureNotification(NotificationDelegate handler)
		{
			m_Handler = handler;
		}

		public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) { return false; }

		public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
		{
			// Fires on every call while the current event is a departure; there is no once-only
			// guard.
			return desc != null && desc.Dir != null && desc.Dir.Dir is DepartureMovementEvent;
		}
	}
}
