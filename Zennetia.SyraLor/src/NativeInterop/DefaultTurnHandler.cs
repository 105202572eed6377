/*
 * Builds turn-by-turn driving events from a route's sequence of intersection descriptions, acting
 * as one state in a chain of turn handlers. Each Handle call looks at one intersection and appends
 * any new event to the linked list reached through the ref drivingEvent: it sets the current
 * event's next to the new event, then moves drivingEvent forward to it. It then returns the
 * handler for the following intersection. Between emitted turns it counts the left and right side
 * streets passed, keeping the latest names and intersections so the next turn or arrival event can
 * refer back to them. Returning a fresh DefaultTurnHandler resets that state, and some
 * intersection types are handed straight to a specialised handler along with the same
 * intersection.
 */
namespace NativeInterop
{
    using Zennetia.SyraLor.Routing;
    
    
    internal class DefaultTurnHandler : NativeInterop.TurnHandler
    {
        
        /// <summary>
        /// Number of passed intersections with a left opportunity since this handler's run began;
        /// copied into TurnMovementEvent.NumLefts.
        /// </summary>
        private int numLefts;
        
        private int numRights;
        
        /// <summary>
        /// LeftStreetName of the most recent counted left, passed on as the turn event's PrevLeft.
        /// </summary>
        private string prevLeftName;
        
        private string prevRightName;
        
        /// <summary>
        /// Only the arrival branch reads this, as ArrivalMovementEvent.PrevLeft; turn events get
        /// the name instead.
        /// </summary>
        private Zennetia.SyraLor.Routing.IntersectionDescription prevLeftIntersection;
        
        private Zennetia.SyraLor.Routing.IntersectionDescription prevRightIntersection;
        
        /// <summary>
        /// Starts true and can only become false: one ambiguous counted left, per
        /// IsUnambiguousTurn, clears it until a new handler starts.
        /// </summary>
        private bool confidentAboutNumLefts = true;
        
        private bool confidentAboutNumRights = true;
        
        public DefaultTurnHandler(NativeInterop.TurnInstructionBuilder owner) : 
                base(owner)
        {
            // Starts a fresh run with no side streets counted; names and intersections stay null.
            numLefts = numRights = 0;
        }
        
        /// <summary>
        /// Continues a run with carried-over counts and names, as the ramp-entry branch does; the
        /// previous intersections are not taken, so they stay null.
        /// </summary>
        public DefaultTurnHandler(NativeInterop.TurnInstructionBuilder owner, int lefts, int rights, bool confidentLefts, bool confidentRights, string leftName, string rightName) : 
                base(owner)
        {
            numLefts = lefts;
            numRights = rights;
            confidentAboutNumLefts = confidentLefts;
            confidentAboutNumRights = confidentRights;
            prevLeftName = leftName;
            prevRightName = rightName;
        }
        
