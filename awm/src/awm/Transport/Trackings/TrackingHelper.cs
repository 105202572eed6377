using Zalnetec.Library.Extensions;

using zalnetec.awm.Analysis;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Tours;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Eine Sammlung von Methoden um Tracking-Objekte zu bearbeiten
    /// </summary>
    public class TrackingHelper : Zalnetec.Library.Controllers.Verbose
    {
        public TrackingHelper() : base(false)
        {
        }

        /// <summary>
        /// Berechnet die Wegstreckenzeit für die Trackingpunkte 
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="searchRadius">Der Suchradius um den Zeitpunkt vorwärts und rückwärts auf Teillstrecken zu finden</param>
        public static void CalculateWaypointDurations( Tracking tracking, int searchRadius)
        {
            // Notifications are switched off while every waypoint is rewritten, and the old
            // setting is restored in finally with a single "Waypoints" change raised, even when an
            // exception stops the loop.
            bool oldNotification = tracking.IsPropertyChangedNotificationEnabled;
            try
            {
                tracking.IsPropertyChangedNotificationEnabled = false;
                // Every duration is reset first, so points that are not collection points end with
                // zero rather than a value from an earlier run.
                foreach (TrackingWaypoint waypoint in tracking)
                {
                    waypoint.Duration = TimeSpan.Zero;
                }

                // Only collection points get a duration, namely the time the vehicle stayed within
                // searchRadius metres of that point.
                foreach (TrackingWaypoint waypoint in tracking.WithPointBaseTypes<TrackingWaypoint>( zalnetec.awm.Transport.PointBaseTypes.Collection))
                {
                    TrackingWaypoint wpStart = null;
                    TrackingWaypoint wpEnd = null;

                    // IndexOf is a linear search for each collection point, so the whole pass is
                    // quadratic in the number of points.
                    int ind= tracking.IndexOf(waypoint);

                    // ab ins Radius eins vordersten? Indizes werden rückwärts durchsucht
                    int searchIndex = ind;
                    // The search walks backwards while consecutive neighbours stay inside the
                    // radius and stops at the first point outside it. A point that is within the
                    // radius but lies beyond a gap is not reached.
                    while (searchIndex - 1 >= 0 &&
                        tracking[searchIndex - 1].Position.QuickDistanceTo(tracking[ind].Position, Zennetia.SyraLor.DistanceUnit.METERS) <= searchRadius)
                        searchIndex--;

                    wpStart = tracking[searchIndex];

                    // ab ins letzte Listen-Radius
                    searchIndex = ind;
                    // The forward search mirrors the backward one. If no neighbour is inside the
                    // radius, wpStart and wpEnd are the point itself and the duration is zero.
                    while (searchIndex + 1 < tracking.Count &&
                        tracking[searchIndex + 1].Position.QuickDistanceTo(tracking[ind].Position, Zennetia.SyraLor.DistanceUnit.METERS) <= searchRadius)
                        searchIndex++;

                    wpEnd = tracking[searchIndex];

                    // For example, start 08:00:10 and end 08:02:40 give 2:30. A tracking that is
                    // not sorted by time can make this negative.
                    waypoint.Duration = new TimeSpan((wpEnd.Time).Ticks - (wpStart.Time).Ticks);
                }
            }
            finally
            {
                tracking.IsPropertyChangedNotificationEnabled = oldNotification;
                tracking.OnPropertyChanged("Waypoints");
            }
        }

        /// <summary>
        /// Löscht alle Fahrsammelpunkte im Tracking
        /// </summary>
        /// <param name="tracking"></param>
        public static void DeleteExistingCollectionPoints(Tracking tracking)
        {
            foreach (TrackingWaypoint waypoint in tracking)
            {
                if (PointBaseTypes.Collection.Contains(waypoint.Type))
                {
                    waypoint.Type = PointBaseType.WEGPUNKT;
                    waypoint.CollectionEvents.Clear();
                }
            }
        }

        /// <summary>
        /// Interpoliert zwei Wegstreckenpunkte
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TrackingWaypoint Interpolate(TrackingWaypoint a, TrackingWaypoint b)
        {
            // The midpoint is the plain average of latitude and longitude, with no great-circle
            // step.
            TrackingWaypoint interpolation = new TrackingWaypoint() { Type = PointBaseType.WEGPUNKT };
            interpolation.Position = new Zennetia.SyraLor.LatLon((a.Position.Lat + b.Position.Lat) / 2, (a.Position.Lon + b.Position.Lon) / 2);
            // The midpoint time is taken as min plus half the gap, so the order of a and b does
            // not matter. For example, 10:00 and 10:10 give 10:05.
            interpolation.Time = new DateTime(Math.Min(a.Time.Ticks, b.Time.Ticks) + Math.Abs(a.Time.Ticks - b.Time.Ticks) / 2);

            return interpolation;
        }

        /// <summary>
        /// Splittet ein Tracking anhand eines Trennpunkts, von den Wegstreckenpunkten wird jeweils ein Duplikat erstellt, 
        /// das Original Tracking bleibt unverändert
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="splitPoint"></param>
        /// <returns>Die durch die Trennung entstandenen Trackings, liegt der Trennpunkt am Ende des Trackings wird nur ein Tracking zurückgegeben, wird er nicht gefunden eine leere Liste.</returns>
        public static IList<Tracking> Split(Tracking tracking, TrackingWaypoint splitPoint)
        {
            IList<Tracking> retVal = new List<Tracking>();

            int splitPointIndex = tracking.IndexOf(splitPoint);
            Tracking newTrackingPart = null;
            // If the split point is not in the tracking, the result is an empty list and no copies
            // are made.
            if (splitPointIndex != -1)
            {
                for (int i = 0; i < tracking.Count; i++)
                {
                    if (newTrackingPart == null)
                    {
                        newTrackingPart = new Tracking();
                        // Parts are named with a running number, for example "Tour (1)" and "Tour
                        // (2)".
                        newTrackingPart.Name = $"{ tracking.Name } ({ retVal.Count + 1 })";
                        newTrackingPart.Description = tracking.Description;
                        newTrackingPart.Recorded = tracking.Recorded;
                        newTrackingPart.Tour = tracking.Tour;
                        newTrackingPart.Vehicle = tracking.Vehicle;
                    }

                    // Every part gets copies of the waypoints, so the source tracking stays
                    // unchanged.
                    newTrackingPart.Add(new TrackingWaypoint(tracking[i]));

                    // The split point closes the first part and therefore belongs to that part
                    // only. The last index always closes the final part, so if the split point is
                    // the last point, a single part is returned.
                    if (i == splitPointIndex || i == tracking.Count - 1)
                    {
                        retVal.Add(newTrackingPart);
                        newTrackingPart = null;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Tackings zerschneiden, wenn ein neuer Tag beginnt
        /// </summary>
        /// <param name="tracking"></param>
        /// <returns></returns>
        public static List<Tracking> SplitByDate(Tracking tracking)
        {
            List<Tracking> retVal = new List<Tracking>();
            if (tracking.Count > 0)
            {
                // Points are grouped by calendar date. A date that appears again after a different
                // date, for example when the points are not in time order, is appended to its
                // earlier group rather than given a new tracking.
                Dictionary<DateTime, List<TrackingWaypoint>> days = new Dictionary<DateTime, List<TrackingWaypoint>>();
                List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();
                DateTime dt = tracking[0].Time.Date;
                foreach (TrackingWaypoint waypoint in tracking)
                {
                    // Points are appended until the date changes, then the finished run is flushed
                    // into its day.
                    if (waypoint.Time.Date.Equals(dt))
                        waypoints.Add(waypoint);
                    else
                    {
                        if (!days.ContainsKey(dt))
                            days.Add(dt, new List<TrackingWaypoint>());
                        days[dt].AddRange(waypoints);
                        dt = waypoint.Time.Date;
                        waypoints = new List<TrackingWaypoint>();
                        waypoints.Add(waypoint);
                    }
                }
                // The last run is never flushed inside the loop, so it is added here.
                if (waypoints.Count > 0)
                {
                    if (!days.ContainsKey(dt))
                        days.Add(dt, new List<TrackingWaypoint>());
                    days[dt].AddRange(waypoints);
                }

                foreach (KeyValuePair<DateTime, List<TrackingWaypoint>> day in days)
                {
                    Tracking dayTracking = new Tracking();
                    dayTracking.BenchmarkState = tracking.BenchmarkState;
                    dayTracking.Description = tracking.Description;
                    dayTracking.Recorded = day.Key;
                    dayTracking.Tour = tracking.Tour;
                    dayTracking.Vehicle = tracking.Vehicle;
                    // The grouped waypoints are added as the same objects, not as copies. The day
                    // trackings share them with the source tracking.
                    dayTracking.Add(day.Value);
                    // The name is built only after Recorded, Tour and Vehicle are set, because
                    // GenerateStandardTrackingName reads all three.
                    dayTracking.Name = GenerateStandardTrackingName(dayTracking);
                    retVal.Add(dayTracking);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fügt Tracking zusammen, welche zuvor durch SplitByDate geteilt worden sind. Sortiert aber nicht die Waypoints im Tracking.
        /// </summary>
        /// <param name="trackings"></param>
        /// <returns></returns>
        public static List<Tracking> CombineSplittedTrackings(List<Tracking> trackings)
        {
            for (int i = 0; i < trackings.Count; i++)
            {
                Tracking tracking = trackings[i];
                for (int j = i + 1; j < trackings.Count; j++)
                {
                    // Umfangreiche Prüfungen, um ungewollte Merges zu verhindern
                    Tracking otherTracking = trackings[j];
                    // A merge needs the same recording date and the same non-null vehicle. Tours
                    // must both be null or be equal.
                    if (otherTracking.Recorded.Equals(tracking.Recorded) && otherTracking.Vehicle != null && tracking.Vehicle != null && otherTracking.Vehicle.Equals(tracking.Vehicle))
                    {
                        if (otherTracking.Tour != null && tracking.Tour != null)
                        {
                            if (!otherTracking.Tour.Equals(tracking.Tour))
                                continue;
                        }
                        else if (otherTracking.Tour == null && tracking.Tour != null)
                            continue;
                        else if (tracking.Tour == null && otherTracking.Tour != null)
                            continue;

                        // Überlappende Trackings nicht zusammenführen
                        if (tracking[0].Time.CompareTo(otherTracking.Last().Time) < 0)
                            if (tracking.Last().Time.CompareTo(otherTracking[0].Time) > 0)
                                continue;

                        // The points of otherTracking go into tracking, which is then compared
                        // with the later entries again. This lets more than two day parts merge
                        // into one.
                        MergeWaypoints(tracking, otherTracking);
                        trackings.Remove(otherTracking);
                        // Removing otherTracking shifts the following entries down, so j is
                        // stepped back to avoid skipping one.
                        j--;
                    }
                }
            }
            return trackings;
        }

        /// <summary>
        /// Erstellt einen Standardnamen für ein Tracking basierend auf Wochentag, Datum, Fraktion und Fahrzeug
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GenerateStandardTrackingName(Tracking t)
        {
            StringBuilder sb = new StringBuilder();

            // The output is a two-letter German weekday in upper case, for example "MO 240115
            // <fraction> <vehicle>". Missing parts are written as "??".
            sb.Append(CultureInfo.CreateSpecificCulture("de-DE").DateTimeFormat.DayNames[(int)t.Recorded.DayOfWeek].ToString().Substring(0, 2).ToUpper());
            sb.Append(" ");
            sb.Append(t.Recorded.ToString("yyMMdd"));
            sb.Append(" ");
            if (t.Tour != null && t.Tour.FirstFraction != null)
                sb.Append(t.Tour.FirstFraction.Name);
            else
                sb.Append("??");
            sb.Append(" ");
            if (t.Vehicle != null)
                sb.Append(t.Vehicle.Name.Replace("-", "").Replace(" ", ""));
            else
                sb.Append("??");

            return sb.ToString();
        }

        /// <summary>
        /// Sucht das korrespondierende Tracking desselben Fahrzeugs und Tages zu einem Referenztracking
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="tracking"></param>
        /// <returns></returns>
        public static Tracking GetMatch(ResourceManager resources, Tracking tracking)
        {
            // Candidates are looked up by vehicle and date with no tour filter. FindMatch applies
            // the tour check.
            IList<Tracking> matchCandidates = resources.GetTrackings(tracking.Vehicle, (Tour)null, tracking.Recorded);
            return FindMatch(matchCandidates, tracking);
        }

        /// <summary>
        /// Sucht innerhalb der angegebenen Auswahl nach einem passenden Tracking anhand der Tour und des zeitlichen Abstands. Überlappende Trackings werden nicht berücksichtigt.
        /// </summary>
        /// <param name="matchCandidates">Auswahl, auf die die obigen Kriterien angewendet werden.</param>
        /// <param name="tracking">Referenztracking, zu dem ein passendes Tracking gesucht wird</param>
        private static Tracking FindMatch(IList<Tracking> matchCandidates, Tracking tracking)
        {
            if (matchCandidates.Count > 0)
            {
                // With a single candidate, a tour mismatch falls through to the check below, which
                // tests the same candidate again and then returns null.
                if (matchCandidates.Count == 1)
                    if (matchCandidates[0].Tour == null || tracking.Tour == null || matchCandidates[0].Tour.Equals(tracking.Tour))
                    {
                        // Overlapping time spans mean the candidate cannot continue the reference,
                        // so there is no match.
                        if (tracking[0].Time.CompareTo(matchCandidates[0].Last().Time) < 0
                            && tracking.Last().Time.CompareTo(matchCandidates[0][0].Time) > 0)
                            return null;
                        return matchCandidates[0];
                    }

                // The tour is checked on the first candidate here and on every candidate in the
                // loop below.
                if (matchCandidates[0].Tour == null || tracking.Tour == null || matchCandidates[0].Tour.Equals(tracking.Tour))
                {
                    Tracking nearestTracking = null;
                    double nearestSameness = double.MaxValue;
                    double sameness = 0;
                    foreach (Tracking t in matchCandidates)
                    {
                        if (tracking[0].Time.CompareTo(t.Last().Time) < 0 && tracking.Last().Time.CompareTo(t[0].Time) > 0)
                            continue;
                        if (t.Tour != null && tracking.Tour != null && !t.Tour.Equals(tracking.Tour))
                            continue;
                        // Closeness is the smaller of two gaps: the candidate's end to the
                        // reference start, and the candidate's start to the reference end. The
                        // candidate with the smallest gap wins.
                        sameness = Math.Abs(t.Last().Time.Subtract(tracking[0].Time).TotalSeconds);
                        if (sameness < nearestSameness)
                        {
                            nearestSameness = sameness;
                            nearestTracking = t;
                        }

                        sameness = Math.Abs(t[0].Time.Subtract(tracking.Last().Time).TotalSeconds);
                        if (sameness < nearestSameness)
                        {
                            nearestSameness = sameness;
                            nearestTracking = t;
                        }
                    }
                    if (nearestTracking != null)
                        return nearestTracking;
                }
            }
            return null;
        }

        /// <summary>
        /// Importiert Fahrsammelpunkte aus einer Datei mit einem Zeitpunkt pro Zeile
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tracking"></param>
        /// <returns>Anzahl der Zeitpunkte, zu denen kein Wegstreckenpunkt gefunden wurde</returns>
        public static int ImportCollectionPointsByTimeline( string filename, Tracking tracking)
        {
            int notMatched = 0;
            StreamReader reader = null;

            try
            {
                // Encoding.Default is the system ANSI code page of the machine.
                reader = new StreamReader(filename, Encoding.Default);
                string line = null;

                while ((line = reader.ReadLine()) != null)
                {
                    // Each line is parsed with the current culture. A line that cannot be parsed,
                    // including an empty line, throws and ends the import.
                    DateTime dt = DateTime.Parse( line);
                    TrackingWaypoint nearestWaypoint = null;
                    TimeSpan nearestTimeSpan = TimeSpan.MaxValue;

                    foreach (TrackingWaypoint wp in tracking)
                    {
                        TimeSpan timespan = wp.Time.Subtract(dt);
                        // Candidates are compared in minutes, but the limit below is in seconds.
                        if (Math.Abs(timespan.TotalMinutes) < Math.Abs(nearestTimeSpan.TotalMinutes))
                        {
                            nearestTimeSpan = timespan;
                            nearestWaypoint = wp;
                        }

                        // An exact time match ends the scan early.
                        if (nearestTimeSpan == TimeSpan.Zero)
                            break;
                    }

                    // A point is marked only when the nearest point lies within 300 seconds (5
                    // minutes). Lines further away are counted as not matched.
                    if (nearestWaypoint != null && Math.Abs(nearestTimeSpan.TotalSeconds) <= 300)
                        nearestWaypoint.Type = PointBaseType.BEIDSEITIG;
                    else
                        notMatched++;
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return notMatched;
        }

        /// <summary>
        /// Zeitverschiebung des Trackings um angegebene Stunden nach VORNE
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="timeshift">Zeitverschiebung in Stunden, bspw. 1/12 für 5 Minuten</param>
        public static void TimeShift(Tracking tracking, double timeshift)
        {
            // A negative value shifts backwards. For example, -1/12 moves every point 5 minutes
            // earlier.
            TimeSpan ts = TimeSpan.FromHours(timeshift);
            foreach (TrackingWaypoint waypoint in tracking)
            {
                waypoint.Time = waypoint.Time.Add(ts);
            }
        }

        /// <summary>
        /// Fügt die Wegstreckenpunkte zweier Aufzeichnungstouren zeitlich sortiert in der Zielaufzeichnung zusammen.
        /// </summary>
        /// <param name="target">Zielaufzeichnnung, in welche die Wegstreckenpunkte der Quelle aufgenommen werden</param>
        /// <param name="source">Quellaufzeichnung, deren Punkte in die Zielaufzeichnung aufgenommen werden</param>
        public static void MergeWaypoints( Tracking target, Tracking source)
        {
            List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();
            waypoints.AddRange(target);
            waypoints.AddRange(source);
            // The points of target and source are pooled and sorted with TrackingWaypointSorter.
            // Duplicate points are kept.
            waypoints.Sort(new TrackingWaypointSorter());

            // Target is rebuilt from the sorted list. Source keeps its own points.
            target.Clear();
            target.Add(waypoints);
        }

        /// <summary>
        /// Extrahieren von Wegstreckenpunkten in eine neue Liste
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="from"></param>
        /// <param name="until"></param>
        /// <returns></returns>
        public static IList<TrackingWaypoint> ExtractWaypoints( Tracking tracking, DateTime from, DateTime until)
        {
            List<TrackingWaypoint> retVal = new List<TrackingWaypoint>();

            foreach (TrackingWaypoint waypoint in tracking)
            {
                // Both limits are inclusive.
                if (waypoint.Time >= from && waypoint.Time <= until)
                    retVal.Add(waypoint);
            }

            return retVal;
        }

        /// <summary>
        /// Entfernen von Wegstreckenpunkten einer Aufzeichnung einer anderen anhand von Datum und Uhrzeit
        /// </summary>
        /// <param name="master"></param>
        /// <param name="sub"></param>
        public static void DeleteWaypoints(Tracking master, Tracking sub)
        {
            List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();

            int startWaypointIndex = 0;
            int endWaypointIndex = 0;
            // If sub starts at or before master, the part of master that sub covers at the front
            // is handled here. Otherwise sub must end at or before master and cover the back.
            if (sub[0].Time.CompareTo(master[0].Time) <= 0)
            {
                startWaypointIndex = 0;
                for (; startWaypointIndex < master.Count; startWaypointIndex++)
                    if (sub.Last().Time.CompareTo(master[startWaypointIndex].Time) < 0)
                    {
                        endWaypointIndex = master.Count - 1;
                        break;
                    }
            }
            else if (sub.Last().Time.CompareTo(master.Last().Time) <= 0)
            {
                startWaypointIndex = master.Count - 1;
                for (; startWaypointIndex >= 0; startWaypointIndex--)
                    if (sub[0].Time.CompareTo(master[startWaypointIndex].Time) > 0)
                    {
                        endWaypointIndex = startWaypointIndex;
                        startWaypointIndex = 0;
                        break;
                    }
            }
            else return;

            // GetRange takes a start index and a count, the count being derived from
            // startWaypointIndex and endWaypointIndex.
            waypoints.AddRange(master.GetRange(startWaypointIndex, Math.Max(0, endWaypointIndex - startWaypointIndex + 1)));

            master.Clear();
            master.Add(waypoints);
        }

        /// <summary>
        /// Löscht alle Entladestellen im Tracking
        /// </summary>
        /// <param name="tracking"></param>
        public static void DeleteDumps( Tracking tracking)
        {
            foreach (TrackingWaypoint waypoint in tracking)
            {
                // Only points of type dump are reset. MetaTag and MetaValue are cleared only when
                // they hold the unloading tag.
                if (waypoint.Type == PointBaseType.ENTLADESTELLE)
                {
                    waypoint.Type = PointBaseType.WEGPUNKT;
                    if( waypoint.MetaTag == MetaTag.UNLOADING)
                    {
                        waypoint.MetaTag = MetaTag.UNKNOWN;
                        waypoint.MetaValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Entfernt alle Wegstreckenpunkte bis zu einem Endpunkt
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="until"></param>
        /// <returns>Anzahl der entfernten Punkte</returns>
        public static int TrimFront(Tracking tracking, DateTime until)
        {
            int i = 0;
            List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();

            for (; i < tracking.Count; i++)
            {
                // Trimming stops at the first point later than until. An earlier point that comes
                // after it in the list stays.
                if (tracking[i].Time <= until)
                    waypoints.Add(tracking[i]);
                else
                    break;
            }

            tracking.Remove(waypoints);

            return waypoints.Count;
        }

        public static int TrimFront(IList<TrackingWaypoint> waypoints, DateTime until)
        {
            int i = 0;
            List<TrackingWaypoint> removingWaypoints = new List<TrackingWaypoint>();

            for (; i < waypoints.Count; i++)
            {
                if (waypoints[i].Time <= until)
                    removingWaypoints.Add(waypoints[i]);
                else
                    break;
            }

            waypoints.RemoveRange(removingWaypoints);

            return removingWaypoints.Count;
        }

        /// <summary>
        /// Berechnet den Heading von Wegstreckenpunkten eines Trackings
        /// </summary>
        /// <param name="tracking"></param>
        public static void CalculateHeadings( Tracking tracking)
        {
            if (tracking.Count > 0)
                tracking[0].Heading = 0;
            for (int i = 1; i < tracking.Count; i++)
            {
                int j = 1;
                // Points at the same position are skipped backwards to find a distinct earlier
                // position, because the heading between identical positions is not defined.
                while (tracking[i].Position.Equals(tracking[i - j].Position))
                    if (i - (j + 1) >= 0)
                        j++;
                    else
                        break;
                // If every earlier point shares the position, the first point is used and the
                // heading is taken between identical positions.
                tracking[i].Heading = Zennetia.SyraLor.MathUtil.GetHeading(tracking[i - j].Position, tracking[i].Position);
            }
        }

        public async Task CalculateElevation(Tracking tracking)
        {
            // Elevations are requested for all points in list order, and result i is written to
            // waypoint i.
            var elevations = await Maps.ZalnetecAltitudeApi.CalculateElevations(tracking.Select(wp => (wp.Latitude, wp.Longitude)).ToList());

            for (int i = 0; i < elevations.Count; i++)
                tracking[i].Altitude = elevations.ElementAt(i);
        }

        /// <summary>
        /// Gibt den am nahsten liegenden Wegstreckenpunkt zu einem Zeitpunkt zurück
        /// </summary>
        /// <param name="tracking"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static TrackingWaypoint GetNearestWaypoint(Tracking tracking, DateTime time)
        {
            long nearest = long.MaxValue;
            TrackingWaypoint nearestWaypoint = null;

            foreach (TrackingWaypoint w in tracking)
            {
                // Only the time of day is compared, so points from other dates count as if they
                // were on the same day.
                if (Math.Abs(time.TimeOfDay.Ticks - w.Time.TimeOfDay.Ticks) < nearest)
                {
                    nearest = Math.Abs(w.Time.TimeOfDay.Ticks - time.TimeOfDay.Ticks);
                    nearestWaypoint = w;
                }
            }

            return nearestWaypoint;
        }

        /// <summary>
        /// Berechnet den Durchschnittsgeschwindigkeit von einem Wegstreckenpunkt zum Nächsten in km/h
        /// </summary>
        /// <param name="tracking"></param>
        public static void CalculateSpeeds(Tracking tracking)
        {
            // Each speed is stored on the later point of a pair. The first point is never written
            // here.
            for (int i = 0; i < tracking.Count - 1; i++)
            {
                TimeSpan ts = tracking[i + 1].Time - tracking[i].Time;
                double speed = tracking[i + 1].Position.DistanceTo(tracking[i].Position, Zennetia.SyraLor.DistanceUnit.KILOMETERS) / ts.TotalHours;
                // Zero elapsed time yields Infinity, or NaN when the distance is also zero. Both
                // are stored as 0 km/h.
                if (double.IsNaN(speed) || double.IsInfinity(speed))
                    speed = 0;

                tracking[i + 1].Speed = speed;
            }
        }

        /// <summary>
        /// Kopiert die Werte einer zuvor durchgeführten Auswertung in die Tour-Daten des Trackings.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="ta"></param>
        public static void CopyAnalysisResultsIntoTourData(Tracking t, TrackingAnalysisResult ta)
        {
            // Tour must be set, and so must the Distances and Durations objects of the tour.
            t.Tour.AvgSpeedApproach = ta.AvgSpeedApproach;
            t.Tour.AvgSpeedCollection = ta.AvgSpeedCollection;
            t.Tour.AvgSpeedConnection = ta.AvgSpeedConnection;
            t.Tour.AvgSpeedDumpDriving = ta.AvgSpeedDumpDriving;
            t.Tour.AvgSpeedDump = ta.AvgSpeedDump;
            t.Tour.AvgSpeedReturn = ta.AvgSpeedReturn;
            t.Tour.Distances.Approach = ta.Distances.Approach;
            t.Tour.Distances.Collection = ta.Distances.Collection;
            t.Tour.Distances.Connection = ta.Distances.Connection;
            t.Tour.Distances.DumpDriving = ta.Distances.DumpDriving;
            t.Tour.Distances.Dump = ta.Distances.Dump;
            t.Tour.Distances.Return = ta.Distances.Return;
            t.Tour.Durations.Approach = ta.Durations.Approach;
            t.Tour.Durations.Collection = ta.Durations.Collection;
            t.Tour.Durations.Connection = ta.Durations.Connection;
            t.Tour.Durations.DumpDriving = ta.Durations.DumpDriving;
            t.Tour.Durations.Dump = ta.Durations.Dump;
            t.Tour.Durations.Return = ta.Durations.Return;
            t.Tour.TotalPerformance = ta.TotalPerformance;
        }



    }
}
