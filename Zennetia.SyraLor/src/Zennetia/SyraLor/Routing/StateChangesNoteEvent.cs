/*
 * Records where the route enters a new state, keeping the raw state string and the country as
 * serialized fields. CreateNote later turns them into a StateChangesNote.
 */
namespace Zennetia.SyraLor.Routing
{
	using System;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Routing;

	[Unobfuscated]
	[JSONSerializable]
	class StateChangesNoteEvent : DrivingNoteEvent
	{
		[Serialize]string state;
		[Serialize]Country country;

		public StateChangesNoteEvent(LatLon loc, string newstate, IntersectionDescription intr, Country country, Directions directions) : base(intr, directions)
		{
			Loc = loc;
			this.state = newstate;
			this.country = country;
		}

		protected StateChangesNoteEvent(){}

		internal override NoteType GetNoteType() { return NoteType.StateChange;}

		public override Note CreateNote()
		{
			// The note receives the lengthened state name; a
			// null state throws here.
			var longState = GeoCoderInt.LengthenState(state.ToLower(), country);
			// The event keeps the note it creates in m_Direction and returns that same object.
			m_Direction = new StateChangesNote(this, longState, country);
			return (Note)m_Direction;
		}
	}
}
