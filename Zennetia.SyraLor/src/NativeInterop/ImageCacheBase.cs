/*
 * Abstract base for chained image caches: each instance holds an optional next cache, and
 * disposing one disposes the rest of the chain through Dispose2. Each level keeps its own disposed
 * flag, so running the dispose twice on the same instance does nothing the second time.
 */
namespace NativeInterop
{
    using System;

    internal abstract class ImageCacheBase : IDisposable
    {
        private ImageCacheBase nextCache;
        private bool disposed;

        protected ImageCacheBase()
        {
        }

        public abstract void Add(string key, System.Drawing.Image image);
        public abstract void Add(string key, System.Drawing.Image image, int depth, TimeSpan timeToLive);
        public abstract System.Drawing.Image Get(string key);
        public abstract void Clear();

        public ImageCacheBase NextCache
        {
            get
            {
                return this.nextCache;
            }
            set
            {
                this.nextCache = value;
            }
        }

        public void Dispose()
        {
            this.Dispose2(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing && (this.nextCache != null))
                {
                    // Calls Dispose2 directly on the next cache rather than its public Dispose, so
                    // GC.SuppressFinalize is called only for the cache where disposal started.
                    this.nextCache.Dispose2(disposing);
                }
                this.disposed = true;
            }
        }
    }
}
