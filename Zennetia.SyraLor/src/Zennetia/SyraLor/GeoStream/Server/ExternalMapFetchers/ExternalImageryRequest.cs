/*
 * Fetches one imagery tile over HTTP from an external layer and turns the reply into an
 * ExternalImageryResponse. Begin starts an asynchronous request with the layer's authentication
 * applied and aborts it on cancellation or after the layer timeout. End must receive Begin's
 * IAsyncResult, since it reads the HttpWebRequest from AsyncState. Image replies carry their fetch
 * time and max age. Errors are split into the no-data case, imagery cache errors with optional
 * re-authentication, and other failures, and the failure handler's image is tried before throwing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers
{
    [Unobfuscated]
    internal class ExternalImageryRequest
    {
        private readonly ILogger _logger;
        private readonly ExternalLayer _layerInfo;
        private readonly Uri _requestUri;
        private readonly ExternalImageryFetcher.FailureHandler _failureHandler;
        /// <summary>
        /// Captures the numeric code of text such as "[ERR0952]" into the errcode group.
        /// </summary>
        private static readonly Regex ArcImsErrorPattern = new Regex("\\[ERR(?<errcode>[0-9]+)\\]", RegexOptions.Compiled);

        public ExternalImageryRequest(Uri requestUri, ExternalLayer layerInfo, ILogger logger, ExternalImageryFetcher.FailureHandler failureHandler)
        {
            _layerInfo = layerInfo;
            _logger = logger;
            _requestUri = requestUri;
            _failureHandler = failureHandler;
        }

        /// <summary>
        /// Returns once the request is started. A failure while creating or starting it is recorded
        /// on the layer before being rethrown.
        /// </summary>
        public IAsyncResult Begin(CancellationToken token)
        {
            try
            {
                HttpWebRequest webRequest = CreateWebRequest(_requestUri, _layerInfo);
                // The callback is empty because completion is handled by End and by the wait
                // registration below.
                var asyncResult = webRequest.BeginGetResponse(ar => { }, webRequest);
                token.Register(x =>
                {
                    HttpWebRequest request = x as HttpWebRequest;
                    if (request != null)
                    {
                        request.Abort();
                    }
                }, webRequest);

                // Waits once on the request's handle. If the layer timeout elapses first, the
                // request is aborted, which makes EndGetResponse throw; a 30 s timeout, for
                // example, aborts a request still pending after 30000 ms.
                ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, (x, timedOut) =>
                {
                    if (timedOut)
                    {
                        HttpWebRequest request = x as HttpWebRequest;
                        if (request != null)
                        {
                            request.Abort();
                        }
                    }
                }, webRequest, (int)_layerInfo.EffectiveRequestTimeout.TotalMilliseconds, true);
                return asyncResult;
            }
            catch
            {
                _layerInfo.RecordFetchOutcome(false);
                throw;
            }
        }

        private static  HttpWebRequest CreateWebRequest(Uri requestUri, ExternalLayer layerInfo)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(requestUri);
            // This limit applies to stream reads and writes, separately from the overall wait set
            // in Begin.
            webRequest.ReadWriteTimeout = (int)layerInfo.EffectiveRequestTimeout.TotalMilliseconds;
            if (!string.IsNullOrEmpty(layerInfo.UserAgent))
            {
                webRequest.UserAgent = layerInfo.UserAgent;
            }

            ImageryAuthentication.ApplyAuthentication(webRequest, layerInfo);
            return webRequest;
        }

        public ExternalImageryResponse End(IAsyncResult asyncResult)
        {
            var webRequest = asyncResult.AsyncState as HttpWebRequest;
            WebResponse response;

            try
            {
                // Blocks until a response arrives or the request is aborted.
                response = webRequest.EndGetResponse(asyncResult);
            }
            catch (Exception e)
            {
                Match m = ArcImsErrorPattern.Match(e.Message);
                if (m.Success && m.Groups["errcode"].Value == "0952") //No data (Arcims says there is no data) Just return transparent image
                {
                    // Counts as a successful fetch with no image, using the layer's own expiry and
                    // the current time as the cache start.
                    _layerInfo.RecordFetchOutcome(true);
                    return new ExternalImageryResponse
                    {
                        ImageExpiry = _layerInfo.Expiry,
                        EffectiveCacheStartTime = DateTime.UtcNow
                    };
                }

                // Every other error is recorded as a failure here, even when a fallback image is
                // returned below.
                _layerInfo.RecordFetchOutcome(false);
                var exception = e as WebException;
                var errorResponse = exception?.Response as HttpWebResponse;
                var imageryCacheError = errorResponse?.Headers["X-ImageryCacheError"];
                var reAuthenticateHeader = errorResponse?.Headers["ReAuthenticate"];
                // The error response is closed once its headers are read, releasing the connection
                // before any fallback is tried.
                exception?.Response?.Close();

                // An X-ImageryCacheError header marks an imagery cache error. A ReAuthenticate
                // header alongside it refreshes the layer's token for later requests, while this
                // request still falls back or throws.
                if (imageryCacheError != null)
                {
                    _logger.Error($"ImageryCache Error {imageryCacheError}");
                    bool shouldReAuthenicate = reAuthenticateHeader != null;

                    if (shouldReAuthenicate)
                    {
                        ImageryAuthentication.Authenticate(_layerInfo.Name, _layerInfo.AuthUrl);
                    }

                    ExternalImageryResponse fallbackImagery;
                    if (TryGetFallbackImagery(out fallbackImagery))
                    {
                        return fallbackImagery;
                    }
                    // With no fallback available, the exception type tells callers whether
                    // authentication caused the failure.
                    throw shouldReAuthenicate ?
                        new ImageryCacheAuthenticationException("Image Cache authentication failed.") :
                        new ExternalImageryImageryCacheFetchException(imageryCacheError);
                }

                ExternalImageryResponse externalImageryDataUnavailableFallback;
                _logger.LogException(e, $"Exception while fetching imagery from {_requestUri}.");
                if (TryGetFallbackImagery(out externalImageryDataUnavailableFallback))
                {
                    return externalImageryDataUnavailableFallback;
                }

                // Rethrows the original exception with its stack trace.
                throw;
            }

            return HandleResponse(response);
        }

        private ExternalImageryResponse HandleResponse(WebResponse response)
        {
            // A content type containing "image" is decoded as an image, and anything else is read
            // as error text.
            if (response.ContentType.ToLower().Contains("image"))
            {
                Image image;
                using (Stream streamResponse = response.GetResponseStream())
                {
                    // The body is buffered in memory because Image.FromStream needs its stream to
                    // stay readable, and the network stream closes when this block ends.
                    var imageStream = new MemoryStream();
                    streamResponse.CopyTo(imageStream);
                    imageStream.Position = 0;
                    image = Image.FromStream(imageStream);
                }

                string tileFetchedCachedHeader = response.Headers["TileFetched"];
                long tileFetchedTicks;

                DateTime tileFetchedTime;
                // TileFetched holds UTC file-time ticks. When it is missing or unparsable, the
                // current time is used instead.
                if (tileFetchedCachedHeader != null && long.TryParse(tileFetchedCachedHeader, out tileFetchedTicks))
                {
                    tileFetchedTime = DateTime.FromFileTimeUtc(tileFetchedTicks);
                }
                else
                {
                    tileFetchedTime = DateTime.UtcNow;
                }

                _layerInfo.RecordFetchOutcome(true);
                return new ExternalImageryResponse()
                {
                    Image = image,
                    EffectiveCacheStartTime = tileFetchedTime,
                    ImageExpiry = GetMaxAge(response),
                    IsFallbackImage = response.Headers["IsFallback"] != null
                };
            }

            using (var readResponseStream = new StreamReader(response.GetResponseStream()))
            {
                string responseContent = readResponseStream.ReadToEnd();
                // Text containing any allowed error string throws data-unavailable without logging
                // or recording a failure, and keeps the raw text as the inner exception.
                if (IsAllowedError(responseContent, _layerInfo.TilePortionAllowedErrorStringList))
                {
                    string message = $"Imagery Fetch Error, the imagery provider did not return any imagery for {_requestUri}.";
                    throw new ExternalImageryDataUnavailableException(message, string.IsNullOrEmpty(responseContent) ? null : new ExternalImageryDataUnavailableException(responseContent));
                }

                string message2 = $"Imagery Fetch Error. {responseContent}";
                _logger.Error(message2);
                _layerInfo.RecordFetchOutcome(false);
                throw new ExternalImageryDataUnavailableException(message2);
            }
        }

        private bool TryGetFallbackImagery(out ExternalImageryResponse fallbackImagery)
        {
            fallbackImagery = null;
            if (_failureHandler == null) return false;
            DateTime effectiveCacheStartTime;
            bool fallback;
            // Only a non-null image from the handler is used, together with its cache start time
            // and fallback flag.
            var tileimageFromCache = _failureHandler(true, out effectiveCacheStartTime, out fallback);
            if (tileimageFromCache != null)
            {
                fallbackImagery = new ExternalImageryResponse
                {
                    EffectiveCacheStartTime = effectiveCacheStartTime,
                    Image = tileimageFromCache,
                    IsFallbackImage = fallback
                };
                return true;
            }
            return false;
        }

        private static readonly Regex MaxAgePattern = new Regex(@"max-age=(\d+)", RegexOptions.Compiled);
        /// <summary>
        /// "max-age=3600" gives one hour, and "no-cache" without max-age gives zero. A missing
        /// header or directive gives TimeSpan.MaxValue, and a digit run too large for int parses to
        /// 0 seconds.
        /// </summary>
        private static TimeSpan GetMaxAge(WebResponse response)
        {
            string cache = response.Headers["Cache-Control"];
            if (cache != null)
            {
                Match m = MaxAgePattern.Match(cache);
                if (m.Success && m.Groups.Count > 1)
                {
                    int seconds;
                    int.TryParse(m.Groups[1].Value, out seconds);
                    return TimeSpan.FromSeconds(seconds);
                }
                if (cache.Contains("no-cache") || cache.Contains("no-store"))
                {
                    return TimeSpan.Zero;
                }
            }
            return TimeSpan.MaxValue;
        }

        private static bool IsAllowedError(string responseContent, string[] allowedErrors)
        {
            if (allowedErrors == null)
            {
                return false;
            }

            foreach (var error in allowedErrors)
            {
                // Null or empty entries are skipped, since Contains("") would match every
                // response.
                if (!string.IsNullOrEmpty(error) && responseContent.Contains(error))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Holds the decoded image (null in the no-data case), the time the tile was fetched, the
    /// server's cache lifetime, and whether the image is a fallback.
    /// </summary>
    [Unobfuscated]
    internal class ExternalImageryResponse
    {
        public ExternalImageryResponse()
        {
        }
        public DateTime EffectiveCacheStartTime { get; set; }
        public TimeSpan ImageExpiry { get; set; }

        public bool IsFallbackImage { get; set; }
        public Image Image { get; set; }
    }
}
