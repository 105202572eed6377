/*
 * Vertex type for the cluster-optimization graphs. Besides an ID and a description, a node can
 * point to a referenced node, a source node, a target node and a reference edge. The second
 * constructor fills these in and builds the Description from their parts.
 */
using Priority_Queue;
using QuikGraph;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Structures
{
    /// <summary>
    /// Derives from GenericPriorityQueueNode so instances can sit in a GenericPriorityQueue; a node can be
    /// queued in only one such queue at a time.
    /// </summary>
    public class ClusterOptimizationNode : GenericPriorityQueueNode<double>
    {
        public int NodeID { get; set; }

        public ClusterOptimizationNode ReferencedNode { get; set; }

        public ClusterOptimizationNode Source { get; set; }

        public ClusterOptimizationNode Target { get; set; }

        public TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> ReferenceEdge { get; set; }

        public string Description { get; set; }

        public ClusterOptimizationNode()
        {
        }

        /// <summary>
        /// Reads Description from the referenced node, the source, the target and both ends of the
        /// edge, so none of them may be null; e.g. descriptions R, A, B, C and D give R_AB_CD.
        /// </summary>
        public ClusterOptimizationNode(ClusterOptimizationNode referenceNode, ClusterOptimizationNode source, ClusterOptimizationNode target, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> referenceEdge)
        {
            this.ReferencedNode = referenceNode;
            this.Source = source;
            this.Target = target;
            this.ReferenceEdge = referenceEdge;
            this.Description = string.Format("{0}_{1}{2}_{3}{4}", this.ReferencedNode.Description, source.Description, target.Description, referenceEdge.Source.Description, referenceEdge.Target.Description);
        }
    }
}
