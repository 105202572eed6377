/*
 * Turns a route, given as a chain of DirectionLink objects, into turn-by-turn driving output: at
 * each junction it builds or reuses an IntersectionDescription, classifies it into an
 * IntersectionType, and hands it to a chain of turn handlers that extend a linked chain of
 * DrivingEvent objects. The constructor sets up the departure description and emits its events;
 * callers then call TryAdvance repeatedly, and each call moves inbounddir one link forward through
 * CalculateTypeAndAngles and CopyIntersectionDescriptions until IsAtEnd. ExecuteEvent drains the
 * pending chain from firstEvent, turning each event into Movement and Note objects appended to the
 * shared events list with distances and times. Descriptions are cached per IntersectionAppearance
 * in routing.InterDescs so that a later pass can reuse them, and the cache is cleared when a route
 * ends without an illegal turn. CullRoute, TryRememberIllegalUturns and MustSucceed let the caller
 * act on a finished or illegal route.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// Holds the walk's state between TryAdvance calls: the link arriving at the current junction,
    /// the descriptions on either side of it, the loose-link sets carried from one step to the
    /// next, and the pending event chain.
    /// </summary>
    internal class DirectionBuilder
    {
        /// <summary>
        /// Degrees. In CountLinks a heading difference whose magnitude is at most this value counts
        /// as neither a left nor a right link, and a link within this value of the outbound start
        /// heading is not recorded as a side link unless the all-ramps case applies.
        /// </summary>
        private const double AngleTolerance = 0.6;

        /// <summary>
        /// The link arriving at the junction being described; CopyIntersectionDescriptions replaces
        /// it with NextLink after each step, and IsAtEnd is true once that copy leaves it null.
        /// </summary>
        DirectionLink inbounddir;
        IntersectionAppearance inboundAppearance;
        /// <summary>
        /// Appearance of the junction being described at this step, chosen by
        /// FindLoosePerpTrafficLinks; CopyIntersectionDescriptions moves it into inboundAppearance
        /// for the next step.
        /// </summary>
        IntersectionAppearance outbound;
        /// <summary>
        /// The departure description built in the constructor; it is also the first value of both
        /// inboundInter and outboundInter.
        /// </summary>
        readonly IntersectionDescription startDescription;
        /// <summary>
        /// Description of the junction at the end of inbounddir; CalculateTypeAndAngles reuses a
        /// cached one or creates a new one each step, and CurrentDescription returns it.
        /// </summary>
        IntersectionDescription outboundInter;
        IntersectionDescription inboundInter;
        /// <summary>
        /// Bounds handed to routing.CullRoute; inside this class they are only assigned through the
        /// CullFrom and CullTo properties.
        /// </summary>
        IntersectionAppearance cullFrom;
        IntersectionAppearance cullTo;
        /// <summary>
        /// Street links touching the current junction (inbound) and the far end of NextLink
        /// (outbound), filled by QueryLooseLinks; each step moves outboundLinks into inboundLinks,
        /// so one query can serve the following junction.
        /// </summary>
        List<LocalStreetLink> inboundLinks;
        List<LocalStreetLink> outboundLinks;
        /// <summary>
        /// True when the constructor had to create routing.InterDescs; TryReuseDescription then
        /// never looks for earlier entries.
        /// </summary>
        readonly bool createdInterDescs;
        readonly IRoutingSession routing;
        /// <summary>
        /// Keeps CullRoute from calling routing.CullRoute more than once.
        /// </summary>
        bool culled;
        /// <summary>
        /// Current state of the turn handler chain; each Handle call returns the handler to use for
        /// the next description.
        /// </summary>
        TurnHandler turnHandler;
        /// <summary>
        /// Head of the chain of DrivingEvents not yet executed; ExecuteEvent consumes it and moves
        /// it to its next event.
        /// </summary>
        DrivingEvent firstEvent;
        /// <summary>
        /// Caller-supplied list that receives Movement and Note objects in route order;
        /// PreviousMovement and the timing code in ExecuteEvent read back from it.
        /// </summary>
        ArrayList events;
        /// <summary>
        /// Description where the last movement began; the link walk that measures the next
        /// movement's distance starts from its outbound link.
        /// </summary>
        IntersectionDescription lastMovementInter;
        /// <summary>
        /// Distance measured for the most recent tollway, written into the matching
        /// TollwayEndsNoteEvent.
        /// </summary>
        double tollwayDistance;
        /// <summary>
        /// Description where the current tollway began; TollwayBeginsNoteEvent moves it and
        /// TollwayEndsNoteEvent measures from it.
        /// </summary>
        IntersectionDescription tollwayStart;
        TurnInstructionBuilder instructions;
        DirectionsCompletionRequest controller;
        Directions directions;
        /// <summary>
        /// Latched by TryRememberIllegalUturns once remembering fails or an illegal route has no
        /// steps; later calls then return false at once.
        /// </summary>
        bool busted;
        /// <summary>
        /// Never reassigned in this class, so the event block in TryAdvance runs on every step.
        /// </summary>
        bool emitEvents = true;
        /// <summary>
        /// Target street of the last executed movement; a name change note naming the same street
        /// is dropped.
        /// </summary>
        string currentStreet = "";
        /// <summary>
        /// Buffer that RoutingNativeBridge.QueryLinkInfo fills with a link's points as interleaved
        /// x and y values, so point k sits at indexes 2k and 2k+1. CalculateHeading, CountLinks and
        /// CalculateHeadingFromLink all share it, so each query overwrites the previous link's
        /// points.
        /// </summary>
        readonly uint[] latlonraw = new uint[4096];
        /// <summary>
        /// Degrees; IsRampSplit rejects a junction whose widest side turn is larger than this.
        /// </summary>
        static double highwayTurnAllowance = 45;
        /// <summary>
        /// Degrees; IsRampJoin rejects a junction whose widest side turn is smaller than this.
        /// </summary>
        static double finerHighwayTurnAllowance = 135;
        /// <summary>
        /// Letters in clockwise order; IsCardinalVariant takes index plus 2 modulo 4 to find the
        /// opposite letter, so N pairs with S and E with W.
        /// </summary>
        static readonly string[] cardinalDirectionOrder = new string[] { "N", "E", "S", "W" };

        /// <summary>
        /// Builds the departure description for the first link, registers it in routing.InterDescs
        /// when no map exists yet, and runs the entry turn handler on it. Events created there are
        /// executed at once, so when the constructor returns the events list already holds the
        /// departure's output and only the newest event is still pending.
        /// </summary>
        public DirectionBuilder(IRoutingSession routing, DirectionLink link, ArrayList events, Directions directions, TimeSpan timeout, DirectionsCompletionRequest controller)
        {
            inbounddir = link;
            this.routing = routing;
            inboundAppearance = directions.StartAppearance;
            this.directions = directions;
            this.events = events;
            this.controller = controller;
            inboundInter = directions.CreateIntersectionDescriptionForDirections(null, inboundAppearance);
            // Exit distance and heading come from the first link itself, since a departure has no
            // inbound link.
            inboundInter.ExitDistance = inbounddir.Distance(DistanceUnit.RADIANS);
            inboundInter.ExitHeading = (float)inbounddir.Heading;
            inboundInter.outbound = inbounddir;
            inboundInter.Type = IntersectionType.int_Departure;
            inboundInter.Time = 0d;
            // startDescription, outboundInter and inboundInter start as the same object; the first
            // TryAdvance step builds the next junction with this one as its inbound description.
            startDescription = outboundInter = inboundInter;
            instructions = new TurnInstructionBuilder(routing.Strategy);
            createdInterDescs = false;
            // InterDescs is shared through the routing session. When it already exists this
            // builder keeps it and may reuse its entries; otherwise it creates the map and seeds
            // it with the departure.
            if (routing.InterDescs == null)
            {
                routing.InterDescs = new Dictionary<IntersectionAppearance, IntersectionDescription>();
                routing.InterDescs.Add(inboundAppearance, inboundInter);
                createdInterDescs = true;
            }
            turnHandler = new EntryTurnHandler(instructions);
            // DepartEvent seeds the chain; CreateEvent runs the handler, which may extend the
            // chain and move lastEvent to the new tail through the ref.
            firstEvent = new DepartEvent(StartDescription, RouteDirections);
            DrivingEvent lastEvent = firstEvent;
            CreateEvent(StartDescription, ref lastEvent);
            IsIllegal = false;
            // Tollway length and the next movement's distance are both measured from the departure
            // until later events move these markers.
            tollwayStart = firstEvent.inter;
            lastMovementInter = firstEvent.inter;
            // Executes every event from the head up to, but not including, lastEvent; the tail
            // stays pending until a later step or the end of the route.
            while (firstEvent != lastEvent)
            {
                ExecuteEvent();
            }
        }

        /// <summary>
        /// The link leaving the junction at the end of inbounddir; CopyIntersectionDescriptions
        /// copies it into inbounddir, and a null value there is what makes IsAtEnd true.
        /// </summary>
        public DirectionLink NextLink { get { return inbounddir.Next; } }

        public IntersectionDescription StartDescription { get { return startDescription; } }

        public IntersectionDescription CurrentDescription { get { return outboundInter; } }

        internal IntersectionAppearance CullFrom
        {
            get { return cullFrom; }
            set { cullFrom = value; }
        }

        internal IntersectionAppearance CullTo
        {
            get { return cullTo; }
            set { cullTo = value; }
        }

        /// <summary>
        /// Overload without a token; passes a fresh CancellationToken.
        /// </summary>
        public void CullRoute()
        {
            CullRoute(new CancellationToken());
        }

        /// <summary>
        /// Does nothing until the route has been walked to the end, and then acts only once; a null
        /// token is replaced with a new one before calling routing.CullRoute.
        /// </summary>
        public void CullRoute(CancellationToken cancellationToken)
        {
            if (!culled && IsAtEnd)
            {
                routing.CullRoute(cullFrom, cullTo, cancellationToken ?? new CancellationToken());
                culled = true;
            }
        }

        /// <summary>
        /// Runs the current turn handler on description, which may append events after drivingEvent
        /// and move the ref to the new tail, then attaches every note of the description to that
        /// tail. The handler returned replaces turnHandler, so the handlers act as a state machine
        /// across steps.
        /// </summary>
        private void CreateEvent(IntersectionDescription description, ref DrivingEvent drivingEvent)
        {
            turnHandler = turnHandler.Handle(description, ref drivingEvent, RouteDirections);
            foreach (DrivingNoteEvent note in description.GetNotes())
            {
                drivingEvent.AddNote(note);
            }
        }

        /// <summary>
        /// Consumes the head of the pending chain. A movement event gets a distance by summing link
        /// lengths from where the last movement began, a start gap and a duration from appearance
        /// costs, and is appended as a Movement; an arrival event gets a distance only. The event's
        /// notes are then turned into Note objects, with tollway and freeway-end distances filled
        /// in, and firstEvent moves to the next event.
        /// </summary>
        private void ExecuteEvent()
        {
            DrivingEvent drivingEvent = firstEvent;
            if (drivingEvent is MovementEvent)
            {
                // By default the movement spans the links from the last movement's start up to the
                // link leaving this event's junction.
                DirectionLink link = lastMovementInter.outbound;
                DirectionLink end = drivingEvent.inter.outbound;
                // When the current junction is an intersection exit, the walk instead stops at the
                // nearest earlier endpoint, intersection entry, or description whose outbound link
                // is the walk's start, so this movement ends where the intersection is entered.
                if (CurrentDescription.Type == IntersectionType.int_IntersectionExit)
                {
                    for (IntersectionDescription desc = CurrentDescription.last; desc != null; desc = desc.last)
                    {
                        if (desc.Type == IntersectionType.int_EndPoint)
                        {
                            end = desc.outbound;
                            break;
                        }
                        if (desc.Type == IntersectionType.int_IntersectionEntry || desc.SecondType == IntersectionType.int_IntersectionEntry || desc.outbound == link)
                        {
                            end = desc.outbound;
                            // When a waypoint follows the entry, the walk extends to the link
                            // leaving that waypoint.
                            if (desc.next.IsWaypoint)
                            {
                                end = desc.next.outbound;
                            }
                            break;
                        }
                    }
                }
                double distance = 0d;
                // Distance is in radians of arc, summed over links from link up to but excluding
                // end; if link already equals end the distance stays 0.
                for (; link != end; link = link.Next)
                {
                    distance += link.Distance(DistanceUnit.RADIANS);
                }
                // For an arrival the final link is added too when it leaves a real intersection
                // that is not a stop, or ends at a stop appearance and is not a waypoint link;
                // otherwise that last link is left out.
                if (drivingEvent is ArrivalMovementEvent)
                {
                    if (link.m_From.isRealIntersection() && !(link.m_From is StopIntersectionAppearance) || link.m_To is StopIntersectionAppearance && !(link is WayPointLink))
                    {
                        distance += link.Distance(DistanceUnit.RADIANS);
                    }
                }
                drivingEvent.distance = distance;
                lastMovementInter = drivingEvent.inter;
                // For an intersection exit the next movement is measured from the intersection
                // entry, so the links inside the intersection are counted by the following
                // movement.
                if (CurrentDescription.Type == IntersectionType.int_IntersectionExit)
                {
                    for (IntersectionDescription desc = CurrentDescription.last; desc != null; desc = desc.last)
                    {
                        if (desc.Type == IntersectionType.int_IntersectionEntry || desc.SecondType == IntersectionType.int_IntersectionEntry)
                        {
                            lastMovementInter = desc;
                            break;
                        }
                    }
                }
                Movement movement = (drivingEvent as MovementEvent).CreateMovement();
                currentStreet = drivingEvent.TargetStreet;
                // Finds the most recent Movement in events, skipping notes, to measure the gap
                // before this movement.
                int index = events.Count - 1;
                while (index >= 0 && !(events[index] is Movement))
                {
                    index--;
                }
                if (index >= 0)
                {
                    Direction previous = (Direction)events[index];
                    // Cost times are scaled by 0.01, so a gap of 1500 between the previous end and
                    // this begin gives a Time of 15.0; a negative gap leaves Time unchanged.
                    if (movement.BeginAppearance.Cost.Time >= previous.EndAppearance.Cost.Time)
                    {
                        drivingEvent.Time = (movement.BeginAppearance.Cost.Time - previous.EndAppearance.Cost.Time) * 0.01;
                    }
                }
                // Duration is the end cost time minus the begin cost time, times 0.01: 4200 and
                // 1200 give 30.0. A negative span leaves Duration unchanged.
                if (movement.EndAppearance.Cost.Time >= movement.BeginAppearance.Cost.Time)
                {
                    drivingEvent.Duration = (movement.EndAppearance.Cost.Time - movement.BeginAppearance.Cost.Time) * 0.01;
                }
                events.Add(movement);
            }
            else if (drivingEvent is ArriveEvent)
            {
                DirectionLink link = lastMovementInter.outbound;
                double distance = 0d;
                for (; link != drivingEvent.inter.outbound; link = link.Next)
                {
                    distance += link.Distance(DistanceUnit.RADIANS);
                }
                drivingEvent.distance = distance;
            }
            // Notes are converted and appended after the movement, in the event's note order.
            if (drivingEvent.GetNotes() != null)
            {
                foreach (object item in drivingEvent.GetNotes())
                {
                    Note note = (item as DrivingNoteEvent).CreateNote();
                    if (item is NameChangeNoteEvent)
                    {
                        NameChangeNoteEvent nameChange = item as NameChangeNoteEvent;
                        // A name change to a blank street, or to the street the last movement
                        // already targets, is skipped before it reaches events even though its
                        // Note was created.
                        if (nameChange.TargetStreet == null || nameChange.TargetStreet.Trim().Length == 0 || nameChange.TargetStreet == currentStreet)
                        {
                            continue;
                        }
                    }
                    else if (item is TollwayBeginsNoteEvent)
                    {
                        // Marks where the tollway starts; the matching end note measures from
                        // here.
                        tollwayStart = (item as TollwayBeginsNoteEvent).inter;
                    }
                    else if (item is TollwayEndsNoteEvent)
                    {
                        TollwayEndsNoteEvent tollwayEnds = item as TollwayEndsNoteEvent;
                        IntersectionDescription endInter = tollwayEnds.inter;
                        // Tollway length is the sum of link lengths from the begin description's
                        // outbound link up to, but excluding, the end description's outbound link.
                        tollwayDistance = 0d;
                        for (DirectionLink link = tollwayStart.outbound; link != endInter.outbound; link = link.Next)
                        {
                            tollwayDistance += link.Distance(DistanceUnit.RADIANS);
                        }
                        tollwayEnds.NoteDistance = tollwayDistance;
                    }
                    else if (item is FreewayEndsNoteEvent)
                    {
                        FreewayEndsNoteEvent freewayEnds = item as FreewayEndsNoteEvent;
                        IntersectionDescription endInter = freewayEnds.inter;
                        IntersectionDescription previous = endInter.last;
                        // Walks back through the event chain to the nearest movement event; its
                        // location bounds the freeway distance.
                        DrivingEvent movementEvent = drivingEvent.prev;
                        while (!(movementEvent is MovementEvent))
                        {
                            movementEvent = movementEvent.prev;
                        }
                        // Starts with the link leaving the description before the end junction and
                        // walks further back, adding each earlier outbound link, until reaching
                        // the movement's location or a description entered on a freeway. When the
                        // end junction itself is at the movement's location, only that first link
                        // is counted.
                        double distance = previous.outbound.Distance(DistanceUnit.RADIANS);
                        if (endInter.loc != movementEvent.location)
                        {
                            while (previous.loc != movementEvent.location && !previous.EnterStreetFreeway)
                            {
                                previous = previous.last;
                                distance += previous.outbound.Distance(DistanceUnit.RADIANS);
                            }
                        }
                        freewayEnds.NoteDistance = distance;
                    }
                    events.Add(note);
                }
            }
            // Advancing the head is what ends the loops in the constructor and TryAdvance.
            firstEvent = drivingEvent.next;
        }

        public Directions RouteDirections { get { return directions; } }

        public bool IsAtEnd { get { return inbounddir == null; } }

        /// <summary>
        /// Set once any description in the walk is marked illegal and only reset by the
        /// constructor; TryAdvance keeps the InterDescs cache while it is set, and
        /// TryRememberIllegalUturns acts on it.
        /// </summary>
        internal bool IsIllegal { get { return illegal; } set { illegal = value; } }

        bool illegal;

        private bool mustSucceed;

        /// <summary>
        /// Makes TryAdvance create and execute events even if emitEvents were false.
        /// </summary>
        public bool MustSucceed
        {
            get { return mustSucceed; }
            set { mustSucceed = value; }
        }

        /// <summary>
        /// Describes and classifies the junction at the end of inbounddir, then moves one link
        /// forward. Events for the new description are created and executed except the newest,
        /// which waits for the next step; once the end is reached every pending event is flushed.
        /// Returns false at the end or when the controller declines to continue.
        /// </summary>
        public bool TryAdvance()
        {
            if (!IsAtEnd)
            {
                CalculateTypeAndAngles();
                // Copying after classification makes the new description the inbound side for the
                // next step and moves inbounddir to NextLink, which may be null.
                CopyIntersectionDescriptions();
                if (CurrentDescription.IsIllegal)
                {
                    IsIllegal = true;
                }

                if (emitEvents || MustSucceed)
                {
                    DrivingEvent @event = firstEvent;
                    CreateEvent(CurrentDescription, ref @event);
                    // firstWaypoint is true only when CreateEvent moved the tail away from the
                    // head, that is when the chain gained events; ClearStrongRefEvents then runs
                    // after they are executed.
                    bool firstWaypoint = firstEvent != @event;
                    if (CurrentDescription.IsIllegal)
                        IsIllegal = true;

                    while (firstEvent != @event)
                    {
                        ExecuteEvent();
                    }

                    // A null inbounddir means the last link has been described, so all remaining
                    // events, including the tail, are executed; the cache is cleared only when the
                    // route has no illegal turn, so an illegal route keeps its descriptions.
                    if (inbounddir == null)
                    {
                        while (firstEvent != null)
                        {
                            ExecuteEvent();
                        }
                        if (IsIllegal == false)
                            routing.InterDescs.Clear();
                    }
                    if (firstWaypoint)
                    {
                        RouteDirections.ClearStrongRefEvents();
                    }
                }
            }

            // Evaluated after the step, so the controller sees the new inbound link and the latest
            // movement in events.
            return !IsAtEnd && controller.Continue(inbounddir, PreviousMovement);
        }

        /// <summary>
        /// Latest Movement in events, searching back past notes; null when there is none.
        /// </summary>
        private Movement PreviousMovement
        {
            get
            {
                if (events.Count == 0)
                    return null;
                int i = events.Count - 1;
                Movement movement = null;
                while (movement == null && i >= 0)
                    movement = events[i--] as Movement;
                return movement;
            }
        }

        /// <summary>
        /// Applies penalties to the turn from inbounddir to NextLink in a fixed order: an illegal
        /// maneuver is forbidden outright, otherwise a penalized crossing of traffic is added,
        /// otherwise a U-turn penalty may be added. The first two mark the description illegal and
        /// return.
        /// </summary>
        private void CheckForUTurnPenalties()
        {
            bool validateUTurnPenalty;
            if (ValidateUTurn(out validateUTurnPenalty))
            {
                // Reached when LegalTurn rejected the turn. Without its U-turn flag, or when the
                // strategy refuses a U-turn here (told whether the intersection is a dead end),
                // the turn is recorded as forbidden.
                if (!validateUTurnPenalty || (validateUTurnPenalty && !instructions.Strategy.AllowUTurn(inbounddir.m_To.Inter.IsDeadend())))
                {
                    instructions.AddForbiddenTurn(inbounddir, NextLink);
                    outboundInter.IsIllegal = true;
                    return;
                }
            }
            if (CheckForStraightInterchangeMovement())
            {
                instructions.AddCrossingTurn(inbounddir, NextLink);
                outboundInter.IsIllegal = true;
                return;
            }
            // The flag can only be set here when LegalTurn rejected the turn but the strategy
            // allowed the U-turn; with a nonzero internal U-turn penalty, AddUTurn records it and
            // its result decides whether the description becomes illegal.
            if (validateUTurnPenalty && instructions.Strategy.InternalUTurnPenaltyCentiseconds != 0U)
            {
                bool uTurnPenalty = instructions.AddUTurn(inbounddir, NextLink);
                outboundInter.IsIllegal |= uTurnPenalty;
            }
        }

        private void CopyIntersectionDescriptions()
        {
            inboundInter = outboundInter;
            inboundAppearance = outbound;
            inbounddir = NextLink;
        }

        /// <summary>
        /// Looks up a description cached for outbound by an earlier pass and reuses it when its
        /// inbound and outbound streets and link numbers match, neither side is a waypoint link,
        /// and both appearances are real intersections; a mismatching entry is removed. TryGetValue
        /// writes straight into outboundInter, so after a failed attempt that field holds the
        /// mismatched entry or null until CalculateTypeAndAngles replaces it.
        /// </summary>
        private bool TryReuseDescription(FeatureInfo nameBeginFeature, ushort linkNumberBegin,
                    FeatureInfo nameEndFeature, ushort linkNumberEnd)
        {
            bool retval = false;
            // When this builder created InterDescs, no earlier entries exist to reuse.
            if (!createdInterDescs && !outbound.IsEndPoint())
            {
                if (routing.InterDescs.TryGetValue(outbound, out outboundInter))
                {
                    if (outboundInter.InboundStreet == nameBeginFeature &&
                        outboundInter.InboundLink == linkNumberBegin &&
                        outboundInter.OutboundStreet == nameEndFeature &&
                        outboundInter.OutboundLink == linkNumberEnd &&
                    !(outboundInter.outbound is WayPointLink) &&
                        !(outboundInter.inbound is WayPointLink) &&
                        outboundInter.IntersectionAppearance.isRealIntersection() &&
                        outbound.isRealIntersection()) // It needs to really be a cit.
                    {
                        // Reuse relinks the cached description after the current inbound
                        // description and points it at the current links.
                        outboundInter.ReLink(inboundInter);
                        outboundInter.inbound = inbounddir;
                        outboundInter.outbound = NextLink;
                        // Any illegal mark from an earlier pass is cleared;
                        // CheckForContinuePerpTraffic rechecks the turn right after.
                        outboundInter.IsIllegal = false;
                        return true;
                    }
                    else
                    {
                        routing.InterDescs.Remove(outbound);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Chooses the appearance of the junction being described: the inbound link's end when a
        /// normal link leads into a waypoint link, or when there is no usable next link; otherwise
        /// the next link's start. The choice decides which cached description and which loose links
        /// apply.
        /// </summary>
        private void FindLoosePerpTrafficLinks()
        {
            if (NextLink is WayPointLink && !(inbounddir is WayPointLink))
            {
                outbound = inbounddir.m_To;
            }
            else if (NextLink != null && !(NextLink is WayPointLink))
            {
                outbound = NextLink.m_From;
            }
            else
            {
                outbound = inbounddir.m_To;
            }
        }

        /// <summary>
        /// Queries street links in the box spanned by the junction and the far end of NextLink.
        /// Links whose first or last point matches the junction go into inboundLinks, those
        /// matching NextLink's last point into outboundLinks, each without duplicates; a link
        /// touching both points lands in both lists. NextLink must not be null here.
        /// </summary>
        private void QueryLooseLinks()
        {
            StreetLink[] results = DataQuery.QueryLinks(new BoundingBox(new LatLon[] { outbound.Location.WithNoOverlay, NextLink.LastPoint.WithNoOverlay }));
            inboundLinks = new List<LocalStreetLink>();
            outboundLinks = new List<LocalStreetLink>();

            for (int i = 0; i < results.Length; i++)
            {
                if (results[i].Points[0].EqualsNoOverlay(outbound.Location) ||
                    results[i].Points[results[i].Points.Length - 1].EqualsNoOverlay(outbound.Location))
                {
                    if (!inboundLinks.Contains((LocalStreetLink)results[i]))
                        inboundLinks.Add((LocalStreetLink)results[i]);
                }
                if (results[i].Points[0].EqualsNoOverlay(NextLink.LastPoint) ||
                    results[i].Points[results[i].Points.Length - 1].EqualsNoOverlay(NextLink.LastPoint))
                {
                    if (!outboundLinks.Contains((LocalStreetLink)results[i]))
                        outboundLinks.Add((LocalStreetLink)results[i]);
                }
            }
        }

        /// <summary>
        /// Returns true when a cached description was reused, which makes CalculateTypeAndAngles
        /// skip classification. For a reused real intersection not ending at a stop, the turn is
        /// rechecked with LegalTurn against the inbound loose links, and a rejected turn marks the
        /// reused description illegal.
        /// </summary>
        private bool CheckForContinuePerpTraffic(FeatureInfo nameBeginFeature, ushort linkNumberBegin,
                FeatureInfo nameEndFeature, ushort linkNumberEnd)
        {

            bool isContinuePerpTraffic = false;
            if (!outbound.IsEndPoint())
            {
                if (TryReuseDescription(nameBeginFeature, linkNumberBegin, nameEndFeature, linkNumberEnd) == true)
                {
                    isContinuePerpTraffic = true;
                    // inboundLinks is null when the previous step left no outbound links to carry
                    // over; querying fills both lists for this junction.
                    if (inboundLinks == null)
                        QueryLooseLinks();
                    if (!(inbounddir is WayPointLink) && outbound.isRealIntersection() && !(NextLink.m_To is StopIntersectionAppearance))
                    {
                        LocalStreetLink inboundLink = LocalStreetLink.GetStreetLink(inbounddir.SourceLink), outboundLink = LocalStreetLink.GetStreetLink(NextLink.SourceLink);
                        bool legalTurn;
                        if (outbound.isRealIntersection() && !(inboundInter.IntersectionAppearance is StopIntersectionAppearance) && outbound.UnderlyingIntersectionNumLinks > 1 && !inboundLink.LegalTurn(inboundLinks, outboundLink, outbound, inbounddir.QueryCountry(), out legalTurn))
                        {
                            if (outbound.UnderlyingIntersectionNumLinks > 1)
                            {
                                outboundInter.IsIllegal = true;
                            }
                            else
                            {
                                isContinuePerpTraffic = false;
                            }
                        }
                    }
                }
            }

            return isContinuePerpTraffic;
        }

        /// <summary>
        /// True unless the inbound and next links share at least one highway name, so it is also
        /// true when either side has no highway names.
        /// </summary>
        private bool ChangesHighway()
        {
            bool ret = true;
            foreach (string inboundName in inbounddir.DetailedStreetName.HighwayNames)
            {
                foreach (string nextName in NextLink.DetailedStreetName.HighwayNames)
                {
                    if (inboundName == nextName)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Decides whether a crossing-traffic penalty applies: never when the strategy's crossing
        /// penalty is zero, and when crossing at signals is unpenalized a signal at the junction
        /// cancels it.
        /// </summary>
        private bool CheckForStraightInterchangeMovement()
        {
            if (instructions.Strategy.InternalCrossingTurnPenaltyCentiseconds == 0U)
                return false;
            bool crossesTraffic = outboundInter.InstructionCrossesTraffic();
            if (crossesTraffic == true && instructions.Strategy.CrossAtTrafficSignalsUnpenalized == true)
                crossesTraffic = !HasTrafficSignal();
            return crossesTraffic;
        }

        /// <summary>
        /// Looks for a signal at the junction point on the arriving link or on any side link. When
        /// the inbound link is an inner intersection link, the check moves back one link to where
        /// that link began, and reports no signal if there is no previous link or its location is
        /// empty.
        /// </summary>
        private bool HasTrafficSignal()
        {
            DirectionLink directionLink = inbounddir;
            LatLon latLon = outbound.Location;
            if (inbounddir.Flags.INTERINTER)
            {
                directionLink = inbounddir.Prev;
                latLon = inbounddir.m_From.Location;
                if (directionLink == null || latLon == LatLon.Empty)
                    return false;
            }
            StreetLink streetLink = directionLink.GetStreetLink();
            if (this.TrafficIflPointSetEndsWith(streetLink, latLon))
                return true;
            foreach (StreetLink otherLink in outboundInter.OtherLinks)
            {
                if (this.TrafficIflPointSetEndsWith(otherLink, latLon))
                    return true;
            }
            return false;
        }

        private bool TrafficIflPointSetEndsWith(StreetLink streetLink, LatLon point)
        {
            if (streetLink.FirstPoint == point || streetLink.LastPoint == point)
            {
                if (streetLink.ExtraData.TrafficSignal == TrafficSignalLocation.Both || (streetLink.LastPoint == point && streetLink.ExtraData.TrafficSignal == TrafficSignalLocation.NonReference) || (streetLink.FirstPoint == point && streetLink.ExtraData.TrafficSignal == TrafficSignalLocation.Reference))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when illegal-maneuver checking is on, the inbound link is not a
        /// waypoint, both ends are real intersections, neither the previous appearance nor the next
        /// link's end is a stop, the junction has side links, and LegalTurn rejects the turn; the
        /// out value then carries LegalTurn's own out result. In every other case both results are
        /// false.
        /// </summary>
        private bool ValidateUTurn(out bool isCheckingIllegalTurn)
        {
            if (!instructions.Strategy.CheckIllegalManeuvers)
            {
                isCheckingIllegalTurn = false;
                return false;
            }
            else
            {
                if (!(inbounddir is WayPointLink) && outbound.isRealIntersection() && !(NextLink.m_To is StopIntersectionAppearance) && NextLink.m_To.isRealIntersection())
                {
                    LocalStreetLink inboundLink = LocalStreetLink.GetStreetLink(inbounddir.SourceLink), outboundLink = LocalStreetLink.GetStreetLink(NextLink.SourceLink);
                    if (outbound.isRealIntersection() && !(inboundInter.IntersectionAppearance is StopIntersectionAppearance) && outboundInter.OtherLinks.Count > 0 &&
                        !inboundLink.LegalTurn(inboundLinks, outboundLink, outbound, inbounddir.QueryCountry(), out isCheckingIllegalTurn))
                    {
                        return true;
                    }
                }
                isCheckingIllegalTurn = false;
                return false;
            }
        }

        /// <summary>
        /// Turn angle from the heading at the end of inbounddir to the heading at the start of
        /// NextLink, after CalculateHeading may have replaced either with one from the underlying
        /// street link. For inbounddir the point passed is its second-to-last point, or its first
        /// when it has two or fewer points.
        /// </summary>
        private double CalculateTurnAngle()
        {
            double heading1 = NextLink.StartHeading;
            double heading2 = inbounddir.EndHeading;

            CalculateHeading(ref heading1, NextLink, NextLink.FirstPoint);
            CalculateHeading(ref heading2, inbounddir, inbounddir.points.Length > 2 ? inbounddir.points[inbounddir.points.Length-2] : inbounddir.points[0]);
            return MathUtil.HeadingDiff(heading2, heading1);
        }

        /// <summary>
        /// Builds the description of the junction at the end of inbounddir and classifies it. A
        /// reusable cached description ends the work early; otherwise a new description is cached,
        /// filled with streets, headings, time, notes and turn angle, counted with CountLinks,
        /// given a Type by a cascade of flag tests, and checked for penalties. The finally block
        /// clears descrVars on every exit, so those working values only live during this call.
        /// </summary>
        private void CalculateTypeAndAngles()
        {
            try
            {
                FindLoosePerpTrafficLinks();
                Intersection.Link inLink = inbounddir.SourceLink;
                Intersection.Link outLink = NextLink == null ? null : NextLink.SourceLink;
                FeatureInfo inStreet = inbounddir.HasSourceLink ? inLink.Street : FeatureInfo.Unknown;
                ushort inLinkNo = inbounddir.HasSourceLink ? inLink.LinkNo : (ushort)0;
                // At an endpoint, or with no next link, the outbound street is Unknown with link
                // number 0, and a cached description is only reused if it was stored with the same
                // values.
                FeatureInfo outStreet = NextLink != null && !outbound.IsEndPoint() ? outLink.Street : FeatureInfo.Unknown;
                ushort outLinkNo = NextLink != null && !outbound.IsEndPoint() ? outLink.LinkNo : (ushort)0;
                // The links found at the far end of the previous step's NextLink become this
                // junction's inbound set; outboundLinks is cleared so a fresh query happens when
                // needed.
                inboundLinks = outboundLinks;
                outboundLinks = null;
                if (CheckForContinuePerpTraffic(inStreet, inLinkNo, outStreet, outLinkNo))
                {
                    return;
                }
                outboundInter = RouteDirections.CreateIntersectionDescriptionForDirections(inboundInter, outbound);
                outboundInter.descrVars = new IntersectionDescription.DescriptionVars();
                // The new description replaces any cached entry for this appearance so a later
                // pass can reuse it.
                routing.InterDescs[outbound] = outboundInter;
                outboundInter.inbound = inbounddir;
                outboundInter.outbound = NextLink;
                if (inbounddir != null)
                {
                    outboundInter.EnterStreetNameDetails = inbounddir.DetailedStreetName;
                }
                if (NextLink != null)
                {
                    outboundInter.ExitStreetNameDetails = NextLink.DetailedStreetName;
                    // The primary exit name is only set when the outbound source link is not off
                    // street.
                    if (!outLink.IsOffStreet)
                    {
                        outboundInter.PrimaryExitStreetNameDetails = NextLink.DetailedStreetName;
                    }
                }
                // Endpoints get no headings, angles or further classification.
                if (outbound.IsEndPoint())
                {
                    outboundInter.Type = IntersectionType.int_EndPoint;
                    return;
                }
                outboundInter.EntryHeading = (float)inbounddir.EndHeading;
                outboundInter.ExitHeading = (float)NextLink.StartHeading;
                outboundInter.ExitDistance = NextLink.Distance(DistanceUnit.RADIANS);
                outboundInter.InboundStreet = inStreet;
                outboundInter.InboundLink = inLinkNo;
                outboundInter.OutboundStreet = outStreet;
                outboundInter.OutboundLink = outLinkNo;
                outboundInter.Time = 0d;
                // Time is the inbound link's Time minus the previous inbound link's, divided by
                // 100, so 5400 and 3000 give 24.0; after a waypoint link the whole Time is used,
                // and at the departure it stays 0.
                if (inboundInter.inbound != null)
                {
                    if (inboundInter.inbound is WayPointLink)
                    {
                        outboundInter.Time = inbounddir.Time / 100d;
                    }
                    else
                    {
                        outboundInter.Time = (inbounddir.Time - inboundInter.inbound.Time) / 100d;
                    }
                }
                // Tollway notes mark a change of the TOLLWAY flag between the two links;
                // ExecuteEvent later measures the tollway length.
                if (inLink.Flags != null && outLink.Flags != null)
                {
                    if (!inLink.Flags.TOLLWAY && outLink.Flags.TOLLWAY)
                    {
                        outboundInter.AddNote(new TollwayBeginsNoteEvent(outboundInter, RouteDirections));
                    }
                    if (inLink.Flags.TOLLWAY && !outLink.Flags.TOLLWAY)
                    {
                        outboundInter.AddNote(new TollwayEndsNoteEvent(outboundInter, RouteDirections));
                    }
                }
                // A region change note needs both regions to be non-empty and different.
                if (inbounddir.Region != NextLink.Region && !string.IsNullOrEmpty(NextLink.Region) && !string.IsNullOrEmpty(inbounddir.Region))
                {
                    outboundInter.AddNote(new StateChangesNoteEvent(outbound.Location, NextLink.Region, outboundInter, NextLink.QueryCountry(), RouteDirections));
                }
                outboundInter.TurnAngle = CalculateTurnAngle();
                outboundInter.ChangesName = !inbounddir.DetailedStreetName.NameMatches(NextLink.DetailedStreetName, outboundInter.TurnAngle);
                // Two off-street links meeting where ProxyIntersection reports overlay adjacency
                // are treated as a name change.
                bool offStreetOverlay = inbounddir != null && NextLink != null && inLink.IsOffStreet && outLink.IsOffStreet && ProxyIntersection.IsOverlayAdjacent(outboundInter.IntersectionAppearance, NextLink, inbounddir);
                if (offStreetOverlay)
                {
                    outboundInter.ChangesName = true;
                }
                if (inboundLinks == null)
                {
                    QueryLooseLinks();
                }
                // The driving side comes from the outbound link's country, or from the inbound
                // link's when the outbound one has none; CountLinks needs it to decide some left
                // and right links.
                Country country = outboundInter.outbound.QueryCountry();
                DirectionLink countryLink = outboundInter.outbound;
                if (country == default(Country))
                {
                    country = outboundInter.inbound.QueryCountry();
                    countryLink = outboundInter.inbound;
                }
                DrivingSide drivingSide = SimpleRepository.GetById(countryLink.Street.@file).GetDrivingSide(country);
                outboundInter.DrivingSide = drivingSide;
                // CountLinks fills OtherLinks, the turn angles and descrVars, which every test
                // below depends on.
                int linkCount = CountLinks(inboundLinks, outboundInter, outbound.Inter, inbounddir, NextLink);
                // A straight continuation on a MULTIDIGIT road: no name change, a name on at least
                // one side, no interchange, maneuver or roundabout links, a non-blank route type
                // equal on both links, equal ramp flags, functional class at most 3, under 90
                // degrees of turn and not from a waypoint. Three-link junctions whose single side
                // link is controlled access, or an inner intersection link, are excluded.
                if (!outboundInter.ChangesName
                    && (!string.IsNullOrEmpty(NextLink.Name) || !string.IsNullOrEmpty(inbounddir.Name))
                    && !inLink.Flags.INTERINTER && !outLink.Flags.INTERINTER && !inLink.Flags.MANEUVER && !outLink.Flags.MANEUVER
                    && !inLink.Flags.ROUNDABOUT && !outLink.Flags.ROUNDABOUT && inLink.Flags.ROUTE_TYPE != ' '
                    && (linkCount != 3 || !inLink.Flags.CONTRACC || !outLink.Flags.CONTRACC || outboundInter.OtherLinks.Count != 1 || !outboundInter.OtherLinks[0].Flags.CONTRACC)
                    && (linkCount != 3 || outboundInter.OtherLinks.Count != 1 || !outboundInter.OtherLinks[0].Flags.INTERINTER)
                    && (inLink.Flags.MULTIDIGIT || outLink.Flags.MULTIDIGIT)
                    && inLink.Flags.RAMP == outLink.Flags.RAMP && outLink.Flags.ROUTE_TYPE == inLink.Flags.ROUTE_TYPE
                    && inLink.Flags.FUNC_CLASS <= 3u && Math.Abs(outboundInter.TurnAngle) < 90d && !(inbounddir is WayPointLink))
                {
                    outboundInter.Type = IntersectionType.int_Continue;
                    return;
                }
                // With the name unchanged, a side link carrying the inbound name can still make
                // this a name change: for turns sharper than 30 degrees the outbound name must
                // match that side link's name, and two blank primary names count as a change
                // unless both links are ramps.
                if (!outboundInter.ChangesName)
                {
                    StreetNameDetails otherName = null;
                    for (int index = 0; index < outboundInter.OtherLinks.Count; index++)
                    {
                        int pointCount = 0;
                        GBMarshalHelper.gb_address address = default(GBMarshalHelper.gb_address);
                        // Side link names are read through the native link query with no point
                        // buffer.
                        RoutingNativeBridge.QueryLinkInfo(outboundInter.OtherLinks[index].Street.FeatureInfo, outboundInter.OtherLinks[index].linkno, ref address, null, ref pointCount);
                        otherName = new StreetNameDetails(GBMarshalHelper.gb_addressToAddress(address));
                        if (inbounddir.DetailedStreetName.NameMatches(otherName, outboundInter.OtherHeadings[index]))
                        {
                            break;
                        }
                        otherName = null;
                    }
                    if (otherName != null)
                    {
                        if (Math.Abs(outboundInter.TurnAngle) > 30d)
                        {
                            outboundInter.ChangesName = !NextLink.DetailedStreetName.NameMatches(otherName, double.NaN);
                        }
                        if (string.IsNullOrWhiteSpace(NextLink.DetailedStreetName.PrimaryName) && string.IsNullOrWhiteSpace(otherName.PrimaryName)
                            && (!inLink.Flags.RAMP || !outLink.Flags.RAMP))
                        {
                            outboundInter.ChangesName = true;
                        }
                    }
                }
                // The through candidate is chosen before classification and feeds TurnSelector and
                // one Y-split test below.
                LinkHeading throughLink = IntersectionRouter.SelectCandidate(outboundInter);
                // A three-link junction with one side link, side turns under 45 degrees or a
                // same-name link, at a real intersection that IntersectionClassifier does not
                // accept, returns here with no Type set by this method and no penalty check.
                if (linkCount == 3 && outboundInter.OtherLinks.Count == 1
                    && (Math.Max(Math.Abs(outboundInter.MaxLeftTurnAngle), outboundInter.MaxRightTurnAngle) < 45d || outboundInter.descrVars.HasSameNameLink)
                    && outbound.isRealIntersection()
                    && !IntersectionClassifier.Classify(outboundInter))
                {
                    return;
                }
                bool changeHighway = ChangesHighway();
                double turnAngle = outboundInter.TurnAngle;
                // Leaving an intersection's inner links, the angle is measured from the heading
                // where the previous description was entered and divided by 1.3, so 91 degrees
                // becomes 70.
                if (inLink.Flags.INTERINTER && !outLink.Flags.INTERINTER)
                {
                    turnAngle = MathUtil.HeadingDiff(inboundInter.EntryHeading, outboundInter.ExitHeading);
                    turnAngle /= 1.3;
                }
                TurnSelector.TurnContext context = new TurnSelector.TurnContext
                {
                    APOffStreet = offStreetOverlay,
                    ChangeHwy = changeHighway,
                    IntersectionDescription = outboundInter,
                    ThroughLink = throughLink,
                    LinkCount = linkCount
                };
                // TurnSelector sets provisional left and right flags; some Type branches below
                // overwrite them.
                TurnSelector.SideFlags sides = TurnSelector.ChooseTurn(context);
                outboundInter.TurnLeft = sides.LeftTurn;
                outboundInter.TurnRight = sides.RightTurn;
                outboundInter.RealTurn = sides.LeftTurn || sides.RightTurn;
                if (inLink.Flags.CONTRACC)
                {
                    outboundInter.EnterStreetFreeway = true;
                }
                if (outLink.Flags.CONTRACC)
                {
                    outboundInter.ExitStreetFreeway = true;
                }
                // The freeway ends here only when no side link is controlled access either.
                if (outboundInter.EnterStreetFreeway && !outboundInter.ExitStreetFreeway)
                {
                    bool freewayEnds = true;
                    foreach (LocalStreetLink otherLink in outboundInter.OtherLinks)
                    {
                        if (otherLink.Flags.CONTRACC)
                        {
                            freewayEnds = false;
                        }
                    }
                    if (freewayEnds)
                    {
                        outboundInter.AddNote(new FreewayEndsNoteEvent(outboundInter, RouteDirections));
                    }
                }

                // Arriving at the final endpoint on the same link as the inbound one, other than
                // the off-street link id, is a plain continuation.
                if (NextLink.m_To.IsEndPoint() && outLink.LinkId == inLink.LinkId && inLink.LinkId != Intersection.Link.OffStreetLinkId)
                {
                    outboundInter.Type = IntersectionType.int_Continue;
                }
                else if ((inLink.Flags.INTERINTER && !outLink.Flags.INTERINTER && !inLink.Flags.RAMP)
                    || (inLink.Flags.MANEUVER && (!outLink.Flags.MANEUVER || NextLink.m_To.IsEndPoint()) && !inLink.Flags.RAMP
                        && (outboundInter.last.Type != IntersectionType.int_RoundAboutExit || outboundInter.last.SecondType == IntersectionType.int_IntersectionEntry)))
                {
                    // Reached when leaving inner intersection links, or maneuver links unless the
                    // previous description was a roundabout exit that is not also an intersection
                    // entry; SecondType then records what the outbound link enters.
                    outboundInter.Type = IntersectionType.int_IntersectionExit;
                    if (!inLink.Flags.ROUNDABOUT && outLink.Flags.ROUNDABOUT)
                    {
                        outboundInter.SecondType = IntersectionType.int_RoundAboutEntry;
                    }
                    else if (!inLink.Flags.RAMP && outLink.Flags.RAMP)
                    {
                        outboundInter.SecondType = IntersectionType.int_RampEntry;
                        DirectionLink entryLink = inbounddir;
                        // Walks back past inner intersection links, stopping at a waypoint link or
                        // at null.
                        while (!(entryLink is WayPointLink) && entryLink != null && entryLink.Flags.INTERINTER)
                        {
                            entryLink = entryLink.Prev;
                        }
                        if (entryLink != null)
                        {
                            // The entry heading uses the first link before the inner links that
                            // the loop found.
                            outboundInter.EntryHeading = (float)entryLink.EndHeading;
                        }
                    }
                    else if (outLink.Flags.MANEUVER)
                    {
                        // An outbound maneuver link replaces the exit Type itself rather than
                        // SecondType.
                        outboundInter.Type = IntersectionType.int_InsideIntersection;
                    }
                    else if (!inLink.Flags.INTERINTER && outLink.Flags.INTERINTER)
                    {
                        outboundInter.Type = IntersectionType.int_InsideIntersection;
                    }
                    else if (inLink.Flags.INTERINTER && outboundInter.OtherLinks.Count == 1 && outboundInter.OtherLinks[0].Flags.DIR_TRAVEL != 'B'
                        && !outboundInter.OtherLinks[0].Flags.MULTIDIGIT && LinksConnect(outboundInter.OtherLinks[0], inbounddir.Next.GetStreetLink()))
                    {
                        // Recorded when the single side link has a DIR_TRAVEL other than 'B', is
                        // not MULTIDIGIT, and connects end to end with the link after inbounddir
                        // according to LinksConnect.
                        outboundInter.SecondType = IntersectionType.int_YJoin;
                    }
                }
                else if (inLink.Flags.ROUNDABOUT && !outLink.Flags.ROUNDABOUT)
                {
                    // Leaving a roundabout; SecondType notes a ramp or intersection entered right
                    // after it.
                    outboundInter.Type = IntersectionType.int_RoundAboutExit;
                    if (!inLink.Flags.RAMP && outLink.Flags.RAMP)
                    {
                        outboundInter.SecondType = IntersectionType.int_RampEntry;
                    }
                    else if (outLink.Flags.INTERINTER)
                    {
                        outboundInter.SecondType = IntersectionType.int_IntersectionEntry;
                    }
                }
                else if (inLink.Flags.RAMP && (!outLink.Flags.RAMP || !outboundInter.IntersectionAppearance.isRealIntersection() && outLink.IsOffStreet))
                {
                    // Leaving a ramp, or staying on a ramp into an off-street link at an
                    // appearance that is not a real intersection.
                    outboundInter.Type = IntersectionType.int_RampExit;
                    if (!inLink.Flags.ROUNDABOUT && outLink.Flags.ROUNDABOUT)
                    {
                        outboundInter.SecondType = IntersectionType.int_RoundAboutEntry;
                    }
                    else if (outLink.Flags.INTERINTER || outLink.Flags.MANEUVER)
                    {
                        outboundInter.SecondType = IntersectionType.int_IntersectionEntry;
                    }
                }
                else if ((inboundAppearance.IsEndPoint() || !inLink.Flags.RAMP) && (outLink.Flags.RAMP || NextLink.Name == "Ramp"))
                {
                    // A link named exactly Ramp counts as a ramp even without the flag. When one
                    // name contains the other and the single side link has an exit number, this is
                    // a continuation rather than a ramp entry.
                    if (NextLink.Name != null && inbounddir.Name != null
                        && (NextLink.Name.IndexOf(inbounddir.Name) != -1 || inbounddir.Name.IndexOf(NextLink.Name) != -1)
                        && outboundInter.OtherLinks.Count == 1 && outboundInter.OtherLinks[0].Flags.EXITNUMBER)
                    {
                        outboundInter.Type = IntersectionType.int_Continue;
                    }
                    else
                    {
                        outboundInter.Type = IntersectionType.int_RampEntry;
                    }
                }
                else if ((inboundAppearance.IsEndPoint() || !inLink.Flags.ROUNDABOUT) && outLink.Flags.ROUNDABOUT)
                {
                    outboundInter.Type = IntersectionType.int_RoundAboutEntry;
                }
                else if ((!inLink.Flags.INTERINTER && outLink.Flags.INTERINTER && !inLink.Flags.RAMP) || (!inLink.Flags.MANEUVER && outLink.Flags.MANEUVER && !inLink.Flags.RAMP))
                {
                    outboundInter.Type = IntersectionType.int_IntersectionEntry;
                }
                else if ((inLink.Flags.INTERINTER && (outLink.Flags.INTERINTER || outLink.Flags.MANEUVER)) || (inLink.Flags.MANEUVER && outLink.Flags.MANEUVER))
                {
                    outboundInter.Type = IntersectionType.int_InsideIntersection;
                }
                else if (outLink.Flags.MULTIDIGIT && !inLink.Flags.MULTIDIGIT && inLink.Flags.DIR_TRAVEL == 'B' && outLink.Flags.DIR_TRAVEL != 'B' && !outboundInter.ChangesName)
                {
                    // A link without MULTIDIGIT and with DIR_TRAVEL 'B' continuing into a
                    // MULTIDIGIT link that is not 'B', with no name change, is a split; the next
                    // branch is the mirror case and gives the same type.
                    outboundInter.Type = IntersectionType.int_Split;
                }
                else if (!outLink.Flags.MULTIDIGIT && inLink.Flags.MULTIDIGIT && inLink.Flags.DIR_TRAVEL != 'B' && outLink.Flags.DIR_TRAVEL == 'B' && !outboundInter.ChangesName)
                {
                    outboundInter.Type = IntersectionType.int_Split;
                }
                else if (inLink.Flags.FERRY_TYPE == 'H' && outLink.Flags.FERRY_TYPE == 'B')
                {
                    // FERRY_TYPE 'H' to 'B' is embarking and 'B' to 'H' disembarking; between two
                    // 'B' links a side link with 'H' makes a ferry change, otherwise it is a
                    // continuation.
                    outboundInter.Type = IntersectionType.int_EmbarkFerry;
                }
                else if (inLink.Flags.FERRY_TYPE == 'B' && outLink.Flags.FERRY_TYPE == 'H')
                {
                    outboundInter.Type = IntersectionType.int_DisembarkFerry;
                }
                else if (inLink.Flags.FERRY_TYPE == 'B' && outLink.Flags.FERRY_TYPE == 'B' && outboundInter.OtherLinks.Count >= 1)
                {
                    bool changesFerry = false;
                    for (int index = 0; index < outboundInter.OtherLinks.Count; index++)
                    {
                        if (outboundInter.OtherLinks[index].Flags.FERRY_TYPE == 'H')
                        {
                            outboundInter.Type = IntersectionType.int_ChangeFerry;
                            changesFerry = true;
                            break;
                        }
                    }
                    if (!changesFerry)
                    {
                        outboundInter.Type = IntersectionType.int_Continue;
                    }
                }
                else if (TurnSelector.IsAmbiguousTurn(outboundInter, linkCount, turnAngle))
                {
                    // TurnLeft is true unless driving is on the left and TurnRight true unless
                    // driving is on the right, so right-side driving gives a left U-turn.
                    outboundInter.Type = IntersectionType.int_UTurn;
                    outboundInter.TurnLeft = outboundInter.DrivingSide != DrivingSide.Left;
                    outboundInter.TurnRight = outboundInter.DrivingSide != DrivingSide.Right;
                }
                else if (linkCount == 4)
                {
                    // Four links: a non-'B' link leaving a 'B' link with a same-name link skips a
                    // bypass; a MULTIDIGIT road straight through with two side links is a T
                    // junction when either side link is an inner intersection link whose reachable
                    // far end links to exactly three intersections, otherwise four-way.
                    if (outLink.Flags.DIR_TRAVEL != 'B' && inLink.Flags.DIR_TRAVEL == 'B' && outboundInter.descrVars.HasSameNameLink)
                    {
                        outboundInter.Type = IntersectionType.int_SkipBypass;
                    }
                    else if (inLink.Flags.MULTIDIGIT && outLink.Flags.MULTIDIGIT && !outboundInter.TurnLeft && !outboundInter.TurnRight && outboundInter.OtherLinks.Count == 2)
                    {
                        StreetLink firstOther = outboundInter.OtherLinks[0];
                        StreetLink secondOther = outboundInter.OtherLinks[1];
                        Intersection firstFarEnd = null;
                        // The far end is looked up only when the side link can be left from the
                        // junction: starting there it must not be 'T', ending there it must not be
                        // 'F'.
                        if (firstOther.Points[0].EqualsNoOverlay(outbound.Location))
                        {
                            if (firstOther.Flags.DIR_TRAVEL != 'T')
                            {
                                firstFarEnd = routing.QueryIntersection(firstOther.Points[firstOther.Points.Length - 1]);
                            }
                        }
                        else if (firstOther.Points[firstOther.Points.Length - 1].EqualsNoOverlay(outbound.Location) && firstOther.Flags.DIR_TRAVEL != 'F')
                        {
                            firstFarEnd = routing.QueryIntersection(firstOther.Points[0]);
                        }
                        Intersection secondFarEnd = null;
                        if (secondOther.Points[0].EqualsNoOverlay(outbound.Location))
                        {
                            if (secondOther.Flags.DIR_TRAVEL != 'T')
                            {
                                secondFarEnd = routing.QueryIntersection(secondOther.Points[secondOther.Points.Length - 1]);
                            }
                        }
                        else if (secondOther.Points[secondOther.Points.Length - 1].EqualsNoOverlay(outbound.Location) && secondOther.Flags.DIR_TRAVEL != 'F')
                        {
                            secondFarEnd = routing.QueryIntersection(secondOther.Points[0]);
                        }
                        if ((firstOther.Flags.INTERINTER && firstFarEnd != null && firstFarEnd.GetLinkedIntersections(routing, (List<LocalStreetLink>)null).Count == 3)
                            || (secondOther.Flags.INTERINTER && secondFarEnd != null && secondFarEnd.GetLinkedIntersections(routing, (List<LocalStreetLink>)null).Count == 3))
                        {
                            outboundInter.Type = IntersectionType.TJunction;
                            // The T junction loses one side: HasLeft for right-side driving,
                            // HasRight otherwise.
                            if (outboundInter.DrivingSide == DrivingSide.Right)
                            {
                                outboundInter.HasLeft = false;
                            }
                            else
                            {
                                outboundInter.HasRight = false;
                            }
                        }
                        else
                        {
                            outboundInter.Type = IntersectionType.FourWay;
                        }
                    }
                    else
                    {
                        outboundInter.Type = IntersectionType.FourWay;
                    }
                }
                else if (linkCount <= 2 && (!outLink.IsOffStreet || !(outbound is OverlayIntersectionAppearance) && !(NextLink.m_To is OverlayIntersectionAppearance)))
                {
                    // Two links or fewer continue, unless the outbound link is off street and
                    // either end is an overlay appearance.
                    outboundInter.Type = IntersectionType.int_Continue;
                }
                else if (linkCount > 4)
                {
                    outboundInter.Type = IntersectionType.int_Complex;
                }
                else
                {
                    // Remaining cases, three links or fewer at an off-street overlay; the first
                    // side link, if any, decides.
                    StreetLink otherLink = null;
                    if (outboundInter.OtherLinks.Count > 0)
                    {
                        otherLink = outboundInter.OtherLinks[0];
                    }
                    bool leadsAway = true;
                    // leadsAway stays true unless a side link with a nonzero offset and DIR_TRAVEL
                    // other than 'B' points the wrong way: starting at the junction it must be
                    // 'F', otherwise 'T'.
                    if (otherLink != null && otherLink.linkid.offset > 0u && otherLink.Flags.DIR_TRAVEL != 'B')
                    {
                        if (otherLink.Points[0].EqualsNoOverlay(outbound.Location))
                        {
                            leadsAway = otherLink.Flags.DIR_TRAVEL == 'F';
                        }
                        else
                        {
                            leadsAway = otherLink.Flags.DIR_TRAVEL == 'T';
                        }
                    }
                    // A pedestrian-only side link is ignored unless the session's vehicle is a
                    // pedestrian.
                    if (otherLink != null && otherLink.IsPedestrianOnly && routing.VehicleSpec.VehicleType != VehicleType.Pedestrian)
                    {
                        outboundInter.Type = IntersectionType.int_Continue;
                    }
                    else if (inLink.Flags.ROUNDABOUT && outLink.Flags.ROUNDABOUT)
                    {
                        if (otherLink != null && leadsAway && !otherLink.IsPedestrianOnly)
                        {
                            outboundInter.Type = IntersectionType.int_RoundAboutInside;
                        }
                        else
                        {
                            outboundInter.Type = IntersectionType.int_RoundAboutEntry;
                        }
                    }
                    else
                    {
                        // MaxLeftTurnAngle is zero or negative and MaxRightTurnAngle zero or
                        // positive, so this is the widest side turn: left -120 and right 30 give
                        // 120.
                        double maxTurn = Math.Max(Math.Abs(outboundInter.MaxLeftTurnAngle), outboundInter.MaxRightTurnAngle);
                        if (outboundInter.descrVars.NoTwoWayLinks
                            && (!outboundInter.EnterStreetFreeway || !outboundInter.ExitStreetFreeway || otherLink == null || !otherLink.Flags.RAMP)
                            && outboundInter.descrVars.IsHighway)
                        {
                            // Highway junctions with no 'B' links: over 135 degrees is a Y-join;
                            // under 45 with a side link leading away that is not a ramp and at
                            // most one functional class above the inbound one is a Y-split;
                            // anything else is a T junction.
                            if (maxTurn > 135d)
                            {
                                outboundInter.Type = IntersectionType.int_YJoin;
                            }
                            else if (maxTurn < 45d && (otherLink == null || !otherLink.Flags.RAMP && !(otherLink.Flags.FUNC_CLASS > inLink.Flags.FUNC_CLASS + 1u)) && leadsAway)
                            {
                                outboundInter.Type = IntersectionType.int_YSplit;
                            }
                            else
                            {
                                outboundInter.Type = IntersectionType.TJunction;
                            }
                        }
                        else if (outLink.Flags.DIR_TRAVEL != 'B' && !outboundInter.EnterStreetFreeway && !outboundInter.ChangesName && maxTurn < 45d)
                        {
                            // One-way outbound, not from a freeway, same name and under 45
                            // degrees: a Y-split when the side link is a comparable non-ramp,
                            // non-maneuver road leading away, or when all three links are ramps;
                            // otherwise a T junction with both turn flags cleared.
                            if (otherLink != null && !otherLink.Flags.RAMP && leadsAway && !otherLink.Flags.MANEUVER && otherLink.Flags.FUNC_CLASS <= inLink.Flags.FUNC_CLASS)
                            {
                                outboundInter.Type = IntersectionType.int_YSplit;
                            }
                            else if (IsRampSplit(outboundInter.MaxLeftTurnAngle, outboundInter.MaxRightTurnAngle))
                            {
                                outboundInter.Type = IntersectionType.int_YSplit;
                            }
                            else
                            {
                                outboundInter.Type = IntersectionType.TJunction;
                                outboundInter.TurnLeft = false;
                                outboundInter.TurnRight = false;
                            }
                        }
                        else if (inLink.Flags.DIR_TRAVEL != 'B' && outLink.Flags.DIR_TRAVEL == 'B'
                            && (!outboundInter.ChangesName || inLink.Flags.RAMP && outLink.Flags.RAMP)
                            && !outboundInter.EnterStreetFreeway && maxTurn > 135d)
                        {
                            // The join counterpart of the previous case for a non-'B' link into a
                            // 'B' link with the widest turn over 135 degrees, using IsRampJoin for
                            // the all-ramp test.
                            if (otherLink != null && !otherLink.Flags.RAMP && leadsAway && !otherLink.Flags.MANEUVER && otherLink.Flags.FUNC_CLASS <= inLink.Flags.FUNC_CLASS)
                            {
                                outboundInter.Type = IntersectionType.int_YJoin;
                            }
                            else if (IsRampJoin(outboundInter.MaxLeftTurnAngle, outboundInter.MaxRightTurnAngle))
                            {
                                outboundInter.Type = IntersectionType.int_YJoin;
                            }
                            else
                            {
                                outboundInter.Type = IntersectionType.TJunction;
                                outboundInter.TurnLeft = false;
                                outboundInter.TurnRight = false;
                            }
                        }
                        else if ((inLink.Flags.CONTRACC && outLink.Flags.CONTRACC && otherLink != null && otherLink.Flags.CONTRACC)
                            || (!outboundInter.descrVars.IsThroughStreet && throughLink != null && Math.Abs(outboundInter.TurnAngle) < 25d)
                            || (outboundInter.descrVars.IsThroughStreet && maxTurn > 155d))
                        {
                            // Three controlled-access links, a near-straight through candidate on
                            // a non-through street, or a through street with a side turn over 155
                            // degrees: under 90 degrees is a Y-split, otherwise a Y-join.
                            if (maxTurn < 90d)
                            {
                                outboundInter.Type = IntersectionType.int_YSplit;
                            }
                            else
                            {
                                outboundInter.Type = IntersectionType.int_YJoin;
                            }
                        }
                        else
                        {
                            outboundInter.Type = IntersectionType.TJunction;
                        }
                    }
                }
                // Only descriptions that reach the end of classification are checked; the earlier
                // returns skip this.
                CheckForUTurnPenalties();
            }
            finally
            {
                outboundInter.descrVars = null;
            }
        }

        /// <summary>
        /// True when the links share an endpoint and the DIR_TRAVEL of each allows passing through
        /// it in sequence: the first link needs 'T' or 'B' when its first point is shared and 'F'
        /// or 'B' for its last, the second needs 'F' or 'B' for its first point and 'T' or 'B' for
        /// its last. Points are compared with ==, not EqualsNoOverlay.
        /// </summary>
        private bool LinksConnect(StreetLink first, StreetLink second)
        {
            if (first.FirstPoint == second.FirstPoint)
            {
                if (first.Flags.DIR_TRAVEL == 'T' || first.Flags.DIR_TRAVEL == 'B')
                {
                    if (second.Flags.DIR_TRAVEL == 'F' || second.Flags.DIR_TRAVEL == 'B')
                    {
                        return true;
                    }
                }
            }
            if (first.FirstPoint == second.LastPoint)
            {
                if (first.Flags.DIR_TRAVEL == 'T' || first.Flags.DIR_TRAVEL == 'B')
                {
                    if (second.Flags.DIR_TRAVEL == 'T' || second.Flags.DIR_TRAVEL == 'B')
                    {
                        return true;
                    }
                }
            }
            if (first.LastPoint == second.FirstPoint)
            {
                if (first.Flags.DIR_TRAVEL == 'F' || first.Flags.DIR_TRAVEL == 'B')
                {
                    if (second.Flags.DIR_TRAVEL == 'F' || second.Flags.DIR_TRAVEL == 'B')
                    {
                        return true;
                    }
                }
            }
            if (first.LastPoint == second.LastPoint)
            {
                if (first.Flags.DIR_TRAVEL == 'F' || first.Flags.DIR_TRAVEL == 'B')
                {
                    if (second.Flags.DIR_TRAVEL == 'T' || second.Flags.DIR_TRAVEL == 'B')
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs exactly one side link, no side turn wider than highwayTurnAllowance, and the
        /// inbound, outbound and side links all flagged RAMP: left -30 and right 20 give 30, within
        /// 45.
        /// </summary>
        private bool IsRampSplit(double maxLeftTurnAngle, double maxRightTurnAngle)
        {
            if (outboundInter.OtherLinks.Count != 1 || Math.Max(Math.Abs(maxLeftTurnAngle), maxRightTurnAngle) > highwayTurnAllowance)
            {
                return false;
            }
            return outboundInter.inbound.Flags.RAMP && outboundInter.outbound.Flags.RAMP && outboundInter.OtherLinks[0].Flags.RAMP;
        }

        /// <summary>
        /// Same link test as IsRampSplit for sharp junctions: the widest side turn must be at least
        /// finerHighwayTurnAllowance, so 140 passes and 120 does not.
        /// </summary>
        private bool IsRampJoin(double maxLeftTurnAngle, double maxRightTurnAngle)
        {
            if (outboundInter.OtherLinks.Count != 1 || Math.Max(Math.Abs(maxLeftTurnAngle), maxRightTurnAngle) < finerHighwayTurnAllowance)
            {
                return false;
            }
            return outboundInter.inbound.Flags.RAMP && outboundInter.outbound.Flags.RAMP && outboundInter.OtherLinks[0].Flags.RAMP;
        }

        /// <summary>
        /// Replaces heading with one from the street link's own geometry when the direction link is
        /// on a street but either end is not a real intersection, using the segment from the
        /// matched endpoint to its neighbour. If point matches neither end, heading is left as
        /// given. The return value is always true.
        /// </summary>
        private bool CalculateHeading(ref double heading, DirectionLink directionLink, LatLon point)
        {
            var sourceLink = directionLink.SourceLink;
            if (!sourceLink.IsOffStreet)
            {
                if (!directionLink.m_To.isRealIntersection() || !directionLink.m_From.isRealIntersection())
                {
                    int pointCount = 0;
                    GBMarshalHelper.gb_address address = default(GBMarshalHelper.gb_address);
                    int refPoint, dirPos;
                    if (CalculateHeadingFromLink(ref pointCount, ref address, sourceLink.Street, sourceLink.LinkNo, point, out refPoint, out dirPos))
                    {
                        LatLon point1 = LatLon.FromXY(latlonraw[refPoint], latlonraw[refPoint + 1]);
                        LatLon point2 = LatLon.FromXY(latlonraw[dirPos], latlonraw[dirPos + 1]);
                        heading = MathUtil.GetHeading(point1, point2);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Whether other can be entered from the junction by the session's vehicle: a
        /// controlled-access arrival needs a controlled-access side link, the link must be
        /// traversable from outboundTo's location, and pedestrian-only links count only for
        /// pedestrians. Without a session VehicleType.All is used.
        /// </summary>
        private bool CheckPossibilityOfTurn(DirectionLink inboundDir, Intersection outboundTo, StreetLink other)
        {
            var ov = inboundDir.Flags;
            var vt = this.routing == null ? VehicleType.All : this.routing.VehicleSpec.VehicleType;
            // Arriving on controlled access only lets the side link count if it is controlled
            // access too.
            bool conAccessible = !ov.CONTRACC || other.Flags.CONTRACC;
            if (conAccessible && IntersectionDescription.LinkCanBeTraversedFromHere(other, vt, outboundTo.Location))
            {
                if (vt == VehicleType.Pedestrian || !other.IsPedestrianOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Visits every link joined to the junction, counts those leading to real intersections
        /// (all of them at a non-real junction, plus stop intersections), and records on
        /// description the side links, their headings, the widest left and right turns, the
        /// smallest turn, left and right availability with street names, and descrVars flags.
        /// latlonraw and pointCount carry over between iterations. Returns the loose-link count
        /// when that list is non-empty, otherwise the counted total.
        /// </summary>
        private int CountLinks(List<LocalStreetLink> tempLinks, IntersectionDescription description, Intersection commonIntersection, DirectionLink inboundDir, DirectionLink outboundDir)
        {
            List<LinkHeading> headings;

            // Each qualifying neighbour adds one, while the inbound source link and links pointing
            // straight back take one off; inbound, outbound and one side link give 1 + 3 - 1 = 3.
            int linkCount = 1;
            int pointCount = 0;

            // Fields derived below start from neutral values; a MinTurn of 0 means no turn
            // recorded yet.
            description.MinTurn = 0;
            description.HasOtherSameName = false;
            description.EndOfStreet = false;
            description.MultiDigitToSingleDigitStreetLink = false;

            GBMarshalHelper.gb_address rawNames = default(GBMarshalHelper.gb_address);

            List<LocalStreetLink> links = new List<LocalStreetLink>();
            // The loop reads links[i] together with intersections[i].
            List<Intersection> intersections = commonIntersection.GetLinkedIntersections(routing, tempLinks, links);

            headings = new List<LinkHeading>();
            Intersection.Link inboundSourceLink = inboundDir.SourceLink, outboundSourceLink = outboundDir.SourceLink;
            double maxLeftTurnAngle = 0, maxRightTurnAngle = 0;
            bool segmentOnComp = false, noTwoWayLinks = true, existSameName = true, isHighway = true;

            for (int i = 0; i < links.Count; ++i)
            {
                LocalStreetLink si = links[i];
                Intersection ii = intersections[i];
                // Neighbours that are not real intersections are skipped at a real junction,
                // unless they are stop intersections.
                if (ii.isRealIntersection || commonIntersection.isRealIntersection == false || ii is StopIntersection)
                {
                    ++linkCount;

                    // ptFrom keeps _x at 0 unless a heading segment is found below, and a zero _x
                    // skips all heading work for this neighbour.
                    LatLon ptFrom = LatLon.FromXY(0u, 0u);
                    LatLon ptTo = LatLon.FromXY(0u, 0u);
                    ptFrom._x = 0;

                    // noTwoWayLinks survives only if every counted link at a real junction has a
                    // DIR_TRAVEL other than 'B'.
                    if (commonIntersection.isRealIntersection == false || si.Flags.DIR_TRAVEL == 'B')
                    {
                        noTwoWayLinks = false;
                    }

                    // At a non-real junction, or toward a non-real stop, the segment runs from the
                    // junction toward the neighbour: straight to its location for off-street
                    // connections or links with the tested isMask bit, otherwise to the second
                    // point (or second-to-last) of the path between them.
                    if (commonIntersection.isRealIntersection == false || (ii is StopIntersection && ii.isRealIntersection == false))
                    {
                        rawNames = default(GBMarshalHelper.gb_address);
                        if (AccessPathChecks.IsOffStreetConnection(commonIntersection, ii) || (ii is RoutedIntersection && commonIntersection.LinkTo(ii) != null && (commonIntersection.LinkTo(ii).isMask & 0x10000000u) != 0))
                        {
                            ptFrom = commonIntersection.Location;
                            ptTo = ii.Location;
                        }
                        else if (ii is RoutedIntersection && (ii as RoutedIntersection).IntersectionAddress != null)
                        {
                            RoutedIntersection app = (RoutedIntersection)ii;

                            ptFrom = commonIntersection.Location;

                            LatLon[] path;
                            if (commonIntersection is RoutedIntersection)
                            {
                                path = app.GetPathTo((RoutedIntersection)commonIntersection);
                            }
                            else
                            {
                                path = app.GetRouteLocations(si.linkid, (ushort)si.linkno, ii, commonIntersection);
                            }
                            if (path[0].EqualsNoOverlay(ptFrom))
                            {
                                ptTo = path[1];
                            }
                            else
                            {
                                ptTo = path[path.Length - 2];
                            }
                        }
                        else
                        {
                            RoutedIntersection app = (RoutedIntersection)commonIntersection;
                            LatLon[] routePoints = app.GetRouteLocations(si.linkid, (ushort)si.linkno, commonIntersection, ii);
                            ptFrom = commonIntersection.Location;
                            if (routePoints[0].EqualsNoOverlay(ptFrom))
                            {
                                ptTo = routePoints[1];
                            }
                            else
                            {
                                ptTo = routePoints[routePoints.Length - 2];
                            }
                        }
                    }
                    else if (ii != commonIntersection)
                    {
                        // Toward a real neighbour the street link's own points give the segment,
                        // from the endpoint matching the inbound link's last point to the next
                        // point; a link that ends elsewhere throws.
                        FeatureInfo linkID = si.linkid;
                        uint linkNo = si.linkno;
                        LatLon arrivalPoint = inboundDir.LastPoint;
                        int refPoint, dirPos;
                        if (CalculateHeadingFromLink(ref pointCount, ref rawNames, linkID, linkNo, arrivalPoint, out refPoint, out dirPos))
                        {
                            // A link equal to the inbound source link is the road we arrive on
                            // and adds no side count.
                            if (inboundSourceLink.Street.@file == linkID.@file && inboundSourceLink.Street.offset == linkID.offset && inboundSourceLink.LinkNo == linkNo)
                            {
                                linkCount--;
                            }
                            else
                            {
                                ptFrom = LatLon.FromXY(latlonraw[refPoint], latlonraw[refPoint + 1]);
                                ptTo = LatLon.FromXY(latlonraw[dirPos], latlonraw[dirPos + 1]);
                            }
                        }
                        else
                        {
                            throw new InternalRoutingException("This link was unexpected");
                        }
                    }

                    if (ptFrom._x > 0)
                    {
                        double latLonHeading = MathUtil.GetHeading(ptFrom, ptTo);

                        // difference is the signed turn from the inbound end heading to this link;
                        // within 10 degrees of straight on, a non-ramp link sets SegmentOnComp.
                        double difference = MathUtil.HeadingDiff(inboundDir.EndHeading, latLonHeading);
                        if (Math.Abs(difference) < 10)
                        {
                            if (!si.Flags.RAMP)
                            {
                                segmentOnComp = true;
                            }
                        }
                        // Every measured link is kept with its heading for descrVars.Entries,
                        // including one taken off the count just below.
                        headings.Add(new LinkHeading(si, latLonHeading));

                        // Links within AngleTolerance (0.6 degrees) of straight back are treated
                        // as the inbound road itself and are taken off the link count in
                        // the else branch.
                        if (Math.Abs(Math.Abs(difference) - 180) > AngleTolerance)
                        {
                            // diff compares this link with the outbound start heading; within
                            // AngleTolerance it is treated as the outbound road, not a side link,
                            // unless the loose-link set is three ramps.
                            double diff = MathUtil.HeadingDiff(latLonHeading, outboundDir.StartHeading);
                            bool isSideLink = false;

                            bool differsFromInbound = (si.LinkId != inboundSourceLink.LinkId || (!(si.linkno == inboundSourceLink.LinkNo)));
                            bool differsFromOutbound = (si.LinkId != outboundSourceLink.LinkId || (!(si.linkno == outboundSourceLink.LinkNo)));
                            bool isOtherLink = differsFromInbound && differsFromOutbound;
                            bool offOutboundRoad = Math.Abs(diff) > AngleTolerance;
                            bool allRamps = tempLinks.Count == 3 && tempLinks[0].Flags.RAMP && tempLinks[1].Flags.RAMP && tempLinks[2].Flags.RAMP;
                            bool mayBeSideLink = (offOutboundRoad || allRamps);
                            bool isNotListed = !description.OtherLinks.Contains(si);
                            if (isOtherLink && mayBeSideLink && isNotListed)
                            {
                                description.OtherLinks.Add(si);
                                isSideLink = true;
                                if (si.Flags.DIVIDER != 'N' && si.Flags.DIVIDER != 'L')
                                {
                                    description.SideStreetDivider = true;
                                }
                            }

                            // rawNames holds the names of the latest native query in this loop; at
                            // a non-real junction it was reset to default, so those neighbours are
                            // read as having no names.
                            StreetNameDetails names = new StreetNameDetails(GBMarshalHelper.gb_addressToAddress(rawNames));
                            bool matchStart = false;
                            bool matchEnd = false;
                            bool matchStartCardinal = false;
                            bool matchEndCardinal = false;
                            string baseName, inboundBaseName;
                            // Text from " [" onward is dropped to form base names, so a name and
                            // its bracketed variant compare equal.
                            if (!string.IsNullOrEmpty(inboundDir.Name) && inboundDir.Name.IndexOf(" [") >= 0)
                                inboundBaseName = inboundDir.Name.Substring(0, inboundDir.Name.IndexOf(" ["));
                            else
                                inboundBaseName = inboundDir.Name;

                            string outboundBaseName;

                            if (!string.IsNullOrEmpty(outboundDir.Name) && outboundDir.Name.IndexOf(" [") >= 0)
                                outboundBaseName = outboundDir.Name.Substring(0, outboundDir.Name.IndexOf(" ["));
                            else
                                outboundBaseName = outboundDir.Name;

                            bool cardinalTakenCareOf;
                            // Each of the link's names is checked against the inbound and outbound
                            // names, exactly or by base name first and as a cardinal variant
                            // otherwise.
                            foreach (string s in names.RawNamesArray)
                            {
                                if (s != null)
                                {
                                    if (s.IndexOf(" [") >= 0)
                                        baseName = s.Substring(0, s.IndexOf(" ["));
                                    else
                                        baseName = s;

                                    if (!string.IsNullOrEmpty(inboundDir.Name))
                                    {
                                        if (s == inboundDir.Name || baseName == inboundBaseName)
                                        {
                                            matchStart = true;
                                        }
                                        else if (IsCardinalVariant(s, inboundDir.Name) || IsCardinalVariant(baseName, inboundBaseName))
                                        {
                                            matchStartCardinal = true;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(outboundDir.Name))
                                    {
                                        if (s == outboundDir.Name || baseName == outboundBaseName)
                                        {
                                            matchEnd = true;
                                        }
                                        else if (IsCardinalVariant(s, outboundDir.Name) || IsCardinalVariant(baseName, outboundBaseName))
                                        {
                                            matchEndCardinal = true;
                                        }
                                    }
                                }
                            }

                            cardinalTakenCareOf = true;
                            // A link with no raw names, or a single blank name, clears isHighway,
                            // so IsHighway is false for the whole intersection.
                            if (names.RawNamesArray.Length == 0 || (names.RawNamesArray.Length == 1 && string.IsNullOrWhiteSpace(names.RawNamesArray[0])))
                            {
                                isHighway = false;
                                cardinalTakenCareOf = false;
                            }

                            // HasOtherSameName is set when the side link is not MULTIDIGIT, or the
                            // inbound link is not and the side link does not also share a
                            // MULTIDIGIT outbound road's name; otherwise a MULTIDIGIT side link
                            // carrying the outbound name toward a non-MULTIDIGIT outbound link
                            // sets MultiDigitToSingleDigitStreetLink.
                            if (isSideLink && (matchStart || matchStartCardinal))
                            {
                                if ((!si.Flags.MULTIDIGIT || !inboundSourceLink.Flags.MULTIDIGIT) && (!si.Flags.MULTIDIGIT || !outboundSourceLink.Flags.MULTIDIGIT || !(matchEnd || matchEndCardinal)))
                                {
                                    description.HasOtherSameName = true;
                                }
                                else if (si.Flags.MULTIDIGIT && !outboundSourceLink.Flags.MULTIDIGIT && (matchEnd || matchEndCardinal))
                                {
                                    description.MultiDigitToSingleDigitStreetLink = true;
                                }
                            }
                            // One measured link without the inbound name clears HasSameNameLink
                            // for the whole junction; with no measured links it stays true.
                            if (!matchStart)
                            {
                                existSameName = false;
                            }
                            // MinTurn keeps the difference with the smallest magnitude seen.
                            if (Math.Abs(difference) < Math.Abs(description.MinTurn) || description.MinTurn == 0)
                            {
                                description.MinTurn = (float)difference;
                            }

                            // Differences below minus AngleTolerance are left links. Left
                            // availability and the left name are only considered for a link that
                            // does not carry the inbound name (or lacks names), is not the
                            // outbound link, and follows a heading query that returned points.
                            if (difference < -AngleTolerance)
                            {
                                if (((!matchStart || !cardinalTakenCareOf)) && (si.linkid != outboundSourceLink.Street || si.linkno != outboundSourceLink.LinkNo) &&
                                    (pointCount > 0))
                                {
                                    // This passes unless the link is 'T' and starts at the arrival
                                    // point or 'F' and ends there, per the last points loaded, and
                                    // even then passes when diff is at most 20 or difference at
                                    // most -5.
                                    if (((si.Flags.DIR_TRAVEL != 'T' || !inboundDir.LastPoint.EqualsNoOverlay(LatLon.FromXY(latlonraw[0], latlonraw[1]))) &&
                                        (si.Flags.DIR_TRAVEL != 'F' || !inboundDir.LastPoint.EqualsNoOverlay(LatLon.FromXY(latlonraw[2 * pointCount - 2], latlonraw[2 * pointCount - 1])))) ||
                                        (diff <= 20 || difference <= -5))
                                    {
                                        // Only a diff of zero or more can set HasLeft. For an
                                        // inner intersection link under right-side driving,
                                        // HasLeft needs another link at the neighbour with a
                                        // compatible DIR_TRAVEL and no name equal to the inbound
                                        // or outbound name; otherwise CheckPossibilityOfTurn
                                        // decides.
                                        if (diff >= 0)
                                        {
                                            if (si.Flags.INTERINTER && description.DrivingSide == DrivingSide.Right)
                                            {
                                                StreetLink[] streetLinks = DataQuery.QueryLinks(new BoundingBox(new LatLon[] { ii.Location, ii.Location }));
                                                foreach (StreetLink streetLink in streetLinks)
                                                {
                                                    if (streetLink.Flags.DIR_TRAVEL == 'B' || streetLink.Flags.DIR_TRAVEL == si.Flags.DIR_TRAVEL)
                                                    {
                                                        if (streetLink.linkid != si.linkid || streetLink.linkno != si.linkno) // Not the link we are currently working on
                                                        {
                                                            if (streetLink.FirstPoint == ii.Location || streetLink.LastPoint == ii.Location)
                                                            {
                                                                bool found = false;
                                                                foreach (string name in streetLink.Names)
                                                                {
                                                                    if (name == inboundDir.Name || name == outboundDir.Name)
                                                                    {
                                                                        found = true;
                                                                        break;
                                                                    }
                                                                }
                                                                if (!found)
                                                                {
                                                                    if (streetLink.Flags.DIR_TRAVEL == 'B' || si.Flags.DIR_TRAVEL == streetLink.Flags.DIR_TRAVEL)
                                                                    {
                                                                        description.HasLeft = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (CheckPossibilityOfTurn(inboundDir, commonIntersection, si))
                                            {
                                                description.HasLeft = true;
                                            }
                                        }
                                    }
                                    // The left name is kept when exactly one qualifying left link
                                    // has names; a second one replaces it with EmptyNameDetails.
                                    if (names.RawNamesArray.Length != 0)
                                    {
                                        if (description.LeftStreetNameDetails == null)
                                        {
                                            description.LeftStreetNameDetails = names;
                                        }
                                        else
                                        {
                                            description.LeftStreetNameDetails = StreetNameDetails.EmptyNameDetails;
                                        }
                                    }
                                }
                                if (difference < maxLeftTurnAngle) // Turning left, -90 takes priority
                                {
                                    maxLeftTurnAngle = difference;
                                }
                            }
                            // Mirror of the left case for positive differences: diff must be zero
                            // or less to set HasRight and the neighbour search applies under
                            // left-side driving, where a 'T' link starting at the junction is
                            // skipped with continue, which also skips its right name and
                            // maxRightTurnAngle updates.
                            if (difference > AngleTolerance)
                            {
                                if (((!matchStart || !cardinalTakenCareOf)) && (si.linkid != outboundSourceLink.Street || si.linkno != outboundSourceLink.LinkNo) &&
                                    (pointCount > 0))
                                {
                                    if (((si.Flags.DIR_TRAVEL != 'T' || !inboundDir.LastPoint.EqualsNoOverlay(LatLon.FromXY(latlonraw[0], latlonraw[1]))) &&
                                        (si.Flags.DIR_TRAVEL != 'F' || !inboundDir.LastPoint.EqualsNoOverlay(LatLon.FromXY(latlonraw[2 * pointCount - 2], latlonraw[2 * pointCount - 1])))) ||
                                        (diff >= -20 || difference >= 5))
                                    {
                                        if (diff <= 0)
                                        {
                                            if (si.Flags.INTERINTER && description.DrivingSide == DrivingSide.Left)
                                            {
                                                if (si.FirstPoint == commonIntersection.Location && si.Flags.DIR_TRAVEL == 'T')
                                                {
                                                    continue;
                                                }
                                                StreetLink[] streetLinks = DataQuery.QueryLinks(new BoundingBox(new LatLon[] { ii.Location, ii.Location }));
                                                foreach (StreetLink streetLink in streetLinks)
                                                {
                                                    if (streetLink.Flags.DIR_TRAVEL == 'B' || streetLink.Flags.DIR_TRAVEL == si.Flags.DIR_TRAVEL)
                                                    {
                                                        if (streetLink.linkid != si.linkid || streetLink.linkno != si.linkno) // Not the link we are currently working on
                                                        {
                                                            if (streetLink.FirstPoint == ii.Location || streetLink.LastPoint == ii.Location)
                                                            {
                                                                bool found = false;
                                                                foreach (string name in streetLink.Names)
                                                                {
                                                                    if (name == inboundDir.Name || name == outboundDir.Name)
                                                                    {
                                                                        found = true;
                                                                        break;
                                                                    }
                                                                }
                                                                if (!found)
                                                                {
                                                                    if (streetLink.Flags.DIR_TRAVEL == 'B' || si.Flags.DIR_TRAVEL == streetLink.Flags.DIR_TRAVEL)
                                                                    {
                                                                        description.HasRight = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (CheckPossibilityOfTurn(inboundDir, commonIntersection, si))
                                            {
                                                description.HasRight = true;
                                            }
                                        }
                                    }
                                    if (names.RawNamesArray.Length != 0)
                                    {
                                        if (description.RightStreetNameDetails == null)
                                        {
                                            description.RightStreetNameDetails = names;
                                        }
                                        else
                                        {
                                            description.RightStreetNameDetails = StreetNameDetails.EmptyNameDetails;
                                        }
                                    }
                                }

                                if (difference > maxRightTurnAngle)
                                { // Turning right, 90 takes priority
                                    maxRightTurnAngle = difference;
                                }
                            }
                        }
                        else
                        {
                            // A link within AngleTolerance of straight back is taken off the
                            // count.
                            linkCount--;
                        }
                    }
                }
            }

            // With three loose links and one side link, not arriving on a maneuver, interchange or
            // ramp link: side turns beyond 45 degrees both ways, an enterable side link, a name
            // change along the route, and a side link whose first name differs from the inbound
            // name make this an end of street.
            if (tempLinks.Count == 3 && description.OtherLinks.Count == 1 && !inboundSourceLink.Flags.MANEUVER && !inboundSourceLink.Flags.INTERINTER && !inboundSourceLink.Flags.RAMP)
            {
                bool canEnterOtherLink = description.LinkCanBeTraversedFromHere(description.OtherLinks[0]);
                if ((maxLeftTurnAngle < -45 && maxRightTurnAngle > 45) && canEnterOtherLink && description.inbound.Name != description.outbound.Name && description.OtherLinks[0].Names.Length != 0 && description.inbound.Name != description.OtherLinks[0].Names[0])
                {
                    description.EndOfStreet = true;
                }
            }

            // These descrVars values are read by CalculateTypeAndAngles and cleared in its finally
            // block.
            description.descrVars.Entries = headings;
            description.MaxLeftTurnAngle = maxLeftTurnAngle;
            description.MaxRightTurnAngle = maxRightTurnAngle;
            description.descrVars.NoTwoWayLinks = noTwoWayLinks;
            description.descrVars.HasSameNameLink = existSameName;
            description.descrVars.IsHighway = isHighway;
            description.descrVars.SegmentOnComp = segmentOnComp;

            // The number of links found by the loose-link query takes priority; the counted
            // links are only used when that query found nothing.
            if (tempLinks.Count != 0)
            {
                return tempLinks.Count;
            }
            else
            {
                return linkCount;
            }
        }

        /// <summary>
        /// Loads the link's names and points into rawNames and latlonraw, then finds which end
        /// equals point. The first point gives indexes 0 and 2; the last gives 2n-2 and 2n-4, so 4
        /// and 2 for three points. Returns false with both indexes 0 when point is at neither end.
        /// </summary>
        private bool CalculateHeadingFromLink(ref int pointCount, ref GBMarshalHelper.gb_address rawNames, FeatureInfo linkID, uint linkNo, LatLon point, out int refPoint, out int dirPos2)
        {
            RoutingNativeBridge.QueryLinkInfo(linkID, linkNo, ref rawNames, latlonraw, ref pointCount);
            if (point.EqualsNoOverlay(LatLon.FromXY(latlonraw[0], latlonraw[1])))
            {
                refPoint = 0; dirPos2 = 2;
            }
            else if (point.EqualsNoOverlay(LatLon.FromXY(latlonraw[2 * pointCount - 2], latlonraw[2 * pointCount - 1])))
            {
                refPoint = 2 * pointCount - 2; dirPos2 = 2 * pointCount - 4;
            }
            else
            {
                refPoint = 0; dirPos2 = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when s and p are equal, or are the same name with a single direction letter that is
        /// the same or opposite. Prefixed splits off the first character and drops two, Suffixed
        /// the last character and drops two, so prefix and suffix forms can match each other. A
        /// letter missing from cardinalDirectionOrder gives index -1, which is compared with index
        /// 1.
        /// </summary>
        private bool IsCardinalVariant(string s, string p)
        {
            if (s == p)
            {
                return true;
            }
            var s1 = s; var p1 = p;
            string s1l = null, p1l = null;
            if (StreetNameDetails.Prefixed(s1))
            {
                s1l = s1.Substring(0, 1);
                s1 = s1.Substring(2);
            }
            else if (StreetNameDetails.Suffixed(s1))
            {
                s1l = s1.Substring(s1.Length - 1, 1);
                s1 = s1.Substring(0, s1.Length - 2);
            }
            else
            {
                return false;
            }
            if (StreetNameDetails.Prefixed(p1))
            {
                p1l = p1.Substring(0, 1);
                p1 = p1.Substring(2);
            }
            else if (StreetNameDetails.Suffixed(p1))
            {
                p1l = p1.Substring(p1.Length - 1, 1);
                p1 = p1.Substring(0, p1.Length - 2);
            }
            else
            {
                return false;
            }

            if (s1 == p1)
            {
                int idx = Array.IndexOf(cardinalDirectionOrder, s1l);
                if ((cardinalDirectionOrder[(idx + 2) % 4] == p1l) || (s1l == p1l))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// For an illegal route, asks the session to remember every recorded step against the
        /// route's violations; a step for which RememberIllegalUturn returns true, or having no
        /// steps at all, latches busted and fails. A legal route returns true with no calls, and
        /// once busted every call returns false.
        /// </summary>
        public bool TryRememberIllegalUturns()
        {
            if (busted)
            {
                return false;
            }
            if (IsIllegal)
            {
                if (instructions.Steps.Count > 0)
                {
                    bool succeeded = true;
                    foreach (RouteSegmentBase step in instructions.Steps)
                    {
                        if (routing.RememberIllegalUturn(step, directions.m_allViolations))
                        {
                            succeeded = false;
                        }
                    }
                    if (!succeeded)
                    {
                        busted = true;
                    }
                    return succeeded;
                }
                else
                {
                    busted = true;
                }
            }
            return !IsIllegal;
        }

        /// <summary>
        /// Pairs a street link with the heading CountLinks measured for it at the junction, as
        /// stored in descrVars.Entries.
        /// </summary>
        internal class LinkHeading
        {
            public readonly StreetLink Link;
            public readonly double Heading;

            public LinkHeading(StreetLink link, double heading)
            {
                Link = link;
                Heading = heading;
            }
        }
    }
}
