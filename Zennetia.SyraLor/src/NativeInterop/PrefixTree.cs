/*
 * Maps string keys to items in a compressed prefix tree and finds items by approximate key. Insert
 * keeps each node's children sorted by their edge text, and it splits an edge when a new key
 * shares only part of it. FindMatches walks the tree breadth-first and passes each node's
 * edit-distance state on to its children, so shared key text is scored once. It records the items
 * at each node whose distance is acceptable, checks each item against its earlier entries, and
 * returns the entries sorted by distance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal class PrefixTree<T> : IFuzzyMatcher<T> where T : class
	{
		internal class PrefixNode : IComparable<PrefixTree<T>.PrefixNode>
		{
			/// <summary>
			/// Edge text from the parent to this node; the root's prefix is empty, and a full key
			/// is the prefixes joined from the root down.
			/// </summary>
			public string prefix;

			/// <summary>
			/// Kept sorted by prefix so Insert can binary-search them.
			/// </summary>
			public List<PrefixTree<T>.PrefixNode> children;

			/// <summary>
			/// Items whose key ends exactly at this node; several items may share a key.
			/// </summary>
			public List<T> leaves;

			public PrefixNode()
			{
				this.children = new List<PrefixTree<T>.PrefixNode>();
				this.leaves = new List<T>();
				this.prefix = string.Empty;
			}

			public int CompareTo(PrefixTree<T>.PrefixNode other)
			{
				return this.prefix.CompareTo(other.prefix);
			}

			/// <summary>
			/// The key is the part not yet consumed by ancestors; an empty key stores the item at
			/// this node.
			/// </summary>
			public void Insert(string key, T item)
			{
				if (key.Length == 0)
				{
					this.leaves.Add(item);
				}
				else
				{
					PrefixTree<T>.PrefixNode probe = new PrefixTree<T>.PrefixNode();
					probe.prefix = key;
					// The probe exists only so BinarySearch can compare by prefix through
					// CompareTo.
					int index = this.children.BinarySearch(probe);
					if (index >= 0)
					{
						this.children[index].leaves.Add(item);
					}
					else
					{
						// The complement gives the insertion point that keeps children sorted;
						// only the children on either side of it are examined.
						index = ~index;
						PrefixTree<T>.PrefixNode neighbour = null;
						string shared = string.Empty;
						if (index > 0)
						{
							neighbour = this.children[index - 1];
							// If the preceding child's whole prefix starts the key, the rest goes
							// below it; for example, child "app" and key "apple" pass "le" down.
							if (key.StartsWith(neighbour.prefix))
							{
								neighbour.Insert(key.Substring(neighbour.prefix.Length), item);
								return;
							}
							shared = this.CommonPrefix(key, neighbour.prefix);
						}
						if (shared.Length == 0 && index < this.children.Count)
						{
							neighbour = this.children[index];
							shared = this.CommonPrefix(key, neighbour.prefix);
						}
						if (shared.Length == 0)
						{
							// With no shared text, the key becomes a new child at the insertion
							// point.
							PrefixTree<T>.PrefixNode newNode = new PrefixTree<T>.PrefixNode();
							newNode.prefix = key;
							newNode.leaves = new List<T>
							{
								item
							};
							this.children.Insert(index, newNode);
							return;
						}
						// Partial overlap splits the neighbour. For example, "apple" and key
						// "apply" share "appl", so the neighbour becomes "appl" with child "e",
						// which keeps the old children and leaves, and child "y", which holds the
						// new item. A key that is a prefix of the neighbour yields an empty-prefix
						// tail.
						PrefixTree<T>.PrefixNode existingTail = new PrefixTree<T>.PrefixNode();
						existingTail.prefix = neighbour.prefix.Substring(shared.Length);
						existingTail.children = neighbour.children;
						existingTail.leaves = neighbour.leaves;
						PrefixTree<T>.PrefixNode newTail = new PrefixTree<T>.PrefixNode();
						newTail.prefix = key.Substring(shared.Length);
						newTail.leaves = new List<T>
						{
							item
						};
						// The two tails are kept sorted by their remaining text.
						neighbour.children = new List<PrefixTree<T>.PrefixNode>
						{
							existingTail,
							newTail
						};
						neighbour.children.Sort();
						neighbour.leaves = new List<T>();
						neighbour.prefix = shared;
					}
				}
			}

			/// <summary>
			/// Compares char by char and returns the shared lead, e.g. "apple" and "apply" give
			/// "appl"; an empty input gives empty.
			/// </summary>
			private string CommonPrefix(string first, string second)
			{
				int length = Math.Min(first.Length, second.Length);
				for (int i = 0; i < length; i++)
				{
					if (first[i] != second[i])
					{
						return first.Substring(0, i);
					}
				}
				return first.Substring(0, length);
			}

			/// <summary>
			/// Writes one line per node, indented one space per depth, with leaves listed by their
			/// ToString.
			/// </summary>
			public void AppendTo(StringBuilder builder, int indent)
			{
				builder.Append(' ', indent);
				builder.Append(this.prefix);
				if (this.leaves.Count > 0)
				{
					builder.Append(" (leaves: ");
					builder.Append(string.Join(", ", this.leaves.ConvertAll<string>((T leaf) => leaf.ToString()).ToArray()));
					builder.Append(")");
				}
				builder.AppendLine();
				foreach (PrefixTree<T>.PrefixNode child in this.children)
				{
					child.AppendTo(builder, indent + 1);
				}
			}
		}

		/// <summary>
		/// A pending node in the breadth-first search, with the edit-distance state after the text
		/// on the path to it.
		/// </summary>
		internal class SearchFrame
		{
			public PrefixTree<T>.PrefixNode Node;

			public EditDistance.IncrementalState Match;

			public string Path;
		}

		internal PrefixTree<T>.PrefixNode root;

		public PrefixTree()
		{
			this.root = new PrefixTree<T>.PrefixNode();
		}

		public void AddEntry(string key, T item)
		{
			this.root.Insert(key, item);
		}

		public List<FuzzyMatch<T>> FindMatches(string query, int maxDistance, MathUtil.EditDistanceOptions options, MathUtil.EditDistanceFlags costs, bool matchPrefix, bool useEndCost)
		{
			List<FuzzyMatch<T>> list = new List<FuzzyMatch<T>>();
			Queue<PrefixTree<T>.SearchFrame> queue = new Queue<PrefixTree<T>.SearchFrame>();
			queue.Enqueue(new PrefixTree<T>.SearchFrame
			{
				Node = this.root,
				Match = null,
				Path = string.Empty
			});
			while (queue.Count > 0)
			{
				PrefixTree<T>.SearchFrame frame = queue.Dequeue();
				if (frame.Node.leaves.Count > 0)
				{
					int distance = 0;
					int prefixDistance = 0;
					int minMatched = query.Length;
					int maxMatched = query.Length;
					if (frame.Match != null)
					{
						// With matchPrefix, the cursor cost and TailLength1 are used instead of
						// the result distance and zero.
						distance = (matchPrefix ? frame.Match.CursorCost : frame.Match.ResultDistance);
						// When enabled and lower, the end cost replaces the distance, and the
						// matched lengths shrink by the state's minimum-cost column and row.
						if (useEndCost && frame.Match.EndCost != -1 && (distance == -1 || distance > frame.Match.EndCost))
						{
							distance = frame.Match.EndCost;
							minMatched -= frame.Match.MinCostColumn;
							maxMatched -= frame.Match.MinCostRow;
						}
						prefixDistance = (matchPrefix ? frame.Match.TailLength1 : 0);
					}
					else
					{
						// Root leaves have an empty key, so the distance is the query length; e.g.
						// query "abc" with maxDistance 2 gives -1, and the leaves are dropped.
						distance = query.Length;
						if (distance > maxDistance)
						{
							distance = -1;
						}
					}
					if (distance >= 0)
					{
						foreach (T leaf in frame.Node.leaves)
						{
							T current = leaf;
							// Items are compared by reference, since T is constrained only to
							// class.
							int index = list.FindIndex((FuzzyMatch<T> match) => match.Item == current);
							if (index >= 0)
							{
								FuzzyMatch<T> existing = list[index];
								// An entry that is no better on both distances is skipped, ties
								// included. One better on both replaces the earlier entry, and a
								// trade-off is added alongside it.
								bool better = distance <= existing.FuzzyDistance && prefixDistance <= existing.PrefixDistance;
								bool notBetter = distance >= existing.FuzzyDistance && prefixDistance >= existing.PrefixDistance;
								if (notBetter)
								{
									continue;
								}
								if (better)
								{
									list.RemoveAt(index);
								}
							}
							list.Add(new FuzzyMatch<T>
							{
								Item = current,
								FuzzyDistance = distance,
								PrefixDistance = prefixDistance,
								Matched = frame.Path,
								MinMatchedLength = minMatched,
								MaxMatchedLength = maxMatched
							});
						}
					}
				}
				foreach (PrefixTree<T>.PrefixNode child in frame.Node.children)
				{
					EditDistance.IncrementalState state;
					if (frame.Match == null)
					{
						// At the root, the query and the limit start a new state; deeper nodes
						// extend their parent's state with the child's edge text.
						state = EditDistance.ComputeIncremental(child.prefix, query, options, maxDistance);
					}
					else
					{
						state = EditDistance.ComputeIncremental(child.prefix, string.Empty, options, costs, frame.Match);
					}
					// Children whose state has a negative minimum cost are not queued, so their
					// subtrees are never searched.
					if (state.MinimumCost >= 0)
					{
						PrefixTree<T>.SearchFrame item = new PrefixTree<T>.SearchFrame
						{
							Node = child,
							Match = state,
							Path = frame.Path + child.prefix
						};
						queue.Enqueue(item);
					}
				}
			}
			// Ordered by FuzzyDistance only; PrefixDistance does not break ties.
			list.Sort((FuzzyMatch<T> left, FuzzyMatch<T> right) => left.FuzzyDistance.CompareTo(right.FuzzyDistance));
			return list;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			this.root.AppendTo(stringBuilder, 0);
			return stringBuilder.ToString();
		}
	}
}
