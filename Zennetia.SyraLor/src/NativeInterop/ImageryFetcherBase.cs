/*
 * Holds the state of one external imagery request in settable properties: the layer being fetched,
 * the repository, any captured exception, stitching parameters, the resulting image, a failure
 * handler, cache timing, and the fallback and cache-bypass flags. Derived fetchers supply their
 * storage folder through BaseFolder and call AppendQueryOptions to add the cache and fallback
 * flags to a query string they are building.
 */
using System;
using System.Drawing;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
	abstract class ImageryFetcherBase
	{
		private ExternalLayer layerInfo;
		private Repository repository;
		private Exception exception;
		private StitchParams stitcherParams;
		private Image responseImage;
		private Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.ExternalImageryFetcher.FailureHandler failureHandler;
		/// <summary>
		/// Defaults to the moment the instance is constructed, in UTC, until a caller assigns
		/// another time.
		/// </summary>
		private DateTime effectiveCacheStartTime = DateTime.UtcNow;
		/// <summary>
		/// Starts at zero length until a caller assigns an expiry.
		/// </summary>
		private TimeSpan imageExpiry = TimeSpan.FromDays(0.0);
		private bool isFallbackImage;
		private bool ignoreCache;

		public virtual ExternalLayer LayerInfo
		{
			get
			{
				return this.layerInfo;
			}
			set
			{
				this.layerInfo = value;
			}
		}

		public virtual Repository Repository
		{
			get
			{
				return this.repository;
			}
			set
			{
				this.repository = value;
			}
		}

		public virtual Exception Exception
		{
			get
			{
				return this.exception;
			}
			set
			{
				this.exception = value;
			}
		}

		public virtual StitchParams StitcherParams
		{
			get
			{
				return this.stitcherParams;
			}
			set
			{
				this.stitcherParams = value;
			}
		}

		public virtual Image ResponseImage
		{
			get
			{
				return this.responseImage;
			}
			set
			{
				this.responseImage = value;
			}
		}

		public virtual Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.ExternalImageryFetcher.FailureHandler FailureHandler
		{
			get
			{
				return this.failureHandler;
			}
			set
			{
				this.failureHandler = value;
			}
		}

		public virtual DateTime EffectiveCacheStartTime
		{
			get
			{
				return this.effectiveCacheStartTime;
			}
			set
			{
				this.effectiveCacheStartTime = value;
			}
		}

		public virtual TimeSpan ImageExpiry
		{
			get
			{
				return this.imageExpiry;
			}
			set
			{
				this.imageExpiry = value;
			}
		}

		public virtual bool IsFallbackImage
		{
			get
			{
				return this.isFallbackImage;
			}
			set
			{
				this.isFallbackImage = value;
			}
		}

		public abstract string BaseFolder { get; }

		/// <summary>
		/// Reads LayerInfo, so that property must be set before this is called. Each option begins
		/// with an ampersand and is added after whatever the builder already holds. With neither
		/// flag set, the builder is left unchanged.
		/// </summary>
		protected void AppendQueryOptions(StringBuilder query)
		{
			if (this.IgnoreCache)
				query.Append("&ignorecache=true");
			if (this.LayerInfo.AllowFallback)
				query.Append("&AllowFallback=true");
		}

		public bool IgnoreCache
		{
			get
			{
				return this.ignoreCache;
			}
			set
			{
				this.ignoreCache = value;
			}
		}
	}
}
