using System;

namespace NativeInterop
{
	internal partial class AddressMatcher
	{
		private sealed partial class FilterContext
		{
			internal NodeSpan CreateNode(QueryNode node)
			{
				NodeSpan span = this.Target;
				span.NodeIndex = node.NodeIndex;
				span.Length = 0;
				this.Route.UpdateSearchFlags(ref span);
				return span;
			}

			internal bool HasSameValue(TextMatch result)
			{
				AddressMatcher matcher = this.Route;
				// NodeIndex must be a valid index into Nodes.
				return matcher.IsCompatibleKind(this.Options.Profile, matcher.Nodes[result.Target.NodeIndex].Profile);
			}
		}

		private sealed class QueryCursor
		{
			public QueryNode target;

			public QueryCursor()
			{
			}

			internal bool IsNotTarget(QueryNode node)
			{
				// Reference equality, so a separate node with equal contents still counts as not
				// the target.
				return !object.ReferenceEquals(node, this.target);
			}
		}

		private sealed class AdvanceContext
		{
			public NodeSpan template;

			internal NodeSpan CloneWithIndex(QueryNode node)
			{
				NodeSpan span = this.template;
				span.NodeIndex = node.NodeIndex;
				return span;
			}
		}

		private sealed class ReplaceContext
		{
			public SubstituteKind flagMask;

			internal void ClearSubstituteFlags(QueryNode node)
			{
				// Clears only the bits set in flagMask and keeps every other substitution bit; a
				// zero mask leaves the node unchanged.
				node.SubstituteType &= ~this.flagMask;
			}
		}

		private delegate bool ObjectFilter<T>(ref T obj);

		[Flags]
		internal enum BindOptions
		{
			None = 0,
			First = 1,
			Second = 2,
			Third = 4,
			Fourth = 8
		}

		[Flags]
		internal enum SubstituteKind
		{
			None = 0,
			Flag1 = 1,
			Flag2 = 2,
			Flag3 = 4,
			Flag4 = 8,
			Flag5 = 16,
			Flag6 = 32,
			Flag7 = 64,
			Flag8 = 128,
			Flag9 = 256,
			Flag10 = 512,
			Flag11 = 1024,
			Flag12 = 2048,
			Flag13 = 16384,
			Flag11Alias = 1024,
			/// <summary>
			/// 24 = Flag4 | Flag5.
			/// </summary>
			MaskLow = 24,
			/// <summary>
			/// 220 = Flag3 | Flag4 | Flag5 | Flag7 | Flag8, so it contains MaskLow.
			/// </summary>
			MaskMid = 220,
			Flag13Alias = 16384,
			/// <summary>
			/// 988 = MaskMid plus Flag9 and Flag10.
			/// </summary>
			MaskHigh = 988,
			/// <summary>
			/// 17372 = MaskHigh plus Flag13.
			/// </summary>
			MaskWide = 17372,
			Flag10Alias = 512,
			/// <summary>
			/// Names the callers use for single flags: a chained sub-index node (inserted by
			/// AddSubIndex with Flag8), a skip edge to the parent (Flag10), a preferred match
			/// (Flag11, set on the earliest hits) and points of interest at leaf level (Flag13).
			/// </summary>
			Chained = Flag8,
			ParentSubstitute = Flag10,
			PreFlag = Flag11,
			PoisAtLeafLevel = Flag13,
			AllBits = 2147466275
		}
	}
}
