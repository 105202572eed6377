using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using System.Collections.Generic;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools.Transport.PointRoutes
{
    /// <summary>
    /// Tool zum Bearbeiten von Wegpunkten
    /// </summary>
	public class EditPointRoutePointsArcGisTool : PointObjectToolArcGis<PointRoutePoint>
    {
        /// <summary>
        /// Route, die gerade erstellt wird
        /// </summary>
        public PointRoute PointRoute { get; set; }

        /// <summary>
        /// Route wurde erstellt
        /// </summary>
        public event Zalnetec.Library.Controllers.DataEventHandler<PointRoute> PointRouteCreated;

        /// <summary>
        /// Löst Event <see cref="PointRouteCreated"/> aus
        /// </summary>
        /// <param name="route">erstellte Route</param>
        protected void OnPointRouteCreated(PointRoute route)
        {
            PointRouteCreated?.Invoke(this, route);
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name des Tools</param>
        /// <param name="renderingService">RenderingSevice</param>
        /// <param name="clickRadius">Radius für das Erkennen eines Punktes in Metern</param>
        public EditPointRoutePointsArcGisTool(string name, EsriRenderingService renderingService, int clickRadius) :
            base(name, renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("PointRoutes.Change");
            HasMoveUac = Impl.Instance.IsUacAllowed("PointRoutes.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("PointRoutes.Change");
            HasDrawUac = Impl.Instance.IsUacAllowed("PointRoutes.Create");
        }

        /// <summary>
        /// <see cref="ActivatableToolArcGis.Deactivate"/>
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            // The route being drawn is taken off the map when the tool is deactivated.
            RenderingService.RemoveLayerItem(PointRoute);
        }

        /// <summary>
        /// Karte wurde angeklickt
        /// </summary>
        /// <param name="e"><see cref="GeoViewTappedEventArgs"/></param>
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();

            // Ctrl + Shift is tested before Ctrl alone, because the exact combined value would
            // otherwise never reach its own branch.
            if (e.Modifiers == ModifierKeys.None && IsDrawEnabled)
            {
                Add(e.Location, PointBaseType.WEGPUNKT);
            }
            else if (e.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && IsDrawEnabled)
            {
                Add(e.Location, PointBaseType.RECHTSSEITIG);
            }
            else if (e.Modifiers == ModifierKeys.Control && IsDrawEnabled)
            {
                Add(e.Location, PointBaseType.BEIDSEITIG);
            }
            else
            {
                base.MapClick(e);
            }
        }

        /// <summary>
        /// <see cref="Select"/>
        /// </summary>
        /// <param name="p"></param>
        /// <param name="candidates"></param>
        protected override void SelectImplementation(MapPoint p, IList<PointRoutePoint> candidates)
        {
            // Only the nearest candidate inside ClickRadius metres counts; with none in range
            // nothing is selected and the user gets an error.
            var(nearest, _, _) = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius);
            if (nearest == null)
            {
                OnError($"Es wurde kein Wegpunkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }
            OnSelected(new[] { nearest });
        }

        /// <summary>
        /// <see cref="Create"/>
        /// </summary>
        /// <param name="p"></param>
        protected override void CreateImplementation(MapPoint p)
        {
            // The nearest segment is built from consecutive candidate points; segment.Item2 is its
            // second end, so the new point goes between the two ends.
            var (segment, insertPoint) = ArcGisHelper.GetNearestSegmentFromPoints(p, Candidates, out var distance);
            if (insertPoint == null || segment.Item1 == null || segment.Item2 == null)
            {
                OnError("Es wurde kein Segment gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            // A segment may be found and still be too far away; distance and ClickRadius are
            // compared in the same unit, metres.
            if (distance > ClickRadius)
            {
                OnError($"Es wurde kein Segment im Umkreis von {ClickRadius} Metern gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            var newPoint = new PointRoutePoint { Position = new PointObject(insertPoint).Position };

            // Inserting at the index of the segment's second point shifts that point back by one,
            // so the new point lands between Item1 and Item2.
            var index = Candidates.IndexOf(segment.Item2);
            Candidates.Insert(index, newPoint);

            OnCreated(newPoint);
        }

        /// <summary>
        /// <see cref="Delete"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool OnDeleteRequested(PointRoutePoint item) => true;

        /// <summary>
        /// Hinzufügen eines Punktes
        /// </summary>
        /// <param name="p">Zu erstellender <see cref="MapPoint"/></param>
        /// <param name="type">Definiert, ob Routenpunkte zwischen Wegpunkten liegen dürfen.</param>
        private void Add(MapPoint p, PointBaseType type)
        {
            if (!HasDrawUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }
            AddImplementation(p, type);
        }

        /// <summary>
        /// Hinzufügen des Punktes auf die Karte
        /// </summary>
        /// <param name="p">Zu erstellender <see cref="MapPoint"/></param>
        /// <param name="type">Definiert, ob Routenpunkte zwischen Wegpunkten liegen dürfen.</param>
        protected void AddImplementation(MapPoint p, PointBaseType type)
        {
            // The first drawn point starts a new active route; later points are appended to it
            // until the route is closed.
            if (PointRoute == null)
            {
                PointRoute = new PointRoute { IsActive = true };
            }
            var point = new PointRoutePoint { Position = new PointObject(p).Position, Type = type };
            // The point is added to both the route and Candidates, so both lists keep the same
            // order and count while drawing.
            PointRoute.Add(point);
            Candidates.Add(point);
            RenderingService.UpdateLayerItem(PointRoute);
            OnAdded(point);
        }

        /// <summary>
        /// <see cref="Remove"/>
        /// </summary>
        /// <param name="p"></param>
        protected override void RemoveImplementation(MapPoint p)
        {
            // The index from the nearest-point search in Candidates is reused on PointRoute, which
            // relies on both lists holding the same points in the same order.
            var (point, index, _) = ArcGisHelper.GetNearestPoint(p, Candidates, ClickRadius);
            if (point == null || index < 0)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }
            Candidates.Remove(point);
            PointRoute.RemoveAt(index);
            RenderingService.UpdateLayerItem(PointRoute);
            OnRemoved(point);
        }

        /// <summary>
        /// <see cref="Close"/>
        /// </summary>
        /// <param name="p"></param>
        protected override void CloseImplementation(MapPoint p)
        {
            // A closed route needs at least two points before the final point is added, so a
            // closed route has three or more points.
            if (Candidates.Count < 2)
            {
                OnError("Es müssen mindestens zwei Punkte vorhanden sein, um die Route abzuschließen.");
                return;
            }
            AddImplementation(p, PointBaseType.WEGPUNKT);
            RenderingService.UpdateLayerItem(PointRoute);
            OnClosed(Candidates);
            OnPointRouteCreated(PointRoute);
            // Resetting the route means the next drawing click starts a new route and does not
            // extend the one just handed out.
            PointRoute = null;
        }

        /// <summary>
        /// Gibt einen Hinweis für den User zurück
        /// </summary>
        /// <returns>Hint</returns>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            if (IsDrawEnabled)
            {
                return "Mit Klick Wegpunkt, mit Strg + Klick Beidseitig, mit Strg + Shift + Klick Rechtsseitig erstellen, mit Alt + Klick löschen und mit Shift + Klick abschließen";
            }

            return base.GetHint();
        }
    }
}
