using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// A problem found on one arc; the arc is highlighted in red.
    /// </summary>
    public abstract class ArcProblem : AbstractRoadNetworkValidationProblem
    {
        /// <summary>The arc with the problem. Can be null.</summary>
        public Arc Arc { get; set; }

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = new BoundingBox();
            if (this.Arc != null) bb.Add(this.Arc.GetBoundingBox());
            return bb;
        }

        public override void UpdateHighlight()
        {
            if (this.Arc != null)
                Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { this.Arc }, System.Drawing.Color.Red);
        }
    }

    /// <summary>
    /// The arc's category differs from the category of its reverse.
    /// </summary>
    public class ArcCategoryProblem : ArcProblem
    {
    }

    /// <summary>
    /// A oneway with a reverse, or a two-way arc without one.
    /// </summary>
    public class OnewayProblem : ArcProblem
    {
    }

    /// <summary>
    /// A oneway without reverse while an arc in the opposite direction exists (LooseReverse).
    /// </summary>
    public class ReverseProblem : ArcProblem
    {
        /// <summary>The arc leading the opposite way. Can be null.</summary>
        public Arc LooseReverse { get; set; }

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = base.GetBoundingBox();
            if (this.LooseReverse != null) bb.Add(this.LooseReverse.GetBoundingBox());
            return bb;
        }

        public override void UpdateHighlight()
        {
            base.UpdateHighlight();
            if (this.LooseReverse != null)
                Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { this.LooseReverse }, System.Drawing.Color.Orange);
        }
    }
}
