/*
 * Tile position given by column and row on one BasemapLayer.
 */
namespace NativeInterop
{
    internal struct TileCoordinate
    {
        
        internal int Column;
        
        internal int Row;
        
        internal Zennetia.SyraLor.BasemapLayer Layer;
    }
}
