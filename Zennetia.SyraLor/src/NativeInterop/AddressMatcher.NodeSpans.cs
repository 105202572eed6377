using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using System;
using System.Linq;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
	partial class AddressMatcher
	{
		internal struct NodeSpan
		{
			public int NodeIndex;
			public int Offset; // Index into original query
			public int Length; // number of characters in initial node, introduced due to ",", " " seperators
			public bool HasNode;
			public bool IsOptional;
			public bool IsComplete;
			public bool IsFinal;

			// Tests if the node represented by this struct is ahead of the
			// node represented by the parameter in course <matcher>.
			// <matcher> is assumed to be <this>' final course.
			internal bool PrecedesIn(NodeSpan other, AddressMatcher matcher)
			{
				var current = this;

				if (current.NodeIndex == other.NodeIndex)
				{
					// At the same node, the span with more leading characters counts as ahead.
					return Length > other.Length; // If we're at the same index node, then compare based on leading characters
				}

				var index = current.NodeIndex;
				// Follows FirstChild links from this node; reaching a node with no children before
				// meeting other means this span is ahead.
				while (index != other.NodeIndex)
				{
					var group = matcher.Nodes[index].Group;
					if (group == null || group.FirstChild == null)
					{
						return true;
					}
					index = group.FirstChild.NodeIndex;
				}

				return false;
			}
		}

		private NodeSpan MatchQuery(NodeSpan start, NodeSpan end,
					   string query, NodeSpan[] alternatives,
					   MatchInfo info,
					   out int matchedLength, out ChainLink path, out bool isEmpty,
					   out List<MatchScore> scores)
		{
			var context = new FilterContext {
					Route = this,
					Target = start,
					Options = info
			};

			var current = context.Target;

			path = null;

			scores = context.Options.Results;
			var initialScores = scores;

			// If this node is a chained node, then start the sub-network matching process from the end.

			var spans = new[] {context.Target};

			if ((Nodes[context
					    .Target.NodeIndex].SubstituteType &
			     SubstituteKind.Chained) > 0)
			{
				if (Nodes[context
						.Target.NodeIndex]
					.Group != null)
				{
					spans = Nodes[
									context.Target
											.NodeIndex].Group
							.Children
							.ConvertAll(context.CreateNode)
							.ToArray();
				}
				else
				{
					// A chained node without a group has no sub-network to match, so nothing is
					// consumed and start is handed back unchanged.
					matchedLength = 0;
					isEmpty = true;
					return start;
				}
			}
			else
			{
				spans = ArrayUtils.Concat(new[] {start}, alternatives);
			}

			var allowedKinds = SubstituteKind.AllBits;

			// With PoisAtLeafLevel set, only the bits of Mode that are also in Flag13 may match.
			if ((context.Options.Mode &
			     SubstituteKind.PoisAtLeafLevel) > 0)
			{
				allowedKinds =
						context.Options.Mode &
						SubstituteKind.Flag13;
			}

			for (var i = 0;
			     i < query.Length && !spans[0].IsComplete;
			     i++)
			{
				var found = false;

				foreach (var span in spans)
				{
					var extraData = (span.Length == 0)
							                                ? Nodes[
									                                span
											                                .NodeIndex]
							                                .ExtraData
							                                : null;

					// Source and ExtraData only filter the first character; with no Source set, a
					// node carrying ExtraData is skipped at i == 0.
					if (i != 0
					    || (((context.Options.Source != null)
					        || extraData == null)
					    && (context.Options.Source == null ||
					        context.Options.Source.Equals(extraData))))
					{
						if (IsCompatibleKind(context.Options.Profile,
								Nodes[
										span.NodeIndex].Profile))    // Make sure NodeType of branch is compatible
						{
							// Once matching is past the first character, spans whose node carries
							// ExtraData never take further characters.
							if (!(i > 0 && extraData != null))
							{
								var candidateScores = scores;
								// On the first character a span is also dropped when it has no
								// candidate scores or its SubstituteType shares no bit with
								// allowedKinds.
								if (i == 0 && (!TryGetCandidates(Nodes[span.NodeIndex], 
																															new MatchOptions { AllowMissingNumber = false }, initialScores, out candidateScores) 
               || (Nodes[span.NodeIndex].SubstituteType & allowedKinds) == 0))
								{
									continue;
								}

								var link = path ?? new ChainLink(span.NodeIndex, null);
								var matches = MatchCharacter(query[i], span,
								                                                              link, candidateScores, allowedKinds);

								matches = matches.FindAll(context.Predicate ?? (context.Predicate = context.HasSameValue));

								if (matches.Count > 0)
								{
									if (extraData is PreferredMatchMarker)
									{
										matches = matches.FindAll(IsPreferredMatch);
									}

									// A space followed by more query text is matched together with
									// the next character, so a match that ends on the separator
									// alone is not taken.
									if (query[i] == ' ' && i < query.Length - 1)
									{
										// Huh - this could result in an explosion of options...
										var expanded = new List<TextMatch>();

										foreach (var match in matches)
										{
											expanded.AddRange(MatchCharacter(query[i + 1], match.Target, match.Path, match.Edits, allowedKinds));
										}

										if (expanded.Count > 0)
										{
											// Accept those matches - move on to the next letter
											matches = expanded;
											// Moves past the character consumed along with the
											// space; the loop's own increment then moves past that
											// one too.
											i++;
										}
									}

									if (matches.Count > 0)
									{
										// Only the first surviving match is kept; the others are
										// dropped for this character.
										current = matches[0].Target;
										path = matches[0].Path;
										scores = matches[0].Edits;
										found = true;
										break;
									}
								}
							}
						}
					}
				}

				// Matching stops when no span takes the character, or when an original-path node
				// is reached that lies ahead of end.
				if (!found || (Nodes[
					                                           current
					                                           .NodeIndex].IsOriginalPath &&
				                                     current
					                                     .PrecedesIn(end, this)))
				{
					break;
				}

				spans = new[] {current};
			}

			// The length matched is how far the last span's Offset has moved from the start span's
			// Offset.
			matchedLength = spans[0].Offset -
			                                   context.Target.Offset;
			isEmpty = matchedLength == 0;

			return spans[0];
		}

		private bool IsCompatibleKind(
				NormalizationProfile.ComponentPosition expected, NormalizationProfile.ComponentPosition actual)
		{
			if (expected != actual)
			{
				// Mismatched positions are accepted only when expected is Trailing and actual is
				// not Third; an unset actual matches anything unless Third is expected.
				if (actual != default(NormalizationProfile.ComponentPosition) || expected == NormalizationProfile.ComponentPosition.Third)
				{
					return actual != NormalizationProfile.ComponentPosition.Third && expected == NormalizationProfile.ComponentPosition.Trailing;
				}
			}
			return true;
		}

		// Unmatches count characters from this node
		private NodeSpan AdvanceSpan(NodeSpan span, int count,
																					out NodeSpan[] next)
		{
			return AdvanceSpan(span, count, out next, DelegateCache.NoOpAction ?? (DelegateCache.NoOpAction = DelegateCache.Instance.NoOp));
		}

		private NodeSpan AdvanceSpan(NodeSpan span, int count,
																					out NodeSpan[] next, Action<QueryNode> visit)
		{
			var context = new AdvanceContext();

			// We can only assume that because we're at this stage we've found a partial match.

			// We need to unpick a chained node - or, find out where to split the query

			var node = Nodes[span.NodeIndex];
			int consumed = 0, leading = span.Length;
			QueryNode[] candidates = new QueryNode[0];

			// We're assuming that the parent in the chain is the same type as the child in the chain.
			while (consumed + node.Query.Length - leading <= count)
			{
				var cursor = new QueryCursor();

				visit(node);

				// Stops on a node whose end falls exactly at count when a separator follows it or
				// it has no group, so the split lands inside this node rather than in its
				// children.
				if (consumed + node.Query.Length - leading == count && (node.Group == null || node.Group.Width > 0))
				{
					break;		// This is the node that would be ambiguous - where we actually need to split it up.
				}

				// Calculate where we're up to
				consumed += node.Query.Length - leading;

				if (node.Group == null)
				{
					throw new ArgumentOutOfRangeException("Can't advance beyond the end of the query");
				}

				cursor.target = node.Group.FirstChild;

				if (cursor.target == null)
				{
					throw new ArgumentOutOfRangeException("Index must be less than the original query length");
				}

				candidates = ArrayUtils.FindAll(node.Group.Children, cursor.IsNotTarget);

				// The next node needs to start with the next token that's present between nodes (we know its never changed by node-swapping permutations), 
				// so we can skip <the number of tokens that were in the original node after the start of the node to split> + <NodeGroup->Width>
				consumed += node.Group.Width;

				node = cursor.target;

				// We don't want to include the node we split at or any trailing characters in our original query, so don't flow to the 
				// loop-exit code.
				leading = 0;
			}

			// Whatever is left of count falls inside the final node; for a node "Main" with count
			// 2 past its start, leading becomes 2.
			leading += count - consumed;

			if (leading > 0)
			{
				visit(node);
			}

			context.template =
					new NodeSpan {
							NodeIndex = node.NodeIndex,
							Length = leading,
							Offset = span.Offset + count
					};

			UpdateSearchFlags(ref context.template);

			// Alternative spans are returned only when the split lands exactly on a node boundary;
			// a split inside a node has no alternatives.
			next = leading > 0 ? new NodeSpan[0] : ArrayUtils.ConvertAll(candidates, context.CloneWithIndex);

			return context.template;
		}

		private void IndexNodes()
		{
			TerminalNodes = new List<QueryNode>();
			for (int i = 0; i < Nodes.Count; i++)
			{
				// NodeIndex is reset to each node's position so that GetNode and the spans can
				// look nodes up by index.
				Nodes[i].NodeIndex = i;

				if (Nodes[i].Group == null)
				{
					TerminalNodes.Add(Nodes[i]);
				}
			}
		}

		public void ApplyRange(int start, int length, SubstituteKind flags)
		{
			var context = new ReplaceContext {flagMask = flags};

			NodeSpan[] Junk;

			// Moves first to the start of the range without marking, then walks length characters
			// from there, passing each node visited to ClearSubstituteFlags.
			var first = AdvanceSpan(Root, start, out Junk);
			AdvanceSpan(first, length, out Junk, context.ClearSubstituteFlags);
		}

		public override string ToString()
		{
			var result = string.Empty;

			for (var i = 0; i < Nodes.Count; i++)
			{
				var group = Nodes[i].Group;
				var children = group != null ? group.Children : null;

				var flags = group != null ? (group.IsTerminal ? "T" : string.Empty) + (group.IsCompound ? "C" : string.Empty) : string.Empty;

				var childText = children != null ? string.Join(", ", children.ConvertAll(DelegateCache.ToText ?? (DelegateCache.ToText = DelegateCache.Instance.NodeIndexText)).ToArray()) : string.Empty;
				var errors = string.Join(", ", Nodes[i].EditsWithSubstitute.ConvertAll(DelegateCache.ToLabel ?? (DelegateCache.ToLabel = DelegateCache.Instance.FirstCharOfKind)).ToArray());

				if (errors.Length > 0)
				{
					flags += " [Errors: " + errors + "]";
				}

				if (Nodes[i].IsOriginalPath)
				{
					flags += " [N:OP]";
				}

				if (group != null && group.HasOriginalChild)
				{
					flags += " [T:OP]";
				}

				result = result + " Node " + i + ": " +
				                                    Nodes[i].Query + ", children: " + childText + ", type: " +
				                                    Nodes[i].SubstituteType +
				                                    ", flags: " + flags + "\n";
			}

			return result;
		}

		public void Initialize()
		{
		}


		private QueryNode GetNode(QueryNode node)
		{
			return Nodes[node.NodeIndex];
		}

		internal class NodeGroup
		{
			public bool IsTerminal;
			public bool IsCompound;
			public bool IsMarked;
			public QueryNode FirstChild;
			public bool HasOriginalChild;

			public List<QueryNode> Children = new List<QueryNode>();
			public List<QueryNode> Pending = new List<QueryNode>();
			public const int MaxWidth = 2; // TWO characters in the shared node- a "," and a " " char.

			public void AddChild(QueryNode node)
			{
				Children.Add(node);

				if (node.IsOriginalPath)
				{
					HasOriginalChild = true;
				}

				// FirstChild stays the first node added and is not changed by later additions.
				if (FirstChild == null)
					FirstChild = node;
			}

			/// <summary>
			/// A terminal group adds one separator character and a compound group one more, so
			/// Width is 0, 1 or 2 and never goes above MaxWidth.
			/// </summary>
			public int Width
			{
				get
				{
					int width = 0;
					if (IsTerminal)
					{
						width++;
						if (IsCompound)
						{
							width++;
						}
					}

					return width;
				}
			}

			public override string ToString()
			{
				return IsTerminal ? (IsCompound ? ", " : " ") : string.Empty;
			}

			/// <summary>
			/// The node selections the cursor walks use: the first child, the one pure
			/// substitution child (empty when there are none or several), and all children.
			/// </summary>
			public List<QueryNode> FirstNodes
			{
				get { return FirstChild != null ? new List<QueryNode> { FirstChild } : new List<QueryNode>(); }
			}

			public List<QueryNode> SoleSubstitutionNodes
			{
				get { return DelegateCache.Instance.FindSoleSubstitution(this); }
			}

			public List<QueryNode> AllNodes
			{
				get { return DelegateCache.Instance.GetNodes(this); }
			}

			public List<QueryNode> Nodes
			{
				get { return Children; }
			}
		}

		private bool IsLeafSpan(NodeSpan span)
		{
			return Nodes[span.NodeIndex].IsMarked;
		}

		private bool IsPreferredMatch(TextMatch result)
		{
			return (Nodes[result.Target.NodeIndex].SubstituteType &
			        SubstituteKind.PreFlag) > 0 && (Nodes[
							                           result.Target.NodeIndex].SubstituteType &
			                                       SubstituteKind.Flag7)
			                                      == 0;
		}
	}
}
