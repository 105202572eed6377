using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// An event at a route stop: the route departs from it or arrives at it. The stop is the end
    /// point of the stop intersection the event is made at.
    /// </summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    abstract class ArriveOrDepartEvent : DrivingEvent
    {
        [Serialize, OptionalMember]
        private RouteStop m_routeStop;

        protected ArriveOrDepartEvent()
        {
        }

        internal ArriveOrDepartEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
            var stop = intr.Intersection as StopIntersection;
            if (stop != null)
                m_routeStop = stop.EndPoint;
        }

        /// <summary>The stop of the event; null when the intersection is not a stop.</summary>
        public RouteStop RouteStop
        {
            get { return m_routeStop; }
            internal set { m_routeStop = value; }
        }
    }

    /// <summary>The route arrives at a stop.</summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class ArriveEvent : ArriveOrDepartEvent
    {
        protected ArriveEvent()
        {
        }

        internal ArriveEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }
    }

    /// <summary>The route departs from a stop.</summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class DepartEvent : ArriveOrDepartEvent
    {
        protected DepartEvent()
        {
        }

        internal DepartEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }
    }

    /// <summary>
    /// A stretch of plain driving between two movements; consecutive stretches are merged into
    /// one event by moving its last link forward.
    /// </summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class DrivingDirectionEvent : DrivingEvent
    {
        protected DrivingDirectionEvent()
        {
        }

        internal DrivingDirectionEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }
    }

    /// <summary>
    /// A turn at an intersection. NumLefts and NumRights count the side roads passed on that side
    /// since the last movement, so the turn can be told as "the third left".
    /// </summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class TurnMovementEvent : MovementEvent
    {
        /// <summary>Turn numbers from this value on have no ordinal word.</summary>
        private const int MaxTurnNumber = 6;

        [Serialize] public int NumLefts;
        [Serialize] public int NumRights;
        [Serialize] public bool ConfidentAboutNumLefts;
        [Serialize] public bool ConfidentAboutNumRights;
        [Serialize] public string PrevLeft;
        [Serialize] public string PrevRight;
        [Serialize] public bool TurnLeft;
        [Serialize] public bool TurnRight;

        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        public IntersectionDescription InterDesc;

        protected TurnMovementEvent()
        {
        }

        internal TurnMovementEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }

        /// <summary>True for a U-turn: the intersection says so, or the heading turns round.</summary>
        public bool IsUTurn
        {
            get
            {
                IntersectionDescription desc = InterDesc ?? inter;
                if (desc == null)
                    return false;
                if (desc.Type == IntersectionType.int_UTurn)
                    return true;
                return Math.Abs(desc.MovementDegrees) > 170;
            }
        }

        /// <summary>
        /// The number of the turn on its side (1 for the first left ...), counted only when the
        /// side roads were counted with confidence; 0 otherwise.
        /// </summary>
        public int GetTurnNum()
        {
            if (TurnLeft && !TurnRight && ConfidentAboutNumLefts)
                return Math.Min(NumLefts + 1, MaxTurnNumber);
            if (TurnRight && !TurnLeft && ConfidentAboutNumRights)
                return Math.Min(NumRights + 1, MaxTurnNumber);
            return 0;
        }

        internal override MovementType GetMovementType()
        {
            MovementType type = MovementType.Turn | (MovementType)GetTurnNum();
            if (TurnLeft)
                type |= MovementType.Left;
            if (TurnRight)
                type |= MovementType.Right;
            if (IsUTurn)
                type |= MovementType.UTurn;
            return type;
        }

        public override Movement CreateMovement()
        {
            m_Direction = new Movement(this);
            return (Movement)m_Direction;
        }
    }

    /// <summary>The route passes a waypoint.</summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class WayPointEvent : DrivingNoteEvent
    {
        protected WayPointEvent()
        {
        }

        internal WayPointEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
            Loc = intr.loc;
            TargetStreet = intr.ExitStreetName;
        }

        internal override NoteType GetNoteType()
        {
            return NoteType.WayPointPassed;
        }

        public override Note CreateNote()
        {
            m_Direction = new WayPointNote(this);
            return (Note)m_Direction;
        }
    }

    /// <summary>The freeway the route is on ends.</summary>
    [Unobfuscated]
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    class FreewayEndsNoteEvent : DrivingNoteEvent
    {
        protected FreewayEndsNoteEvent()
        {
        }

        internal FreewayEndsNoteEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
            Loc = intr.loc;
            TargetStreet = intr.ExitStreetName;
        }

        internal override NoteType GetNoteType()
        {
            return NoteType.FreewayEnds;
        }

        public override Note CreateNote()
        {
            m_Direction = new FreewayEndsNote(this);
            return (Note)m_Direction;
        }
    }

    [JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    public class WayPointNote : Note
    {
        internal WayPointNote(WayPointEvent ev)
            : base(ev)
        {
        }

        private WayPointNote()
        {
        }

        protected internal override string XmlDirectionId
        {
            get { return "gb_passing_waypoint"; }
        }
    }

    [JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    public class FreewayEndsNote : Note
    {
        internal FreewayEndsNote(FreewayEndsNoteEvent ev)
            : base(ev)
        {
        }

        private FreewayEndsNote()
        {
        }

        protected internal override string XmlDirectionId
        {
            get { return "gb_freeway_ends_after"; }
        }
    }

    /// <summary>Boarding, changing or leaving a ferry.</summary>
    [JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    public class FerryMovement : Movement
    {
        [Serialize]
        private IntersectionType m_intersectionType;

        internal FerryMovement(FerryMovementEvent ev, IntersectionType type)
            : base(ev)
        {
            m_intersectionType = type;
        }

        private FerryMovement()
        {
        }

        protected internal override string XmlDirectionId
        {
            get
            {
                MovementType type = MovementType;
                if ((type & MovementType.EmbarkFerry) != 0)
                    return "gb_embark_ferry";
                if ((type & MovementType.DisembarkFerry) != 0)
                    return "gb_disembark_ferry";
                return "gb_change_ferry";
            }
        }
    }
}
