using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Traffic
{
    /// <summary>
    /// One source of a <see cref="TrafficFetcher"/>: either a source instance held by the caller,
    /// or a URL whose feed is fetched and read into a new instance of <see cref="type"/> (made
    /// from an XmlReader over the, possibly unzipped, feed) each time the data expires.
    /// </summary>
    internal class TrafficSourceEntry
    {
        internal readonly string url;
        internal readonly TimeSpan expiry;
        internal readonly Type type;
        private readonly HandleDataDelegate zipFunction;
        private readonly ICredentials credentials;

        /// <summary>The source with the current data; null until the first fetch.</summary>
        internal INativeTrafficSource trafficSource;

        /// <summary>Until when the data of the source may be used (UTC).</summary>
        internal DateTime expiresAt = DateTime.MinValue;

        /// <summary>Back-off exponent of failed prefetches.</summary>
        internal int PrefetchFailureDelayFactor;

        internal ILogger Logger { get; private set; }

        private readonly object fetchLock = new object();
        private bool fetching;

        internal TrafficSourceEntry(string url, TimeSpan expiry, Type type, IGenericTrafficSource source,
                                    HandleDataDelegate zipFunction, ICredentials credentials, ILogger logger)
        {
            this.url = url ?? string.Empty;
            this.expiry = expiry;
            this.type = type ?? (source == null ? null : source.GetType());
            this.zipFunction = zipFunction;
            this.credentials = credentials;
            Logger = logger ?? Log.Logger;
            if (source != null)
            {
                trafficSource = NativeTrafficSourceFactory.ToNativeSource(source);
                expiresAt = expiry > TimeSpan.Zero ? DateTime.UtcNow + expiry : DateTime.MaxValue;
            }
        }

        /// <summary>True for a source fetched from a URL rather than held by the caller.</summary>
        private bool IsFetched
        {
            get { return !string.IsNullOrEmpty(url); }
        }

        /// <summary>When the current data expires (UTC); MaxValue for a held source without expiry.</summary>
        internal DateTime GetExpiryTime()
        {
            return expiresAt;
        }

        internal void BeginGetTraffic(EventHandler updated, bool block, TimeSpan timeout)
        {
            BeginGetTraffic(updated, block, timeout, false);
        }

        /// <summary>
        /// Fetches the feed again when the data has expired (always when <paramref name="force"/>):
        /// on this thread when <paramref name="block"/> is set, else on the thread pool. A held
        /// source is never fetched. <paramref name="updated"/> is raised after a new fetch.
        /// </summary>
        internal void BeginGetTraffic(EventHandler updated, bool block, TimeSpan timeout, bool force)
        {
            if (!IsFetched)
                return;
            if (!force && trafficSource != null && DateTime.UtcNow < expiresAt)
                return;

            lock (fetchLock)
            {
                if (fetching)
                    return;
                fetching = true;
            }

            if (block)
            {
                Fetch(updated, timeout);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Fetch(updated, timeout);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, "Exception fetching traffic from {0}", url);
                    }
                });
            }
        }

        private void Fetch(EventHandler updated, TimeSpan timeout)
        {
            try
            {
                Logger.Debug("Fetching traffic from {0}", url);
                var request = WebRequest.Create(url);
                if (credentials != null)
                    request.Credentials = credentials;
                if (timeout > TimeSpan.Zero)
                    request.Timeout = (int)Math.Min(int.MaxValue, timeout.TotalMilliseconds);

                INativeTrafficSource fetched;
                using (WebResponse response = request.GetResponse())
                using (Stream raw = response.GetResponseStream())
                using (Stream data = zipFunction == null ? raw : zipFunction(raw))
                using (XmlReader reader = XmlReader.Create(data, new XmlReaderSettings { IgnoreWhitespace = true }))
                {
                    object created = Activator.CreateInstance(type, reader);
                    var generic = created as IGenericTrafficSource;
                    if (generic == null)
                        throw new TrafficException(string.Format("{0} is not a traffic source", type.FullName));
                    fetched = NativeTrafficSourceFactory.ToNativeSource(generic);
                }

                INativeTrafficSource old = trafficSource;
                trafficSource = fetched;
                expiresAt = DateTime.UtcNow + expiry;
                // the old data may still be used by a Traffic made earlier; it is left to the
                // garbage collector rather than disposed here
                GC.KeepAlive(old);

                if (updated != null)
                    updated(this, EventArgs.Empty);
            }
            finally
            {
                lock (fetchLock)
                    fetching = false;
            }
        }

        public override string ToString()
        {
            return IsFetched ? url : (type == null ? "traffic source" : type.Name);
        }
    }
}
