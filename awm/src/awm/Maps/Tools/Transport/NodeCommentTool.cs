/*
 * Lets the user add, edit or clear the comment on nodes. Creating looks at all nodes, while
 * editing and clearing only look at nodes that already have a comment. Each action finds its node
 * through GetNearestPointFaster over a snapshot of the nodes taken at construction. Create and
 * edit open a modal text dialog before writing Comment and Type.
 */
using Zalnetec.Library.Data;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;
using zalnetec.awm.Gis;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// Tool to add, edit or delete comments at nodes (not deleting the node itself, but the comment a node has).
    /// </summary>
    public class NodeCommentTool : EditPointObjectTool<Node>
    {
        private readonly IEnumerable<Node> allNodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeCommentTool"/> class with the <paramref name="nodes"/> as possible objects to change.
        /// </summary>
        /// <param name="nodes"></param>
        public NodeCommentTool(IList<Node> nodes) : base("Hinweise für den Fahrer im Streckennetz erstellen, bearbeiten oder löschen")
        {
            StartupHint = "Mit Klick auf einen Hinweis den Text bearbeiten, mit Shift + Klick neue Hinweise erstellen, mit Alt + Klick Hinweise löschen";
            IsCreateEnabled = true;
            IsDeleteEnabled = true;
            Candidates = nodes;
            // This is a snapshot: nodes added to or removed from the passed list later are not
            // searched by the click actions, although Candidates keeps the list itself.
            allNodes = nodes.ToList();
        }

        protected override void CreateImplementation(LatLon c)
        {
            selectedObject = GetNearestPointFaster(c, allNodes);
            if (selectedObject != null)
            {
                // The map is redrawn with selectedObject already set, so the chosen node is drawn
                // as selected while the modal dialog is open. The dialog starts with the node's
                // existing comment, so creating on a commented node edits it.
                OnUpdateMap();
                var comment = new SimpleTextInputXUI("Hinweis für den Fahrer erstellen", false) { Value = selectedObject.Comment, Topmost = true };
                // GetValueOrDefault treats a null dialog result like cancel, which leaves the node
                // unchanged.
                if (comment.ShowDialog().GetValueOrDefault())
                {
                    selectedObject.Type = PointBaseType.KOMMENTAR;
                    selectedObject.Comment = comment.Value;
                }
            }
        }

        protected override void DeleteImplementation(LatLon c)
        {
            // Only commented nodes are searched, so a commented node within the radius is found
            // even if a plain node lies closer to the click.
            Node p = GetNearestPointFaster(c, allNodes.Where(x => x.HasComment));
            if (p != null)
            {
                p.Comment = "";
                p.Type = PointBaseType.WEGPUNKT;
                OnUpdateMap();
            }
        }

        protected override void SelectImplementation(LatLon c)
        {
            selectedObject = GetNearestPointFaster(c, allNodes.Where(x => x.HasComment));
            if (selectedObject != null)
            {
                OnSelected(selectedObject);
                OnUpdateMap();
                var comment = new SimpleTextInputXUI("Hinweis für den Fahrer bearbeiten", false) { Value = selectedObject.Comment, Topmost = true };
                if (comment.ShowDialog().GetValueOrDefault())
                {
                    selectedObject.Type = PointBaseType.KOMMENTAR;
                    selectedObject.Comment = comment.Value;
                }
            }
        }

        private Node GetNearestPointFaster(LatLon c, IEnumerable<Node> pointsToSearch)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            var nodes = new List<Node>();
            // The box holds the four points ClickRadius away from c at headings 0, 90, 180 and
            // 270. It is a cheap prefilter, and GetNearestPoint then applies the exact radius to
            // the few nodes left.
            var box = new BoundingBox();
            box.Add(MathUtil.MoveAhead(c, 0, ClickRadius));
            box.Add(MathUtil.MoveAhead(c, 90, ClickRadius));
            box.Add(MathUtil.MoveAhead(c, 180, ClickRadius));
            box.Add(MathUtil.MoveAhead(c, 270, ClickRadius));
            foreach (var item in pointsToSearch)
            {
                if (box.Contains(item.Position))
                    nodes.Add(item);
            }
            stopwatch.Stop();
            return c.GetNearestPoint(nodes, ClickRadius);
        }
    }
}
