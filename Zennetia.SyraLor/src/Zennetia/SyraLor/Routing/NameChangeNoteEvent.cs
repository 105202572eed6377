/*
 * Records a name change at an intersection: the new street name, the position and heading where it
 * starts. It then creates the matching NameChangeNote, also kept in m_Direction.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [Internal.JSONSerializable]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    internal class NameChangeNoteEvent : DrivingNoteEvent
    {
        protected NameChangeNoteEvent()
        {
        }

        public NameChangeNoteEvent(IntersectionDescription where, Directions directions)
            : base(where, directions)
        {
            // The new name is the full concatenated exit name, the location is the outbound link's
            // first point, and the heading is the exit heading.
            TargetStreet = where.ExitStreetNameDetails.ConcatenatedName;
            Loc = where.outbound.FirstPoint;
            heading = where.ExitHeading;
        }

        internal override NoteType GetNoteType()
        {
            return NoteType.NameChange;
        }

        public override Note CreateNote()
        {
            m_Direction = new NameChangeNote(this);
            return (Note)m_Direction;
        }
    }
}
