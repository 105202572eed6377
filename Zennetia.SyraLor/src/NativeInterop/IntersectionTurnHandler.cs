using System;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// Deals with Smooth Transitions 
	/// EndPoint intersections and normal intersections
	/// </summary>
	internal class IntersectionTurnHandler : TurnHandler
	{
		public IntersectionTurnHandler(TurnInstructionBuilder owner) : 
			base(owner)
		{
		}

		public override TurnHandler Handle(IntersectionDescription intersection,
			ref DrivingEvent currentEvent, 
			Directions directions)
		{
            // A departure event is started unless the previous description is a waypoint.
            if (!intersection.last.IsWaypoint)
            {
                DepartureMovementEvent departure = new DepartureMovementEvent(intersection, directions);
                if (currentEvent != null) // link the new event in
                {
                    currentEvent.next = departure;
				}

                currentEvent = departure;
            }

			UpdateDrivingEvent(ref currentEvent,
							 intersection,
							 directions);

			// Intersection Shoving
			// Stored shove type, this is only initialised if there is a shove type.
			IntersectionType shoveType = IntersectionType.int_None;

			// Boolean which identifies that there was a shove type
			bool shoveIntoCurrentIntersection = false;
			TurnHandler driveEvents;
			
			// The finally block undoes the shove even when a handler throws, so the description is
			// not left altered.
			try
			{
				// if shove type does not equal 0
				if (intersection.SecondType != 0)
				{
					// set shove type and shove boolean
					shoveType = intersection.ShoveType();
					shoveIntoCurrentIntersection = true;
				}

				// Get the current intersection type
				IntersectionType intersectionType = intersection.Type;

				// Switch statement to deal with intersections
				switch (intersectionType)
				{
					
					#region RampEntry
					// Ramp Entry Intersection
					case IntersectionType.int_RampEntry:
					{
							// Ramps and ferries only create the handler for the next intersection;
							// no event is built here.
							driveEvents = new RoadMovementState(Owner,intersection);
						break;
					}
					#endregion

					case IntersectionType.int_RoundAboutEntry:
					{
								TurnHandler roundabout = new RoundAboutEntryStep(Owner,intersection);
								driveEvents = roundabout.Handle(intersection,
														ref currentEvent,
														directions);
								break;
							}
					#region IntersectionEntry
					// Inside Intersection, Exit or Entry
					case IntersectionType.int_IntersectionEntry:
					case IntersectionType.int_IntersectionExit:
					// All three intersection kinds are normalized to an entry, with both turn
					// flags cleared while the builder runs, then restored.
					case IntersectionType.int_InsideIntersection:
					{
							// Sets type to be int_IntersectionEntry
							intersection.Type = IntersectionType.int_IntersectionEntry;
							
							// Remember the current turn directions
							bool turnLeft = intersection.TurnLeft;
							bool turnRight = intersection.TurnRight;
							// Sets the first intersection description to be neither Right or left.
							intersection.TurnLeft = intersection.TurnRight = false;

							driveEvents = new IntersectionEventBuilder(Owner,intersection, 0, 0, true, true, string.Empty, string.Empty);

							// Get next drive event
							TurnHandler nextDriveEvent = driveEvents.Handle(intersection,
														ref currentEvent,
														directions);

							// Set two directions to be what they where before setting them
							// to not be turn left and turn right to calculate the next event
							// This will last be the left or right for the next event
							intersection.TurnLeft = turnLeft;
							intersection.TurnRight = turnRight;

							driveEvents = nextDriveEvent;
						break;
					}
					#endregion

					#region Default
					// Used for Normal Intersection negotiation, where no special action is required.
					default:
					{
					// Check if ferry
						if(intersection.outbound != null)
						{
							RouteFlag rf = intersection.outbound.Flags;
							// Only ferry type 'B' gets the ferry handler; all other links use the
							// default builder.
							if(rf != null && rf.FERRY_TYPE == 'B')
							{
								// Head for ferry!
								driveEvents = new FerryMovementState(Owner,intersection);
								break;
							}
						}
						driveEvents = new DefaultTurnHandler(Owner);
						break;
					}
					#endregion
				}
			}
			finally
			{
                if (shoveIntoCurrentIntersection)
                {
                    intersection.UnshoveType(shoveType);
                }
			}

			return driveEvents;
		}
	}
}
