/*
 * Keeps a set of non-overlapping inclusive integer ranges in a binary search tree ordered by range
 * start, balanced with red/black colour flags. Insert first calls Contains and rejects any range
 * that touches a stored one. Otherwise it calls InsertNode, which walks down by start and adds a
 * red leaf. On the way down it splits two left reds in a row, and on the way back up it rotates a
 * red right child to the left.
 */
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using System;

namespace NativeInterop
{
	internal class RangeTree
	{
		/// <summary>
		/// Null means the tree is empty.
		/// </summary>
		private Node root;

		public RangeTree() 
		{
			this.root = null;
		}

		public bool Insert(int start, int end)
		{
			bool result;
			if (this.Contains(start, end))
			{
				result = false;
			}
			else
			{
				this.root = this.InsertNode(this.root, start, end);
				// The root is forced black after every insertion, whatever colour the rotations
				// left on it.
				this.root.IsRed = false;
				result = true;
			}
			return result;
		}

		public bool Contains(int start, int end)
		{
			RangeTree.Node node = this.root;
			bool result;
			// A single path is enough because stored ranges never overlap, so ordering by start
			// also orders their ends. For example, with [10,20] stored, (5,10) hits end == Start
			// and (15,25) hits start <= End, but (21,30) goes right and returns false.
			while (node != null)
			{
				if (end == node.Start)
				{
					result = true;
					return result;
				}

				if (end < node.Start)
				{
					node = node.Left;
				}
				else
				{
					if (start <= node.End)
					{
						result = true;
						return result;
					}

					node = node.Right;
				}
			}

			result = false;
			return result;
		}

		private RangeTree.Node InsertNode(RangeTree.Node node, int start, int end)
		{
			RangeTree.Node result;
			if (node == null)
			{
				node = new RangeTree.Node();
				node.Start = start;
				node.End = end;
				node.IsRed = true;
				result = node;
			}
			else
			{
				// This runs before the descent: two red nodes in a row down the left side are
				// resolved here.
				if (node.Left != null && node.Left.Left != null && node.Left.IsRed && node.Left.Left.IsRed)
				{
					node = this.SplitRedPair(node);
				}

				if (node.Start == start)
				{
					// An equal start throws instead of returning false.
					throw new Exception("Key already exists");
				}
				else
				{
					if (start < node.Start)
					{
						node.Left = this.InsertNode(node.Left, start, end);
					}
					else
					{
						node.Right = this.InsertNode(node.Right, start, end);
					}

					// A red right link is turned into a left one, so red children lean left.
					if (node.Right != null && node.Right.IsRed)
					{
						node = this.RotateLeftAndRecolor(node);
					}

					result = node;
				}
			}

			return result;
		}

		private RangeTree.Node SplitRedPair(RangeTree.Node node)
		{
			// The old left child becomes the subtree root, and its own left child is coloured
			// black.
			node = this.RotateRight(node);
			node.Left.IsRed = false;
			return node;
		}

		private RangeTree.Node RotateLeftAndRecolor(RangeTree.Node node)
		{
			node = this.RotateLeft(node);
			// The new subtree root takes the old root's colour, and the old root, now its left
			// child, becomes red.
			node.IsRed = node.Left.IsRed;
			node.Left.IsRed = true;
			return node;
		}

		private RangeTree.Node RotateLeft(RangeTree.Node node)
		{
			RangeTree.Node pivot = node.Right;
			node.Right = pivot.Left;
			pivot.Left = node;
			return pivot;
		}

		private RangeTree.Node RotateRight(RangeTree.Node node)
		{
			RangeTree.Node pivot = node.Left;
			node.Left = pivot.Right;
			pivot.Right = node;
			return pivot;
		}

		private class Node
		{
			public bool IsRed;

			public RangeTree.Node Left;

			public RangeTree.Node Right;

			public int Start;

			public int End;
		}
	}
}
