/*
 * Defines R-tree items by their bounding box, callbacks for each result (one with an out abort
 * flag), and an unsigned low-high range.
 */
namespace Zennetia.SyraLor.Indexes
{
    public delegate void RTreeResult(IRTreeItem item);

    public interface IRTreeItem
    {
        RTreeRect BoundingBox { get; }
    }

    public struct RTreeDimension
    {
        public uint Low;
        public uint High;
    }

    public delegate void RTreeAbortableResult(IRTreeItem item, out bool abort);
}
