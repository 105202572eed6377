using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Data.Collections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// An arc segment passing close to an intersection without being linked to it.
    /// </summary>
    public class UnlinkedArcProblem : AbstractRoadNetworkValidationProblem
    {
        public Intersection Intersection { get; set; }

        /// <summary>The two nodes of the segment near the intersection.</summary>
        public ValuePair<Node, Node> ArcSegment { get; set; }

        public ValuePair<Node, Node> BypassSegment { get; set; }

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = new BoundingBox();
            if (Intersection != null) bb.Add(Intersection.Position);
            if (ArcSegment?.First != null) bb.Add(ArcSegment.First.Position);
            if (ArcSegment?.Second != null) bb.Add(ArcSegment.Second.Position);
            return bb;
        }

        public override void UpdateHighlight()
        {
            if (ArcSegment?.First?.Arc != null)
                Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { ArcSegment.First.Arc }, System.Drawing.Color.Red);
        }
    }
}
