/*
 * Holds the state behind a departure instruction and builds the DepartureMovement from it. Each
 * time the intersection description is set, through the constructor or InterDesc, the heading,
 * target street and first and last links are recomputed from its outbound links. prev is also kept
 * in a field that the getter prefers.
 */
#region Namespace Imports

using System;

using NativeInterop;

using Zennetia.SyraLor.Internal;




#endregion

namespace Zennetia.SyraLor.Routing
{
	[Unobfuscated]
	[IncludeAllMembers(AllMembers = true)]
	[Serializable]
	[JSONSerializable]
	internal class DepartureMovementEvent : MovementEvent
	{
		private DrivingEvent _strongRefPrev;
		
		// json compat
		protected DepartureMovementEvent() {}
		public DepartureMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
			UpdateSelfForNewInterDesc();
		}
		public override DrivingEvent prev { get{ return _strongRefPrev ?? base.prev; } 
			set
			{
				base.prev = value;
				_strongRefPrev = value;
			}
		}

		public IntersectionDescription InterDesc
		{
			get{ return inter; }
			set
			{
				inter = value;
				UpdateSelfForNewInterDesc();
			}
		}
		
		private void UpdateSelfForNewInterDesc()
		{
			// Zero-length links are skipped so that the heading comes from a link with real
			// geometry.
			var nextLink = inter.outbound;
			while(nextLink != null && nextLink.HasZeroLength) nextLink = nextLink.Next;

			bool turnsToShortLink =
				(nextLink != null && ((nextLink.ToAppearance is OverlayIntersectionAppearance)
				|| (nextLink.Next != null && nextLink.Next.OffStreet)));

			bool nextLinkOffStreet = nextLink != null ? nextLink.OffStreet : false;

			// An off-street first link is stepped over unless it turns onto a short link and is
			// not a stop-adjacent overlay. For example, a connector followed by an ordinary street
			// link yields that street's heading and name.
			if (nextLink != null && nextLinkOffStreet)
			{
				bool isAtStart = nextLink.ToAppearance is OverlayIntersectionAppearance
					&& TurnSelector.IsStopAdjacentAppearance(nextLink.ToAppearance);
				if(!turnsToShortLink || isAtStart)
				{
					nextLink = nextLink.Next;
					nextLinkOffStreet = nextLink != null && nextLink.OffStreet;
				}
			}

			if(nextLink != null && (!nextLinkOffStreet || turnsToShortLink))
			{
				heading     = nextLink.StartHeading;
				TargetStreet  = nextLink.DetailedStreetName.ConcatenatedName;
			}
			else
			{
				// -1 marks that there is no usable heading. DepartureMovement treats any heading
				// above -1 as a reason to add extra detail.
				heading = -1;
				TargetStreet = inter.ExitStreetNameDetails != null ? inter.ExitStreetNameDetails.ConcatenatedName : null;
			}
            
            FirstLink = inter.inbound;
            LastLink = inter.outbound;
		}

		/// <summary>
		/// The direction this movement begins from the inbound link
		/// </summary>
		internal override MovementType GetMovementType()
		{
			return MovementType.Depart |
				(inter.TurnLeft ? MovementType.Left : MovementType.Right);
		}
		
		public override Movement CreateMovement()
		{
			return (Movement)(m_Direction = new DepartureMovement(this));
		}
    }
}
