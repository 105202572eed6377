// Exceptions of routing, directions, navigation and traffic.
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    public class TrafficException : Exception
    {
        public TrafficException()
            : base("A traffic source or traffic data could not be used.")
        {
        }

        public TrafficException(string message)
            : base(message)
        {
        }

        public TrafficException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected TrafficException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InternalRoutingException : Exception
    {
        public InternalRoutingException()
            : base("An internal routing error occurred.")
        {
        }

        public InternalRoutingException(string message)
            : base(message)
        {
        }

        public InternalRoutingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InternalRoutingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NavigoServiceFailedException : Exception
    {
        public NavigoServiceFailedException()
            : base("The route service failed.")
        {
        }

        public NavigoServiceFailedException(string message)
            : base(message)
        {
        }

        public NavigoServiceFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NavigoServiceFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DirectionsFactoryPointsException : Exception
    {
        public DirectionsFactoryPointsException()
            : base("The points given to the directions factory are not valid.")
        {
        }

        public DirectionsFactoryPointsException(string message)
            : base(message)
        {
        }

        public DirectionsFactoryPointsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DirectionsFactoryPointsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DirectionsFactoryMovementsException : Exception
    {
        public DirectionsFactoryMovementsException()
            : base("The movements given to the directions factory are not valid.")
        {
        }

        public DirectionsFactoryMovementsException(string message)
            : base(message)
        {
        }

        public DirectionsFactoryMovementsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DirectionsFactoryMovementsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DirectionsFactoryDataException : Exception
    {
        public DirectionsFactoryDataException()
            : base("The data for the directions is not loaded.")
        {
        }

        public DirectionsFactoryDataException(string message)
            : base(message)
        {
        }

        public DirectionsFactoryDataException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DirectionsFactoryDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NotEnoughStopsException : Exception
    {
        public NotEnoughStopsException()
            : base("Must have two or more different stops to route.")
        {
        }

        public NotEnoughStopsException(string message)
            : base(message)
        {
        }

        public NotEnoughStopsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NotEnoughStopsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class CouldNotAddStopException : Exception
    {
        public CouldNotAddStopException()
            : base("The stop could not be added.")
        {
        }

        public CouldNotAddStopException(string message)
            : base(message)
        {
        }

        public CouldNotAddStopException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected CouldNotAddStopException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StopNotFoundException : Exception
    {
        public StopNotFoundException()
            : base("Stop not found.")
        {
        }

        public StopNotFoundException(string message)
            : base(message)
        {
        }

        public StopNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected StopNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NavigationManagerNotSuspendedException : Exception
    {
        public NavigationManagerNotSuspendedException()
            : base("The navigation manager is not suspended.")
        {
        }

        public NavigationManagerNotSuspendedException(string message)
            : base(message)
        {
        }

        public NavigationManagerNotSuspendedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NavigationManagerNotSuspendedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class BreakStartEndException : Exception
    {
        public BreakStartEndException()
            : base("A break cannot be the start or the end of a route.")
        {
        }

        protected BreakStartEndException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WaypointStartEndException : Exception
    {
        public WaypointStartEndException()
            : base("A waypoint cannot be the start or the end of a route.")
        {
        }

        protected WaypointStartEndException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WaypointException : Exception
    {
        public WaypointException()
            : base("A waypoint cannot be placed here.")
        {
        }

        protected WaypointException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DirectionsCalculationAbortedException : Exception
    {
        public DirectionsCalculationAbortedException()
            : base("The calculation of the directions was aborted.")
        {
        }

        protected DirectionsCalculationAbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidSpeedCategoryException : Exception
    {
        public InvalidSpeedCategoryException()
            : base("The speed category is not valid.")
        {
        }

        protected InvalidSpeedCategoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidProcessingRatioException : Exception
    {
        public InvalidProcessingRatioException()
            : base("The processing ratio is not valid.")
        {
        }

        protected InvalidProcessingRatioException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidFunctionalClassException : Exception
    {
        public InvalidFunctionalClassException()
            : base("The functional class is not valid.")
        {
        }

        protected InvalidFunctionalClassException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NoRemoteDataException : Exception
    {
        public NoRemoteDataException()
            : base("The route needs a GeoStream repository; the current repository is not remote.")
        {
        }

        protected NoRemoteDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LinkEditException : Exception
    {
        public LinkEditException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected LinkEditException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RouteStopTooFarAwayException : Exception
    {
        /// <summary>Index of the stop on its route; -1 when not known.</summary>
        public int StopIndex { get; private set; }

        /// <summary>Location of the stop.</summary>
        public LatLon Location { get; private set; }

        public RouteStopTooFarAwayException(LatLon location)
            : base(string.Format("The stop at {0} is too far away from a road", location))
        {
            Location = location;
            StopIndex = -1;
        }

        public RouteStopTooFarAwayException(RouteStop stop)
            : this(stop.Location)
        {
        }

        public RouteStopTooFarAwayException(string[] messages)
            : base(string.Join(Environment.NewLine, messages))
        {
            StopIndex = -1;
        }

        public RouteStopTooFarAwayException(RouteStop stop, int stopIndex)
            : base(string.Format("Stop {0} at {1} is too far away from a road", stopIndex, stop.Location))
        {
            Location = stop.Location;
            StopIndex = stopIndex;
        }

        protected RouteStopTooFarAwayException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DuplicateRouteStopException : Exception
    {
        public int StopIndex { get; private set; }

        public DuplicateRouteStopException(RouteStop stop)
            : base(string.Format("The stop at {0} is already on the route", stop.Location))
        {
            StopIndex = -1;
        }

        public DuplicateRouteStopException(RouteStop stop, int stopIndex)
            : base(string.Format("Stop {0} at {1} is already on the route", stopIndex, stop.Location))
        {
            StopIndex = stopIndex;
        }

        protected DuplicateRouteStopException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidRouteStopWindowException : Exception
    {
        public InvalidRouteStopWindowException(RouteStop stop, DateTime windowEnd, DateTime windowStart)
            : base(string.Format("The time window of the stop at {0} ends ({1}) before it starts ({2})", stop.Location, windowEnd, windowStart))
        {
        }

        protected InvalidRouteStopWindowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NoStreetDataException : Exception
    {
        public NoStreetDataException(string message, RouteStop stop)
            : base(message + " (" + stop.Location + ")")
        {
        }

        protected NoStreetDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TemporarilyUnableToComplyException : Exception
    {
        public TemporarilyUnableToComplyException(string message)
            : base(message)
        {
        }

        protected TemporarilyUnableToComplyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>The router ran out of memory, or went over its memory limit.</summary>
    [Serializable]
    public class RoutingOutOfMemoryException : Exception
    {
        public RoutingOutOfMemoryException(string message)
            : base(message)
        {
        }

        protected RoutingOutOfMemoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace Zennetia.SyraLor
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>The routing journal file is older than the router can replay.</summary>
    [Serializable]
    public class JournalTooOldException : Exception
    {
        public JournalTooOldException(string message)
            : base(message)
        {
        }

        protected JournalTooOldException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The routing journal file was written by another version of the router.</summary>
    [Serializable]
    public class JournalVersionUnsupported : Exception
    {
        public JournalVersionUnsupported(string message)
            : base(message)
        {
        }

        protected JournalVersionUnsupported(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The routing journal file was recorded on other road data.</summary>
    [Serializable]
    public class JournalDataSetHashNotEqual : Exception
    {
        public JournalDataSetHashNotEqual(string message)
            : base(message)
        {
        }

        protected JournalDataSetHashNotEqual(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
