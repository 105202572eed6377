/*
 * Map tool that edits the outline of a region, keeping Candidates as a point-object mirror of the
 * region's coordinates so that one index refers to the same vertex in both. Create inserts a
 * vertex into the nearest segment and Add appends one, while Move, Delete and Remove change
 * vertices by their candidate index; each change redraws the region's layer item. Close needs at
 * least two vertices and hands the region to OnFinished. A region the tool created itself is made
 * inactive and removed from the map if the tool is deactivated while drawing.
 */
using System.Collections.Generic;
using System.Linq;

using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;

using Zalnetec.Library.Extensions;

using Zennetia.SyraLor;

namespace zalnetec.awm.ArcGis.MapTools.Geographic.Regions
{
    public class EditRegionToolArcGis : PointObjectToolArcGis<PointObject>
    {
        /// <summary>
        /// True only when the constructor created a new region because none was passed.
        /// </summary>
        private readonly bool removeRegionAtEnd;

        public readonly GeographicRegion Region;

        public EditRegionToolArcGis(string name, EsriRenderingService renderingService, int clickRadius, GeographicRegion region = null)
            : base(name, renderingService, clickRadius)
        {
            HelpPage = "Regionen";

            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("Regions.Change");
            HasMoveUac = Impl.Instance.IsUacAllowed("Regions.Change");
            HasDeleteUac =  Impl.Instance.IsUacAllowed("Regions.Change");
            HasDrawUac = Impl.Instance.IsUacAllowed("Regions.Create");

            if (region == null)
            {
                removeRegionAtEnd = true;
                region = new GeographicRegion
                {
                    Name = "Neue Region",
                    IsActive = true
                };
            }

            Region = region;
            // Fills Candidates with one point object per region coordinate, in the region's order,
            // which the index-based edits below depend on.
            Region.ForEach(x => Candidates.Add(new PointObject(x)));
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Only a region this tool created, and only while drawing is enabled, is made inactive
            // and removed from the map.
            if (IsDrawEnabled && removeRegionAtEnd)
            {
                Region.IsActive = false;
                RenderingService.RemoveLayerItem(Region);
            }
        }

        protected override void CreateImplementation(MapPoint p)
        {
            (PointObject obj1, PointObject obj2) pair;
            MapPoint intersectionPoint;
            (pair, intersectionPoint) = ArcGisHelper.GetNearestSegmentFromPoints(p, Candidates, out var nearestPointDistance, true);

            // GetNearestSegmentFromPoints returns the segment as a pair of candidates plus the
            // point on it nearest the click; all three are needed to insert a vertex.
            if (intersectionPoint == null || pair.obj1 == null || pair.obj2 == null)
            {
                OnError("Es wurde kein Segment gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            // The distance returned through nearestPointDistance must not exceed ClickRadius.
            if (nearestPointDistance > ClickRadius)
            {
                OnError($"Es wurde kein Segment im Umkreis von {ClickRadius} Metern gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            var createdPoint = new PointObject(intersectionPoint);

            // The new vertex takes obj2's index and pushes obj2 and later vertices back: for
            // vertices A, B, C with obj2 = C this gives A, B, N, C, and the region receives the
            // same coordinate at index 2.
            var nearestPointIndex = Candidates.IndexOf(pair.obj2);
            Candidates.Insert(nearestPointIndex, createdPoint);
            Region.Insert(Candidates.IndexOf(createdPoint), createdPoint.Position);

            OnCreated(createdPoint);
        }

        protected override void MoveImplementation(MapPoint p)
        {
            base.MoveImplementation(p);
            // Each selected vertex is found by its candidate index, and the region coordinate at
            // that index is set to the click position.
            SelectedObjects.ForEach(obj =>
                                    {
                                        var selectedObjectsIndex = Candidates.IndexOf(obj);
                                        Region[selectedObjectsIndex] = new LatLon(p.Y, p.X);
                                    });
            RenderingService.UpdateLayerItem(Region, true);
        }

        protected override void DeleteImplementation(MapPoint p, IList<PointObject> candidates)
        {
            (PointObject pointObject, int index, _) = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius);
            if (pointObject == null || index < 0)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            Candidates.Remove(pointObject);
            Region.RemoveAt(index);

            // After a delete nothing stays selected, and highlights for the owner are removed, or
            // for this tool when no owner is set.
            selectedObjects = new LinkedList<PointObject>();
            RenderingService.UpdateLayerItem(Region, true);
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
        }

        protected override void AddImplementation(MapPoint p)
        {
            base.AddImplementation(p);
            // Appends the clicked position as the last region coordinate after the base handling.
            Region.Add(new LatLon(p.Y, p.X));
            RenderingService.UpdateLayerItem(Region, true);
        }

        protected override void RemoveImplementation(MapPoint p)
        {
            (PointObject nearestPoint, int index, _) = ArcGisHelper.GetNearestPoint(p, Candidates, ClickRadius);
            if (nearestPoint == null || index < 0)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Removes the vertex from both lists at the same position so they stay aligned, then
            // raises OnRemoved and clears the selection.
            Candidates.Remove(nearestPoint);
            Region.RemoveAt(index);

            OnRemoved(nearestPoint);
            selectedObjects = new LinkedList<PointObject>();
            RenderingService.UpdateLayerItem(Region, true);
        }

        protected override void CloseImplementation(MapPoint p)
        {
            // Fewer than two vertices is reported as an error, and the region is not finished.
            if (Candidates.Count < 2)
            {
                OnError("Es müssen mindestens zwei Punkte vorhanden sein, um den Bereich abzuschließen.");
                return;
            }

            base.CloseImplementation(p);
            OnFinished(Region);
        }
    }
}
