/*
 * Turns a road-split intersection into a direction step and supplies a note for crossing into a
 * new state. A SplitMovementEvent receives its IntersectionDescription through interDesc, which
 * also sets the target street and the first and last links. interDesc must be set before
 * GetMovementType or CreateMovement, because both read it. CreateMovement builds a SplitMovement,
 * keeps it in m_Direction and returns it.
 */
using NativeInterop;
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
	[IncludeAllMembers(AllMembers = true)]
	[JSONSerializable]
	public class SplitMovement : Movement
	{
		[Serialize]
		private IntersectionType m_IntersectionType;
		internal SplitMovement(SplitMovementEvent ev, IntersectionDescription idesc) : base(ev)
		{
			m_IntersectionType = idesc.Type;
			// The difference is folded into the range -180 to 180. Entry 350 and exit 10 give
			// -340, which becomes +20, a right bear; entry 10 and exit 350 give 340, which becomes
			// -20, a left bear.
			double headingChange = idesc.ExitHeading - idesc.EntryHeading;
			if (headingChange < -180d)
			{
				headingChange += 360d;
			}
			if (headingChange > 180d)
			{
				headingChange -= 360d;
			}
			if (idesc.TurnLeft)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Left;
				return;
			}
			if (idesc.TurnRight)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Right;
				return;
			}
			// A description with only a left branch reads as Right, and one with only a right
			// branch reads as Left. The heading change decides only when no flag settles it, and a
			// change of exactly 0 gives None.
			if (idesc.HasLeft && !idesc.HasRight)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Right;
				return;
			}
			if (idesc.HasRight && !idesc.HasLeft)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Left;
				return;
			}
			if (headingChange < 0d)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Left;
				return;
			}
			if (headingChange > 0d)
			{
				Direction = Zennetia.SyraLor.Navigation.TurnDirection.Right;
				return;
			}
			Direction = Zennetia.SyraLor.Navigation.TurnDirection.None;
		}
		private SplitMovement()
		{
		}
		[Serialize]
		public Zennetia.SyraLor.Navigation.TurnDirection Direction
		{
			get;
			private set;
		}
		protected internal override string XmlDirectionId
		{
			get
			{
				if (m_IntersectionType == IntersectionType.int_SkipBypass)
				{
					return "gb_keep_off_overbridge";
				}
				return "gb_road_splits_into_two";
			}
		}
	}
	[IncludeAllMembers(AllMembers = true)]
	[Unobfuscated]
	[JSONSerializable]
	internal class SplitMovementEvent : MovementEvent
	{
		private IntersectionDescription idesc;
		public SplitMovementEvent(IntersectionDescription intr, Directions directions) : base(intr, directions)
		{
		}
		protected SplitMovementEvent()
		{
		}
		public IntersectionDescription interDesc
		{
			set
			{
				idesc = value;
				TargetStreet = idesc.GetTargetStreetName();
				FirstLink = value.inbound;
				LastLink = value.outbound;
			}
		}
		internal override MovementType GetMovementType()
		{
			// This chain must stay in step with the SplitMovement constructor so that the flags
			// and Direction agree. Split is always set, SkipBypass is added for bypass
			// intersections, and at most one of Left and Right follows.
			MovementType type = MovementType.Split;
			if (idesc.Type == IntersectionType.int_SkipBypass)
			{
				type |= MovementType.SkipBypass;
			}
			double headingChange = idesc.ExitHeading - idesc.EntryHeading;
			if (headingChange < -180d)
			{
				headingChange += 360d;
			}
			if (headingChange > 180d)
			{
				headingChange -= 360d;
			}
			if (idesc.TurnLeft)
			{
				type |= MovementType.Left;
			}
			else if (idesc.TurnRight)
			{
				type |= MovementType.Right;
			}
			else if (idesc.HasLeft && !idesc.HasRight)
			{
				type |= MovementType.Right;
			}
			else if (idesc.HasRight && !idesc.HasLeft)
			{
				type |= MovementType.Left;
			}
			else if (headingChange < 0d)
			{
				type |= MovementType.Left;
			}
			else if (headingChange > 0d)
			{
				type |= MovementType.Right;
			}
			return type;
		}
		public override Movement CreateMovement()
		{
			m_Direction = new SplitMovement(this, idesc);
			return (Movement)m_Direction;
		}
	}
	[JSONSerializable]
	[IncludeAllMembers(AllMembers = true)]
	public class StateChangesNote : Note
	{
		internal StateChangesNote(StateChangesNoteEvent ev, string state, Country country) : base(ev)
		{
			NextState = state;
			Country = country;
		}
		private StateChangesNote()
		{
		}
		[Serialize]
		public string NextState
		{
			get;
			private set;
		}
		[Serialize]
		public Country Country
		{
			get;
			private set;
		}
		protected internal override string XmlDirectionId
		{
			get
			{
				return "gb_now_entering";
			}
		}
	}
}
