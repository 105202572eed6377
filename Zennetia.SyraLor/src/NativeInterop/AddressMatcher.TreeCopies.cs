using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal partial class AddressMatcher
	{
		private NodeGroup CloneEdge(NodeGroup edge, bool relinkSources, bool markCompound, Func<QueryNode, QueryNode> mapper)
		{
			NodeGroup ret = new NodeGroup()
			{
				IsCompound = edge.IsCompound | markCompound,
				IsTerminal = edge.IsTerminal | markCompound,
				Children = edge.Children.ConvertAll(delegate(QueryNode qi) { return mapper(qi); }).FindAll(delegate(QueryNode qi) { return qi != null; }),
				FirstChild = edge.FirstChild != null ? mapper(edge.FirstChild) : null,
				HasOriginalChild = edge.HasOriginalChild
			};
			
			// When relinkSources is set, mapped source nodes are repointed to the new group.
			// Sources that map to null are skipped, because the mapper returns null for nodes left
			// out of the copy.
			if (relinkSources)
			{
				foreach (QueryNode source in edge.Pending)
				{
					QueryNode clone = mapper(source);
					if (clone != null)
						clone.Group = ret;
				}
			}
			
			foreach (QueryNode child in ret.Children)
				child.ParentNodeInfo = ret;
			
			return ret;
		}
		
		/// <summary>
		/// Gets the full query string, following the chain of nodes from the first one
		/// </summary>
		public string FullQuery
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				
				// Nodes[0] must be the query's first word. An empty Nodes list throws here.
				QueryNode nodeInfo = Nodes[0];
				
				while(nodeInfo != null)
				{
					sb.Append(nodeInfo.Query);
					NodeGroup group = nodeInfo.Group;
					if(group != null)
					{
						sb.Append(group.ToString());
						nodeInfo = group.FirstChild;
					}
					else
						nodeInfo = null;
				}
				return sb.ToString();
			}
		}
		
		private void BuildFromPaths(List<string> sequence, SubstituteKind split)
		{
			NodeGroup lastSplit = null;
			for (int i = 0; i < sequence.Count; i++)
			{
				string[] arr = sequence[i].Split(' ');

				for (int j = 0; j < arr.Length; j++)
				{
					string s = arr[j];
					NodeGroup sep = null;
					bool isLast = j == arr.Length-1;
					// Every word gets a separator except the very last word of the last path. The
					// last word of each earlier path gets a compound separator joining it to the
					// next path.
					if (!isLast || i < sequence.Count - 1)
						sep = new NodeGroup(){IsTerminal = true, IsCompound = isLast};

					QueryNode node = new QueryNode(s, sep, lastSplit, split){IsOriginalPath = true};
					Nodes.Add(node);

					// Each node becomes a child of the separator that follows the previous word,
					// chaining the words in order.
					if (lastSplit != null)
						lastSplit.AddChild(node);

					lastSplit = sep;
				}
			}
			
			IndexNodes();
		}
		
		/// <summary>
		/// Creates a new instance holding only the part of this query between the given token positions.
		/// </summary>
		/// <param name="startTokenIndex">The number of tokens to skip from the start of the query</param>
		/// <param name="endTokenIndex">The number of tokens to include after the start</param>
		/// <returns>The instance holding the extracted range</returns>
		public AddressMatcher ExtractRange(int startTokenIndex, int endTokenIndex)
		{
			NodeSpan[] spans;
			NodeSpan startSpan = AdvanceSpan(Root, startTokenIndex, out spans);
			NodeSpan endSpan = AdvanceSpan(startSpan, endTokenIndex, out spans);
			QueryNode endNode;
			Set<int> nodesToKeep;
			List<QueryNode> nodes;
			AddressMatcher extracted;

			if (endSpan.HasNode)
			{
				// When the end span sits on a node, move the end to the first node after that
				// node's separator with zero length. The separator's width is added to the offset,
				// so a trailing separator is kept up to the next word.
				NodeGroup next = Nodes[endSpan.NodeIndex].Group;
				if (next != null)
				{
					endSpan = new NodeSpan(){NodeIndex = next.Children[0].NodeIndex, Offset = endSpan.Offset + next.Width, Length = 0};
					UpdateSearchFlags(ref endSpan);
				}
			}
			
			nodesToKeep = FindReachable(ref startSpan, ref endSpan, out endNode);
			nodes = CollectPathNodes(nodesToKeep, endNode, endSpan.Length, startSpan.NodeIndex);
			extracted = new AddressMatcher(){Nodes = nodes};
			extracted.IndexNodes();
			return extracted;
		}
		
		private List<QueryNode> CollectPathNodes(Set<int> nodeIndexes, QueryNode endNode, int endLength, int startIndex)
		{
			List<QueryNode> originals = new List<QueryNode>();
			Dictionary<int, QueryNode> clones = new Dictionary<int, QueryNode>();
			List<QueryNode> ret = SortedNodes(nodeIndexes, out originals, out clones);
			NodeGroup next;
			QueryNode startNode;

			// A positive end length keeps only that many leading characters of the last node's
			// text. For example, "Street" with length 3 becomes "Str".
			if (endLength > 0)
			{
				QueryNode node = clones[endNode.NodeIndex];
				node.Query = node.Query.Substring(0, endLength);
			}
			
			CreateMapper(originals, clones);
			
			// Nodes that pointed into the group after the end node are detached, so the extracted
			// query ends at that node.
			next = clones[endNode.NodeIndex].Group;
			if (next != null)
			{
				// Iterate over a copy because setting Group may remove the node from Pending, and
				// changing a list while enumerating it throws.
				foreach(QueryNode queryInfo in new List<QueryNode>(next.Pending))
					queryInfo.Group = null;
			}

			// The start node is moved to index 0 because FullQuery walks from Nodes[0]. Sorting by
			// original index alone would not always put it first.
			startNode = clones[startIndex];
			ret.Remove(startNode);
			ret.Insert(0, startNode);
			return ret;
		}
		
		private Set<int> FindReachable(ref NodeSpan startSpan, ref NodeSpan endSpan, out QueryNode endNode)
		{
			endNode = Nodes[endSpan.NodeIndex];
			NodeGroup group;
			bool includeEnd = false;

			// A zero-length end means the range stops just before endNode, so the last kept word
			// is one of the nodes feeding into its parent group.
			if (endSpan.Length == 0)
			{
				group = endNode.ParentNodeInfo;
				if (group == null)
					return null;
				endNode = group.Pending[0];
			}
			else
			{
				group = endNode.Group;
				if (group == null)
				{
					includeEnd = true;
					group = endNode.ParentNodeInfo;
					if (group == null)
					{
						Set<int> single = new Set<int>();
						single.Add(endNode.NodeIndex);
						return CollectDescendants(new QueryNode[]{Nodes[startSpan.NodeIndex]}, single);
					}
				}
			}

			Set<int> ancestors = CollectAncestors(group);
			if (includeEnd)
				ancestors.Add(endNode.NodeIndex);

			Set<int> reachable = CollectDescendants(new QueryNode[]{Nodes[startSpan.NodeIndex]}, ancestors);
			// The first pending node may lie on a path the start cannot reach, so fall back to any
			// pending node that is reachable. Return null if none is.
			if (endSpan.Length == 0 && !reachable.Contains(endNode.NodeIndex))
			{
				endNode = group.Pending.Find(delegate(QueryNode qi) { return reachable.Contains(qi.NodeIndex); });
				if (endNode == null)
					return null;
			}
			return reachable;
		}
		
		private Set<int> CollectAncestors(NodeGroup splitInfo)
		{
			// Walks backwards through ParentNodeInfo from every source of the group. Each node
			// index is queued at most once, so cycles end.
			Queue<QueryNode> q = new Queue<QueryNode> (splitInfo.Pending);
			Set<int> ret = new Set<int>(splitInfo.Pending.ConvertAll(delegate(QueryNode qi){return qi.NodeIndex;}));

            while (q.Count > 0)
            {
                QueryNode node = q.Dequeue();
                NodeGroup split = node.ParentNodeInfo;
                if (split != null)
                {
                    foreach (QueryNode child in split.Pending)
                    {
                        if (!ret.Contains(child.NodeIndex))
                        {
                            ret.Add(child.NodeIndex);
                            q.Enqueue(child);
                        }
                    }
                }
            }

			return ret;
		}
		
		private Set<int> CollectDescendants(IEnumerable<QueryNode> startNodes, Set<int> allowed)
		{
			Queue<QueryNode> q = new Queue<QueryNode>();
			Set<int> ret = new Set<int>();

			foreach (QueryNode start in startNodes)
			{
				q.Enqueue(start);
				ret.Add(start.NodeIndex);
			}

			while (q.Count > 0)
			{
				QueryNode node = q.Dequeue();
				NodeGroup split = node.Group;
				if (split != null)
				{
					foreach (QueryNode child in split.Children)
					{
						if (!ret.Contains(child.NodeIndex))
						{
							// A null allowed set means the walk is not restricted.
							if (allowed == null || allowed.Contains(child.NodeIndex))
							{
								ret.Add(child.NodeIndex);
								q.Enqueue(child);
							}
						}
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Copies this instance and grafts on the part of another instance that follows the given node
		/// </summary>
		/// <param name="source">The instance whose continuation is grafted on</param>
		/// <param name="span">The span whose node's continuation is copied</param>
		/// <param name="includeNewExtraStarts">Whether the grafted edge and the copy are marked</param>
		/// <param name="sourceToCopyIndexes">Maps the indexes of the copied nodes in source to their indexes in the copy</param>
		/// <returns>The copy</returns>
		public AddressMatcher CopyWithMapping(AddressMatcher source, ref NodeSpan span, bool includeNewExtraStarts, out Dictionary<int, int> sourceToCopyIndexes)
		{
			AddressMatcher ret = new AddressMatcher(this);
			
			// These are collected before the merge so that only this query's original words, not
			// the grafted nodes, get linked to the grafted edge.
			List<QueryNode> queryInfoNodes = ret.Nodes.FindAll(delegate(QueryNode qi) { return qi.IsOriginalPath; });
			
			// get next query info node
			NodeGroup edge = source.Nodes[span.NodeIndex].Group;
			
			sourceToCopyIndexes = new Dictionary<int, int>();
			
			Dictionary<int, QueryNode> clones = null;
			
			if(edge != null)
			{
				List<QueryNode> originals;
				ret.MergeSubtree(source, edge, out originals, out clones);
				
				Func<QueryNode, QueryNode> mapper = CreateMapper(originals, clones);
				// The cloned edge is forced to be compound and terminal so the grafted
				// continuation counts as a separate joined part.
				edge = CloneEdge(edge, false, true, mapper);
				
				foreach (QueryNode qi in queryInfoNodes)
					qi.Group = edge;
			}
			
			if(includeNewExtraStarts)
			{
				if (edge != null)
					edge.IsMarked = true;
				ret.HasRegionQueries = true;
			}
			
			ret.IndexNodes();
			
			if (clones != null)
			{
                // Keys are node indexes in source. Values are the clones' indexes, which
                // are only valid once IndexNodes has run.
                foreach (int i in clones.Keys)
                {
                    sourceToCopyIndexes[i] = clones[i].NodeIndex;
                }
			}
			return ret;
		}
		
		internal void AddGraft(AddressMatcher tree, Dictionary<int, int> nodeIndexes)
		{
			Grafts.Add(new GraftRecord(){Matcher = tree, Substitutions = nodeIndexes});
		}
		
		private void MergeSubtree(AddressMatcher source, NodeGroup edge, out List<QueryNode> originals, out Dictionary<int, QueryNode> clones)
		{
			// A null edge gives an empty set, so nothing is copied.
			Set<int> nodeIndexes = edge != null ? CollectDescendants(edge.Children, null) : new Set<int>();
			List<QueryNode> copies = source.SortedNodes(nodeIndexes, out originals, out clones);
			Nodes.AddRange(copies);
		}
		
		private List<QueryNode> SortedNodes(Set<int> nodeIndexes, out List<QueryNode> originals, out Dictionary<int, QueryNode> clones)
		{
			List<int> sortedIndexes = new List<int>(nodeIndexes);
			// Sorting keeps the clones in the same relative order as the source nodes.
			sortedIndexes.Sort();
			
			originals = new List<QueryNode>();
			clones = new Dictionary<int, QueryNode>();
			List<QueryNode> ret = new List<QueryNode>();

			foreach (int nodeIndex in sortedIndexes)
			{
				QueryNode qi = Nodes[nodeIndex];
				originals.Add(qi);
				QueryNode qiClone = new QueryNode(qi);
				
				ret.Add(qiClone);
				clones[nodeIndex] = qiClone;
			}
			return ret;
		}
	}
}
