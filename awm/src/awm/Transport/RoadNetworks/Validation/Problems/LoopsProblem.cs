/*
 * Validation problem holding the single arc that forms a loop. Both its bounding box and its
 * highlight cover only that arc, and both do nothing when Arc is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zalnetec.Library.Data;
using Zennetia.SyraLor;
using Zalnetec.Library.Serialization;
using Zalnetec.ResultObjects;
using System.Drawing;
using Zalnetec.Library;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// Found a closed circle
    /// </summary>
    public class LoopsProblem : AbstractRoadNetworkValidationProblem
    {
        public Arc Arc { get; set; }

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = new BoundingBox();

            // An unset Arc yields the empty default bounding box rather than failing.
            if (this.Arc != null) bb.Add(this.Arc.GetBoundingBox());

            return bb;
        }

        public override void UpdateHighlight()
        {
            // Highlights the arc in red under the problem's owner in the rendering service.
            if (this.Arc != null)
            Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this.Owner, new Arc[] { this.Arc }, System.Drawing.Color.Red);
        }
    }
}
