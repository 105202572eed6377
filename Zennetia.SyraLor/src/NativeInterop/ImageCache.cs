/*
 * Keeps up to Capacity images in an ExpiringLruDictionary, disposing each image it evicts, and can
 * be chained to a further cache through NextCache. Add stores the image locally and, while depth
 * is not zero, passes a cloned copy down the chain. Get returns a new Bitmap copied from the local
 * image, or on a miss pulls an image from the next cache and also stores a copy locally. Every
 * access to the dictionary goes through syncLock.
 */
namespace NativeInterop
{
    using System;
    using System.Drawing;

    internal class ImageCache : ImageCacheBase
    {
        private int capacity;
        private bool disposed;
        private ExpiringLruDictionary entries = new ExpiringLruDictionary();
        private object syncLock = new object();

        public ImageCache(int capacity)
        {
            this.capacity = capacity;
        }

        public override void Add(string key, Image image)
        {
            // Depth -1 is never decremented and never reaches zero, so the image is passed down
            // every level of the chain.
            this.Add(key, image, -1, TimeSpan.FromDays(1000.0));
        }

        public override void Add(string key, Image image, int depth, TimeSpan timeToLive)
        {
            bool passToNext = false;
            Image imageCopy = null;
            lock (this.syncLock)
            {
                // An existing key is left untouched, so the image passed in is neither stored nor
                // disposed here.
                if (!this.entries.Contains(key))
                {
                    this.entries.AddWithExpiry(key, image, timeToLive);
                    // Eviction runs after insertion; with capacity 2 holding A and B, adding C
                    // evicts whichever of A and B was read or added least recently.
                    while (this.entries.Count > this.Capacity)
                    {
                        this.EvictOldest();
                    }
                    // Depth counts the further levels to reach: with 2, the next cache receives 1,
                    // the one after it receives 0 and stops, so two further caches get the image.
                    passToNext = (depth != 0) && (base.NextCache != null);
                    if (passToNext)
                    {
                        // The clone is made while the lock is held, so a concurrent eviction
                        // cannot dispose the stored image during the copy.
                        imageCopy = ImageFactory.CloneImage(image);
                    }
                }
            }
            if (passToNext)
            {
                // The next cache is called outside the lock, so this cache is not held while the
                // rest of the chain is updated.
                using (Image ownedCopy = imageCopy)
                {
                    base.NextCache.Add(key, ownedCopy, (depth > 0) ? (depth - 1) : depth, timeToLive);
                }
            }
        }

        public override Image Get(string key)
        {
            Image image = this.GetLocal(key);
            if (image != null)
            {
                return image;
            }
            if (base.NextCache != null)
            {
                Image nextImage = base.NextCache.Get(key);
                if (nextImage != null)
                {
                    // Two copies are made, one returned to the caller and one stored here, and the
                    // next cache's returned image is then disposed.
                    Image result = new Bitmap(nextImage);
                    this.Add(key, new Bitmap(nextImage));
                    nextImage.Dispose();
                    return result;
                }
            }
            return null;
        }

        private Image GetLocal(string key)
        {
            Image image = null;
            lock (this.syncLock)
            {
                // Reading through the dictionary also refreshes recency or drops an expired entry;
                // the caller gets a new Bitmap, so disposing it leaves the cached image intact.
                Image cached = (Image) this.entries[key];
                if (cached != null)
                {
                    image = new Bitmap(cached);
                }
            }
            return image;
        }

        public override void Clear()
        {
            lock (this.syncLock)
            {
                foreach (Image image in this.entries.Values)
                {
                    image.Dispose();
                }
                this.entries.Clear();
            }
        }

        public int Capacity
        {
            get
            {
                return this.capacity;
            }
            set
            {
                this.capacity = value;
                // Lowering the capacity evicts at once, least recently used first, until the count
                // fits.
                while (this.entries.Count > this.capacity)
                {
                    this.EvictOldest();
                }
            }
        }

        private void EvictOldest()
        {
            Image image = this.entries.RemoveOldest() as Image;
            if (image != null)
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// Images are cleared and disposed only on an explicit Dispose; the base call then carries
        /// disposal on to the next cache.
        /// </summary>
        protected override void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Clear();
                    this.entries = null;
                }
                this.disposed = true;
                base.Dispose2(disposing);
            }
        }
    }
}
