using Zennetia.SyraLor;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Gis;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Rendering;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// Edits waypoints of a <see cref="IPointBaseSequence{T}"/> of the type <typeparamref name="T"/>
    /// </summary>
    public class EditWaypointsTool<T> : EditPointObjectTool<T> where T : PointBase
    {
        /// <summary>
        /// The sequence itself is held, not a copy, so inserts and removals made by this tool act
        /// on the caller's data.
        /// </summary>
        private IPointBaseSequence<T> candidates;
        public bool IsResetPointBaseTypeEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditWaypointsTool{T}"/> for the data <paramref name="sequence"/>.
        /// </summary>
        /// <param name="sequence"></param>
        public EditWaypointsTool(IPointBaseSequence<T> sequence) : base("Wegpunkte bearbeiten")
        {
            StartupHint = "Mit Klicks Wegpunkt auswählen, Strg zum Verschieben, Alt zum Löschen, Shift zum Erstellen, Strg + Alt um den Wegpunkttyp zurück zu setzen";
            candidates = sequence;

            if (typeof(T) == typeof(TrackingWaypoint))
                HelpPage = "Aufzeichnung_bearbeiten#Wegpunkte_bearbeiten";
            else if (typeof(T) == typeof(PointRoutePoint))
                HelpPage = "Route_zum_Nachfahren_bearbeiten#Wegpunkte_bearbeiten";
        }

        /// <summary>
        /// Gets the waypoints of the sequence. Setting throws an <see cref="InvalidOperationException"/>, because the candidates are fixed at initialisation.
        /// </summary>
        public override IEnumerable<T> Candidates
        {
            get => candidates;
            set
            {
                throw new InvalidOperationException("Candidates must not be set after initialisation of the tool");
            }
        }

        /// <summary>
        /// Selects the nearest waypoint at the location <paramref name="c"/>.
        /// If several waypoints share the position of the nearest one, <see cref="GotMultipleSelectCandidates"/> is raised instead.
        /// </summary>
        /// <param name="c"></param>
        protected override void SelectImplementation(LatLon c)
        {
            // ToList takes a snapshot, so the neighbour search sees a fixed set even if the
            // sequence changes during the search.
            IReadOnlyCollection<T> result = c.GetPointNeighbours(candidates.ToList(), ClickRadius);
            if (result.Count > 0)
            {
                T nearest = c.GetNearestPoint(result, ClickRadius);
                // A single hit is selected directly with no tie check.
                if (result.Count == 1)
                {
                    SelectedObject = result.First();
                    OnSelected(result.First());
                }
                else
                {
                    // A radius of 0 collects the points that lie exactly on the nearest one, for
                    // example repeated recordings at a stop. Two or more such points let the user
                    // choose, and nothing is selected.
                    IReadOnlyCollection<T> pointsAtNearest = nearest.Position.GetPointNeighbours(result, 0);
                    if (pointsAtNearest.Count > 1)
                        RaiseGotMultipleSelectCandidates(pointsAtNearest);
                    else
                    {
                        SelectedObject = nearest;
                        OnSelected(nearest);
                    }
                }
            }
            else
                OnError("Es wurde kein Wegpunkt im Umkreis von {0} Metern gefunden", ClickRadius);
        }

        /// <summary>
        /// Tries to find the nearest segment to the position <paramref name="c"/> in the <see cref="candidates"/>.
        /// If the distance from the point to the segment is smaller as the <see cref="MapTool.ClickRadius"/>, a new waypoint
        /// will be created at the intersection point between the clicked location <paramref name="c"/> and the found segment.
        /// The new waypoint will be inserted between the two points of the segment.
        /// </summary>
        /// <param name="c"></param>
        protected override void CreateImplementation(LatLon c)
        {
            double distance = 0;
            // The returned segment is two consecutive points of the sequence; the new point goes
            // before Second, so the pair has to be adjacent for the order to stay correct.
            ValuePair<T, T> result = SyralorHelper.GetNearestSegment(c, candidates, out distance);

            // The deep copy of First carries over its other fields, including Time for trackings,
            // which is then moved forward by an offset; Comment and Type are reset so the new
            // point is plain.
            T newpoint = (T)result.First.CreateDeepCopy();
            newpoint.Comment = "";
            newpoint.Position = MathUtil.ClosestPoint(c, result.First.Position, result.Second.Position);
            newpoint.Type = PointBaseType.WEGPUNKT;

            // The distance is tested against the projected point, not against the segment ends, so
            // clicks beyond a segment's end are rejected when the projection is clamped onto it.
            if (c.QuickDistanceTo(newpoint.Position) <= ClickRadius)
            {
                bool isTracking = typeof(T).Equals(typeof(TrackingWaypoint));
                if (isTracking)
                {
                    // The share of the time span comes from the distance of the projected point
                    // to First. Example: projected point 30 m from First, segment 100 m
                    // long, 60 s between the points, gives 0.3 * 60 = +18 s.
                    double midpointFactor = newpoint.Position.QuickDistanceTo(result.First.Position) / result.First.Position.QuickDistanceTo(result.Second.Position);
                    TimeSpan time = (result.Second as TrackingWaypoint).Time - (result.First as TrackingWaypoint).Time;
                    (newpoint as TrackingWaypoint).Time += new TimeSpan((long)(midpointFactor * time.TotalSeconds) * 10000000);
                }
                // Inserting at the index of Second places the point between First and Second.
                candidates.Insert(candidates.IndexOf(result.Second), newpoint);
                SelectedObject = newpoint;
                OnSelected(newpoint);
                if (isTracking)
                {
                    if ((newpoint as TrackingWaypoint).Time.Equals((result.First as TrackingWaypoint).Time))
                        OnError("Achtung! Der eingefügt Wegpunkt hat die selbe Uhrzeit wie der vorherige Wegpunkt!");
                    else if ((newpoint as TrackingWaypoint).Time.Equals((result.Second as TrackingWaypoint).Time))
                        OnError("Achtung! Der eingefügt Wegpunkt hat die selbe Uhrzeit wie der nachfolgende Wegpunkt!");
                    else OnMessage("Wegpunkt wurde eingefügt");
                }
                else OnMessage("Wegpunkt wurde eingefügt");
            }
            else
            {
                OnError("Es wurde kein Segment im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
        }

        /// <summary>
        /// Occurs after deleteion, with the index of the object which was removed; only if the delete process was succesfull.
        /// </summary>
        public event DataEventHandler<int> IndexRemoved;

        /// <summary>
        /// Raises <see cref="IndexRemoved"/> with the value <paramref name="index"/>.
        /// </summary>
        /// <param name="index"></param>
        protected void OnIndexRemoved(int index)
        {
            IndexRemoved?.Invoke(this, index);
        }

        /// <summary>
        /// Deletes a waypoint which is neighbour to <paramref name="c"/>. 
        /// <see cref="MapTool.DeleteRequested"/> will be raised.
        /// </summary>
        /// <param name="c"></param>
        protected override void DeleteImplementation(LatLon c)
        {
            T nearest = GetNearestPoint(c);
            if (nearest != null)
            {
                // The index is read before removal so that IndexRemoved subscribers can map it to
                // their own position lists.
                int index = candidates.IndexOf(nearest);
                candidates.Remove(nearest);
                OnIndexRemoved(index);
                OnDeleteRequested(nearest);
            }
        }

        /// <summary>
        /// Resets the <see cref="PointBaseType"/> of the nearest point at <paramref name="c"/> to <see cref="PointBaseType.WEGPUNKT"/>.
        /// </summary>
        /// <param name="c"></param>
        protected void ResetPointBaseType(LatLon c)
        {
            if (!IsResetPointBaseTypeEnabled)
                throw new Exception("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Typ zurücksetzen'.");

            // Unlike selection, this searches all waypoints directly and does nothing when no
            // point is in range.
            T nearest = c.GetNearestPoint(candidates, ClickRadius);
            if (nearest != null)
            {
                nearest.Type = PointBaseType.WEGPUNKT;
            }
        }

        /// <summary>
        /// Handles the <see cref="EditPointObjectTool{T}"/> mouse actions.
        /// Uses Strg + Alt + Click to reset the type of a waypoint to <see cref="PointBaseType.WEGPUNKT"/>.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // Control+Alt has to be tested before the base handler, which would otherwise treat
            // Control or Alt alone as move or delete.
            if (IsKeyPressed(k, Keys.Control | Keys.Alt))
            {
                ResetPointBaseType(c);
            }
            else
                base.KeyLeftMouseClick(p, c, k);

        }
    }
}
