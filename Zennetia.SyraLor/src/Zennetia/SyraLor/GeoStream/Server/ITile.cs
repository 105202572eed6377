/*
 * Wraps the HTTP request and response of one tile request. Its members give the tile pipeline
 * header, body, status and caching controls without touching HttpResponse directly. It also offers
 * two ways to build a super tile: rendering one from tile parameters, a style and a renderer, or
 * combining existing super tiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface ITile
    {
        HttpRequest Request { get; }
        HttpResponse Response { get; }
        NameValueCollection RequestParams { get; }

        // Useful wrappers of the HttpResponse struct.
        void ResponseAppendHeader(string name, string value);
        /// <summary>
        /// Writes count bytes of imageBytes starting at offset, so a slice of a larger buffer can
        /// be sent.
        /// </summary>
        void ResponseWriteToOutput(byte[] imageBytes, int offset, int count);
        void ResponseTransmitFile(string filename);
        bool ResponseIsClientConnected { get; }
        int ResponseExpires { get; set; }
        string ResponseCacheControl { get; set; } 
        HttpCachePolicy ResponseCaching { get; }
        string ResponseContentType { get; set; }
        int StatusCode { get; set; }
        void RespondErrorMessage(Exception ex);
        /// <summary>
        /// Takes an explicit HTTP status, whereas the overload above receives only an exception.
        /// </summary>
        void RespondErrorMessage(String message, System.Net.HttpStatusCode httpStatusCode);
        SuperTile GenerateSuperTile(TileParams tileParams, MapStyle style,
            Dictionary<string, float> parameters, TileRequestType reqT,
            string externalLayer, MapType mapType, IMapRenderer renderer,
            TileCacheSettings cacheSettings);
        /// <summary>
        /// Combines the given super tiles under one style and cache settings instead of rendering
        /// from tile parameters.
        /// </summary>
        SuperTile GenerateSuperTile(MapStyle style, TileCacheSettings cacheSettings, SuperTile[] superTiles);
        void SetMaxAge(TimeSpan responseMaxAge);
        void SetCacheability(HttpCacheability cacheability);
    }
}
