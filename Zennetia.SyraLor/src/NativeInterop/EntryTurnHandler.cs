using System;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
	/// <summary>
	/// Handles the departure intersection of a route.
	/// </summary>
	internal class EntryTurnHandler : TurnHandler
	{
		public EntryTurnHandler(TurnInstructionBuilder owner) :
			base(owner)
		{
		}

		public override TurnHandler Handle(IntersectionDescription intersection,
			ref DrivingEvent currentEvent, 
			Directions directions)
		{
			#region Departure
			// If we are not the departure int add a New event based on the intersectiontype
			if (intersection.Type != IntersectionType.int_Departure
			&&	intersection.Type != IntersectionType.int_EndPoint)
			{
				if (intersection.last.Type == IntersectionType.int_EndPoint)
				{
					// In that case the intersection is processed at once as an ordinary one.
					TurnHandler driveEvents2 = new IntersectionTurnHandler(Owner).Handle(intersection,
																	ref currentEvent,
																	directions);

					return driveEvents2;

				}
				else
					throw new Zennetia.SyraLor.Exceptions.InternalRoutingException("Must start at Departure");
			}
			#endregion // Departure

			else
			{
				// A real departure produces no event here; the ordinary handler takes the next
				// intersection.
				return new IntersectionTurnHandler(Owner);
			}
		}
	}
}
