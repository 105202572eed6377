/*
 * A public R-tree facade over RTreeEngine. To insert, it asks the engine to choose a node for the
 * item's bounding box, and that node then splits and adds the item. Every query goes to the
 * engine. Plain result callbacks are wrapped in abortable callbacks that never abort, and
 * whole-tree queries use a rectangle built from BoundingBox.WorldBounds. RTreeContainer lets
 * arbitrary data be stored by pairing it with a rectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zennetia.SyraLor.Indexes
{
    public class RTree
    {
        internal RTreeImplementation.RTreeEngine Engine;
        internal int Revision;

        public RTree()
        {
            // The engine is given this tree instance.
            Engine = new RTreeImplementation.RTreeEngine(this);
        }

        /// <summary>
        /// Chaining to the parameterless constructor makes sure Engine exists before InsertRange
        /// runs.
        /// </summary>
        public RTree(IEnumerable<IRTreeItem> values) : this()
        {
            InsertRange(values);
        }

        public RTreeRect Boundary
        {
            get
            {
                return Engine.BoundingBox;
            }
        }

        public void Insert(IRTreeItem item)
        {
            // The target node is picked from the item's bounding box alone, and SplitAndAdd on
            // that node places the item.
            Engine.Choose(item.BoundingBox).SplitAndAdd(item);
        }

        public void InsertRange(IEnumerable<IRTreeItem> items)
        {
            // Items go in one by one in enumeration order, each through the normal single-item
            // path.
            foreach (var item in items)
            {
                Insert(item);
            }
        }

        public void Insert(RTreeRect rect, Object data)
        {
            // Wraps the raw rectangle and data so they can be stored as an IRTreeItem.
            RTreeContainer c = new RTreeContainer();
            c.data = data;
            c.rect = rect;

            Insert(c);
        }

        public IEnumerable<IRTreeItem> Query()
        {
            return Engine.Query(new RTreeRect(BoundingBox.WorldBounds));
        }

        public IEnumerable<IRTreeItem> Query(RTreeRect rect)
        {
            return Engine.Query(rect);
        }

        public void Query(RTreeRect rect, RTreeResult result)
        {
            // The adapter always sets abort to false, so every matching item is passed to result.
            QueryAbortable(rect, delegate(IRTreeItem item, out bool abort)
                {
                    result(item);
                    abort = false;
                });
        }

        public void Query(RTreeResult result)
        {
            QueryAbortable(delegate(IRTreeItem item, out bool abort)
            {
                result(item);
                abort = false;
            });
        }

        public void QueryAbortable(RTreeRect rect, RTreeAbortableResult result)
        {
            bool unused;
            // The engine's abort flag comes back through an out parameter and is discarded here.
            Engine.Query(rect, result, out unused);
        }

        public void QueryAbortable(RTreeAbortableResult result)
        {
            bool unused;
            Engine.Query(new RTreeRect(BoundingBox.WorldBounds), result, out unused);
        }

        public bool Delete(IRTreeItem item)
        {
            // Returns the engine's result and always passes false as its second argument.
            return Engine.Delete(item, false);
        }

        public void Dump(int level, StreamWriter wr)
        {
            Engine.Dump(level, wr);
        }
    }

    /// <summary>
    /// RTreeContainer is an object that can go into an RTree.
    /// It stores some user data along with a bounding box.
    /// </summary>
    public class RTreeContainer : IRTreeItem
    {
        public RTreeRect rect;
        //bounding box
        public Object data;
        //user data

        public RTreeRect BoundingBox
        {
            get
            {
                // Returns the rect field exactly as it is stored.
                return rect;
            }
        }
    }
}
