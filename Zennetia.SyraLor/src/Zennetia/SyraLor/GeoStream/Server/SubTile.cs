/*
 * Keeps a tile's coordinates and layer, gets its image through a delegate wrapped in
 * AsyncLazyValue, and records whether the image was read so Dispose releases only that.
 */
using System;
using NativeInterop;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class SubTile : IDisposable
    {
        public int X, Y;
        public BasemapLayer BasemapLayer;
        public bool HasPersistentCacheEntry;

        private readonly AsyncLazyValue<ITileImage> image;
        private bool hasImage;

        public SubTile(int x, int y, BasemapLayer basemapLayer, GetTileImageDelegate del)
        {
            X = x;
            Y = y;
            BasemapLayer = basemapLayer;
            // The lambda reads the X, Y and BasemapLayer fields when it runs, not the constructor
            // arguments.
            image = new AsyncLazyValue<ITileImage>(() => del(X, Y, BasemapLayer));
        }

        public ITileImage Image
        {
            get
            {
                var img = image.Get();
                hasImage = true;
                return img;
            }
        }

        public bool HasImage
        {
            get { return hasImage; }
        }

        public void Dispose()
        {
            // Skipping unread images avoids fetching one just to dispose it.
            if (HasImage)
                Image.Dispose();
        }

        public delegate ITileImage GetTileImageDelegate(int x, int y, BasemapLayer basemapLayer);
    }
}
