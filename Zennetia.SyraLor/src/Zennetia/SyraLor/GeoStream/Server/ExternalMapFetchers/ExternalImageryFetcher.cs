/*
 * Runs the download of every image part of one map image. BeginFetch asks the IImagePartSource for
 * the parts and starts each one as an asynchronous ExternalImageryRequest. EndFetch then waits on
 * them in order, tolerates configured errors and stitches the results into one
 * ExternalImageryResponse. That response is cached under _responseLock, so later EndFetch calls
 * return the same object. All requests share one cancellation token source, which is cancelled
 * when starting a part fails or when a part ends with an error that is not allowed. BeginFetch
 * must run before EndFetch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers
{
    [Unobfuscated]
    internal class ExternalImageryFetcher
    {
        /// <summary>
        /// A layer whose expiry is above this many minutes is treated as served from the internal
        /// imagery cache; see IsRequestToImageryCache.
        /// </summary>
        private const int MaximumExpiryMinutesForExternalServers = 60;

        private readonly IImagePartSource _requestProvider;
        private readonly List<PendingImageRequest> _pendingRequests = new List<PendingImageRequest>();
        private readonly ExternalLayer            _layerInfo;
        private readonly Size                     _mapSize;
        private readonly CancellationTokenSource  _cancellationTokenSource = new CancellationTokenSource();
        private readonly object                   _fetchStatusLock = new object();
        private readonly object                   _responseLock = new object();
        private          bool                     _fetchStarted;
        private          ExternalImageryResponse  _cachedResponse;

        public ExternalImageryFetcher(IImagePartSource requestProvider, ExternalLayer layerInfo, Size mapSize)
        {
            _layerInfo = layerInfo;
            _requestProvider = requestProvider;
            _mapSize = mapSize;
        }

        /// <summary>
        /// Only the first call does any work. The flag is set under a lock so that concurrent
        /// callers cannot start the parts twice, and later calls return at once even if the first
        /// one threw.
        /// </summary>
        internal void BeginFetch(bool ignoreInternalCache, FailureHandler failureHandler)
        {
            lock (_fetchStatusLock)
            {
                if (_fetchStarted)
                    return;

                _fetchStarted = true;
            }

            var requestInfos = _requestProvider.GetImagePartRequests();

            // A forced blank response is cached right away with a blank map-sized image, so
            // EndFetch returns it without waiting on any request; its expiry and start time still
            // come from the part list.
            if (_requestProvider.ShouldForceBlankResponse)
            {
                lock (_responseLock)
                {
                    _cachedResponse = new ExternalImageryResponse
                    {
                        EffectiveCacheStartTime = GetEarliestEffectiveCacheStartTime(requestInfos),
                        ImageExpiry = GetShortestImageExpiry(requestInfos),
                        IsFallbackImage = false,
                        Image = ImageFactory.MakeBlankImage(_mapSize.Width, _mapSize.Height),
                    };
                }
            }
            else
            {
                if (requestInfos.Count == 0)
                    throw new ExternalImageryFetchException("No image parts requested for supertile");

                // The caller's wish to skip caching is honoured only for layers served from the
                // internal imagery cache, meaning expiry over 60 minutes; otherwise IgnoreCache is
                // false for every part.
                var ignoreCache = IsRequestToImageryCache(_layerInfo) && ignoreInternalCache;

                foreach (var requestParams in requestInfos)
                {
                    requestParams.IgnoreCache = ignoreCache;
                    requestParams.FailureHandler = failureHandler;

                    try
                    {
                        // If starting a part throws, the parts already started are cancelled
                        // through the shared token before the exception is rethrown.
                        _pendingRequests.Add(BeginFetchImagery(requestParams, _cancellationTokenSource.Token));
                    }
                    catch // If fetcher throws one of the asynchronous calls, cancel already added calls and throw
                    {
                        CancelPendingRequests();
                        throw;
                    }
                }
            }
        }

        private void CancelPendingRequests()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        private PendingImageRequest BeginFetchImagery(ImageryFetcherBase requestParams,
                                                                 CancellationToken cancellationToken)
        {
            // Once the shared token has been cancelled, no further part is started.
            if(cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException();

            var layerInfo = requestParams.LayerInfo;
            var uri       = new Uri(requestParams.BaseFolder);
            var request   = new ExternalImageryRequest(uri, layerInfo, GeoStreamSettings.WMSLogger, requestParams.FailureHandler);

            GeoStreamSettings.WMSLogger.Trace($"Requesting {uri}");
            Log.Trace($"Requesting {uri}");

            return new PendingImageRequest
            {
                AsyncResult = request.Begin(cancellationToken),
                Request = request,
                RequestInfo = requestParams
            };
        }

        /// <summary>
        /// Waits for the parts one by one, in the order they were started. A part that throws has
        /// its exception stored on its RequestInfo. If the error is allowed the loop goes on;
        /// otherwise the other parts are cancelled and the error is rethrown, wrapped. Only when no
        /// part succeeded does the first allowed error end the call.
        /// </summary>
        internal ExternalImageryResponse EndFetch()
        {
            lock (_responseLock)
            {
                if (_cachedResponse != null) // If request has already been ended get the cached response
                    return _cachedResponse;
            }

            var allFailed = true;
            Exception firstException = null;
            var usesFallbackImage = false;

            var allowedErrors = _layerInfo.TilePortionAllowedErrorStringList;

            _pendingRequests.ForEach(cri =>
            {
                var request = cri.Request;
                var requestInfo = cri.RequestInfo;
                try
                {
                    var response = request.End(cri.AsyncResult);
                    requestInfo.ResponseImage = response.Image;
                    requestInfo.ImageExpiry = response.ImageExpiry;
                    requestInfo.EffectiveCacheStartTime = response.EffectiveCacheStartTime;
                    requestInfo.IsFallbackImage = response.IsFallbackImage;
                    // The combined response counts as a fallback if any single part was a
                    // fallback.
                    usesFallbackImage = usesFallbackImage || response.IsFallbackImage;
                    allFailed = false;
                }
                catch (Exception ex)
                {
                    requestInfo.Exception = ex;

                    if (IsAllowedError(ex, allowedErrors))
                    {
                        if (firstException == null)
                            firstException = ex;
                        // A failed part still counts as a fallback when its IsFallbackImage was
                        // already set.
                        usesFallbackImage = usesFallbackImage || requestInfo.IsFallbackImage;
                    }
                    else
                    {
                        CancelPendingRequests();
                        throw new ExternalImageryFetchException(ex.Message, ex);
                    }
                }
            });

            if (allFailed)
            {
                throw new ExternalImageryFetchException(firstException.Message, firstException);
            }

            lock (_responseLock)
            {
                // Failed parts stay in the list, so their expiry and cache start time still take
                // part in the minimums below.
                var fullResponse = _pendingRequests.Select(ri => ri.RequestInfo).ToList();

                _cachedResponse = new ExternalImageryResponse
                {
                    EffectiveCacheStartTime = GetEarliestEffectiveCacheStartTime(fullResponse),
                    ImageExpiry = GetShortestImageExpiry(fullResponse),
                    IsFallbackImage = usesFallbackImage,
                    Image = ImageCompositor.Composite(fullResponse, _mapSize,
                        (int)_layerInfo.Opacity)
                };

                return _cachedResponse;
            }
        }

        /// <summary>
        /// The combined image is only as fresh as its oldest part; with no parts, the current UTC
        /// time is used.
        /// </summary>
        private DateTime GetEarliestEffectiveCacheStartTime(List<ImageryFetcherBase> requests)
        {
            if (!requests.Any())
                return DateTime.UtcNow;

            return requests.Min(r => r.EffectiveCacheStartTime);
        }

        /// <summary>
        /// The combined image expires with its shortest-lived part, so parts of 10 and 30 minutes
        /// give 10; with no parts the expiry is zero.
        /// </summary>
        private TimeSpan GetShortestImageExpiry(List<ImageryFetcherBase> requests)
        {
            if (!requests.Any())
                return TimeSpan.Zero;

            return requests.Min(r => r.ImageExpiry);
        }

        /// <summary>
        /// Only the inner exception's message is matched, as an ordinal, case-sensitive substring,
        /// and empty entries are skipped. For example, the entry "timed out" allows the inner
        /// message "The operation timed out". With no inner exception, nothing is allowed.
        /// </summary>
        private bool IsAllowedError(Exception ex, string[] allowedErrors)
        {
            if (ex.InnerException != null && !ArrayUtils.IsNullOrEmpty(allowedErrors))
            {
                var message = ex.InnerException.Message;

                foreach (var allowedError in allowedErrors)
                {
                    if (!string.IsNullOrEmpty(allowedError) && message.Contains(allowedError))
                        return true;
                }
            }

            return false;
        }

        // Layers whose expiry exceeds the maximum used for external servers are served from the internal imagery cache.
        private static bool IsRequestToImageryCache(ExternalLayer layerInfo)
        {
            return layerInfo.Expiry.TotalMinutes > MaximumExpiryMinutesForExternalServers;
        }

        /// <summary>
        /// Ties an in-flight request to the IAsyncResult needed to end it and to the part
        /// description that receives its result.
        /// </summary>
        private class PendingImageRequest
        {
            public ExternalImageryRequest Request { get; set; }
            public IAsyncResult AsyncResult { get; set; }
            public ImageryFetcherBase RequestInfo { get; set; }
        }

        [Unobfuscated]
        internal delegate Image FailureHandler(bool canUseFallback, out DateTime effectiveCacheStartTime, out bool isFallbackImage);
    }
}