        public override NativeInterop.TurnHandler Handle(Zennetia.SyraLor.Routing.IntersectionDescription intersection, ref Zennetia.SyraLor.Routing.DrivingEvent drivingEvent, Zennetia.SyraLor.Routing.Directions directions)
        {
            // Endpoint that has a previous description and is the next stop; endpoints without a
            // previous description fall through to the later endpoint branch.
            if ((((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_EndPoint) 
                        && (intersection.last != null)) 
                        && directions.CheckIsNextStop(intersection.Intersection)))
            {
                // A waypoint only gets a note on the intersection; the handler and its counts
                // carry on unchanged.
                if (intersection.IsWaypoint)
                {
                    intersection.AddNote(new Zennetia.SyraLor.Routing.WayPointEvent(intersection, directions));
                    return this;
                }
                Zennetia.SyraLor.Routing.IntersectionDescription arrivalDesc = intersection.last;
                // The arrival is described from this intersection unless the inbound link id is 1,
                // in which case the previous description is used.
                if ((intersection.inbound.LinkId != 1UL))
                {
                    arrivalDesc = intersection;
                }
                Zennetia.SyraLor.Routing.ArrivalMovementEvent arrival = new Zennetia.SyraLor.Routing.ArrivalMovementEvent(arrivalDesc, directions);
                arrival.PrevLeft = this.prevLeftIntersection;
                arrival.PrevRight = this.prevRightIntersection;
                arrival.interDesc = arrivalDesc;
                // A null drivingEvent means the chain is still empty, so the arrival becomes its
                // first event.
                if ((drivingEvent != null))
                {
                    drivingEvent.next = arrival;
                }
                // Two events are appended, the arrival movement and then an ArriveEvent, and
                // drivingEvent is left pointing at the ArriveEvent.
                drivingEvent = arrival;
                drivingEvent.next = new Zennetia.SyraLor.Routing.ArriveEvent(intersection, directions);
                drivingEvent = drivingEvent.next;
                return new NativeInterop.EntryTurnHandler(this.Owner);
            }
            if (((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.TJunction) 
                        || ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.FourWay) 
                        || (intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_Complex))))
            {
                // Only an actual left or right turn, or an outbound link just off a street,
                // produces a turn event here; otherwise the intersection is counted as passed.
                if (((intersection.TurnLeft 
                            || (intersection.TurnRight 
                            || intersection.outbound.JustOffStreetAP))))
                {
                    // Called before the turn is appended, so it updates the previous event rather
                    // than the new turn.
                    this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                    Zennetia.SyraLor.Routing.TurnMovementEvent turn = new Zennetia.SyraLor.Routing.TurnMovementEvent(intersection, directions) {
                            NumLefts = this.numLefts,
                            NumRights = this.numRights,
                            ConfidentAboutNumLefts = this.confidentAboutNumLefts,
                            ConfidentAboutNumRights = this.confidentAboutNumRights,
                            PrevLeft = this.prevLeftName,
                            PrevRight = this.prevRightName,
                            InterDesc = intersection,
                            heading = intersection.ExitHeading,
                            FirstLink = (intersection.last.ChangesName ? intersection.inbound : intersection.last.inbound),
                            LastLink = intersection.outbound,
                    };
                    if ((drivingEvent != null))
                    {
                        drivingEvent.next = turn;
                    }
                    drivingEvent = turn;
                    // A U-turn is reported to the owner when the strategy disallows it for this
                    // dead-end status or charges a nonzero internal penalty; IsIllegal is OR-ed,
                    // so a true value is never cleared.
                    if (turn.IsUTurn)
                    {
                        if ((!this.Owner.Strategy.AllowUTurn(turn.FirstLink.m_To.Inter.IsDeadend()) 
                                    || (this.Owner.Strategy.InternalUTurnPenaltyCentiseconds != 0u)))
                        {
                            bool illegal = this.Owner.AddUTurn(turn);
                            intersection.IsIllegal |= illegal;
                        }
                    }
                    // A fresh handler restarts the counts after the turn that used them.
                    return new NativeInterop.DefaultTurnHandler(this.Owner);
                }
                // Passed side streets are counted. Example: passing two intersections with a left
                // side street and then turning right gives the turn NumLefts 2 and PrevLeft set to
                // the second street's name.
                if (intersection.HasLeft)
                {
                    this.confidentAboutNumLefts = (this.confidentAboutNumLefts 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Left));
                    this.numLefts++;
                    this.prevLeftName = intersection.LeftStreetName;
                    this.prevLeftIntersection = intersection;
                }
                if (intersection.HasRight)
                {
                    this.confidentAboutNumRights = (this.confidentAboutNumRights 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Right));
                    this.numRights++;
                    this.prevRightName = intersection.RightStreetName;
                    this.prevRightIntersection = intersection;
                }
                this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                // A name-change note is added only when freeway status is the same on entry and
                // exit.
                if ((intersection.ChangesName 
                            && (intersection.EnterStreetFreeway == intersection.ExitStreetFreeway)))
                {
                    drivingEvent.AddNote(new Zennetia.SyraLor.Routing.NameChangeNoteEvent(intersection, directions));
                }
                return this;
            }
            // A Y split appends a SplitMovementEvent and resets the counts, with one exception
            // handled below.
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_YSplit))
            {
                Zennetia.SyraLor.Routing.SplitMovementEvent split = new Zennetia.SyraLor.Routing.SplitMovementEvent(intersection, directions);
                split.interDesc = intersection;
                split.heading = intersection.ExitHeading;
                if ((intersection.EnterStreetFreeway 
                            && intersection.ExitStreetFreeway))
                {
                    // Freeway-to-freeway splits with no other links, or whose first other link
                    // lacks CONTRACC or has RAMP, are absorbed into the current event when the
                    // name stays the same, and the counts are kept.
                    if (((intersection.OtherLinks.Count == 0) 
                                || (!intersection.OtherLinks[0].Flags.CONTRACC 
                                || intersection.OtherLinks[0].Flags.RAMP)))
                    {
                        if ((intersection.ChangesName == false))
                        {
                            this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                            return this;
                        }
                    }
                }
                if ((drivingEvent != null))
                {
                    drivingEvent.next = split;
                }
                drivingEvent = split;
                return new NativeInterop.DefaultTurnHandler(this.Owner);
            }
            // A bypass is always appended as a split event, with no heading set, and the counts
            // are reset.
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_SkipBypass))
            {
                Zennetia.SyraLor.Routing.SplitMovementEvent bypass = new Zennetia.SyraLor.Routing.SplitMovementEvent(intersection, directions);
                bypass.interDesc = intersection;
                if ((drivingEvent != null))
                {
                    drivingEvent.next = bypass;
                }
                drivingEvent = bypass;
                return new NativeInterop.DefaultTurnHandler(this.Owner);
            }
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_IntersectionEntry))
            {
                // The entry builder receives the current counts and names so the turn it builds
                // can still report them.
                NativeInterop.TurnHandler entryHandler = new NativeInterop.IntersectionEventBuilder(this.Owner, intersection, this.numLefts, this.numRights, this.confidentAboutNumLefts, this.confidentAboutNumRights, this.prevLeftName, this.prevRightName);
                // drivingEvent must already be non-null here, because the note is added to the
                // current event before handing over.
                if (intersection.ChangesName)
                {
                    drivingEvent.AddNote(new Zennetia.SyraLor.Routing.NameChangeNoteEvent(intersection, directions));
                }
                // The builder handles this same intersection at once, and the handler it returns
                // replaces this one.
                return entryHandler.Handle(intersection, ref drivingEvent, directions);
            }
            // Counting is the same as for a junction passed without turning, but here the note is
            // added before UpdateDrivingEvent runs.
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_Continue))
            {
                if (intersection.HasLeft)
                {
                    this.confidentAboutNumLefts = (this.confidentAboutNumLefts 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Left));
                    this.numLefts++;
                    this.prevLeftName = intersection.LeftStreetName;
                    this.prevLeftIntersection = intersection;
                }
                if (intersection.HasRight)
                {
                    this.confidentAboutNumRights = (this.confidentAboutNumRights 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Right));
                    this.numRights++;
                    this.prevRightName = intersection.RightStreetName;
                    this.prevRightIntersection = intersection;
                }
                if ((intersection.ChangesName 
                            && (intersection.EnterStreetFreeway == intersection.ExitStreetFreeway)))
                {
                    drivingEvent.AddNote(new Zennetia.SyraLor.Routing.NameChangeNoteEvent(intersection, directions));
                }
                this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                return this;
            }
            // Splits and Y joins that reach this point are also counted as passed side streets.
            if (((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_Split) 
                        || (intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_YJoin)))
            {
                if (intersection.HasLeft)
                {
                    this.confidentAboutNumLefts = (this.confidentAboutNumLefts 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Left));
                    this.numLefts++;
                    this.prevLeftName = intersection.LeftStreetName;
                    this.prevLeftIntersection = intersection;
                }
                if (intersection.HasRight)
                {
                    this.confidentAboutNumRights = (this.confidentAboutNumRights 
                                && this.IsUnambiguousTurn(intersection, Zennetia.SyraLor.Routing.MovementType.Right));
                    this.numRights++;
                    this.prevRightName = intersection.RightStreetName;
                    this.prevRightIntersection = intersection;
                }
                if ((intersection.ChangesName 
                            && (intersection.EnterStreetFreeway == intersection.ExitStreetFreeway)))
                {
                    drivingEvent.AddNote(new Zennetia.SyraLor.Routing.NameChangeNoteEvent(intersection, directions));
                }
                this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                return this;
            }
            // Reached only for an endpoint without a previous description. It needs an existing
            // drivingEvent and appends just an ArriveEvent, with no arrival movement.
            if (((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_EndPoint) 
                        && directions.CheckIsNextStop(intersection.Intersection)))
            {
                drivingEvent.next = new Zennetia.SyraLor.Routing.ArriveEvent(intersection, directions);
                drivingEvent = drivingEvent.next;
                return new NativeInterop.EntryTurnHandler(this.Owner);
            }
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_RampEntry))
            {
                // A turn of 35 degrees or more either way counts as sharp, so -40 is sharp and 20
                // is not.
                bool sharpTurn = (System.Math.Abs(intersection.MovementDegrees) >= 35);
                // Entering from a non-freeway, non-roundabout road also gets turn handling, even
                // when the angle is shallow.
                if ((sharpTurn || ((intersection.EnterStreetFreeway == false) 
                            && (intersection.inbound.Flags.ROUNDABOUT == false))))
                {
                    if ((sharpTurn == true))
                    {
                        intersection.SecondType = Zennetia.SyraLor.Routing.IntersectionType.TJunction;
                    }
                    // A nested handler continues the current counts. Its returned handler is
                    // discarded, because this branch always returns a RoadMovementState.
                    NativeInterop.TurnHandler rampHandler = new NativeInterop.DefaultTurnHandler(this.Owner, this.numLefts, this.numRights, this.confidentAboutNumLefts, this.confidentAboutNumRights, this.prevLeftName, this.prevRightName);
                    // The type that ShoveType returns is passed back to UnshoveType after the
                    // nested call, so any type change applies only while the nested handler runs.
                    Zennetia.SyraLor.Routing.IntersectionType savedType = intersection.ShoveType();
                    rampHandler = rampHandler.Handle(intersection, ref drivingEvent, directions);
                    intersection.UnshoveType(savedType);
                }
                return new NativeInterop.RoadMovementState(this.Owner, intersection);
            }
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_RoundAboutEntry))
            {
                // The roundabout entry step processes this intersection itself, and its result
                // becomes the next handler.
                NativeInterop.TurnHandler roundaboutHandler = new NativeInterop.RoundAboutEntryStep(this.Owner, intersection);
                return roundaboutHandler.Handle(intersection, ref drivingEvent, directions);
            }
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_EmbarkFerry))
            {
                // Ferry boarding is handed to the ferry state in the same way.
                NativeInterop.TurnHandler ferryHandler = new NativeInterop.FerryMovementState(this.Owner, intersection);
                return ferryHandler.Handle(intersection, ref drivingEvent, directions);
            }
            if ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_UTurn))
            {
                // Unlike the junction branch, the U-turn is appended before UpdateDrivingEvent
                // runs, so the update applies to the U-turn event itself.
                Zennetia.SyraLor.Routing.TurnMovementEvent uTurn = new Zennetia.SyraLor.Routing.TurnMovementEvent(intersection, directions);
                uTurn.NumLefts = this.numLefts;
                uTurn.NumRights = this.numRights;
                uTurn.ConfidentAboutNumLefts = this.confidentAboutNumLefts;
                uTurn.ConfidentAboutNumRights = this.confidentAboutNumRights;
                uTurn.PrevLeft = this.prevLeftName;
                uTurn.PrevRight = this.prevRightName;
                uTurn.InterDesc = intersection;
                uTurn.heading = intersection.ExitHeading;
                // If the previous description changes name, the turn starts at this inbound link;
                // otherwise it extends back to the previous description's inbound link.
                if (intersection.last.ChangesName)
                {
                    uTurn.FirstLink = intersection.inbound;
                }
                else
                {
                    uTurn.FirstLink = intersection.last.inbound;
                }
                uTurn.LastLink = intersection.outbound;
                if ((drivingEvent != null))
                {
                    drivingEvent.next = uTurn;
                }
                drivingEvent = uTurn;
                this.UpdateDrivingEvent(ref drivingEvent, intersection, directions);
                if ((!this.Owner.Strategy.AllowUTurn(intersection.inbound.m_To.Inter.IsDeadend()) 
                            || (this.Owner.Strategy.InternalUTurnPenaltyCentiseconds != 0u)))
                {
                    // When the inbound and outbound links share an id, the two links are reported
                    // instead of the turn event.
                    if ((intersection.inbound.LinkId == intersection.outbound.LinkId))
                    {
                        bool sameLinkIllegal = this.Owner.AddUTurn(intersection.inbound, intersection.outbound);
                        intersection.IsIllegal |= sameLinkIllegal;
                    }
                    else
                    {
                        bool turnIllegal = this.Owner.AddUTurn(uTurn);
                        intersection.IsIllegal |= turnIllegal;
                    }
                }
                return new NativeInterop.DefaultTurnHandler(this.Owner);
            }
            // These types add no events and simply reset the counts.
            if (((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_InsideIntersection) 
                        || ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_IntersectionExit) 
                        || ((intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_RampExit) 
                        || (intersection.Type == Zennetia.SyraLor.Routing.IntersectionType.int_RoundAboutExit)))))
            {
                return new NativeInterop.DefaultTurnHandler(this.Owner);
            }
            // Any other type falls back to the base handler's default.
            return this.CreateDefaultHandler(intersection, this.Owner);
        }
    }
}
