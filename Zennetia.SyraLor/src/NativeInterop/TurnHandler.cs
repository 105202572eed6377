using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// Provides methods to build DrivingEvents from IntersectionDescriptions.
	/// </summary>
	internal abstract class TurnHandler
	{
		#region Member Variables
		protected TurnInstructionBuilder Owner;
		#endregion

		/// <summary>
		/// Processes one intersection, may replace currentEvent with a newly linked event, and
		/// returns the handler for the next intersection.
		/// </summary>
		public abstract TurnHandler Handle(IntersectionDescription intersection,
			ref DrivingEvent currentEvent,
			Directions directions);

		#region Construction / Destruction

		/// <summary>
		/// Create a new handler
		/// </summary>
		/// <param name="owner">The builder that owns this handler</param>
		public TurnHandler(TurnInstructionBuilder owner)
		{
			this.Owner = owner;
		}

		#endregion

		#region Methods
		/// <summary>
		/// Extends the current driving direction event with the outbound link, or starts a new one.
		/// </summary>
		/// <param name="currentEvent"></param>
		/// <param name="intersection"></param>
		/// <param name="directions"></param>
		public void UpdateDrivingEvent(ref DrivingEvent currentEvent, 
						IntersectionDescription intersection,
											  Directions directions)
		{
			// A driving event that is already open only has its end moved forward, so consecutive
			// plain stretches merge into a single instruction.
			if (currentEvent is DrivingDirectionEvent)
            {
				currentEvent.LastLink = intersection.outbound;
            }
            else
            {
                // A new event starts with zero distance and spans only the outbound link; it is
                // linked after any current event so the chain stays in route order.
                DrivingDirectionEvent drivingEvent = new DrivingDirectionEvent(intersection, directions);
                drivingEvent.distance = 0.0f;
                drivingEvent.FirstLink = intersection.outbound;
                drivingEvent.LastLink = intersection.outbound;
                if (currentEvent != null) // link the new event in
                {
                    currentEvent.next = drivingEvent;
                }

                currentEvent = drivingEvent;
            }
            // Only a missing or whitespace-only target street is filled in, so the first name
            // recorded for an event is kept.
            if (currentEvent.TargetStreet == null || currentEvent.TargetStreet.Trim().Length == 0)
            {
                currentEvent.TargetStreet = intersection.ExitStreetName;
            }
		}

		/// <summary>
		/// Returns a new default handler.
		/// </summary>
		/// <param name="intersection"></param>
		/// <param name="owner"></param>
		/// <returns></returns>
		protected TurnHandler CreateDefaultHandler(IntersectionDescription intersection, TurnInstructionBuilder owner)
		{
			return new DefaultTurnHandler(owner);
		}

		/// <summary>
		/// Tests if street links exist and belong to the across street
		/// </summary>
		/// <param name="intersection">
		/// IntersectionDescription.</param>
		/// <param name="movementType">
		/// MovementType</param>
		/// <returns></returns>
		protected bool IsUnambiguousTurn(IntersectionDescription intersection,
			MovementType movementType)
		{
			// Waypoint links are always treated as unambiguous, before any street-link checks run.
			if (intersection.inbound is WayPointLink || intersection.outbound is WayPointLink)
				return true;

			if (!intersection.LeftOrRightStreetLinkIsSafeToCount(movementType))
				return false;

			RouteFlag inboundFlags = intersection.inbound.Flags;
			RouteFlag outboundFlags = intersection.outbound.Flags;

			// Intersection-internal or maneuver links make the turn ambiguous whatever the street
			// layout.
			if (inboundFlags.INTERINTER || outboundFlags.INTERINTER || inboundFlags.MANEUVER || outboundFlags.MANEUVER)
				return false;

			//If we have 2 continuous streets and a set or right or left street links
			if (inboundFlags.MULTIDIGIT && outboundFlags.MULTIDIGIT)
			{
				List<Pair<LatLon, LatLon>> crossStreetLinks = intersection.GetLeftOrRightStreetLinks(movementType);

				// With two multi-digitized streets, exactly one candidate cross link is required;
				// none or several makes the turn ambiguous.
				if (crossStreetLinks.Count != 1)
					return false;

				// The cross link's far end is whichever endpoint is not this intersection's
				// location.
				LatLon otherPoint = crossStreetLinks[0].first == intersection.loc ?
								crossStreetLinks[0].second : crossStreetLinks[0].first;

				Intersection.Link crossLink = intersection.Intersection.LinkTo(otherPoint);

				// The turn is ambiguous when the cross street ends at the far intersection.
				return !IsLastLinkOfStreet(intersection, crossLink);
			}
			return true;
		}

		/// <summary>
		/// Determine's if the given i-s link is the last link of its street.
		/// </summary>
		/// <param name="intersection">
		/// IntersectionDescription.</param>
		/// <param name="crossLink">
		/// Intersection.Link</param>
		/// <returns></returns>
		private bool IsLastLinkOfStreet(IntersectionDescription intersection,
			Intersection.Link crossLink)
		{
			bool found = false;
			// A missing link is counted as the last link of its street.
			if (crossLink == null)
			{
				return true;
			}
			// Iterate through all links in the other intersection, and check to see
			// if all of the links have the same name.
			foreach (Intersection.Link link in crossLink.Other.Links)
			{
				// The link leading back to this intersection is skipped so only onward links are
				// judged.
				if (link.End == intersection.loc)
				{
					continue;
				}

				Street street = GBMarshalHelper.QueryStreet(link.Street);
				// The result is true only if every onward link is multi-digitized and carries the
				// inbound street's name; one mismatch ends the loop with false, and no onward
				// links also gives false.
				if (link.Flags.MULTIDIGIT && street.IsNamed(intersection.inbound.Name))
				{
					found = true;
				}
				else
				{
					found = false;
					break;
				}

			}
			return found;
		}
		#endregion
	}
}
