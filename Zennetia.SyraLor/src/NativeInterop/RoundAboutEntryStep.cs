using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// Follows the route through a roundabout from its entry: counts the exits passed inside it
    /// and, at the exit taken, adds one roundabout movement (exit number and the side the route
    /// leaves to, from the heading change between entering and leaving).
    /// </summary>
    internal class RoundAboutEntryStep : TurnHandler
    {
        private readonly IntersectionDescription entry;
        private int exitsPassed;

        public RoundAboutEntryStep(TurnInstructionBuilder owner, IntersectionDescription entry)
            : base(owner)
        {
            this.entry = entry;
        }

        public override TurnHandler Handle(IntersectionDescription intersection, ref DrivingEvent currentEvent, Directions directions)
        {
            switch (intersection.Type)
            {
                case IntersectionType.int_RoundAboutEntry:
                    // the route drives on along the roundabout from here
                    UpdateDrivingEvent(ref currentEvent, intersection, directions);
                    return this;

                case IntersectionType.int_RoundAboutInside:
                    // another road leaves the roundabout here: one exit passed
                    if (intersection.HasLeft || intersection.HasRight)
                        exitsPassed++;
                    return this;

                case IntersectionType.int_RoundAboutExit:
                    {
                        var roundabout = new RoundAboutMovementEvent(entry, intersection, directions)
                        {
                            ExitNumber = exitsPassed + 1,
                            FirstLink = entry.inbound,
                            LastLink = intersection.outbound,
                            heading = intersection.ExitHeading,
                            TurnDirection = GetTurnDirection(entry.EntryHeading, intersection.ExitHeading)
                        };
                        if (!string.IsNullOrEmpty(intersection.ExitStreetName))
                            roundabout.TargetStreet = intersection.ExitStreetName;
                        if (currentEvent != null)
                            currentEvent.next = roundabout;
                        currentEvent = roundabout;
                        return new IntersectionTurnHandler(Owner);
                    }

                default:
                    // the roundabout ended without an exit (a stop inside it): back to the
                    // ordinary handling
                    return new IntersectionTurnHandler(Owner).Handle(intersection, ref currentEvent, directions);
            }
        }

        /// <summary>Side the route leaves the roundabout to, relative to where it entered.</summary>
        private static RoundAboutTurnDirection GetTurnDirection(double entryHeading, double exitHeading)
        {
            double change = MathUtil.HeadingDiff(entryHeading, exitHeading);
            if (Math.Abs(change) > 150)
                return RoundAboutTurnDirection.UTurn;
            if (change < -45)
                return RoundAboutTurnDirection.Left;
            if (change > 45)
                return RoundAboutTurnDirection.Right;
            return RoundAboutTurnDirection.None;
        }
    }
}
