/*
 * Derives the PSMEQ value for a zoom level by building a throwaway view state one supertile
 * square, e.g. 256-pixel tiles with 4 per supertile giving 1024×1024, centred at latitude and
 * longitude 0, and reading the result from PsmeqCalculator. With a fixed centre, only the zoom
 * arguments change the result.
 */
using System.Drawing;
using NativeInterop;

namespace Zennetia.SyraLor
{
    [Zennetia.SyraLor.Internal.Unobfuscated]
    internal class ZoomTools
    {
        [Zennetia.SyraLor.Internal.Unobfuscated]
        public static double ZoomLevelToPSMEQ(int zoom, int[] zoomLevels, int tileSize, int tilesPerSupertile)
        {
            MapViewState info = new MapViewState
                                {
                                    Zooms = zoomLevels,
                                    Zoom = zoom,
                                    TileSize = tileSize,
                                    TilesPerSuperTile = tilesPerSupertile,
                                    Size = new Size(tileSize * tilesPerSupertile, tileSize * tilesPerSupertile),
                                    Center = new LatLon(0, 0)
                                };
            PsmeqCalculator zoomManager = new PsmeqCalculator(info);
            return zoomManager.Psmeq;
        }

    }
}
