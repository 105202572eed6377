/*
 * Produces one map tile as a worker-pool task, with subclasses supplying how the covering
 * SuperTile is built and how long results may be cached. DoJob points the thread's repository at
 * this request, then either builds a fallback image or calls GetTile. GetTile looks in the
 * in-memory SuperTile cache, then the per-tile cache, and only then generates a SuperTile and
 * slices this tile out of it, retrying on out-of-memory by discarding cached SuperTiles. Flags set
 * along that path decide which StatsRecorder timing is recorded. Every run ends in
 * CompleteResponse, which sets HTTP cacheability from responseState and ResponseMaxAge, followed
 * by pending-request processing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public abstract class TileRequest : WorkerPoolTask
    {
        private const int QueueTimeoutSeconds = 60;
        /// <summary>
        /// Starting max-age for every request. Error and fallback paths set ResponseMaxAge to zero,
        /// which makes SetResponseCacheability send NoCache instead.
        /// </summary>
        static readonly TimeSpan DEFAULTCACHETIMEEXPIRY = TimeSpan.FromDays(200);
        internal int tileAttemptCount;
        internal bool WasServedFromCache;
        internal LocalRepository Repository;
        internal ITile Page;
        internal TileParams Parameters;
        protected MapStyle _style;
        protected string _basePath;
        string _requestKey;
        SuperTileParams _superTileParams;
        readonly int _relTileX;
        readonly int _relTileY;
        readonly BasemapLayer _layer;
        /// <summary>
        /// GetTile sets these flags and DoJob's timing callback reads them to choose which
        /// StatsRecorder measurement to record.
        /// </summary>
        bool _isFromMemoryCache, _isDirty, _tileGenerationAttempted, _failed, _hadFallbacks;
        protected bool _wasTileInCache;
        SuperTile _superTile;
        public bool IsFallback;
        protected static readonly bool GroupCacheFoldersByLayerType;
        TimeSpan _responseMaxAge;
        internal TileResponseState responseState = new TileResponseState();
        HttpCacheability _cacheability = HttpCacheability.Public;
        bool _isPrimary = true;

        public abstract TileRequestType TileRequestType { get; }

        public abstract string WorkerPoolId { get; }
        protected abstract MapType MapType { get; }
        protected abstract SuperTile GetSuperTile();

        protected abstract string BaseFolder { get; }

        protected internal abstract TimeSpan ConfiguredExpiry { get; }

        static TileRequest()
        {
            // TryParse leaves the flag false when the setting is missing or not a valid boolean.
            Boolean.TryParse(
                ConfigurationManager.AppSettings["GroupCacheFoldersByLayerType"],
                out GroupCacheFoldersByLayerType);
        }

        protected TileRequest(ITile requestPage, TileParams tileParams, ILogger logger, MapStyle style,
                              WorkerPoolType workerPoolType = WorkerPoolType.WorkIntensive)
            : base(workerPoolType, logger, TimeSpan.FromSeconds(QueueTimeoutSeconds))
        {
            Page = requestPage;
            Parameters = tileParams;
            _style = style;
            _superTileParams = new SuperTileParams(Parameters);
            // This is the tile's column offset inside its SuperTile. For example, X 13 with SuperX
            // 3 and 4 tiles per SuperTile gives 13 - 12 = 1.
            _relTileX = Parameters.X - _superTileParams.SuperX * Parameters.TilesPerSuperTile;
            _relTileY = Parameters.Y - _superTileParams.SuperY * Parameters.TilesPerSuperTile;
            _layer = Parameters.BasemapLayer;
            ResponseMaxAge = DEFAULTCACHETIMEEXPIRY;
        }

        protected TimeSpan ResponseMaxAge { get { return _responseMaxAge; } set { _responseMaxAge = value; } }
        protected internal HttpCacheability Cacheability { get { return _cacheability; } set { _cacheability = value; } }

        internal ITileClient StatsRecorder { get; set; }

        protected string DatasetHash
        {
            get
            {
                var repo = global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository;
                return repo.DatasetHashForBoundingBox(_superTileParams.BoundingBox, GeoStreamSettings.MaxSupportedDataSetHashVersion);
            }
        }

        protected string KeyPrefix()
        {
            // The sum of the SuperTile coordinates mod 100 is turned into two digits, then
            // reversed. SuperX 5 and SuperY 2 give 7, then "07", then "70"; 30 and 15 give "45",
            // then "54".
            return Reverse((((_superTileParams.SuperX + _superTileParams.SuperY) % 100).ToString("D2")));
        }

        static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        internal string BasePath { get { return _basePath; } }
        internal virtual string TileRequestName { get { return this.TileRequestType.ToString(); } }
        internal bool IsPrimary { get { return _isPrimary; } set { _isPrimary = value; } }

        internal void CopyStateFrom(TileRequest request)
        {
            // Copies the fallback flag, body, status and max-age from another request. The tile
            // image is not copied.
            IsFallback = request.IsFallback;
            responseState.Body = request.responseState.Body;
            responseState.StatusCode = request.responseState.StatusCode;
            ResponseMaxAge = request.ResponseMaxAge;
        }

        internal bool TryServeFromCache()
        {
            ITileImage possibleTile;
            // On a hit the response is finished right here: cacheability is set, the image is
            // stored and the result is signalled done, so DoJob is not needed.
            if (TryGetTileFromCache(out possibleTile))
            {
                SetResponseCacheability();
                responseState.TileImage = possibleTile;
                responseState.Result.Done();
                WasServedFromCache = true;
                return true;
            }
            return false;
        }

        internal bool TileExists()
        {
            return Tile.IsTileCached(GetTileKey(), _layer, Parameters.IsVectorTile);
        }

        protected internal virtual string GetTileKey()
        {
            // The key is RequestKey plus the relative position, so all tiles sliced from one
            // SuperTile share the same base key.
            return Tile.BuildTileKey(RequestKey, _relTileX, _relTileY);
        }

        protected internal bool TryGetTileFromCache(out ITileImage tile)
        {
            ITileImage possibleTile = null;
            var isFound = false;
            // C# does not allow an out parameter inside a lambda, so the result goes through
            // locals captured by the lambda.
            EnsureMethodSucceedsOrDiscardSuperTileOnOOME(() => { isFound = Tile.TryGetCachedTile(GetTileKey(), _layer, Parameters.IsVectorTile, out possibleTile); },
                "Ran out of memory while trying load tile from cache");
            tile = possibleTile;
            return isFound;
        }

        /// <summary>
        /// Lookup order is the in-memory SuperTile cache, then the per-tile cache, then generating
        /// a new SuperTile. Each path sets the flags that DoJob later uses for timing.
        /// </summary>
        protected internal virtual ITileImage GetTile()
        {
            _tileGenerationAttempted = true;
            ITileImage tile = null;
            try
            {
                _isFromMemoryCache = TryGetSuperTileFromMemoryCache(out tile);
                if (!_isFromMemoryCache)
                {
                    // Traffic requests and requests with IgnoreCache never read the per-tile
                    // cache. These are the same conditions as UsesCache, except that the expiry is
                    // not checked here.
                    var canUseCache = !Parameters.IgnoreCache && !(TileRequestType == TileRequestType.Traffic);
                    if (canUseCache && TryGetTileFromCache(out tile))
                    {
                        _wasTileInCache = true;
                    }
                    else
                    {
                        EnsureMethodSucceedsOrDiscardSuperTileOnOOME(() => LoadSuperTile(),
                                                            "Ran out of memory while trying to generate SuperTile");
                        SuperTile superTile = null;
                        // When GetSuperTile yields null, an empty tile of the requested kind is
                        // served.
                        if (_superTile == null)
                        {
                            tile = GetBlankTile();
                        }
                        else if (Tile.superTileCache.TryGetSuperTile(_superTile.CacheKey, out superTile))
                        {
                            _superTile = superTile;
                            tile = SliceTileImage(_superTile);
                            _wasTileInCache = true;
                        }
                        else
                        {
                            EnsureMethodSucceedsOrDiscardSuperTileOnOOME(() => tile = SliceTileImage(_superTile),
                                                                         "Ran out of memory while trying to slice tile image from SuperTile");
                            Tile.superTileCache.Add(_superTile);
                        }
                    }
                }
                // This runs on every successful path, so a fallback SuperTile, even one taken from
                // cache, turns off caching of the response.
                SetUpstreamStatus(_superTile != null && _superTile.HasFallback);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // Caching is turned off for the failed result. When a fallback factory exists, the
                // exception message becomes the body, which also forces NoCache. Without a factory
                // the exception goes on to DoJob's handler.
                ResponseMaxAge = TimeSpan.Zero;
                if (FallbackTileFactory != null)
                {
                    tile = FallBackToPlainBackground();
                    responseState.Body = ex.Message;
                }
                else
                {
                    throw;
                }
            }
            return tile;
        }

        /// <summary>
        /// With a fallback, the max-age is set to zero and a body is set, so the response is sent
        /// as NoCache. The stats recorder is stopped as well.
        /// </summary>
        protected internal void SetUpstreamStatus(bool wasFallback)
        {
            _hadFallbacks = wasFallback;
            if (wasFallback)
            {
                ResponseMaxAge = TimeSpan.Zero;
                responseState.Body = "Upstream imagery provider returned fallback content.";
                StatsRecorder.Stop();
            }
        }

        private bool TryGetSuperTileFromMemoryCache(out ITileImage tile)
        {
            // The in-memory lookup uses RequestKey, while the check after generation in GetTile
            // uses the SuperTile's CacheKey.
            if (Tile.superTileCache.TryGetSuperTile(RequestKey, out _superTile))
            {
                tile = SliceTileImage(_superTile);
                return true;
            }
            tile = null;
            return false;
        }

        ITileImage SliceTileImage(SuperTile x)
        {
            // _isDirty is filled from the slice and later decides between SetDelay and SetInterval
            // for memory-cache hits.
            return x.GetTile(_relTileX, _relTileY, _layer, out _isDirty);
        }

        public override string ToString()
        {
            return string.Format("Type {0} at {1},{2} zoom {3} layer {4}",
                TileRequestName,
                Parameters.X,
                Parameters.Y,
                Parameters.Zoom,
                _layer.Index);
        }

        /// <summary>
        /// Callers check that FallbackTileFactory is not null before calling this, since it is
        /// invoked directly.
        /// </summary>
        private ITileImage FallBackToPlainBackground()
        {
            Logger.Warn("Failed to generate tile with details '{0}'. Falling back to default tile.", new object[] { this });
            WorkerPool.DoForCurrentTask(x => x.Status = RequestStatus.GettingFallbackTile);
            IsFallback = true;
            StatsRecorder.Start();
            return FallbackTileFactory();
        }

        /// <summary>
        /// The base class returns null, which means no fallback: GetTile rethrows, and DoJob throws
        /// on fallback requests. Subclasses override it to allow fallbacks.
        /// </summary>
        internal virtual Func<ITileImage> FallbackTileFactory
        {
            get { return null; }
        }

        ITileImage GetBlankTile()
        {
            ITileImage tile = null;
            EnsureMethodSucceedsOrDiscardSuperTileOnOOME(() =>
            {
                if (Parameters.IsVectorTile)
                {
                    tile = new VectorImage();
                }
                else
                {
                    // A raster blank is square, TileSize pixels on each side.
                    tile = new RasterImage(Parameters.TileSize, Parameters.TileSize);
                }
            }, "Ran out of memory while trying to generate blank tile");
            return tile;
        }
        /// <summary>
        /// Runs the action up to 20 times. Each OutOfMemoryException evicts one cached SuperTile
        /// and then retries. The exception is rethrown on the 20th attempt, or at once if nothing
        /// could be evicted.
        /// </summary>
        void EnsureMethodSucceedsOrDiscardSuperTileOnOOME(Action method, string message)
        {
            var attempts = 20;
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    method();
                    break;
                }
                catch (OutOfMemoryException ex)
                {

                    if (i == attempts || Tile.superTileCache.DiscardOneSuperTile() == false)
                        throw ex;

                    Logger.Debug("{0}, discarded existing SuperTile and retrying. Attempts left: {1}", message, attempts - i);
                }
            }
        }
        /// <summary>
        /// Besides the base cull, stats are reset and queued requests matching this one are
        /// cancelled.
        /// </summary>
        protected override void Cull()
        {
            base.Cull();
            StatsRecorder.Reset();
            Tile.CancelMatchingRequests(this);
        }

        internal void FailAsCulled()
        {
            // QueueTimeout is the 60 seconds passed to the base constructor. The failure is
            // reported with status 503.
            Fail(string.Format("Request took longer than {0} and was culled.", QueueTimeout), 503);
            StatsRecorder.Reset();
        }

        /// <summary>
        /// Two helpers for subclasses' GetSuperTile: one composes a SuperTile from existing ones,
        /// the other renders one from the request parameters.
        /// </summary>
        protected SuperTile GetSuperTile(TileCacheSettings cacheSettings, params SuperTile[] superTiles)
        {
            return Page.GenerateSuperTile(_style, cacheSettings, superTiles);
        }

        protected SuperTile GetSuperTile(Dictionary<string, float> parameters, string wmsLayer,
            IMapRenderer renderer, TileCacheSettings cacheSettings)
        {
            return Page.GenerateSuperTile(Parameters, _style, parameters, TileRequestType, wmsLayer, MapType, renderer,
                                               cacheSettings);
        }

        public Country[] GetTileCountries()
        {
            var tiles = new CountryResolver(_superTileParams, new TileCacheSettings());
            return tiles.GetCountries();
        }

        /// <summary>
        /// Besides the base failure handling, the message becomes the body (which forces NoCache)
        /// and the result is signalled done.
        /// </summary>
        public override void Fail(string message)
        {
            base.Fail(message);
            responseState.Body = message;
            responseState.Result.Done();
        }

        /// <summary>
        /// Only query keys starting with "param_" are kept, with the prefix removed, so
        /// "param_opacity=0.5" becomes opacity 0.5. float.Parse throws on a non-numeric value.
        /// </summary>
        protected Dictionary<string, float> GetRequestParameters()
        {
            const string paramPrefix = "param_";
            var parameters = new Dictionary<string, float>();
            foreach (string key in Page.RequestParams.Keys)
            {
                if (key != null && key.StartsWith(paramPrefix))
                {
                    parameters[key.Substring(paramPrefix.Length)] = float.Parse(Page.RequestParams[key]);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Each entry becomes "_key_value" with four decimals, so opacity 0.5 gives
        /// "_opacity_0.5000". The order follows the dictionary's enumeration.
        /// </summary>
        protected string GetParameterString(Dictionary<string, float> parameters)
        {
            var builder = new StringBuilder();
            foreach (var parameter in parameters)
            {
                builder.AppendFormat("_{0}_{1:0.0000}", parameter.Key, parameter.Value);
            }
            return builder.ToString();
        }

        public override string RequestKey
        {
            get
            {
                // The key is built once from _basePath and then memoized, so _basePath must be set
                // before the first read. Later changes to it are not picked up.
                if (String.IsNullOrEmpty(_requestKey)) _requestKey = GetKey(_basePath);
                return _requestKey;
            }
        }

        public override void DoJob()
        {
            ITileImage tileImage = null;
            try
            {
                var clientDisconnected = false;
                Timing.Measure(() =>
                {
                    // Points the current thread's repository at this request's repository;
                    // DatasetHash reads it from there.
                    global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = Repository;

                    WorkerPool.DoForCurrentTask(x => x.Status = RequestStatus.Processing);

                    // If the client has already gone, no tile work is done. The timing callback
                    // then only pauses stats, and only for a primary request.
                    if (!Page.ResponseIsClientConnected)
                    {
                        clientDisconnected = true;
                        return;
                    }

                    // A request already marked as a fallback skips generation. It fails if the
                    // factory is missing or returns null.
                    if (IsFallback)
                    {
                        ResponseMaxAge = TimeSpan.Zero;
                        if (FallbackTileFactory != null)
                        {
                            tileImage = FallBackToPlainBackground();
                        }
                        if (tileImage == null)
                        {
                            throw new Exception("Failed to generate fallback image.");
                        }
                    }
                    else
                    {
                        tileImage = GetTile();
                    }

                    responseState.TileImage = tileImage;
                },
                elapsed =>
                {
                    // The timings are grouped as follows: per-tile or race cache hits go to
                    // SetTimeout, memory-cache hits go to SetDelay or SetInterval by dirtiness,
                    // and fresh generation goes to SetExpiry.
                    if (clientDisconnected)
                    {
                        if (IsPrimary)
                            StatsRecorder.Pause();
                        return;
                    }

                    // Fallback runs never call GetTile, so only a cache hit from earlier in this
                    // request is recorded.
                    if (!_tileGenerationAttempted)
                    {
                        if (_wasTileInCache)
                            StatsRecorder.SetTimeout(elapsed);
                        return;
                    }

                    if (_wasTileInCache)
                    {
                        StatsRecorder.SetTimeout(elapsed);
                        return;
                    }

                    if (_isFromMemoryCache)
                    {
                        if (_isDirty)
                        {
                            StatsRecorder.SetDelay(elapsed);
                        }
                        else
                        {
                            StatsRecorder.SetInterval(elapsed);
                        }
                    }
                    else
                    {
                        StatsRecorder.SetExpiry(elapsed);
                    }
                });
            }
            catch (Exception ex)
            {
                // Unavailable external imagery, detected as the inner exception, is reported as no
                // content. Anything else is reported as an internal error.
                if (ex.InnerException is ExternalImageryDataUnavailableException)
                {
                    Tile.SetNoContentError(this, ex);
                }
                else
                {
                    Tile.SetInternalError(this, ex);
                }
                _failed = true;
            }
            finally
            {
                // The finally block always runs these steps, so waiting callers are released and
                // pending requests are processed even after a failure.
                CompleteResponse();

                Tile.ProcessPendingRequests(this);
            }
        }

        internal void CompleteResponse()
        {
            SetResponseCacheability();
            responseState.Result.Done();
        }

        protected string GetKey(string basePath)
        {
            // A base path "roads" with 4 tiles per SuperTile, 256-pixel tiles and display scale 2
            // gives "roads-4-256-2". A scale of 1 adds nothing.
            var key = string.Format("{0}-{1}-{2}", basePath, Parameters.TilesPerSuperTile,
                                    Parameters.TileSize);
            if (Parameters.DisplayScale != 1)
            {
                key += string.Format("-{0}", Parameters.DisplayScale);
            }
            return SuperTileKeys.BuildKey(key, _superTileParams);
        }

        void SetResponseCacheability()
        {
            // Any one of these conditions (zero max-age, NoCache chosen, or a body present, which
            // marks errors and fallbacks) sends NoCache without a max-age.
            if (ResponseMaxAge == TimeSpan.Zero || Cacheability == HttpCacheability.NoCache || responseState.Body != null)
            {
                Page.SetCacheability(HttpCacheability.NoCache);
                return;
            }
            Page.SetMaxAge(ResponseMaxAge);
            Page.SetCacheability(Cacheability);
        }

        public override void OnRunComplete()
        {
            Tile.RequeueMatchingRequests(this);
        }

        /// <summary>
        /// Gives BaseFolder followed by the reversed two-digit prefix, for example "BaseFolder/70".
        /// </summary>
        protected string FolderPrefix { get { return string.Format("{0}/{1}", BaseFolder, KeyPrefix()); } }
        internal bool IsSeedingRequest { get; set; }

        internal bool UsesCache
        {
            get
            {
                // A zero ConfiguredExpiry turns caching off even when the other two conditions
                // allow it.
                return !Parameters.IgnoreCache
                    && TileRequestType != TileRequestType.Traffic
                    && ConfiguredExpiry != TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Wraps the abstract GetSuperTile in a method group so the out-of-memory retry helper can
        /// call it and assign _superTile.
        /// </summary>
        void LoadSuperTile()
        {
            _superTile = GetSuperTile();
        }
    }
}
