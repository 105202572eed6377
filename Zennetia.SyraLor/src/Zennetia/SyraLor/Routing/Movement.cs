using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A direction that tells the driver to move: turn, depart, arrive, take a ramp and so on.
    /// It is made from a movement event of the directions and reads its values from it.
    /// </summary>
    [IncludeAllMembers(AllMembers = true)]
    [Unobfuscated]
    [Serializable]
    [JSONSerializable]
    public class Movement : Direction
    {
        [Serialize]
        internal MovementEvent m_event;

        [Serialize, OptionalMember]
        private List<MovementTag> m_tags;

        internal Movement(MovementEvent ev)
        {
            m_event = ev;
        }

        /// <summary>Only for deserialization.</summary>
        protected Movement()
        {
        }

        internal override DrivingEvent Dir
        {
            get { return m_event; }
        }

        protected internal override string XmlDirectionId
        {
            get { return "gb_turn_instruction"; }
        }

        /// <summary>Kind of the movement (turn, ramp, roundabout ..., with its side).</summary>
        public MovementType MovementType
        {
            get { return m_event.GetMovementType(); }
        }

        /// <summary>
        /// The stop at the end of the movement for an arrival, at its start for a departure;
        /// null for other movements.
        /// </summary>
        public RouteStop RouteStop
        {
            get
            {
                var arrive = m_event.next as ArriveOrDepartEvent;
                if (arrive != null)
                    return arrive.RouteStop;
                var depart = m_event.prev as ArriveOrDepartEvent;
                return depart == null ? null : depart.RouteStop;
            }
        }

        /// <summary>Turn angle in degrees, negative to the left.</summary>
        public double MovementDegrees
        {
            get { return m_event.inter == null ? 0 : m_event.inter.MovementDegrees; }
        }

        /// <summary>Primary name of the street the movement leads onto.</summary>
        public string PrimaryExitStreetName
        {
            get { return m_event.inter == null ? string.Empty : m_event.inter.PrimaryExitStreetName; }
        }

        /// <summary>All names of the street the movement leads onto, joined.</summary>
        public string FullPrimaryTargetStreet
        {
            get
            {
                StreetNameDetails details = m_event.LastLinkStreetNameDetails;
                return details == null ? m_event.TargetStreet : details.ConcatenatedName;
            }
        }

        /// <summary>True when the movement happens where the street ends.</summary>
        public bool EndOfStreet
        {
            get { return m_event.inter != null && m_event.inter.EndOfStreet; }
        }

        /// <summary>True when the movement starts on an access path just off the street.</summary>
        internal bool JustOffStreetAP
        {
            get { return m_event.FirstLink != null && m_event.FirstLink.JustOffStreetAP; }
        }

        /// <summary>Country the movement leads into.</summary>
        public Country Country
        {
            get
            {
                DirectionLink link = m_event.LastLink ?? m_event.FirstLink;
                return link == null ? Country.Unknown : link.Country;
            }
        }

        /// <summary>The name of the street the movement is told to lead onto.</summary>
        internal virtual string ChooseTargetStreet()
        {
            return Street;
        }

        /// <summary>Tags attached to the movement, in the order they were added.</summary>
        public MovementTag[] Tags
        {
            get { return m_tags == null ? new MovementTag[0] : m_tags.ToArray(); }
        }

        internal void AddTag(MovementTag tag)
        {
            if (m_tags == null)
                m_tags = new List<MovementTag>();
            m_tags.Add(tag);
        }

        /// <summary>Node of the intersection where the movement starts.</summary>
        internal MovementNode FirstNode
        {
            get { return MovementNode.For(m_event.inter); }
        }

        /// <summary>
        /// Node of the intersection where the movement ends: the end of its last link, or the
        /// last intersection of the directions.
        /// </summary>
        internal MovementNode LastNode
        {
            get
            {
                IntersectionDescription current = m_event.inter;
                while (current != null && current.outbound != m_event.LastLink && current.next != null)
                    current = current.next;
                if (current != null && current.outbound == m_event.LastLink && current.next != null)
                    current = current.next;
                return MovementNode.For(current);
            }
        }
    }

    /// <summary>
    /// An intersection of the directions as a node the navigation arrow is drawn through: its
    /// location and the points of the link leaving it.
    /// </summary>
    internal class MovementNode
    {
        internal readonly IntersectionDescription inter;

        private MovementNode(IntersectionDescription description)
        {
            inter = description;
        }

        /// <summary>The node of a description; made once and kept on the description.</summary>
        internal static MovementNode For(IntersectionDescription description)
        {
            if (description == null)
                return null;
            return description.Node ?? (description.Node = new MovementNode(description));
        }

        internal IntersectionDescription IntersectionDescription
        {
            get { return inter; }
        }

        public LatLon Location
        {
            get { return inter.loc; }
        }

        /// <summary>Points of the outbound link, starting at the node's location.</summary>
        public LatLon[] OutboundPoints
        {
            get
            {
                if (inter.outbound == null || inter.outbound.points == null || inter.outbound.points.Length == 0)
                    return new LatLon[] { inter.loc };
                return inter.outbound.points;
            }
        }

        public MovementNode Next
        {
            get { return For(inter.next); }
        }

        public MovementNode Prev
        {
            get { return For(inter.last); }
        }
    }
}
