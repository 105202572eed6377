/*
 * Edits the nodes of a road network on the map. A click either inserts a new node into the nearest
 * arc segment, moves a node with map updates held back, or removes a node that is not an
 * intersection. Create and delete change both the owning arc's Nodes list and Candidates, then
 * redraw the RoadNetwork layer. Selecting is always allowed, while the other actions depend on a
 * permission check.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks
{
    public class EditNodeToolArcGis : PointObjectToolArcGis<Node>
    {
        #region Properties

        public RoadNetwork RoadNetwork { get; set; }

        #endregion

        #region Constructors

        public EditNodeToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Wegpunkte bearbeiten", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("RoadNetworks.Changenodes");
            HasMoveUac = Impl.Instance.IsUacAllowed("RoadNetworks.Changenodes");
            HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Changenodes");
        }
        #endregion

        #region Methods

        protected override void CreateImplementation(MapPoint p)
        {
            ((Node SegmentStart, Node SegmentEnd) Segment, MapPoint Point) nearest = ArcGisHelper.GetNearestSegmentFromArcs(p, RoadNetwork, out Arc owner, out double distance);
            (Node SegmentStart, Node SegmentEnd) item = nearest.Segment;
            MapPoint insertPoint = nearest.Point;

            // The nearest-segment lookup can return empty parts, so both segment ends, the insert
            // point and the owning arc are needed before inserting.
            if (insertPoint == null || item.SegmentStart == null || item.SegmentEnd == null || owner == null)
            {
                OnError("Es wurde kein Segment gefunden, in dem ein neuer Punkt erstellt werden kann!");
                return;
            }

            // The radius is checked only after a segment is found: a click 60 m away with
            // ClickRadius 50 gets this message, not the one about no segment.
            if (distance > ClickRadius)
            {
                OnError("Es wurde kein Segment im Umkreis von {0} Metern gefunden, in dem ein neuer Punkt erstellt werden kann!", ClickRadius);
                return;
            }

            Node newNode = new Node(new PointObject(insertPoint).Position);
            Candidates.Add(newNode);

            // Inserting at SegmentEnd's index puts the node between the two ends. For example,
            // with Nodes [A,B,C] and segment (B,C), index 2 gives [A,B,new,C].
            int index = owner.Nodes.IndexOf(item.SegmentEnd);

            // If SegmentEnd is not in the arc's list, the node goes right after SegmentStart
            // instead.
            if (index == -1)
                index = owner.Nodes.IndexOf(item.SegmentStart) + 1;

            owner.Nodes.Insert(index, newNode);

            RenderingService.UpdateLayerItem(RoadNetwork, false);

            OnCreated(newNode);
        }

        protected override void MoveImplementation(MapPoint p)
        {
            // Map updates stay off while the base move runs and the layer is refreshed, and are
            // turned back on afterwards.
            RenderingService.MapUpdateDisabled = true;
            base.MoveImplementation(p);
            RenderingService.UpdateLayerItem(RoadNetwork, false);
            RenderingService.MapUpdateDisabled = false;
        }

        protected override void DeleteImplementation(MapPoint p, IList<Node> candidates)
        {
            // KREUZUNG nodes are filtered out, so this click can only remove ordinary nodes.
            Node node = ArcGisHelper.GetNearestPoint(p, candidates.Where(n => n.Type != PointBaseType.KREUZUNG).ToList(), ClickRadius).Item1;

            if (node == null)
            {
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // The node is removed from its arc and from Candidates, so later clicks cannot find it
            // again.
            node.Arc.Nodes.Remove(node);
            Candidates.Remove(node);

            RenderingService.UpdateLayerItem(RoadNetwork, false);

            // The selection and its highlight are cleared, since the removed node may have been
            // selected.
            selectedObjects = new LinkedList<Node>();
            RenderingService.RemoveHighlightedPoints(this, selectedColor);
        }

        #endregion
    }
}
