/*
 * Wraps another image-part source so that each request it yields becomes a ForecastLayer carrying
 * a signed timestamp and the layer's current time step. The time step is fetched from the layer's
 * TimeStepUrl and kept in a static cache keyed by ProductCode, so every instance for one product
 * shares one entry and one per-product lock, and only one thread refreshes that product at a time.
 * A refresh stores a new entry, merges with the old one, or records an error or an empty answer.
 * Refreshes that fail or bring nothing new raise a failure count that delays the next attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Util;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Web;

namespace NativeInterop
{
    class CachingBaronFetcher : IImagePartSource
    {
        /// <summary>
        /// Supplies the requests that GetImagePartRequests wraps; this class adds no requests of
        /// its own.
        /// </summary>
        private readonly IImagePartSource source;
        private readonly ExternalLayer layer;
        /// <summary>
        /// Shared with every other instance whose layer has the same ProductCode, via GetLayerLock,
        /// so refreshes of one product are serialised while other products proceed.
        /// </summary>
        private readonly object layerLock;

        private bool forceBlankResponse = false; // Which force the response to just return a blank image

        /// <summary>
        /// Within this class it is only set to true, by CreateForecastRequest when the cached time
        /// step is null or empty.
        /// </summary>
        public bool ShouldForceBlankResponse
        {
            get { return forceBlankResponse; }
            set { forceBlankResponse = value; }
        }

        public CachingBaronFetcher(ExternalLayer layer,
            IImagePartSource source)
        {
            this.source = source;
            this.layer = layer;
            layerLock = GetLayerLock(layer.ProductCode);
        }

        /// <summary>
        /// Maps each request from the wrapped source through CreateForecastRequest; a refresh
        /// failure or a cached error is thrown out of this method, so no list is returned in that
        /// case.
        /// </summary>
        public List<ImageryFetcherBase> GetImagePartRequests()
        {

            return new List<ImageryFetcherBase>(
                ArrayUtils.ConvertAll(source.GetImagePartRequests(),
                    new Function<ForecastLayer, ImageryFetcherBase>(CreateForecastRequest)));
        }

        /// <summary>
        /// Refreshes the cache under the product lock when NeedsUpdate says so, then reads the
        /// entry under the cache lock. A failed refresh rethrows from UpdateTimeStep, and a stored
        /// error is rethrown here. validTime is DateTime.MinValue when MinutesInFuture is 0.
        /// </summary>
        private string GetTimeStep(out DateTime created, out DateTime validTime)
        {
            // NeedsUpdate is checked inside the product lock, so threads that waited behind a
            // refresh see the new entry and skip a second request.
            lock (layerLock)
            {
                if (NeedsUpdate)
                {
                    UpdateTimeStep(layer);
                }
            }

            lock (timeSteps)
            {
                // An entry exists here: either it was already cached, or UpdateTimeStep stored one
                // or threw before this point.
                CacheEntry entry = timeSteps[layer.ProductCode];
                created = entry.Created;
                if (entry.Error != null)
                {
                    throw entry.Error;
                }

                validTime = layer.MinutesInFuture == 0
                    ? DateTime.MinValue
                    : entry.GetValidTime(layer.MinutesInFuture);

                return entry.Content;
            }
        }

        /// <summary>
        /// True when nothing is cached for the product, or when the entry is older than
        /// TimeStepUpdateMinutes and the backoff has passed. Error and empty entries have Created =
        /// DateTime.MinValue, so they always read as stale and only RetryAfter holds them back;
        /// with FailureCount 0 they are retried at once.
        /// </summary>
        private bool NeedsUpdate
        {
            get
            {
                lock (timeSteps)
                {
                    CacheEntry entry;
                    if (!timeSteps.TryGetValue(layer.ProductCode, out entry))
                    {
                        return true;
                    }

                    bool isStale = entry.Age.TotalMinutes > layer.TimeStepUpdateMinutes;
                    bool canRetry = entry.FailureCount == 0 || DateTime.UtcNow > entry.RetryAfter;

                    return isStale && canRetry;
                }
            }
        }

        /// <summary>
        /// One time-step entry per ProductCode, shared by all instances; every read and write in
        /// this class locks this dictionary.
        /// </summary>
        private static readonly Dictionary<string, CacheEntry> timeSteps
            = new Dictionary<string, CacheEntry>();

        /// <summary>
        /// One lock object per ProductCode, created on first use and never removed.
        /// </summary>
        private static readonly Dictionary<string, object> layerLocks
            = new Dictionary<string, object>();

        private string ComputeSignature(int timestamp)
        {
            return ComputeSignature(layer, timestamp);
        }

        /// <summary>
        /// Whole seconds since the Unix epoch, measured from UtcNow and truncated by the int cast.
        /// </summary>
        private static int GetUnixTimestamp()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// HMAC-SHA1 keyed with the UTF-8 SecretKey over "AccessKey:timestamp", Base64-encoded with
        /// '+' and '/' swapped for '-' and '_', then URL-encoded so any '=' padding is
        /// percent-escaped. Callers pass the same timestamp on to the URL or the ForecastLayer.
        /// </summary>
        private static string ComputeSignature(ExternalLayer layer, int timestamp)
        {
            var key = Encoding.UTF8.GetBytes(layer.SecretKey);
            using (var hmac = new HMACSHA1(key))
            {
                var hash =
                    hmac.ComputeHash(
                        Encoding.UTF8.GetBytes(string.Format("{0}:{1}", layer.AccessKey, timestamp)));
                return HttpUtility.UrlEncode(
                        Convert.ToBase64String(hash)
                        .Replace("+", "-").Replace("/", "_"));
            }
        }

        /// <summary>
        /// Uses '&amp;' when the URL already has a query, else '?'; for example "steps?a=1" with
        /// timestamp 100 becomes "steps?a=1&amp;sig=S&amp;ts=100".
        /// </summary>
        private static string AppendSignature(string url, int timestamp, string signature)
        {
            return string.Format("{0}{1}sig={2}&ts={3}",
                url,
                url.Contains("?") ? "&" : "?",
                signature, timestamp);
        }

        /// <summary>
        /// Returns the same object for every call with a given product code.
        /// </summary>
        private static object GetLayerLock(string productCode)
        {
            lock (layerLocks)
            {
                if (!layerLocks.ContainsKey(productCode))
                {
                    layerLocks[productCode] = new object();
                }

                return layerLocks[productCode];
            }
        }

        /// <summary>
        /// Fetches the time-step array, keeps its first JSON object and passes it to UpdateEntry;
        /// an array with no objects goes to RecordEmptyResponse. Any failure, including the
        /// explicit 401/403 check, is wrapped in a BaronException, recorded in the cache and
        /// rethrown to the thread holding the product lock.
        /// </summary>
        private static void UpdateTimeStep(ExternalLayer layer)
        {
            int timestamp = GetUnixTimestamp();
            string signature = ComputeSignature(layer, timestamp);
            string url = AppendSignature(layer.TimeStepUrl, timestamp, signature);

            var request = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                var response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new BaronException("Update request failed to authorize: " + response.StatusDescription);
                }

                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string json = reader.ReadToEnd();
                    var entries = new List<JSONObject>();

                    // Non-object elements are skipped, so an array of only strings or numbers
                    // counts as empty.
                    foreach (var value in new JsonArray(json).Values)
                    {
                        if (value is JSONObject)
                            entries.Add(value as JSONObject);
                    }

                    if (entries.Count == 0)
                    {
                        RecordEmptyResponse(layer);
                    }
                    else
                    {
                        UpdateEntry(layer, entries[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                var error = new BaronException("Failed to update time step for Baron layer " + layer.Name, ex);
                UpdateEntry(layer, error);
                throw error;
            }
        }

        /// <summary>
        /// The first entry for a product is stored as is; later ones are merged against the current
        /// entry by MergeEntry.
        /// </summary>
        private static void UpdateEntry(ExternalLayer layer, JSONObject json)
        {
            var entry = CacheEntry.FromJson(json);

            lock (timeSteps)
            {
                if (!timeSteps.ContainsKey(layer.ProductCode))
                {
                    timeSteps[layer.ProductCode] = entry;
                }
                else
                {
                    // This needs a lock to avoid preemption of this method for the current thread
                    MergeEntry(layer, entry);
                }
            }
        }

        /// <summary>
        /// Replaces the current entry only when the new one is younger than GetValidityPeriod and
        /// created later. Otherwise, if it has the same Created time or the current entry is empty,
        /// the current entry records a failure so NeedsUpdate backs off; any other case leaves the
        /// cache untouched. Example: current and new both created at 10:00, so FailureCount goes
        /// from 0 to 1 and the next try waits 10 seconds.
        /// </summary>
        private static void MergeEntry(ExternalLayer layer, CacheEntry entry)
        {
            var current = timeSteps[layer.ProductCode];
            var isFresh = entry.Age < GetValidityPeriod(layer);

            // If our response was just too slow to keep up, then just disregard it. Just roll past it.
            if (isFresh && entry.Created > current.Created)
            {
                timeSteps[layer.ProductCode] = entry;
            }
            // Else, is it the same as what we have? Or is what we have currently an error object?
            // Either way, reset the timer
            else if (entry.Created == current.Created || current.IsEmpty)
            {
                current.RecordFailure();
            }
        }

        /// <summary>
        /// The wrapper message from UpdateTimeStep depends only on layer.Name, so a repeated
        /// failure for one layer matches here and only raises the failure count. A different error
        /// replaces the entry with one whose FailureCount is 0, which NeedsUpdate retries
        /// immediately.
        /// </summary>
        private static void UpdateEntry(ExternalLayer layer, Exception error)
        {
            lock (timeSteps)
            {
                CacheEntry entry;
                bool hasError = timeSteps.TryGetValue(layer.ProductCode, out entry) && entry.Error != null;

                if (hasError && entry.Error.Message == error.Message)
                {
                    // Try again later...
                    entry.RecordFailure();
                    return;
                }

                timeSteps[layer.ProductCode] = CacheEntry.FromException(error);
            }
        }

        /// <summary>
        /// A blank answer keeps the cached entry and records a failure when that entry is already
        /// empty or still younger than GetValidityPeriod; otherwise, or when nothing is cached, an
        /// empty entry is stored, whose null Content makes CreateForecastRequest force a blank
        /// response. Example: period 15 minutes, entry 12 minutes old is kept; 20 minutes old is
        /// replaced.
        /// </summary>
        private static void RecordEmptyResponse(ExternalLayer layer)
        {
            lock (timeSteps)
            {
                TimeSpan period = GetValidityPeriod(layer);
                CacheEntry entry;
                bool shouldRetry = timeSteps.TryGetValue(layer.ProductCode, out entry)
                                       && (entry.IsEmpty || entry.Age < period);

                if (shouldRetry)
                {
                    // Try again later...
                    entry.RecordFailure();
                    return;
                }

                timeSteps[layer.ProductCode] = CacheEntry.Empty();
            }
        }

        private static TimeSpan GetValidityPeriod(ExternalLayer layer)
        {
            // This TimeSpan becomes the atom period for how long an un-updated time step is
            // considered valid.
            
            // During this atom period, updates are not attempted if a response is blank.
            // The next update after this atom period attempts to get a time step,
            // but leaves the existing life unchanged if it fails.

            // Zooming in can cause multiple requests to be made at the same time, which causes
            // the first-returning request to update the period that blank responses are allowed for.
            // This is not an issue if the UpdateInterval is sufficiently high, only for a unrealistic
            // scenario where the intervals are about 5 seconds.
            int margin = Math.Max(5, layer.TimeStepUpdateMinutes / 6);
            // Integer division: TimeStepUpdateMinutes 10 gives margin max(5, 1) = 5 and a
            // 15-minute period; 60 gives margin 10 and 70 minutes.
            return TimeSpan.FromMinutes(layer.TimeStepUpdateMinutes + margin);
        }

        /// <summary>
        /// Timestamp and signature are computed before GetTimeStep, which may wait on another
        /// thread's refresh or throw. EffectiveCacheStartTime is the entry's Created time when no
        /// valid time applies, otherwise the chosen valid time minus MinutesInFuture; e.g. valid
        /// time 10:10 with MinutesInFuture 30 gives 9:40.
        /// </summary>
        private ForecastLayer CreateForecastRequest(ImageryFetcherBase request)
        {
            var timestamp = GetUnixTimestamp();
            string signature = ComputeSignature(timestamp);
            DateTime created, validTime;
            
            string timeStep = GetTimeStep(out created, out validTime);

            // This ensures no images with expiretime are returning blank images when they shouldn't.
            if (string.IsNullOrEmpty(timeStep))
            {
                ShouldForceBlankResponse = true;
            }
            
            return new ForecastLayer(request, timeStep, timestamp, signature, validTime)
                       {EffectiveCacheStartTime = validTime == DateTime.MinValue ? created : validTime - TimeSpan.FromMinutes(layer.MinutesInFuture)};
        }

        #region stupid class
        /// <summary>
        /// One cached result per product: parsed content with sorted valid times, a stored
        /// exception, or an empty marker with neither; all share the failure count used for
        /// backoff.
        /// </summary>
        private class CacheEntry
        {
            public DateTime Created;
            public string Content;
            public Exception Error;
            public readonly List<DateTime> ValidTimes = new List<DateTime>();

            public int FailureCount = 0;

            /// <summary>
            /// Set at construction, so RetryAfter counts from creation until the first
            /// RecordFailure.
            /// </summary>
            private DateTime lastFailure = DateTime.UtcNow;

            /// <summary>
            /// Delay is 5 seconds times 2^min(FailureCount, 5), capped at 90: counts 1, 2, 3, 4
            /// give 10, 20, 40, 80 seconds, and 5 or more give 160, capped to 90.
            /// </summary>
            public DateTime RetryAfter
            {
                get
                {
                    int multiplier = (int)Math.Pow(2, Math.Min(FailureCount, 5));
                    const int baseDelaySeconds = 5;
                    int delaySeconds = multiplier * baseDelaySeconds;

                    return lastFailure.AddSeconds(Math.Min(delaySeconds, 90));
                }
            }

            public void RecordFailure()
            {
                FailureCount++;
                lastFailure = DateTime.UtcNow;
            }

            public bool IsEmpty
            {
                // Error entries fail this test because Error is set.
                get { return Created == DateTime.MinValue && Error == null && Content == null; }
            }

            public TimeSpan Age
            {
                // Huge for entries whose Created is DateTime.MinValue, which makes error and empty
                // entries stale.
                get { return DateTime.UtcNow - Created; }
            }

            /// <summary>
            /// Picks the latest valid time at or before now plus minutesInFuture, or the earliest
            /// when the target precedes all of them; needs the list sorted. Example: times 10:00,
            /// 10:10, 10:20 and target 10:15: BinarySearch returns ~2, index becomes 2, result is
            /// 10:10. A target past 10:20 gives index 3 and returns 10:20.
            /// </summary>
            public DateTime GetValidTime(int minutesInFuture)
            {
                if (ValidTimes == null || ValidTimes.Count == 0) return DateTime.MinValue;
                int index = ValidTimes.BinarySearch(DateTime.UtcNow + TimeSpan.FromMinutes(minutesInFuture));
                if (index < 0)
                {
                    index = ~index;
                    return ValidTimes[index == 0 ? index : index - 1];
                }
                return ValidTimes[ index ];
            }

            /// <summary>
            /// Reads the "created" and "time" strings, converting times to UTC, and sorts
            /// "valid_times" so GetValidTime can binary-search them; a missing or non-array
            /// "valid_times" leaves the list empty.
            /// </summary>
            public static CacheEntry FromJson(JSONObject json)
            {
                var entry = new CacheEntry
                                                          {
                                                              Created = DateTime.Parse((string)json["created"]).ToUniversalTime(),
                                                              Content = (string)json["time"]
                                                          };


                if (json.has("valid_times") && json["valid_times"] is JsonArray)
                {
                    foreach (object value in ((JsonArray)json["valid_times"]).Values)
                    {
                        entry.ValidTimes.Add(DateTime.Parse((string)value).ToUniversalTime());
                    }

                    entry.ValidTimes.Sort();
                }

                return entry;
            }

            /// <summary>
            /// Created stays DateTime.MinValue so the entry reads as stale and NeedsUpdate waits
            /// only on the backoff.
            /// </summary>
            public static CacheEntry FromException(Exception error)
            {
                var entry = new CacheEntry
                                                          {
                                                              Error = error,
                                                              Created = DateTime.MinValue
                                                          };

                return entry;
            }

            public static CacheEntry Empty()
            {
                return new CacheEntry { Created = DateTime.MinValue };
            }
        }
        #endregion
    }
}
