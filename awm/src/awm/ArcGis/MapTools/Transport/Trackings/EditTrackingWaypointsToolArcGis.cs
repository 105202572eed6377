using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Trackings
{
    /// <summary>
    /// Map tool for editing the waypoints of one recorded tracking. All changes go straight into
    /// the tracking passed to the constructor.
    /// </summary>
    public class EditTrackingWaypointsToolArcGis : PointObjectToolArcGis<TrackingWaypoint>
    {
        #region Member

        private readonly Tracking tracking;
        private bool isChangeEnabled;

        #endregion

        #region Properties

        /// <summary>
        ///     Gibt an, ob es im PointTool erlaubt ist, einen Knoten anzupassen
        /// </summary>
        public bool IsChangeEnabled
        {
            get { return isChangeEnabled; }
            set
            {
                isChangeEnabled = value;
                // Turning the change mode on or off also turns off drawing, so the Ctrl + Alt
                // click can only mean change, never draw.
                IsDrawEnabled = false;
            }
        }

        /// <summary>
        ///     Gibt an, ob der angemeldete Benutzer die Berechtigung hat, Knoten zu ändern
        /// </summary>
        public bool HasChangeUac { get; set; }

        /// <summary>
        ///     Gibt an, ob bei der Selektierung im Falle von mehreren Kandidaten eine Auswahlliste angezeigt wird
        /// </summary>
        public bool ShowListOnSelect { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        /// <param name="tracking">Aufzeichnung, die editiert werden soll</param>
        public EditTrackingWaypointsToolArcGis(EsriRenderingService renderingService, int clickRadius, Tracking tracking) : base("Wegpunkte bearbeiten", renderingService, clickRadius)
        {
            HasSelectUac = true;

            // One right, "Trackings.Change", controls create, move, change and delete together.
            // Drawing is never allowed for waypoints.
            HasCreateUac = Impl.Instance.IsUacAllowed("Trackings.Change");
            HasMoveUac = Impl.Instance.IsUacAllowed("Trackings.Change");
            HasChangeUac = Impl.Instance.IsUacAllowed("Trackings.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("Trackings.Change");
            HasDrawUac = false;

            this.tracking = tracking;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Wird bei einem Klick auf die Karte gerufen
        /// </summary>
        /// <param name="e">Details des Events</param>
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            base.MapClick(e);

            // The base class handles the click first. Only Alt + Ctrl exactly, with no other
            // modifier, resets the type, and only while change mode is on.
            if (e.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) && IsChangeEnabled)
                Change(e.Location);
        }

        /// <summary>
        ///     Führt das Selektieren im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected override void SelectImplementation(MapPoint p, IList<TrackingWaypoint> candidates)
        {
            IList<(TrackingWaypoint Item, int Index, double Distance)> points = ArcGisHelper.GetNeighbourhoodPoints(p, candidates, ClickRadius);

            if (!points.Any())
            {
                OnError("Es wurde kein Wegpunkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // Without the list dialog, or when it is cancelled, the first candidate the helper
            // returns is selected.
            TrackingWaypoint point = points.Select(x => x.Item1).FirstOrDefault();

            if (points.Count > 1 && ShowListOnSelect)
            {
                // The pick list opens only when more than one waypoint is within range and the
                // caller turned ShowListOnSelect on.
                SelectWaypointXUI window = new SelectWaypointXUI(tracking, points.Select(x => x.Item1));

                if (window.ShowDialog().GetValueOrDefault())
                    point = window.SelectedPoint;
            }

            OnSelected(new[] { point });
        }

        /// <summary>
        ///     Führt das Erstellen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void CreateImplementation(MapPoint p)
        {
            ((TrackingWaypoint Start, TrackingWaypoint End) Segment, MapPoint Point) nearest = ArcGisHelper.GetNearestSegmentFromPoints(p, Candidates, out double distance);
            (TrackingWaypoint Start, TrackingWaypoint End) item = nearest.Segment;
            // The new waypoint goes on the nearest segment between two neighbouring waypoints, at
            // the point of that segment closest to the click.
            MapPoint insertPoint = nearest.Point;

            if (insertPoint == null || item.Start == null || item.End == null)
            {
                OnError("Es wurde kein Segment gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            if (distance > ClickRadius)
            {
                OnError("Es wurde kein Segment im Umkreis von {0} Metern gefunden, in dem ein neuer Punkt erstellt werden kann!", ClickRadius);
                return;
            }

            double distanceStart = ArcGisHelper.Distance(insertPoint, item.Start.Location);
            double distanceEnd = ArcGisHelper.Distance(insertPoint, item.End.Location);
            // The copy comes from the nearer end of the segment, so the new point keeps that end's
            // other attributes. Comment, position and type are then reset.
            bool isStartNearestPoint = distanceStart <= distanceEnd;
            TrackingWaypoint newPoint = isStartNearestPoint ? (TrackingWaypoint)item.Start.CreateDeepCopy() : (TrackingWaypoint)item.End.CreateDeepCopy();
            newPoint.Comment = "";
            newPoint.Position = new PointObject(insertPoint).Position;
            newPoint.Type = PointBaseType.WEGPUNKT;

            TimeSpan time = TimeSpan.Zero;

            // The time is set in proportion to where the point lies on the segment. Example: with
            // 30 m to the start, 10 m to the end and 40 s between them, 30 / 40 * 40 s = 30 s
            // after the start.
            if (isStartNearestPoint && distanceEnd > 0)
            {
                double relativeDistance = distanceStart / (distanceStart + distanceEnd);
                time = TimeSpan.FromSeconds((item.End.Time - item.Start.Time).TotalSeconds * relativeDistance);
            }
            else if (!isStartNearestPoint && distanceStart > 0)
            {
                // 1 - dEnd/(dStart+dEnd) equals dStart/(dStart+dEnd), so both branches give the
                // same share. The distance checks stop a division by zero when the point falls on
                // an endpoint; the time offset then stays zero.
                double relativeDistance = 1 - (distanceEnd / (distanceStart + distanceEnd));
                time = TimeSpan.FromSeconds((item.End.Time - item.Start.Time).TotalSeconds * relativeDistance);
            }

            newPoint.Time = item.Start.Time + time;
            // Inserting at the end point's index puts the new point between start and end, so the
            // tracking order still follows time.
            tracking.Insert(tracking.IndexOf(item.End), newPoint);
            OnSelected(new[] { newPoint });
            OnCreated(newPoint);
        }

        /// <summary>
        ///     Führt das Löschen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected override void DeleteImplementation(MapPoint p, IList<TrackingWaypoint> candidates)
        {
            TrackingWaypoint point = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius).Item1;

            if (point == null)
            {
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            if (OnDeleteRequested(point))
            {
                // The index is read before removal so the waypoint that moves into that slot can
                // be selected next.
                int index = tracking.IndexOf(point);
                tracking.Remove(point);

                // If the last waypoint was deleted, nothing is left to select.
                if (tracking.Count == 0)
                    return;

                // If the deleted waypoint was the last one, Math.Min moves the selection to the
                // new last waypoint.
                TrackingWaypoint selected = tracking[Math.Min(index, tracking.Count - 1)];
                OnSelected(new[] { selected });
            }
        }

        /// <summary>
        ///     Gibt an, ob der Punkt gelöscht werden darf
        /// </summary>
        /// <param name="item">Punkt, der gelöscht werden soll</param>
        protected override bool OnDeleteRequested(TrackingWaypoint item) { return true; }

        /// <summary>
        ///     Ändert den Typen eines existierenden Punktes im Kartentool
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected void Change(MapPoint p)
        {
            if (!HasChangeUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Ändern'.");
                return;
            }

            ChangeImplementation(p, Candidates);
        }

        /// <summary>
        ///     Ändert den Typen eines existierenden Punktes im Kartentool
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected void ChangeImplementation(MapPoint p, IList<TrackingWaypoint> candidates)
        {
            TrackingWaypoint point = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius).Item1;

            if (point == null)
            {
                // A miss clears the selection before the error is shown.
                SelectedObjects = null;
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // Change only resets the type to a plain waypoint. It cannot set any other type.
            point.Type = PointBaseType.WEGPUNKT;
            OnSelected(new[] { point });
        }

        /// <summary>
        ///     Gibt einen Hilfetext im jeweiligen Kontext zurück
        /// </summary>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            string hint = string.Empty;

            if (IsSelectEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Klick selektieren";
            }

            if (IsCreateEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Shift + Klick hinzufügen";
            }

            if (IsMoveEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Strg + Klick verschieben";
            }

            if (IsDeleteEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Alt + Klick löschen";
            }

            if (IsChangeEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Strg + Alt + Klick Wegpunkttyp zurücksetzen";
            }

            if (IsDrawEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Klick erstellen und mit Alt + Klick löschen und mit Shift + Klick abschließen";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                // All " und" joints except the last become commas. Example: "Mit A und mit B und
                // mit C" becomes "Mit A, mit B und mit C".
                int index = hint.LastIndexOf("und", StringComparison.Ordinal);

                if (index >= 0)
                    hint = hint.Substring(0, index).Replace(" und", ",") + hint.Substring(index);
            }

            return hint;
        }

        #endregion
    }
}
