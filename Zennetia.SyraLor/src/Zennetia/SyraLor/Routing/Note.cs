using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A direction that only informs the driver (a street changes name, a tollway begins ...);
    /// it is made from a note event of the directions.
    /// </summary>
    [IncludeAllMembers(AllMembers = true)]
    [Unobfuscated]
    [JSONSerializable]
    public abstract class Note : Direction
    {
        [Serialize]
        internal DrivingNoteEvent m_event;

        internal Note(DrivingNoteEvent ev)
        {
            m_event = ev;
        }

        /// <summary>Only for deserialization.</summary>
        protected Note()
        {
        }

        internal override DrivingEvent Dir
        {
            get { return m_event; }
        }

        /// <summary>Kind of the note.</summary>
        public NoteType NoteType
        {
            get { return m_event.GetNoteType(); }
        }

        /// <summary>Distance of the note from its direction, in the directions' units.</summary>
        public string NoteDistance
        {
            get { return m_event.GetNoteDistanceString(); }
        }
    }
}
