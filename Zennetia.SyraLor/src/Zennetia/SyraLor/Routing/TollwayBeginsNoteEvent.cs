/*
 * Pairs a tollway-begins note with the event that creates it. The event takes its location from
 * the outbound link's first point and its target street from the exit street name. CreateNote
 * wraps the event in a TollwayBeginsNote, stores it in m_Direction and returns it.
 */
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A driving note emitted where a tollway begins.
    /// </summary>
    [JSONSerializable]
    public class TollwayBeginsNote : Note
    {
        internal TollwayBeginsNote(TollwayBeginsNoteEvent ev)
            : base(ev)
        {
        }

        private TollwayBeginsNote()
        { }

        /// <summary>
        /// The note's direction id, a fixed key, sets it apart from other notes.
        /// </summary>
        protected internal override string XmlDirectionId { get { return "gb_tollway_begins"; } } 
    }

    [Unobfuscated][JSONSerializable]
    class TollwayBeginsNoteEvent : DrivingNoteEvent
    {
        public TollwayBeginsNoteEvent(IntersectionDescription where, Directions directions)
            : base(where, directions)
        {
            Loc = where.outbound.FirstPoint;
            TargetStreet = where.ExitStreetName;
        }

        protected TollwayBeginsNoteEvent() { }

        internal override NoteType GetNoteType()
        {
            return NoteType.TollwayBegins;
        }

        public override Note CreateNote()
        {
            this.m_Direction = new TollwayBeginsNote(this);
            return (Note)m_Direction;
        }

    }
}
