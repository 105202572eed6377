/*
 * Keeps images in memory as PNG-encoded bytes in an expiring, least-recently-used dictionary, and
 * acts as one level of a chain of caches through NextCache. Adds are forwarded down the chain, and
 * a miss here asks NextCache and copies any hit back into this level.
 */
using System;
using System.Drawing;
using System.IO;

namespace NativeInterop
{
	class MemoryImageCache : ImageCacheBase
	{
		int bufferSize;
		ExpiringLruDictionary cacheImage = new ExpiringLruDictionary();

		public MemoryImageCache(int bufferSize)
		{
			this.bufferSize = bufferSize;
		}

		public override void Add(String strURL, Image imageData)
		{
			// Depth -1 forwards to every further level, with a time-to-live of 1000 days.
			Add(strURL, imageData, -1, TimeSpan.FromDays(1000));
		}

		/// <summary>
		/// A negative depth passes unchanged to every further cache, a positive one drops by 1
		/// per level, and 0 stops forwarding. For example, 2 reaches the next cache as 1, then 0,
		/// and forwarding stops there.
		/// </summary>
		public override void Add(String strURL, Image imageData, Int32 depth, TimeSpan timeToLive)
		{
			// A URL that is already cached is left alone and not forwarded.
			if (!cacheImage.Contains(strURL))
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				imageData.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				cacheImage.AddWithExpiry(strURL, ms.GetBuffer(), timeToLive);

				if (depth != 0 && NextCache != null)
					NextCache.Add(strURL, imageData, depth > 0 ? depth-1 : depth, timeToLive);

				// Eviction runs after forwarding, so with Capacity 0 the image still reaches
				// NextCache but is removed here straight away.
				while (cacheImage.Count > Capacity)
					cacheImage.RemoveOldest();
			}
		}

		public override Image Get(String strURL)
		{
			byte[] cached = (byte[]) cacheImage[strURL];
			if (cached != null)
			{
				MemoryStream ms = new MemoryStream(cached, false);
				// Each hit decodes a new Bitmap from the stored bytes.
				return new Bitmap(ms);
			}
			if (NextCache != null)
			{
				Image imageData = NextCache.Get(strURL);
				if (imageData != null)
					Add(strURL, imageData);
				return imageData;
			}
			return null;
		}

		public override void Clear()
		{
			cacheImage.Clear();
		}

		public int Capacity
		{
			get { return bufferSize; }
			set
			{
				bufferSize = value;

				while (cacheImage.Count > bufferSize)
					cacheImage.RemoveOldest();
			}
		}
	}
}
