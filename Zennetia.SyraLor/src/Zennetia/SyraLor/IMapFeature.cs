namespace Zennetia.SyraLor
{
    /// <summary>
    /// Marks the objects that can be shown on the map as features (points, lines, polygons and
    /// the other map data objects).
    /// </summary>
    public interface IMapFeature
    {
    }
}
