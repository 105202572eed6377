/*
 * Mirrors the tollway-begins pair for the point where a tollway ends. The event's location and
 * target street come from the intersection's outbound link and exit street. CreateNote builds a
 * TollwayEndsNote around the event, keeps it in m_Direction and returns it.
 */
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A driving note emitted where a tollway ends.
    /// </summary>
    [JSONSerializable]
    public class TollwayEndsNote : Note
    {
        internal TollwayEndsNote(TollwayEndsNoteEvent ev)
            : base(ev)
        {
        }

        private TollwayEndsNote()
        { }

        /// <summary>
        /// This fixed key is the only thing that separates this note from the begins note.
        /// </summary>
        protected internal override string XmlDirectionId { get { return "gb_tollway_ends_after"; } } 
    }

    [Unobfuscated][JSONSerializable]
    class TollwayEndsNoteEvent : DrivingNoteEvent
    {
        public TollwayEndsNoteEvent(IntersectionDescription where, Directions directions)
            : base(where, directions)
        {
            Loc = where.outbound.FirstPoint;
            TargetStreet = where.ExitStreetName;
        }

        protected TollwayEndsNoteEvent() { }

        internal override NoteType GetNoteType()
        {
            return NoteType.TollwayEnds;
        }

        public override Note CreateNote()
        {
            this.m_Direction = new TollwayEndsNote(this);
            return (Note)m_Direction;
        }

    }
}
