/*
 * Labels the waypoints of a GPS tracking with block types and finds its breaks. CalculateMarkers
 * runs the steps in a fixed order: clearing break labels, grouping points around unloading spots
 * into dump zones, labelling approach, collection, connection, dump driving, dump and return
 * sections, then tour interruptions from meta tags, breaks matched to pause locations and one
 * co-driver drop-off. Each step writes BlockType or Type on the waypoints in place, and later
 * steps read what earlier ones wrote. TrackingBreak holds the waypoints of one detected break.
 */
namespace zalnetec.awm.Transport.Trackings.Markers
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zalnetec.Library.Data;
    using Zalnetec.Library.Visuals;

    using zalnetec.awm.Analysis.Trackings.Blocks;

    using zalnetec.awm.Geographic.Locations;
    using zalnetec.awm.Gis;
    using zalnetec.awm.Transport.Trackings;

    using Zennetia.SyraLor;

    #endregion

    /// <summary>
    /// TrackingMarker stellt Methoden zur Analyse und Markierung der Strecken/Abschnitte einer GPS-Aufzeichnung (Tracking) bereit.
    /// </summary>
    public class TrackingMarker
    {
        #region Public Properties

       
        /// <summary>
        /// Pause locations feed the break matching, and co-driver drop-off locations feed the
        /// drop-off search. With the empty default, breaks get no location and no drop-off is
        /// marked.
        /// </summary>
        public IEnumerable<TourLocation> TourLocations { get; set; } = new List<TourLocation>();

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the detected breaks ordered by start time. If an exception occurs, it is shown
        /// to the user and the list found up to that point is returned, which is empty when the
        /// failure came before break detection.
        /// </summary>
        public List<TrackingBreak> CalculateMarkers(
            Tracking tracking,
            int minimumConnectionLength,
            int dumpZone,
            int breakTimeRange,
            int breakMovementRange,
            int searchRadiusForTourLocations)
        {
            List<TrackingBreak> breaks = new List<TrackingBreak>();
            try
            {
                // Notifications stay off while the waypoints are rewritten. The finally block
                // turns them back on and raises a single list change, even when a step fails.
                tracking.IsPropertyChangedNotificationEnabled = false;

                this.ClearBreaks(tracking);

                var dumpGroups = this.GetDumpGroups(tracking, dumpZone);
                this.SetMarkers(tracking, minimumConnectionLength, dumpGroups);

                tracking.MinimumConnectionLength = minimumConnectionLength;
          
                tracking.DumpZone = dumpZone;

                // Runs after SetMarkers so its TourInterruption labels replace the section labels,
                // and before CalculateBreaks, which treats such points differently.
                FindAndMarkTourInterruptions(tracking);

                breaks = this.CalculateBreaks(
                    tracking,
                    breakTimeRange,
                    breakMovementRange,
                    searchRadiusForTourLocations,
                    this.TourLocations.Where(x => x.IsPause).ToList());

                this.CalculateCoDriverDropOff(
                    tracking,
                    this.TourLocations.Where(x => x.IsCoDriverDropOff),
                    searchRadiusForTourLocations);

                // Break ranges are written last and override the labels set above; a break whose
                // first and last waypoint are the same object is not marked.
                foreach (TrackingBreak b in breaks)
                {
                    var breakStart = b.Waypoints.FirstOrDefault();
                    var breakEnd = b.Waypoints.LastOrDefault();
                    if (breakStart != null && breakEnd != null && breakStart != breakEnd)
                    {
                        this.SetBreak(b.Tracking, breakStart, breakEnd);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Berechnen der Marker", ex);
            }
            finally
            {
                tracking.IsPropertyChangedNotificationEnabled = true;
                tracking.RaiseListChangedEvent();
            }

            return breaks;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A TOUR_INTERRUPTION meta value of "1" opens an interruption and "0" closes it. Both
        /// marker points and every point between them get TourInterruption, checking every point
        /// except the last.
        /// </summary>
        private static void FindAndMarkTourInterruptions(Tracking tracking)
        {
            var inTourInterruption = false;
            for (var i = 0; i < tracking.Count - 1; i++)
            {
                if (tracking[i].MetaTag == MetaTag.TOUR_INTERRUPTION && tracking[i].MetaValue == "1")
                {
                    tracking[i].BlockType = TrackingBlockType.TourInterruption;
                    inTourInterruption = true;
                }

                if (tracking[i].MetaTag == MetaTag.TOUR_INTERRUPTION && tracking[i].MetaValue == "0")
                {
                    tracking[i].BlockType = TrackingBlockType.TourInterruption;
                    inTourInterruption = false;
                }

                if (inTourInterruption)
                {
                    tracking[i].BlockType = TrackingBlockType.TourInterruption;
                }
            }
        }

        /// <summary>
        /// Clears earlier drop-off marks, then searches only the points just before the last
        /// unloading spot. Scanning backwards from there, it collects points until it meets a
        /// BEIDSEITIG or RECHTSSEITIG point. For example, the types RECHTSSEITIG, WEGPUNKT,
        /// WEGPUNKT, ENTLADESTELLE yield the two WEGPUNKT points. Without an unloading spot,
        /// nothing is marked.
        /// </summary>
        private void CalculateCoDriverDropOff(Tracking t, IEnumerable<TourLocation> locations, double maxDistance)
        {
            t.Where(x => x.Type == PointBaseType.BEIFAHRER_AUSSTIEG).ToList()
                .ForEach(x => x.Type = PointBaseType.WEGPUNKT);
            var returnPoints = new List<TrackingWaypoint>();
            var returnPointsFound = false;
            for (var i = t.Count - 1; i >= 0; i--)
            {
                if (!returnPointsFound && t[i].Type == PointBaseType.ENTLADESTELLE)
                {
                    returnPointsFound = true;
                }
                else if (returnPointsFound && (t[i].Type != PointBaseType.BEIDSEITIG) && (t[i].Type != PointBaseType.RECHTSSEITIG))
                {
                    returnPoints.Insert(0, t[i]);
                }
                else if (returnPointsFound)
                {
                    break;
                }
            }

            // At most one point is tagged: the first location that has a WEGPUNKT return point
            // within maxDistance wins, and the method stops.
            foreach (TourLocation tl in locations.Where(x => x.IsCoDriverDropOff))
            {
                var endPoint =
                    tl.Position.GetNearestPoint(returnPoints.Where(x => x.Type == PointBaseType.WEGPUNKT), maxDistance);
                if (endPoint != null)
                {
                    endPoint.Type = PointBaseType.BEIFAHRER_AUSSTIEG;
                    return;
                }
            }
        }

        private List<TrackingBreak> CalculateBreaks(
            Tracking t,
            int minLeapInMinutes,
            int maxBreakLocationRadius,
            int searchRadiusBreakLocations,
            IReadOnlyCollection<TourLocation> breakLocations)
        {
            List<TrackingBreak> breaks = new List<TrackingBreak>();

            // With both limits zero, no break detection takes place.
            if (minLeapInMinutes == 0 && maxBreakLocationRadius == 0)
            {
                return breaks;
            }

            var newBreak = new TrackingBreak();
            for (var i = 0; i < t.Count - 1; i++)
            {
                var wp = t[i];

               
               if(wp.BlockType != zalnetec.awm.Analysis.Trackings.Blocks.TrackingBlockType.TourInterruption)
                {
                    // A stop point extends the open break if it lies within maxBreakLocationRadius
                    // metres of the break's first point; when no break is open, any stop point
                    // starts one.
                    if (wp.Type == PointBaseType.STOPPUNKT)
                    {
                        if (!newBreak.Waypoints.Any()
                            || (newBreak.Waypoints.Any()
                                && newBreak.Waypoints.First().Position.QuickDistanceTo(wp.Position, DistanceUnit.METERS)
                                <= maxBreakLocationRadius))
                        {
                            newBreak.Waypoints.Add(wp);
                            continue;
                        }
                    }

                    if (newBreak.Waypoints.Any())
                    {
                        // A point reached at least minLeapInMinutes after the break's last point
                        // also joins it. For example, with 10 minutes, a break opened at 12:00
                        // takes a point at 12:15.
                        if ((wp.Time - newBreak.End).TotalMinutes >= minLeapInMinutes)
                        {
                            newBreak.Waypoints.Add(wp);
                            continue;
                        }
                    }

                    // A gap of at least minLeapInMinutes to the next point closes the open break,
                    // keeping it only if it lasted long enough, and opens a new break at this
                    // point.
                    if ((t[i + 1].Time - wp.Time).TotalMinutes >= minLeapInMinutes)
                    {
                        if (newBreak.Duration.TotalMinutes >= minLeapInMinutes)
                        {
                            breaks.Add(newBreak);
                        }

                        newBreak = new TrackingBreak();
                        newBreak.Waypoints.Add(wp);
                        continue;
                    }
                }
                

                // Any other point, including every point in a tour interruption, closes the open
                // break. Continuing the example, a point at 12:16 followed by a short gap stores
                // the 15-minute break.
                if (newBreak.Waypoints.Count > 0)
                {
                    if (newBreak.Duration.TotalMinutes >= minLeapInMinutes)
                    {
                        breaks.Add(newBreak);
                    }

                    newBreak = new TrackingBreak();
                }
            }

            // A break still open at the end is stretched to the last point, which the loop never
            // visits.
            if (newBreak.Waypoints.Count > 0)
            {
                newBreak.Waypoints.Add(t[t.Count - 1]);
                if (newBreak.Duration.TotalMinutes >= minLeapInMinutes)
                {
                    breaks.Add(newBreak);
                }
            }

            // Each kept break is linked to the tracking and to the first pause location that
            // matches any of its points.
            foreach (var trackingBreak in breaks)
            {
                trackingBreak.Tracking = t;
                foreach (TourLocation tl in breakLocations)
                {
                    if (this.IsBreakLocation(trackingBreak, tl, searchRadiusBreakLocations))
                    {
                        trackingBreak.Location = tl;
                        break;
                    }
                }
            }

            return breaks.OrderBy(x => x.Start).ToList();
        }

        /// <summary>
        /// True as soon as one waypoint lies inside the location's region, when it has one, or
        /// within maxDistance metres of its position.
        /// </summary>
        private bool IsBreakLocation(TrackingBreak b, TourLocation tl, double maxDistance)
        {
            foreach (TrackingWaypoint wp in b.Waypoints)
            {
                if (((tl.Region != null) && tl.Region.Contains(wp.Position))
                    || (tl.Position.DistanceTo(wp.Position, DistanceUnit.METERS) <= maxDistance))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Labels the points in one pass. Non-collection points gather in pendingWaypoints until
        /// the next collection point or dump zone decides their label from the current state.
        /// Before the first collection point they become Approach. Between collection points they
        /// become Collection or Connection, and before a dump zone they become DumpDriving. Points
        /// left at the end become Return.
        /// </summary>
        private void SetMarkers(Tracking t, int minimumConnectionLength, Dictionary<int, int> dumpZones)
        {
            List<TrackingWaypoint> pendingWaypoints = new List<TrackingWaypoint>();
            TrackingBlockType currentBlockType = TrackingBlockType.Approach;
            for (int i = 0; i < t.Count; i++)
            {
                // dumpZones maps a zone's first index to its last; the whole range becomes Dump,
                // and the loop continues after it.
                if (dumpZones.ContainsKey(i))
                {
                    pendingWaypoints.ForEach(w => w.BlockType = TrackingBlockType.DumpDriving);
                    if (pendingWaypoints.Any() && PointBaseTypes.Collection.Contains(pendingWaypoints.First().Type))
                    {
                        pendingWaypoints.First().BlockType = TrackingBlockType.Collection;
                    }

                    for (int j = i; j <= dumpZones[i]; j++)
                    {
                        t[j].BlockType = TrackingBlockType.Dump;
                    }

                    pendingWaypoints = new List<TrackingWaypoint>();
                    currentBlockType = TrackingBlockType.DumpDriving;

                    i = dumpZones[i];
                }
                else if (PointBaseTypes.Collection.Contains(t[i].Type))
                {
                    if (currentBlockType == TrackingBlockType.Approach)
                    {
                        pendingWaypoints.ForEach(w => w.BlockType = TrackingBlockType.Approach);
                        pendingWaypoints = new List<TrackingWaypoint>();
                        currentBlockType = TrackingBlockType.Collection;
                        pendingWaypoints.Add(t[i]);
                    }
                    else if (currentBlockType == TrackingBlockType.Collection)
                    {
                        // With a limit of 50 metres, take collection point A, then B and C, then
                        // collection point D. If the path A–C measures 40 metres, A to D all
                        // become Collection. If it measures 80 metres, A stays Collection, B and C
                        // become Connection, and D starts the next group.
                        if (pendingWaypoints.Distance(DistanceUnit.METERS) <= minimumConnectionLength)
                        {
                            pendingWaypoints.Add(t[i]);
                            pendingWaypoints.ForEach(w => w.BlockType = TrackingBlockType.Collection);
                            pendingWaypoints = new List<TrackingWaypoint>();
                            currentBlockType = TrackingBlockType.Collection;
                        }
                        else
                            {
                            pendingWaypoints.ForEach(w => w.BlockType = TrackingBlockType.Connection);
                            if (PointBaseTypes.Collection.Contains(pendingWaypoints.First().Type))
                            {
                                pendingWaypoints.First().BlockType = TrackingBlockType.Collection;
                            }

                            pendingWaypoints = new List<TrackingWaypoint>();
                            pendingWaypoints.Add(t[i]);
                            currentBlockType = TrackingBlockType.Collection;
                        }
                    }
                    else
                    {
                        // Reached only after a dump zone, so the points gathered since then become
                        // DumpDriving.
                        pendingWaypoints.ForEach(w => w.BlockType = currentBlockType);
                        pendingWaypoints = new List<TrackingWaypoint>();
                        pendingWaypoints.Add(t[i]);
                        currentBlockType = TrackingBlockType.Collection;
                    }
                }
                else
                {
                    pendingWaypoints.Add(t[i]);
                }
            }
            if (pendingWaypoints.Count > 0)
            {
                pendingWaypoints.ForEach(w => w.BlockType = TrackingBlockType.Return);
            }
        }

        /// <summary>
        /// Builds dump zones mapping first index to last index from the neighbours within dumpZone
        /// of each ENTLADESTELLE point. A group that starts inside the previous group is merged
        /// into it, and a repeated start keeps the larger end. For example, neighbours 10..20 give
        /// {10:20}; 18..30 then becomes {10:30}, and 40..45 adds {40:45}.
        /// </summary>
        private Dictionary<int, int> GetDumpGroups(Tracking tracking, int dumpZone)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            int firstWpIndex = -1;

            int lastWpIndex = -1;
            foreach (TrackingWaypoint wp in tracking.WithPointBaseType(PointBaseType.ENTLADESTELLE))
            {
                var neighbours = wp.GetNeighboursInRangeInLine(tracking, dumpZone, true, true);
                if (neighbours.Count>0)
                {
                    int lowerWpIndex = tracking.IndexOf(neighbours.First());
                    int upperWpIndex = tracking.IndexOf(neighbours.Last());
                    if (firstWpIndex < lowerWpIndex && lastWpIndex >= lowerWpIndex)
                    {
                        lowerWpIndex = firstWpIndex;
                    }

                    if (result.ContainsKey(lowerWpIndex))
                    {
                        int index = result[lowerWpIndex];
                        result[lowerWpIndex] = upperWpIndex > index ? upperWpIndex : index;
                    }
                    else
                    {
                        result.Add(lowerWpIndex, upperWpIndex);
                    }

                    firstWpIndex = lowerWpIndex;
                    lastWpIndex = upperWpIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets earlier break labels to Unknown before a new run, so SetMarkers and later steps
        /// can label those points again.
        /// </summary>
        private void ClearBreaks(Tracking tracking)
        {
            tracking.Where(t => t.BlockType == TrackingBlockType.Break || t.BlockType == TrackingBlockType.Break)
               .ToList()
               .ForEach(w => w.BlockType = TrackingBlockType.Unknown);
        }

        /// <summary>
        /// Labels every point from the first given waypoint to the last, inclusive, using their
        /// indexes in the tracking.
        /// </summary>
        private void SetBreak(Tracking t, TrackingWaypoint breakBegin, TrackingWaypoint breakEnd)
        {
            int start = t.IndexOf(breakBegin);
            int end = t.IndexOf(breakEnd);
            for (int i = start; i <= end; i++)
            {
                t[i].BlockType = TrackingBlockType.Break;
            }
        }

        /// <summary>
        /// True when any waypoint has no label or still has Unknown.
        /// </summary>
        public bool HasInvalidTrackBlockTypes(Tracking tracking)
        {
            return tracking.Any(w => w.BlockType == null || w.BlockType == TrackingBlockType.Unknown);
        }

        #endregion
    }

    /// <summary>
    /// One detected break: its waypoints in tracking order, their tracking and an optional pause
    /// location. Start, End and Duration come from the first and last waypoint, so an empty break
    /// reports default times and a zero duration.
    /// </summary>
    public class TrackingBreak : PropertyChangedNotifier
    {
        #region Public Properties

        public Tracking Tracking { get; set; }

        public DateTime Start
        {
            get
            {
                if (this.Waypoints.Count > 0)
                {
                    return this.Waypoints.First().Time;
                }

                return default(DateTime);
            }
        }

        public DateTime End
        {
            get
            {
                if (this.Waypoints.Count > 0)
                {
                    return this.Waypoints.Last().Time;
                }

                return default(DateTime);
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this.End - this.Start;
            }
        }

        public TourLocation Location { get; set; }

        public List<TrackingWaypoint> Waypoints { get; set; } = new List<TrackingWaypoint>();

        #endregion
    }
}
