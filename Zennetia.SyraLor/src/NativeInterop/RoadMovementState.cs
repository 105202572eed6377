/*
 * Builds driving events for travel along a ramp, as one state of the turn-handler machine: Handle
 * receives each intersection along with the tail of the event chain by reference and returns the
 * next handler. The state remembers where the ramp was entered and collects split and turn events
 * seen along the way. When the ramp exit arrives, it picks FFRampMovementEvent,
 * SFRampMovementEvent or FSRampMovementEvent from the freeway flags of the entry and exit streets,
 * links that event and then appends the collected events. Other intersections mostly extend the
 * current event, and reaching the next stop hands control to EntryTurnHandler.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop {
    class RoadMovementState : TurnHandler {
        /// <summary>
        /// Intersection where the ramp was entered. Its inbound link becomes FirstLink of the ramp
        /// event, and its ExitStreetName supplies the exit number.
        /// </summary>
        IntersectionDescription rampEntry;
        /// <summary>
        /// Split and turn events gathered along the ramp, which are linked after the ramp event
        /// once the exit is reached.
        /// </summary>
        List<DrivingEvent> pendingEvents = new List<DrivingEvent>();
        public RoadMovementState(TurnInstructionBuilder owner, IntersectionDescription entry) : base(owner) {
            rampEntry = entry;
        }
        public override TurnHandler Handle(IntersectionDescription intersection, ref DrivingEvent current, Directions directions) {
            // Same arrival rule as the ferry state: a waypoint only gets a note, while any other
            // next stop closes the leg with an arrival event for the preceding intersection
            // followed by an ArriveEvent.
            if (intersection.Type == IntersectionType.int_EndPoint && intersection.last != null && directions.CheckIsNextStop(intersection.Intersection) && intersection.last.Type != IntersectionType.int_EndPoint) {
                if (intersection.IsWaypoint) {
                    intersection.AddNote(new WayPointEvent(intersection, directions));
                    return this;
                } else {
                    ArrivalMovementEvent arrival = new ArrivalMovementEvent(intersection.last, directions);
                    arrival.interDesc = intersection.last;
                    if (current!=null) { current.next = arrival; }; current = arrival;
                    current.next = new ArriveEvent(intersection, directions);
                    current  = current.next;
                    return new EntryTurnHandler(Owner); 
                }
            }
            switch (intersection.Type) {
                case IntersectionType.int_RampExit:
                    {
                            TurnHandler nextHandler;
                            RampMovementEvent rampEvent = null;
                            // With freeways at both ends, a ramp event is emitted only when the
                            // exit leads to a street other than the one the current event already
                            // targets. Otherwise the exit is absorbed into the current event and
                            // rampEvent stays null.
                            if (rampEntry.EnterStreetFreeway && intersection.ExitStreetFreeway) {
                                if (current.TargetStreet != intersection.ExitStreetName) {
                                    FFRampMovementEvent ffRamp = new FFRampMovementEvent(rampEntry, directions);
                                    rampEvent = ffRamp;
                                    // The exit number is the entry's exit street name with a
                                    // leading Ramp removed and then trimmed, so Ramp 12B gives
                                    // 12B. A name of exactly Ramp leaves ExitNumber unset.
                                    if (rampEntry.ExitStreetName != "Ramp") {
                                        string exitName = rampEntry.ExitStreetName;
                                        if (exitName.StartsWith("Ramp")) {
                                            exitName = exitName.Substring("Ramp".Length);
                                        }
                                        ffRamp.ExitNumber = exitName.Trim();
                                    }
                                    ffRamp.TargetStreet = intersection.ExitStreetName;
                                    ffRamp.LastLink = intersection.outbound;
                                    ffRamp.FirstLink = rampEntry.inbound;
                                    ffRamp.heading = intersection.ExitHeading;
                                    // The current event is updated with this intersection before
                                    // the ramp event is linked, so the ramp event becomes the new
                                    // tail.
                                    UpdateDrivingEvent(ref current, intersection, directions);
                                    if (current!=null) { current.next = ffRamp; }; current = ffRamp;
                                } else {
                                    UpdateDrivingEvent(ref current, intersection, directions);
                                }
                                nextHandler = new DefaultTurnHandler(Owner);
                            } else if (intersection.ExitStreetFreeway) {
                                SFRampMovementEvent sfRamp = new SFRampMovementEvent(rampEntry, directions);
                                rampEvent = sfRamp;
                                sfRamp.LastLink = intersection.outbound;
                                sfRamp.FirstLink = rampEntry.inbound;
                                sfRamp.TargetStreet = intersection.ExitStreetName;
                                sfRamp.heading = intersection.ExitHeading;
                                UpdateDrivingEvent(ref current, intersection, directions);
                                if (current!=null) { current.next = sfRamp; }; current = sfRamp;
                                nextHandler = new DefaultTurnHandler(Owner);
                            } else {
                                FSRampMovementEvent fsRamp = new FSRampMovementEvent(rampEntry, directions);
                                rampEvent = fsRamp;
                                if (rampEntry.ExitStreetName != "Ramp") {
                                    string exitName = rampEntry.ExitStreetName;
                                    if (exitName.StartsWith("Ramp")) {
                                        exitName = exitName.Substring("Ramp".Length);
                                    }
                                    fsRamp.ExitNumber = exitName.Trim();
                                }
                                fsRamp.TargetStreet = intersection.ExitStreetName;
                                fsRamp.interDesc = intersection;
                                fsRamp.LastLink = intersection.outbound;
                                fsRamp.FirstLink = rampEntry.inbound;
                                fsRamp.heading = intersection.ExitHeading;
                                UpdateDrivingEvent(ref current, intersection, directions);
                                if (current!=null) { current.next = fsRamp; }; current = fsRamp;
                                nextHandler = new DefaultTurnHandler(Owner); 
                            }                       
                            // Pending split and turn events follow the ramp event in the order
                            // they were collected.
                            foreach (DrivingEvent pending in pendingEvents) { current.next = pending; current = pending;}
                            // A SecondType of 0, or one equal to Type, means there is no second
                            // intersection type to hand on to the next handler.
                            if (intersection.SecondType == 0 || intersection.SecondType == intersection.Type) {
                                FSRampMovementEvent fsRampEvent = rampEvent as FSRampMovementEvent;
                                if (fsRampEvent != null) {
                                    double headingDiff = MathUtil.HeadingDiff(fsRampEvent.interDesc.EntryHeading, fsRampEvent.interDesc.ExitHeading);
                                    // A turn event is linked after everything else when
                                    // HeadingDiff between this intersection's entry and exit
                                    // headings exceeds 35 in magnitude and the intersection turns
                                    // left or right. For example, a difference of -90 qualifies
                                    // while 20 does not.
                                    if (Math.Abs(headingDiff) > 35) {
                                        if (intersection.TurnLeft || intersection.TurnRight) {
                                            TurnMovementEvent turn = new TurnMovementEvent(fsRampEvent.interDesc, directions);
                                            if (current!=null) { current.next = turn; }; current = turn;
                                            turn.heading = intersection.ExitHeading;
                                            pendingEvents.Add(turn);
                                            // The turn counts are set to zero and marked confident
                                            // rather than counted.
                                            turn.NumLefts = 0;
                                            turn.NumRights = 0;
                                            turn.ConfidentAboutNumLefts = true;
                                            turn.ConfidentAboutNumRights = true;
                                            turn.InterDesc = intersection;
                                            // FirstLink is current.inter's inbound link when the
                                            // previous intersection changes name, and otherwise
                                            // the inbound link of the intersection before
                                            // current.inter.
                                            if (intersection.last.ChangesName) {
                                                turn.FirstLink = current.inter.inbound;
                                            } else {
                                                turn.FirstLink = current.inter.last.inbound;
                                            }
                                            turn.LastLink = current.inter.outbound;
                                            if (turn.IsUTurn) {
                                                // A U-turn is registered with the owner when the
                                                // strategy disallows it here, given whether the
                                                // link's end is a dead end, or when any internal
                                                // U-turn penalty is set. An illegal result marks the
                                                // intersection illegal, and the OR never clears an
                                                // earlier mark.
                                                if (!Owner.Strategy.AllowUTurn(turn.FirstLink.m_To.Inter.IsDeadend()) || Owner.Strategy.InternalUTurnPenaltyCentiseconds != 0) {
                                                    bool illegal = Owner.AddUTurn(turn);
                                                    intersection.IsIllegal |= illegal;
                                                }
                                            }
                                        }
                                    }
                                }
                                return nextHandler;
                            } else {
                                // Otherwise the chosen next handler also processes this
                                // intersection, and the value returned by ShoveType is passed back
                                // to UnshoveType once that handler returns.
                                IntersectionType shovedType = intersection.ShoveType();
                                nextHandler = nextHandler.Handle(intersection, ref current, directions);
                                intersection.UnshoveType(shovedType);
                                return nextHandler;
                            }
                    }
                case IntersectionType.TJunction:
                    goto case IntersectionType.int_YSplit;
                case IntersectionType.int_YSplit:
                    if (intersection.OtherLinks.Count > 0) {
                        StreetLink sideLink = (StreetLink)intersection.OtherLinks[0];
                        // The first other link counts only if its DIR_TRAVEL flag is 'B' or equals
                        // the character picked here: 'F' when the link's first point is this
                        // intersection's location, and 'T' otherwise.
                        char direction = 'T';
                        if (sideLink.FirstPoint.Equals(intersection.loc)) {
                            direction = 'F';
                        }
                        if (sideLink.Flags.DIR_TRAVEL == 'B' || sideLink.Flags.DIR_TRAVEL == direction) {
                            double splitDiff = MathUtil.HeadingDiff(intersection.EntryHeading, intersection.OtherHeadings[0]);
                            // A split is recorded when the side branch's heading is within 70 of
                            // the entry heading or the movement exceeds 4 degrees, so a difference
                            // of 40 qualifies. The split is held in pendingEvents rather than
                            // linked now.
                            if (Math.Abs(splitDiff) < 70 || Math.Abs(intersection.MovementDegrees) > 4) {
                                SplitMovementEvent split = new SplitMovementEvent(intersection, directions);
                                split.interDesc = intersection;
                                split.heading = intersection.ExitHeading;
                                pendingEvents.Add(split);

                            }
                        }
                    }
                    UpdateDrivingEvent(ref current, intersection, directions);
                    return this;      
                // Joins, four-ways, complex nodes, bypasses, U-turn nodes and inside-intersection
                // nodes on the ramp all just extend the current event.
                case IntersectionType.int_YJoin:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.FourWay:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.int_Complex:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.int_SkipBypass:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.int_UTurn:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.int_InsideIntersection:
                    goto case IntersectionType.int_Continue;
                case IntersectionType.int_Continue:
                    UpdateDrivingEvent(ref current, intersection, directions);
                    return this;      
                default:
                    // Any other type ends the ramp state through CreateDefaultHandler without
                    // adding to the chain in this method.
                    return CreateDefaultHandler(intersection, Owner);                
            }
        }
    }
}
