/*
 * Attaches credentials to outgoing imagery HTTP requests. For a layer with an auth URL, it keeps
 * one token per layer name in a static, lock-guarded cache. A token is fetched again when it is
 * missing or older than seven days, and it is sent as a cookie scoped to the request host. Without
 * an auth URL, network credentials are set when both username and password are present.
 * Authenticate can also be called directly to force a refresh of the cached entry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class ImageryAuthentication
    {
        public ImageryAuthentication()
        {
        }

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Keyed by layer name, so layers with the same name share a token. It is touched only
        /// under SyncRoot.
        /// </summary>
        private static readonly Dictionary<string, ImageryAuthentication.CachedToken> TokenCache = new Dictionary<string, ImageryAuthentication.CachedToken>();

        /// <summary>
        /// Returns false with a null cookie when the layer has no auth URL. If a needed
        /// authentication fails, it throws instead of returning false.
        /// </summary>
        private static bool TryGetAuthCookie(out global::System.Net.Cookie cookie, global::Zennetia.SyraLor.GeoStream.Server.ExternalLayer layer, global::System.Uri requestUri)
        {
            cookie = null;
            if (string.IsNullOrEmpty(layer.AuthUrl))
            {
                return false;
            }

            string token;
            var layerName = layer.Name;
            // The check, refresh and read all happen under one lock, so concurrent requests
            // authenticate one at a time. Authenticate takes the same lock again, which is allowed
            // on the same thread.
            lock (SyncRoot)
            {
                if (!TokenCache.ContainsKey(layerName)
                    || IsExpired(TokenCache[layerName]))
                {
                    if (!Authenticate(layerName, layer.AuthUrl))
                    {
                        GeoStreamSettings.WMSLogger.Error("External Imagery layer {0} failure. Unable to authenticate with external server at url: {1}",
                                                          layerName, layer.AuthUrl);
                        throw new ExternalImageryImageryCacheFetchException("Unable to authenticate with imagery cache for imagery layer " + layerName);
                    }
                }

                // After a successful Authenticate the entry exists, so this indexer does not
                // throw.
                ImageryAuthentication.CachedToken cachedToken = TokenCache[layerName];
                token = cachedToken.Token.ToString();
            }

            cookie = new Cookie("a", token, "/", requestUri.Host);
            return true;
        }

        private static bool IsExpired(ImageryAuthentication.CachedToken cachedToken)
        {
            // A token cached eight days ago gives 8 > 7 and counts as expired, while exactly seven
            // days does not.
            TimeSpan timeElapsedSinceAuthentication = DateTime.UtcNow - cachedToken.CachedAt;
            TimeSpan huh = TimeSpan.FromDays(7);

            return timeElapsedSinceAuthentication > huh;
        }

        /// <summary>
        /// Any exception while fetching the token is swallowed and reported as false, and the
        /// cached entry is replaced only on success.
        /// </summary>
        internal static bool Authenticate(string layerName, string authUrl)
        {
            try
            {
                lock (SyncRoot)
                {
                    Guid satelliteAuthToken = Tile.GetSatelliteAuthToken(authUrl);
                    ImageryAuthentication.CachedToken cachedToken =
                        new ImageryAuthentication.CachedToken
                        {
                            Token = satelliteAuthToken,
                            CachedAt = DateTime.UtcNow
                        };
                    TokenCache[layerName] = cachedToken;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ApplyAuthentication(HttpWebRequest webRequest, ExternalLayer layer)
        {
            Cookie cookie;
            if (TryGetAuthCookie(out cookie, layer, webRequest.RequestUri))
            {
                // A new container replaces any earlier one, so this container holds just the auth
                // cookie.
                webRequest.CookieContainer = new System.Net.CookieContainer();
                webRequest.CookieContainer.Add(cookie);
            }

            else if (!string.IsNullOrEmpty(layer.Username) && !string.IsNullOrEmpty(layer.Password))
            {
                // Reached only without an auth URL, because a configured one either yields a
                // cookie or throws.
                webRequest.Credentials = new NetworkCredential(layer.Username, layer.Password);
            }
        }

        private struct CachedToken
        {
            internal Guid Token;
            internal System.DateTime CachedAt;
        }
    }
}
