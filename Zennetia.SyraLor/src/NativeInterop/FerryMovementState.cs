/*
 * Builds driving events while the route is on a ferry leg, as one state of a turn-handler state
 * machine. Each call to Handle receives the next intersection and, through current, the tail of a
 * singly linked event chain. It appends events by setting next and advancing current, then returns
 * the handler for the following intersection. Embarking and changing ferry keep a ferry state,
 * disembarking hands control to DefaultTurnHandler, and reaching the next stop hands control to
 * EntryTurnHandler.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop {
    class FerryMovementState : TurnHandler {
        /// <summary>
        /// The entry intersection is accepted but not stored, and this state keeps no fields of its
        /// own.
        /// </summary>
        public FerryMovementState(TurnInstructionBuilder owner, IntersectionDescription entry) : base(owner) {
        }
        public override TurnHandler Handle(IntersectionDescription intersection, ref DrivingEvent current, Directions directions) {
            // Arrival applies only at an end point that is the next stop and that follows an
            // intersection which is not itself an end point.
            if (intersection.Type == IntersectionType.int_EndPoint && directions.CheckIsNextStop(intersection.Intersection) && intersection.last != null && intersection.last.Type != IntersectionType.int_EndPoint) {
                // A waypoint only gets a note on the intersection, so the chain is left unchanged
                // and the ferry state continues.
                if (intersection.IsWaypoint) {
                    intersection.AddNote(new WayPointEvent(intersection, directions));
                    return this;
                } else {
                    // The arrival event describes the preceding intersection, and an ArriveEvent
                    // for the end point is linked after it, leaving current on the ArriveEvent.
                    ArrivalMovementEvent arrival = new ArrivalMovementEvent(intersection.last, directions);
                    arrival.interDesc = intersection.last;
                    if (current!=null) { current.next = arrival; }; current = arrival;
                    current.next = new ArriveEvent(intersection, directions);
                    current  = current.next;
                    return new EntryTurnHandler(Owner); 
                }
            }
            switch (intersection.Type) {
                case IntersectionType.int_EmbarkFerry:
                    {FerryMovementEvent embark = new FerryMovementEvent(intersection, directions);
                        current.next = embark; current = embark;
                        UpdateDrivingEvent(ref current, intersection, directions);
                        return this;}
                case IntersectionType.int_DisembarkFerry:
                    {FerryMovementEvent disembark = new FerryMovementEvent(intersection, directions);
                        current.next = disembark; current = disembark;
                        UpdateDrivingEvent(ref current, intersection, directions);
                        return new DefaultTurnHandler(Owner);}
                case IntersectionType.int_ChangeFerry:
                    {FerryMovementEvent change = new FerryMovementEvent(intersection, directions);
                        current.next = change; current = change;
                        UpdateDrivingEvent(ref current, intersection, directions);
                        // A change of ferry starts a fresh ferry state instead of returning this
                        // one.
                        return new FerryMovementState(Owner, intersection);}
                case IntersectionType.int_Continue:
                    UpdateDrivingEvent(ref current, intersection, directions);
                    return this;      
                case IntersectionType.FourWay:
                    // A virtual junction met on the ferry is folded into the current event, while
                    // a real one ends the ferry state.
                    if (intersection.IntersectionAppearance is VirtualIntersectionAppearance) {
                        UpdateDrivingEvent(ref current, intersection, directions);
                        return this;      
                    } else {
                        return CreateDefaultHandler(intersection, Owner);
                    }
                case IntersectionType.int_Complex:
                    if (intersection.IntersectionAppearance is VirtualIntersectionAppearance) {
                        UpdateDrivingEvent(ref current, intersection, directions);
                        return this;      
                    } else {
                        return CreateDefaultHandler(intersection, Owner);
                    }
                case IntersectionType.int_IntersectionEntry:
                    {
                        // The new builder handles this same intersection at once, so both its
                        // events and the successor it chooses come from this call.
                        TurnHandler entryHandler = new IntersectionEventBuilder(Owner, intersection, 0, 0, true, true, null, null);
                        return entryHandler.Handle(intersection, ref current, directions);
                    }
                default:
                    return CreateDefaultHandler(intersection, Owner);                
            }
        }
        
    }
    
}
