using System.Collections.Generic;
using System.IO;

namespace Zennetia.SyraLor.Indexes
{
    internal static class RTreeImplementation
    {
        /// <summary>
        /// The in-memory R-tree behind <see cref="RTree"/>: nodes hold up to MaxEntries children
        /// (or items, in leaves); an insert goes to the leaf whose box grows least, and a full
        /// node is split in two along its wider dimension.
        /// </summary>
        internal class RTreeEngine
        {
            private const int MaxEntries = 16;

            private readonly RTree owner;
            private Node root;

            internal RTreeEngine(RTree owner)
            {
                this.owner = owner;
                root = new Node(this, true);
            }

            /// <summary>
            /// The box around every item; an empty tree gives an empty box.
            /// </summary>
            internal RTreeRect BoundingBox
            {
                get { return root.Box == null ? new RTreeRect() : root.Box.Copy(); }
            }

            /// <summary>
            /// The leaf a box with bounds <paramref name="rect"/> goes into.
            /// </summary>
            internal Node Choose(RTreeRect rect)
            {
                var node = root;
                while (!node.IsLeaf)
                {
                    Node best = null;
                    long bestIncrease = long.MaxValue, bestArea = long.MaxValue;
                    foreach (var child in node.Children)
                    {
                        var increase = child.Box.AreaIncrease(rect);
                        var area = child.Box.Area;
                        if (increase < bestIncrease || (increase == bestIncrease && area < bestArea))
                        {
                            best = child;
                            bestIncrease = increase;
                            bestArea = area;
                        }
                    }
                    node = best;
                }
                return node;
            }

            internal IEnumerable<IRTreeItem> Query(RTreeRect rect)
            {
                var result = new List<IRTreeItem>();
                bool unused;
                Query(rect, delegate(IRTreeItem item, out bool abort)
                {
                    result.Add(item);
                    abort = false;
                }, out unused);
                return result;
            }

            /// <summary>
            /// Calls <paramref name="result"/> with every item whose box intersects
            /// <paramref name="rect"/>, until it asks to stop; <paramref name="aborted"/> tells
            /// whether it did.
            /// </summary>
            internal void Query(RTreeRect rect, RTreeAbortableResult result, out bool aborted)
            {
                aborted = false;
                if (root.Box == null)
                    return;
                var stack = new Stack<Node>();
                stack.Push(root);
                while (stack.Count > 0)
                {
                    var node = stack.Pop();
                    if (node.Box == null || !node.Box.Intersects(rect))
                        continue;
                    if (node.IsLeaf)
                    {
                        foreach (var item in node.Items.ToArray())
                        {
                            if (!item.BoundingBox.Intersects(rect))
                                continue;
                            result(item, out aborted);
                            if (aborted)
                                return;
                        }
                    }
                    else
                    {
                        foreach (var child in node.Children)
                            stack.Push(child);
                    }
                }
            }

            /// <summary>
            /// Removes the item (the same object); false when it is not in the tree.
            /// </summary>
            internal bool Delete(IRTreeItem item, bool unused)
            {
                var leaf = FindLeaf(root, item);
                if (leaf == null)
                    return false;
                leaf.Items.Remove(item);
                for (var node = leaf; node != null; node = node.Parent)
                    node.RecomputeBox();
                owner.Revision++;
                return true;
            }

            private static Node FindLeaf(Node node, IRTreeItem item)
            {
                if (node.Box == null || !node.Box.Contains(item.BoundingBox))
                    return null;
                if (node.IsLeaf)
                    return node.Items.Contains(item) ? node : null;
                foreach (var child in node.Children)
                {
                    var found = FindLeaf(child, item);
                    if (found != null)
                        return found;
                }
                return null;
            }

            internal void Dump(int level, StreamWriter writer)
            {
                Dump(root, 0, level, writer);
            }

