/*
 * Combines two or more raster super tiles of equal map size into one tile whose layers stack the
 * children's images. The constructor takes its params from the first child and rejects a single
 * child or any size mismatch. DoRender first renders any unrendered children and finds the widest
 * first image. It then scales narrower children to that size. Finally, for each layer index, it
 * builds a composite from every child's image at that index, or from a transparent bitmap where a
 * child has none. Every read of a child's image is done under a lock on that image.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class MultiSuperTile : RasterSuperTile
    {      
        List<RasterSuperTile> childTiles;
        public MultiSuperTile(TileCacheSettings cacheSettings, params SuperTile[] childSuperTiles) : base(GetSuperTileParams(childSuperTiles), cacheSettings) 
        {
            // The count check in GetSuperTileParams has already run by this point. Any child that
            // is not a RasterSuperTile fails this cast.
            childTiles = new List<RasterSuperTile>(Array.ConvertAll<SuperTile, RasterSuperTile>(childSuperTiles, superTile => (RasterSuperTile)superTile));
            if (childTiles.Exists(HasSizeMismatch)) 
            { 
                throw new Exception("Cannot create MultiSuperTile from SuperTiles of different sizes"); 
            }
        }

        /// <summary>
        /// Static because it runs as a base-constructor argument, before any instance state exists.
        /// </summary>
        static SuperTileParams GetSuperTileParams(SuperTile[] superTiles)
        {
            if (superTiles.Length < 2)
            {
                throw new ArgumentException("MultiSuperTiles must be created from at least 2 SuperTiles");
            }
            return superTiles[0].Params;
        }

        Size GetImageSize(ImageTile layer)
        {
            lock (layer.Image)
            {
                return layer.Image.Size;
            }
        }

        protected override void DoRender(MapStyle style)
        {
            List<ImageTile[]> layerSets = new List<ImageTile[]>();
            // Starting at 1 guarantees at least one output layer even when every child reports
            // zero basemap layers.
            int layerCount = 1;
            Size maxSize = Size.Empty;
            foreach (RasterSuperTile tile in childTiles)
            {
                if (!tile.IsRendered)
                {
                    tile.Render(style);
                }
                if (tile.tileImages.Length != 0)
                {
                    Size tileSize = GetImageSize(
                        tile.tileImages[0]);
                    // Only widths are compared, but the whole size of the widest image is kept;
                    // widths 256 and 512 give the 512-wide image's size.
                    if (tileSize.Width > maxSize.Width)
                    {
                        maxSize = tileSize;
                    }
                }
            }
            foreach (RasterSuperTile tile in childTiles)
            {
                ImageTile[] layers = tile.tileImages;
                if (tile.tileImages.Length != 0)
                {
                    Size tileSize = GetImageSize(
                        tile.tileImages[0]);
                    // Children of equal width keep their original images, even if their heights
                    // differ.
                    if (tileSize.Width < maxSize.Width)
                    {
                        layers = new ImageTile[tile.tileImages.Length];
                        for (int i = 0; i < 
                            tile.tileImages.Length; i++)
                        {
                            lock (tile.tileImages[i].Image)
                            {
                                // This Bitmap constructor scales the source image to maxSize.
                                ImageTile resized = new ImageTile(
                                    new Bitmap(tile.tileImages[i].Image, 
                                        maxSize));
                                layers[i] = resized;
                            }
                        }

                    }   
                }
                // An empty child still adds its empty array; the final loop gives it blank layers.
                layerSets.Add(layers);
                int basemapCount = tile.GetBasemapLayerCount();
                if (basemapCount > layerCount)
                {
                    layerCount = basemapCount;
                }
            }
            // The count comes from GetBasemapLayerCount rather than image array lengths, so any
            // child images at indices of layerCount or above are left out.
            tileImages = new ImageTile[layerCount];
            for (int index = 0; index < layerCount; 
                index++)
            {
                // A child with fewer layers adds a blank image of the target size for each layer
                // it lacks.
                tileImages[index] =
                    new ImageTile(layerSets.ConvertAll(
                        set => index < set.Length ? set[index] : new ImageTile(ImageFactory.CreateTransparentBitmap(maxSize.Width, maxSize.Height), true)).ToArray());
            }
        }

        /// <summary>
        /// Compares each child against every child, so any one differing MapSize flags a mismatch.
        /// </summary>
        bool HasSizeMismatch(RasterSuperTile tile) => childTiles.Exists(
            other => tile.MapSize != other.MapSize);
    }
}
