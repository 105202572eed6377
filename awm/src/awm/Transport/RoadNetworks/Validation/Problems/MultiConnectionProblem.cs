using log4net;
using Zennetia.SyraLor;
using Zalnetec.ResultObjects;
using System.Drawing;
using Zalnetec.Library;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// Typed container class for a multi connection
    /// </summary>
    public class MultiConnectionProblem : AbstractRoadNetworkValidationProblem
    {
        /// <summary> The arc a duplicate was found for. Can be null.</summary>
        public Arc FirstArc { get; set; }
        /// <summary> A duplicate of the first arc. Can be null.</summary>
        public Arc DuplicateArc { get; set; }


        /// <summary>
        /// <see cref="AbstractRoadNetworkValidationProblem.GetBoundingBox"/>
        /// </summary>
        /// <returns></returns>
        public override BoundingBox GetBoundingBox()
        {
            // Starts empty and grows by each arc present, so either arc alone still yields a
            // usable box and neither present yields an empty one.
            BoundingBox bb = new BoundingBox();

            if (FirstArc != null)
                bb.Add(FirstArc.GetBoundingBox());
            if (DuplicateArc != null)
                bb.Add(DuplicateArc.GetBoundingBox());

            return bb;
        }

        /// <summary>
        /// <see cref="AbstractRoadNetworkValidationProblem.UpdateHighlight"/>
        /// </summary>
        public override void UpdateHighlight()
        {
            // Each arc is highlighted separately, in red under this problem's owner, so a null on
            // one side does not stop the other from being drawn.
            if (this.FirstArc != null)
            Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { this.FirstArc }, System.Drawing.Color.Red);
            if (this.DuplicateArc != null)
            Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { this.DuplicateArc }, System.Drawing.Color.Red);
        }
    }
}