            private static void Dump(Node node, int depth, int level, StreamWriter writer)
            {
                if (node.Box == null)
                    return;
                if (depth == level)
                {
                    node.Box.WriteWKT(writer);
                    return;
                }
                if (!node.IsLeaf)
                    foreach (var child in node.Children)
                        Dump(child, depth + 1, level, writer);
            }

            internal class Node
            {
                internal readonly bool IsLeaf;
                internal Node Parent;
                internal RTreeRect Box;
                internal readonly List<Node> Children = new List<Node>();
                internal readonly List<IRTreeItem> Items = new List<IRTreeItem>();
                internal RTreeEngine Engine;

                internal Node(RTreeEngine engine, bool isLeaf)
                {
                    Engine = engine;
                    IsLeaf = isLeaf;
                }

                private int Count
                {
                    get { return IsLeaf ? Items.Count : Children.Count; }
                }

                /// <summary>
                /// Adds the item to this leaf, growing the boxes above it and splitting nodes that
                /// overflow.
                /// </summary>
                internal void SplitAndAdd(IRTreeItem item)
                {
                    Items.Add(item);
                    for (var node = this; node != null; node = node.Parent)
                        node.Grow(item.BoundingBox);
                    var engine = Root.Engine;
                    if (engine != null)
                        engine.owner.Revision++;
                    var overflowing = this;
                    while (overflowing != null && overflowing.Count > MaxEntries)
                        overflowing = overflowing.Split();
                }

                private Node Root
                {
                    get
                    {
                        var node = this;
                        while (node.Parent != null)
                            node = node.Parent;
                        return node;
                    }
                }

                private void Grow(RTreeRect rect)
                {
                    if (Box == null)
                        Box = rect.Copy();
                    else
                        Box.AddBox(rect);
                }

                internal void RecomputeBox()
                {
                    Box = null;
                    if (IsLeaf)
                        foreach (var item in Items)
                            Grow(item.BoundingBox);
                    else
                        foreach (var child in Children)
                            if (child.Box != null)
                                Grow(child.Box);
                }

                private RTreeRect EntryBox(int index)
                {
                    return IsLeaf ? Items[index].BoundingBox : Children[index].Box;
                }

                /// <summary>
                /// Splits this node in two halves along the dimension its entries spread most in;
                /// returns the parent, which may now overflow in turn.
                /// </summary>
                private Node Split()
                {
                    int dim = Box.X2 - Box.X1 >= Box.Y2 - Box.Y1 ? 0 : 1;
                    var order = new List<int>();
                    for (int i = 0; i < Count; i++)
                        order.Add(i);
                    order.Sort((a, b) => EntryBox(a).Mid(dim).CompareTo(EntryBox(b).Mid(dim)));

                    var sibling = new Node(null, IsLeaf);
                    var keepItems = new List<IRTreeItem>();
                    var keepChildren = new List<Node>();
                    for (int i = 0; i < order.Count; i++)
                    {
                        bool second = i >= order.Count / 2;
                        if (IsLeaf)
                            (second ? sibling.Items : keepItems).Add(Items[order[i]]);
                        else
                            (second ? sibling.Children : keepChildren).Add(Children[order[i]]);
                    }
                    Items.Clear();
                    Items.AddRange(keepItems);
                    Children.Clear();
                    Children.AddRange(keepChildren);
                    foreach (var child in sibling.Children)
                        child.Parent = sibling;
                    RecomputeBox();
                    sibling.RecomputeBox();

                    if (Parent == null)
                    {
                        var engine = Engine;
                        var newRoot = new Node(engine, false);
                        Engine = null;
                        newRoot.Children.Add(this);
                        newRoot.Children.Add(sibling);
                        Parent = newRoot;
                        sibling.Parent = newRoot;
                        newRoot.RecomputeBox();
                        engine.root = newRoot;
                        return null;
                    }
                    sibling.Parent = Parent;
                    Parent.Children.Add(sibling);
                    return Parent;
                }
            }
        }
    }
}
