/*
 * Turns a run of intersection descriptions, starting at the description given to the constructor,
 * into driving events for one maneuver. Handle receives each description in order. Entry and
 * inside steps merge their left and right flags into TurnLeft and TurnRight and keep this builder
 * as the handler. An exit-like step decides whether the run was a U-turn sequence, one combined
 * turn or no turn, and returns the next handler. The helpers walk the chain from StartIdesc along
 * next to find revisited locations and sharp turns, to pick one direction when both flags were
 * merged, and to remove name-change notes that the new turn events replace.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// Turn flags in this class are only ORed and confidence is only ANDed, so its state describes
    /// the whole run from StartIdesc.
    /// </summary>
    class IntersectionEventBuilder : TurnHandler
    {

        /// <summary>
        /// These counts come from the constructor and are not changed here. They are copied into
        /// combined turn events, and when no turn is emitted they are passed on with one added for
        /// each side where a street was seen.
        /// </summary>
        int AdjustedNumLefts, AdjustedNumRights;
        /// <summary>
        /// Both start true, but the constructor replaces them. Because they are only ever ANDed
        /// with TurnLeft/TurnRight and IsUnambiguousTurn, a value that becomes false stays false.
        /// </summary>
        bool ConfidentLefts = true;
        bool ConfidentRights = true;
        /// <summary>
        /// These are set when any handled description has a street on that side.
        /// </summary>
        bool SawLeft;
        bool SawRight;
        /// <summary>
        /// The previous names keep their constructor values and go into combined turn events. The
        /// current names follow the latest description with a street on that side and go to the
        /// next handler.
        /// </summary>
        string adjustedPrevLeft, adjustedPrevRight, adjustedCurrLeft, adjustedCurrRight;
        string PreviousLeft { get { return adjustedPrevLeft; } set { adjustedPrevLeft = value; } }
        string PreviousRight { get { return adjustedPrevRight; } set { adjustedPrevRight = value; } }
        string CurrentLeft { get { return adjustedCurrLeft; } set { adjustedCurrLeft = value; } }
        string CurrentRight { get { return adjustedCurrRight; } set { adjustedCurrRight = value; } }

        /// <summary>
        /// This is the first description of the run. Every walk over the chain starts here and
        /// follows next, so each later description passed in must be reachable from it.
        /// </summary>
        IntersectionDescription StartIdesc;
        DrivingEvent LastEvent; // how did we arrive at this N-turn

        int NumIntersections;

        /// <summary>
        /// Previous and current names start out the same, so a run that passes no side streets
        /// hands the given names on unchanged.
        /// </summary>
        public IntersectionEventBuilder(
            TurnInstructionBuilder Router, IntersectionDescription idesc,
            int NumLefts, int NumRights, bool confidentLefts,
            bool confidentRights, string prevLeftName, string prevRightName
            
        )
            : base(Router)
        {
            StartIdesc = idesc;
            AdjustedNumLefts = NumLefts;
            AdjustedNumRights = NumRights;
            ConfidentLefts = confidentLefts;
            ConfidentRights = confidentRights;
            CurrentLeft = PreviousLeft = prevLeftName;
            CurrentRight = PreviousRight = prevRightName;

            NumIntersections = 0;
        }

        /// <summary>
        /// This is the union of the flags merged from handled descriptions. Both can be true at
        /// once, and ApplyTurnDirection and IsUTurnSequence resolve that case.
        /// </summary>
        public bool TurnLeft { get; internal set; }
        public bool TurnRight { get; internal set; }

        #region Methods

        /// <summary>
        /// Returns the handler for the next description. evt is the tail of the event chain and is
        /// moved forward in place each time events are appended.
        /// </summary>
        public override TurnHandler Handle(IntersectionDescription desc, ref DrivingEvent evt, Directions directions)
        {
            // ConfidentLefts is ANDed with TurnLeft before this description's flags are merged. A
            // left street passed while no left turn has yet been merged therefore clears
            // confidence.
            if (desc.HasLeft)
            {
                SawLeft = true;
                CurrentLeft = desc.LeftStreetName;
                ConfidentLefts &= TurnLeft;
            }
            if (desc.HasRight)
            {
                SawRight = true;
                CurrentRight = desc.RightStreetName;
                ConfidentRights &= TurnRight;
            }
            switch (desc.Type)
            {
                // The event that is current at the entry is kept, so that a ramp movement that led
                // here can receive the exit street name later.
                case IntersectionType.int_IntersectionEntry:
                    LastEvent = evt;
                    UpdateDrivingEvent(ref evt, desc, directions);
                    MergeTurnFlags(desc);
                    NumIntersections++;
                    return this;
                // A ramp entry ends this run: a new DefaultTurnHandler handles the same
                // description, and its result becomes the next handler.
                case IntersectionType.int_RampEntry:
                    {
                        return new DefaultTurnHandler(Owner)
                            .Handle(desc, ref evt, directions);
                    }
                case (IntersectionType.TJunction):
                case (IntersectionType.int_YSplit):
                case (IntersectionType.FourWay):
                case (IntersectionType.int_Complex):
                case (IntersectionType.int_IntersectionExit):
                case (IntersectionType.int_EndPoint):
                    {

                        //check to see the intersectiondescription and turnleft/right combination
                        if (desc.Type == IntersectionType.int_IntersectionExit)
                        {
                            // This applies when the exit does not lead straight into another
                            // intersection entry, or when its outbound link is a maneuver. An exit
                            // without turn flags then takes them from the entry or inside step
                            // just before it.
                            if (desc.SecondType != IntersectionType.int_IntersectionEntry || desc.outbound.Flags.MANEUVER)
                            {
                                //checks to see if the intersections turnleft/right logic is at least 1 step behind
                                if (desc.last.Type == IntersectionType.int_IntersectionEntry || desc.last.Type == IntersectionType.int_InsideIntersection)
                                {
                                    if (!desc.TurnLeft && !desc.TurnRight)
                                    {
                                        desc.TurnLeft = desc.last.TurnLeft;
                                        desc.TurnRight = desc.last.TurnRight;
                                    }
                                }
                            }
                        }
                        // The merge comes before IsUTurnSequence and the turn test below, because
                        // both read TurnLeft/TurnRight. A description that has a second type is
                        // not merged here.
                        if (desc.SecondType == default(IntersectionType))
                        {
                            MergeTurnFlags(desc);
                        }
                        // Completes the ramp movement recorded at the last entry with the street
                        // this run exits onto.
                        if (LastEvent is RampMovementEvent)
                        {
                            ((RampMovementEvent)LastEvent).TargetStreet = desc.ExitStreetName;
                        }

                        TurnHandler ret;
                        // For a U-turn sequence, one event is emitted for each real turn step from
                        // StartIdesc through desc, instead of one combined turn. Each event has
                        // zero counts, no confidence and no previous names, and uses its own step
                        // as the start.
                        if (IsUTurnSequence(desc))
                        {
                            for (var step = StartIdesc; step != desc.next; step = step.next)
                            {
                                if (step.RealTurn)
                                {
                                    var stepEvt = CreateTurnEvent(step, directions, 0, 0, false, false, null, null, step);

                                    // The step's own flags are copied here because this overload
                                    // does not call ApplyTurnDirection.
                                    stepEvt.TurnLeft = step.TurnLeft;
                                    stepEvt.TurnRight = step.TurnRight;

                                    if (evt != null)
                                        evt.next = stepEvt;
                                    evt = stepEvt;
                                    // The U-turn is recorded with the owner when the strategy
                                    // disallows it for this dead-end status or charges an internal
                                    // U-turn penalty. AddUTurn's result is ORed into IsIllegal, so
                                    // an earlier true is kept.
                                    if (stepEvt.IsUTurn && (!Owner.Strategy.AllowUTurn(stepEvt.FirstLink.m_To.Inter.IsDeadend())
                                                             || Owner.Strategy.InternalUTurnPenaltyCentiseconds > 0))
                                    {
                                        var uturnIllegal = Owner.AddUTurn(stepEvt);
                                        desc.IsIllegal |= uturnIllegal;
                                    }

                                    // The removal runs in the loop's update clause. Each event is
                                    // therefore checked against the time bound before its notes
                                    // are touched.
                                    var foundIt = false;
                                    DrivingEvent earlierEvt;

                                    // Walks back from the newest event while its last link ends no
                                    // earlier than step's inbound link, removing the name-change
                                    // note tied to step; stops at the first removal, at a null
                                    // event or at an event with no last link.
                                    for (earlierEvt = evt; !foundIt && earlierEvt != null
                                                           && earlierEvt.LastLink != null &&
                                                           earlierEvt.LastLink.ExpectedEndTime >= step.inbound.ExpectedEndTime;
                                         foundIt = RemoveNameChangeNote(step, earlierEvt, directions), earlierEvt = earlierEvt.prev)
                                    {

                                    }
                                }
                            }
                            // The next handler receives none of this run's counts, confidence or
                            // street names.
                            ret = new DefaultTurnHandler(Owner);
                        }
                        else
                        {
                            // One combined turn is emitted only if some turn was merged and the
                            // run is not followed directly by a ramp entry, a roundabout entry, or
                            // an intersection entry without a maneuver link.
                            if ((TurnLeft || TurnRight) && (desc.SecondType != IntersectionType.int_IntersectionEntry
                                                            || desc.outbound.Flags.MANEUVER) &&
                                (desc.SecondType != IntersectionType.int_RampEntry &&
                                 desc.SecondType != IntersectionType.int_RoundAboutEntry))
                            {
                                var turnEvt = CreateTurnEvent(desc, directions);
                                //record turn events
                                if (evt != null)
                                    evt.next = turnEvt;
                                evt = turnEvt;
                                ret = new DefaultTurnHandler(Owner);
                                if (turnEvt.IsUTurn && (!Owner.Strategy.AllowUTurn(turnEvt.FirstLink.m_To.Inter.IsDeadend())
                                                        || Owner.Strategy.InternalUTurnPenaltyCentiseconds > 0))
                                {

                                    var uturnIllegal = Owner.AddUTurn(turnEvt);
                                    desc.IsIllegal |= uturnIllegal;
                                }

                            }
                            else
                            {
                                // No turn is emitted, so the run's streets are carried forward and
                                // confidence also requires IsUnambiguousTurn on each side.
                                // Example: AdjustedNumLefts 2, a left street seen and a SecondType
                                // other than intersection entry pass 3 lefts on.
                                ConfidentLefts = ConfidentLefts && IsUnambiguousTurn(desc, MovementType.Left);
                                ConfidentRights = ConfidentRights && IsUnambiguousTurn(desc, MovementType.Right);
                                ret = new DefaultTurnHandler
                                    (Owner,
                                     AdjustedNumLefts + ((SawLeft && desc.SecondType != IntersectionType.int_IntersectionEntry) ? 1 : 0),
                                     AdjustedNumRights + ((SawRight && desc.SecondType != IntersectionType.int_IntersectionEntry) ? 1 : 0),
                                     ConfidentLefts, ConfidentRights,
                                     adjustedCurrLeft, adjustedCurrRight
                                     );
                            }
                        }

                        //create an endpoint
                        if (desc.Type == IntersectionType.int_EndPoint
                            && directions.CheckIsNextStop(desc.Intersection))
                        {
                            // Only an endpoint that directions reports as the next stop ends here.
                            // A waypoint gets a note and keeps ret. A final stop appends an
                            // arrival movement and an arrive event, then continues with an
                            // EntryTurnHandler.
                            UpdateDrivingEvent(ref evt, desc, directions);
                            if (desc.IsWaypoint)
                            {
                                desc.AddNote(new WayPointEvent(desc, directions));
                                return ret;
                            }
                            else
                            {
                                var arrival = new Zennetia.SyraLor.Routing.ArrivalMovementEvent(desc, directions);
                                arrival.interDesc = desc;
                                if (evt != null)
                                    evt.next = arrival;
                                evt = arrival;
                                //we also create an arrive event
                                evt.next = new ArriveEvent(desc, directions);
                                // evt is left on the arrive event, so later events chain after it.
                                evt = evt.next;

                                return new EntryTurnHandler(Owner);
                            }
                        }

                        // Without a distinct second type, the description is finished here.
                        // Otherwise ret handles the same description again below.
                        if (desc.SecondType == default(IntersectionType) || desc.SecondType == desc.Type)
                        {
                            UpdateDrivingEvent(ref evt, desc, directions);
                            //check if we're currently not turning, make sure there is a name change
                            if (!TurnLeft && !TurnRight && !StartIdesc.EnterStreetNameDetails.NameMatches(desc.ExitStreetNameDetails, double.NaN))
                            {
                                // When no turn was merged and the exit street name does not match
                                // StartIdesc's entry street, the name change is attached as a note
                                // to the current event.
                                evt.AddNote(new NameChangeNoteEvent(desc, evt.weakDirsRef.Target as Directions));
                            }
                            return ret;
                        }
                        else
                        {
                            // The value from ShoveType is handed back to UnshoveType after ret has
                            // handled desc, so the two calls bracket that handoff.
                            var shoveType = desc.ShoveType();
                            ret = ret.Handle(desc, ref evt, directions);
                            desc.UnshoveType(shoveType);
                            return ret;
                        }
                    }

                // An inside step with no flags inherits them from the entry or inside step before
                // it. Later steps and the walks in GetSharpTurns then see those flags on this
                // description as well.
                case IntersectionType.int_InsideIntersection:
                    NumIntersections++;
                    //check to see the intersectiondescription and turnleft/right combination
                    if (desc.last.Type == IntersectionType.int_IntersectionEntry || desc.last.Type == IntersectionType.int_InsideIntersection)
                    {
                        if (!desc.TurnLeft && !desc.TurnRight)
                        {
                            desc.TurnLeft = desc.last.TurnLeft;
                            desc.TurnRight = desc.last.TurnRight;
                        }
                    }
                    MergeTurnFlags(desc);
                    UpdateDrivingEvent(ref evt, desc, directions);
                    break;
                // A continuing step only extends the current event and keeps this builder as the
                // handler.
                case IntersectionType.int_Continue:
                    UpdateDrivingEvent(ref evt, desc, directions);
                    return this;
                // Any other type ends the run without emitting a turn event.
                default:
                    return CreateDefaultHandler(desc, Owner);
            }
            return this;
        }

        /// <summary>
        /// Removes the first NameChangeNoteEvent on evt that is tied to step, and returns whether
        /// one was found.
        /// </summary>
        bool RemoveNameChangeNote(Zennetia.SyraLor.Routing.IntersectionDescription step, Zennetia.SyraLor.Routing.DrivingEvent evt, Zennetia.SyraLor.Routing.Directions dirs)
        {
            var notes = evt.GetNotes();
            var j = 0;
            var foundNote = false;

            for (j = 0; j < notes.Count; j++)
            {
                if (notes[j] is Zennetia.SyraLor.Routing.NameChangeNoteEvent note
                    && note.inter == step)
                {
                    foundNote = true;
                    break;
                }
            }

            if (foundNote)
            {
                // dirs is scanned from the end, only across trailing Note entries, and the first
                // non-note entry stops the scan. If the matching entry is not reached, it stays in
                // dirs, but the event's note is still removed below.
                for (var i = dirs.Count - 1; i >= 0; i--)
                {
                    if (dirs[i] is Zennetia.SyraLor.Routing.NameChangeNote noteList
                    && noteList.Dir == notes[j])
                    {
                        dirs.directs.RemoveAt(i);
                        break;
                    }
                    else if (!(dirs[i] is Zennetia.SyraLor.Routing.Note))
                        break;
                }
                notes.RemoveAt(j);
            }
            return foundNote;
        }

        /// <summary>
        /// A run is a U-turn sequence when it revisits a location, or when both flags were merged
        /// and GetSharpTurns finds both a sharp left and a sharp right.
        /// </summary>
        bool IsUTurnSequence(IntersectionDescription desc)
        {
            if (RevisitsLocation(desc))
                return true;
            if (TurnLeft && TurnRight)
            {
                var pair = GetSharpTurns(desc);
                return pair.first && pair.second;
            }

            return false;
        }

        /// <summary>
        /// Walks from StartIdesc through desc and stops early once both sides are found. Only steps
        /// that turn exactly one way are counted.
        /// </summary>
        Pair<bool, bool> GetSharpTurns(IntersectionDescription desc)
        {
            var sharpLeft = false;
            var sharpRight = false;
            for (var step = StartIdesc; step != desc.next && !(sharpLeft && sharpRight); step = step.next)
            {
                if (step.TurnLeft || step.TurnRight)
                {
                    if (!step.TurnLeft || !step.TurnRight)
                    {
                        var turn = step.MovementDegrees;
                        // The threshold is 80 degrees, or 50 next to a maneuver link, minus 15 for
                        // each traversable street on the opposite side. Example: a left step of
                        // -95 with one traversable right street gets a threshold of 65, and 95 >
                        // 65 makes it sharp.
                        var threshold = 80d;

                        var involvesOffStreet = false;
                        var foundStraighter = false;
                        if ((step.inbound != null && step.inbound.Flags.MANEUVER) || (step.outbound != null && step.outbound.Flags.MANEUVER))
                            threshold = 50;
                        for (var i = 0; i < step.OtherLinks.Count; i++)
                        {
                            var sl = step.OtherLinks[i];
                            if (step.LinkCanBeTraversedFromHere(sl))
                            {
                                if (step.TurnLeft && step.IsRightStreet(sl, step.OtherHeadings[i]))
                                    threshold -= 15;
                                else if (step.TurnRight && step.IsLeftStreet(sl, step.OtherHeadings[i]))
                                    threshold -= 15;
                                // A traversable link that is neither INTERINTER nor a maneuver,
                                // and whose heading is closer to the entry heading than this turn,
                                // marks the step sharp whatever the threshold.
                                if (!sl.Flags.INTERINTER && !sl.Flags.MANEUVER &&
                                    Math.Abs(Zennetia.SyraLor.MathUtil.HeadingDiff(step.EntryHeading, step.OtherHeadings[i])) < Math.Abs(turn))
                                    foundStraighter = true;
                            }
                        }

                        involvesOffStreet = (step.inbound != null && step.inbound.SourceLink.IsOffStreet) || (step.outbound != null && step.outbound.SourceLink.IsOffStreet);

                        // Left turns are negated, so a left of -95 is compared as 95. An
                        // off-street inbound or outbound link also marks the step sharp.
                        if (step.TurnLeft)
                            turn *= -1;
                        if (turn > threshold || involvesOffStreet || foundStraighter)
                        {
                            sharpLeft |= step.TurnLeft;
                            sharpRight |= step.TurnRight;
                        }
                    }

                }
            }
            return new Pair<bool, bool>(sharpLeft, sharpRight);
        }

        //determines if a U-turn was performed
        bool RevisitsLocation(IntersectionDescription desc)
        {
            // Collects the location of each step from StartIdesc through desc. If the run ends
            // where it started, it counts only if it leaves by a different link than it entered:
            // locations A, B, A with link ids 7 in and 9 out give true, and 7 and 7 give false.
            // Otherwise any repeated location counts, found by comparing the list's count with
            // that of a Set built from it.
            var visitedLocations = new List<LatLon>();
            var step = StartIdesc;
            for (; step != desc; step = step.next)
                visitedLocations.Add(step.loc);
            visitedLocations.Add(desc.loc);
            var ret = false;
            //Checks the first and last elements to see if they're equal
            if (visitedLocations.Count > 1 && visitedLocations[0] == visitedLocations[visitedLocations.Count - 1])
                ret = StartIdesc.inbound.LinkId != desc.outbound.LinkId;
            else
                ret = visitedLocations.Count > new Zennetia.SyraLor.Set<LatLon>(visitedLocations).Count;
            return ret;
        }

        TurnMovementEvent CreateTurnEvent(IntersectionDescription desc, Directions directions)
        {
            // The event's InterDesc is StartIdesc, so StartIdesc first receives desc's exit
            // heading. At an endpoint this step is skipped.
            if (desc.Type != IntersectionType.int_EndPoint)
                StartIdesc.ExitHeading = desc.ExitHeading;

            var evt = CreateTurnEvent(desc, directions, AdjustedNumLefts, AdjustedNumRights, ConfidentLefts, ConfidentRights, PreviousLeft, PreviousRight, StartIdesc);
            ApplyTurnDirection(evt, desc);
            return evt;
        }

        TurnMovementEvent CreateTurnEvent(
            IntersectionDescription desc, Directions directions, int inLefts, int inRights, bool confidentLefts, bool confidentRights,
            string prevLeftName, string prevRightName, IntersectionDescription turnStartIDesc)
        {
            // FirstLink comes from turnStartIDesc and LastLink from desc, so the event spans from
            // the start step's inbound link to desc's outbound link. heading and TargetStreet are
            // not assigned here at an endpoint or when the exit name is empty.
            var evt = new TurnMovementEvent(desc, directions);
            evt.NumLefts = inLefts;
            evt.NumRights = inRights;
            evt.ConfidentAboutNumLefts = confidentLefts;
            evt.ConfidentAboutNumRights = confidentRights;
            evt.PrevLeft = prevLeftName;
            evt.PrevRight = prevRightName;
            evt.InterDesc = turnStartIDesc;
            if (!string.IsNullOrEmpty(desc.ExitStreetName))
                evt.TargetStreet = desc.ExitStreetName;
            evt.FirstLink = turnStartIDesc.inbound;
            evt.LastLink = desc.outbound;
            if (desc.Type != IntersectionType.int_EndPoint)
                evt.heading = desc.ExitHeading;
            return evt;
        }

        internal void ApplyTurnDirection(TurnMovementEvent evt, IntersectionDescription end)
        {
            // With both flags merged, the heading change from the run's entry to end's exit
            // decides: below -30 degrees is left and above 30 is right, so -45 gives a left.
            // Within that range, a sharp turn on only one side decides, and sharp turns on both
            // sides or neither give a straight event.
            if (TurnLeft && TurnRight)
            {
                var start = StartIdesc.GetEntryHeading();
                var stop = end.GetExitHeading();
                var diff = Zennetia.SyraLor.MathUtil.HeadingDiff(start, stop);
                if (diff < -30)
                {
                    evt.TurnLeft = true;
                    evt.TurnRight = false;
                }
                else if (diff > 30)
                {
                    evt.TurnLeft = false;
                    evt.TurnRight = true;
                }
                else
                {
                    evt.TurnLeft = evt.TurnRight = false;
                    var pair = GetSharpTurns(end);
                    if (pair.first && !pair.second)
                        evt.TurnLeft = true;
                    else if (!pair.first && pair.second)
                        evt.TurnRight = true;
                }
            }
            else
            {
                evt.TurnLeft = TurnLeft;
                evt.TurnRight = TurnRight;
            }
        }
        /// <summary>
        /// Flags only grow: a description can add a turn but can never clear one.
        /// </summary>
        internal void MergeTurnFlags(IntersectionDescription desc)
        {
            TurnLeft |= desc.TurnLeft;
            TurnRight |= desc.TurnRight;
        }
        #endregion


    }
}
