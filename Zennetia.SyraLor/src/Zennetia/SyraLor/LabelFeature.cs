namespace Zennetia.SyraLor
{
    using Zennetia.SyraLor.Geometry;
    using Zennetia.SyraLor.Internal;

    /// <summary>
    /// A line of the map that carries a street label, as a label query returns it.
    /// </summary>
    [JSONSerializable]
    public class LabelFeature : Line
    {
        public LabelFeature()
        {
        }

        public LabelFeature(params LineString[] lines)
            : base(lines)
        {
        }
    }
}
