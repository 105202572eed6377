/*
 * Turns navigation events into spoken announcement items. CreatePlayItem asks the subclass for a
 * fresh Instruction three times: one parent and one per event. It fills the two children through
 * BuildInstruction and then lets the subclass render the parent as text. CreatePlayItemFromText
 * instead classifies a single event and uses that instruction's own string. BuildInstruction
 * decides the InstructionKind and whether a distance or qualifier is attached, and it returns null
 * for ferry events or for direction types it does not classify. Subclasses supply the prefix and
 * suffix text, the rendering and the Instruction objects.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Navigation.Announcements;
using Zennetia.SyraLor.Routing;
using System.Text.RegularExpressions;

namespace NativeInterop
{
	internal abstract class AnnouncerBase
	{
		internal abstract Zennetia.SyraLor.Navigation.LazyString GetPrefixText();

		internal abstract Zennetia.SyraLor.Navigation.LazyString GetSuffixText();

		protected abstract Zennetia.SyraLor.Navigation.LazyString BuildInstructionText(Zennetia.SyraLor.Navigation.Announcements.Instruction instruction);

		internal abstract Instruction CreateInstruction();

		protected AnnouncerBase()
		{

		}

		/// <summary>
		/// FirstChild or SecondChild can be null when BuildInstruction rejects an event, so
		/// BuildInstructionText receives a parent whose children may be missing.
		/// </summary>
		internal Zennetia.SyraLor.Navigation.Announcements.Announcer.PlayItem CreatePlayItem(Zennetia.SyraLor.Navigation.NavigationEvent firstEvent, bool announceFirstDistance, Zennetia.SyraLor.Navigation.NavigationEvent secondEvent, bool announceSecondDistance, int threshold, Zennetia.SyraLor.Navigation.UnitSystem units)
		{
			Instruction instruction = this.CreateInstruction();
			instruction.FirstChild = BuildInstruction(firstEvent, announceFirstDistance, 1, threshold, units, this.CreateInstruction());
			instruction.SecondChild = BuildInstruction(secondEvent, announceSecondDistance, 2, threshold, units, this.CreateInstruction());
			Zennetia.SyraLor.Navigation.LazyString text = this.BuildInstructionText(instruction);
			return new Zennetia.SyraLor.Navigation.Announcements.Announcer.PlayItem
			{
				Text = text
			};
		}

		internal static Instruction BuildInstruction(Zennetia.SyraLor.Navigation.NavigationEvent navigationEvent, bool announceDistance, int instructionNumber, int upcomingThreshold, UnitSystem units, Instruction instruction)
		{
			// Ferry boarding and leaving yield no instruction; the caller gets null and the
			// passed-in instruction is left untouched.
			if (navigationEvent.DirectionType == DirectionType.TakeFerry || navigationEvent.DirectionType == DirectionType.DisembarkFerry)
			{
				return null;
			}
			instruction.units = units;
			instruction.Event = navigationEvent;
			instruction.InstructionNumber = instructionNumber;
			int? distance = null;
			bool beyondThreshold = false;
			if (announceDistance)
			{
				// The cast truncates the metre value, so 149.9 m becomes 149; when
				// announceDistance is false, distance stays null and every later distance test
				// fails.
				distance = new int?((int)navigationEvent.GetDistance(Zennetia.SyraLor.DistanceUnit.METERS));
				// Beyond the threshold, the instruction announces the event as upcoming (Continue)
				// and, for destinations or events whose distance is spoken, nothing more.
				beyondThreshold = (distance.GetValueOrDefault() > upcomingThreshold && distance != null);
			}
			if (navigationEvent.DirectionType == DirectionType.Destination)
			{
				if (beyondThreshold)
				{
					instruction.type = InstructionKind.Continue;
				}
				else if (navigationEvent.TurnDirection != default(TurnDirection))
				{
					instruction.type = InstructionKind.DestinationSide;
				}
				else
				{
					instruction.type = InstructionKind.Destination;
				}
				// The destination distance is attached only above 100 m, even when the upcoming
				// kind was chosen.
				if (distance != null && distance.GetValueOrDefault() > 100 && distance != null)
				{
					instruction.dist = distance;
				}
				return instruction;
			}
			// Departures are decided before the general distance rules below and never receive a
			// qualifier.
			if (navigationEvent.Dir.Dir is DepartureMovementEvent)
			{
				// This test uses the unrounded metre distance and ignores announceDistance, e.g.
				// 45.2 m gives Turn, and dist is 45 only if the distance was requested, otherwise
				// null.
				if (navigationEvent.GetDistance(Zennetia.SyraLor.DistanceUnit.METERS) > 30.0)
				{
					instruction.type = navigationEvent.Dir.JustOffStreetAP ? InstructionKind.TurnAP : InstructionKind.Turn;
					instruction.dist = distance;
					return instruction;
				}
				InstructionKind type;
				// Close departures use the route stop description when one exists, otherwise a
				// generic departure kind.
				if (AnnouncerBase.HasDepartureDescription(navigationEvent))
				{
					type = navigationEvent.Dir.JustOffStreetAP ? InstructionKind.DepartDescriptionAP : InstructionKind.DepartDescription;
				}
				else
				{
					type = InstructionKind.Depart;
				}
				instruction.type = type;
				return instruction;
			}
			bool distanceSet = false;
			if (announceDistance && distance != null)
			{
				// A positive distance is attached when any of these holds: it is over 800 m; the
				// event is over 80 s away; it is over 200 m or over 20 s with no qualifier; or it
				// is at least 100 m, with no qualifier, Number above 1 and a turn, bear or sharp.
				// For example, 150 m and 10 s for a Turn with Number 2 attaches, while the same
				// with Number 1 does not.
				if (distance.GetValueOrDefault() > 0 && distance != null && (distance.GetValueOrDefault() > 800 && distance != null || navigationEvent.Time.TotalSeconds > 80.0 || ((distance.GetValueOrDefault() > 200 && distance != null || navigationEvent.Time.TotalSeconds > 20.0) && navigationEvent.DirectionQualifier == default(DirectionQualifier)) || (distance.GetValueOrDefault() >= 100 && distance != null && navigationEvent.DirectionQualifier == default(DirectionQualifier) && navigationEvent.Number > 1 && (navigationEvent.DirectionType == DirectionType.Turn || navigationEvent.DirectionType == DirectionType.Bear || navigationEvent.DirectionType == DirectionType.Sharp))))
				{
					instruction.dist = distance;
					distanceSet = true;
					if (beyondThreshold)
					{
						instruction.type = InstructionKind.Continue;
						return instruction;
					}
				}
			}
			// Only when no distance was attached and the event is over 100 m away are
			// traffic-light and end-of-street qualifiers carried over; other qualifiers are
			// dropped.
			if (!distanceSet && distance != null && distance.GetValueOrDefault() > 100 && distance != null)
			{
				switch (navigationEvent.DirectionQualifier)
				{
				case DirectionQualifier.TrafficLights:
					instruction.qualifier = new DirectionQualifier?(DirectionQualifier.TrafficLights);
					break;
				case DirectionQualifier.EndOfStreet:
					instruction.qualifier = new DirectionQualifier?(DirectionQualifier.EndOfStreet);
					break;
				}
			}
			switch (navigationEvent.DirectionType)
			{
			case DirectionType.Turn:
			case DirectionType.Bear:
			case DirectionType.Sharp:
				instruction.type = navigationEvent.Dir.JustOffStreetAP ? InstructionKind.TurnAP : InstructionKind.Turn;
				break;
			case DirectionType.GetInLane:
				instruction.type = InstructionKind.Lane;
				break;
			case DirectionType.RbExit:
				// A roundabout exit 100 m or closer, e.g. 80 m, becomes RoundaboutExit; a farther
				// or unknown distance becomes Roundabout.
				if (distance == null || distance.GetValueOrDefault() > 100)
				{
					instruction.type = InstructionKind.Roundabout;
				}
				else
				{
					instruction.type = InstructionKind.RoundaboutExit;
				}
				break;
			case DirectionType.FwEnter:
				instruction.type = InstructionKind.FreewayEnter;
				break;
			case DirectionType.FwExit:
			{
				string exitNumber;
				string exitLetter;
				// The parsed number and letter are only used to pick the kind here and are
				// discarded.
				if (AnnouncerBase.TryParseExitNumber(navigationEvent, out exitNumber, out exitLetter))
				{
					instruction.type = InstructionKind.ExitNumber;
				}
				else
				{
					instruction.type = InstructionKind.FreewayExit;
				}
				break;
			}
			case DirectionType.FwChange:
			{
				string exitNumber;
				string exitLetter;
				if (AnnouncerBase.TryParseExitNumber(navigationEvent, out exitNumber, out exitLetter))
				{
					instruction.type = InstructionKind.ExitNumber;
				}
				else
				{
					instruction.type = InstructionKind.FreewayChange;
				}
				break;
			}
			case DirectionType.UTurn:
				instruction.type = InstructionKind.UTurn;
				break;
			}
			// Direction types not listed in the switch leave type at its default, which makes the
			// whole event unannounced.
			if (instruction.type != default(InstructionKind))
			{
				return instruction;
			}
			return null;
		}

		private static bool HasDepartureDescription(Zennetia.SyraLor.Navigation.NavigationEvent navigationEvent)
		{
			// This treats IsDeparture as meaning that Dir is a DepartureMovement whose RouteStop
			// can be read.
			return navigationEvent.Dir.IsDeparture && !string.IsNullOrEmpty((navigationEvent.Dir as DepartureMovement).RouteStop.Description);
		}

		internal static bool IsDistanceAnnounceable(int distance, UnitSystem units)
		{
			if (units == UnitSystem.Metric)
			{
				// Metric distances are rounded to the nearest 10 by integer division: 4 gives
				// 9/10*10 = 0, which is not announceable, while 5 gives 10, which is.
				distance = (distance + 5) / 10 * 10;
			}
			// Non-metric distances are compared unrounded, so 9 fails and 10 passes.
			return distance >= 10;
		}

		private static bool TryParseExitNumber(Zennetia.SyraLor.Navigation.NavigationEvent navigationEvent, out string exitNumber, out string exitLetter)
		{
			// The pattern accepts digits with one optional trailing letter in either case, e.g.
			// "12B" gives num "12" and letter "B", "12" gives a null letter, and "A12" does not
			// match.
			Regex regex = new Regex("^(?<num>[0-9]+)(?<letter>[a-z])?$", RegexOptions.IgnoreCase);
			string text = string.Empty;
			// Exit numbers are read only from the two ramp movement types; any other movement
			// leaves the text as initialised.
			if (navigationEvent.Dir is FFRampMovement)
			{
				FFRampMovement ffRamp = navigationEvent.Dir as FFRampMovement;
				text = ffRamp.ExitNumber;
			}
			else if (navigationEvent.Dir is FSRampMovement)
			{
				FSRampMovement fsRamp = navigationEvent.Dir as FSRampMovement;
				text = fsRamp.ExitNumber;
			}
			Match match = regex.Match(text);
			if (match.Success)
			{
				exitNumber = match.Groups["num"].Value;
				if (match.Groups["letter"].Success)
				{
					exitLetter = match.Groups["letter"].Value;
				}
				else
				{
					exitLetter = null;
				}
			}
			else
			{
				exitNumber = null;
				exitLetter = null;
			}
			return match.Success;
		}

		private LazyString BuildInstructionString(NavigationEvent navigationEvent, bool announceDistance, int threshold, UnitSystem units)
		{
			// Single-event announcements use instruction number 0, apart from the 1 and 2 used for
			// the children of a paired item.
			Instruction instruction = AnnouncerBase.BuildInstruction(navigationEvent, announceDistance, 0, threshold, units, this.CreateInstruction());
			if (instruction == null)
			{
				// A rejected event still produces an item, with empty text.
				return LazyString.Empty;
			}
			return instruction.InstructionString;
		}

		/// <summary>
		/// This path bypasses BuildInstructionText and uses the instruction's own InstructionString
		/// directly.
		/// </summary>
		internal Zennetia.SyraLor.Navigation.Announcements.Announcer.PlayItem CreatePlayItemFromText(NavigationEvent navigationEvent, bool announceDistance, int threshold, UnitSystem units)
		{
			Zennetia.SyraLor.Navigation.LazyString text = this.BuildInstructionString(navigationEvent, announceDistance, threshold, units);
			return new Zennetia.SyraLor.Navigation.Announcements.Announcer.PlayItem
			{
				Text = text
			};
		}
	}
}
