/*
 * Serves one map tile showing the overlay for a single step of a cached route. The route GUID from
 * the query string is looked up in the ASP.NET cache; a bad or unknown GUID redirects to
 * routenotfound.aspx. The route is calculated under a lock, the "stop" index chooses a direction
 * entry, and that entry is rendered through a super tile and written out as a GIF.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    using System;
    using System.Drawing;
    using Zennetia.SyraLor.GeoStream.Authentication;
    using Zennetia.SyraLor.Routing;

    public class DirectionOverlay : NoUserTileBase
    {
        public DirectionOverlay() { }

        private Route GetRoute(Guid route)
        {
            // Routes live in the application cache keyed by the GUID's string form; a missing or
            // evicted entry throws an internal exception.
            Route result = Context.Cache[route.ToString()] as Route;
            if (result == null)
            {
                throw new Zennetia.SyraLor.Exceptions.SyraLorInternalException(Zennetia.SyraLor.Exceptions.InternalExceptions.RouteNonExistantRouteGuid);
            }
            return result;
        }

        protected override void DoRequest(AuthenticatedUser user, TileParams p, bool debug)
        {
            Logger.Trace("Started Serving DirectionOverlay Request");
            try
            {
                if (Request["route"] != null)
                {
                    Route r = null;
                    try
                    {
                        r = GetRoute(new Guid(Request["route"]));
                    }
                    catch (Exception)
                    {
                        //invalid guid probably.
                        Response.Redirect("routenotfound.aspx", true);

                    }
                    // Cached routes are shared between concurrent tile requests, so Calculate runs
                    // under the route's own lock.
                    lock (r)
                    {
                        r.Calculate();
                    }
                    int directionStop = int.Parse(Request["stop"]);

                    IMapRenderer overlay = (IMapRenderer)r.GetDirections()[directionStop];
                    TileCacheSettings s = new TileCacheSettings();
                    s.Key = GetCacheKey(p);
                    SuperTile t = GenerateSuperTile(p, null, null, TileRequestType.GBMap, "", MapType.MapOverlay, overlay, s);
                    bool retrievedFromCache;
                    // Modulo picks the tile's cell inside its super tile, so X 13 with 4 tiles per
                    // super tile gives column 1.
                    ITileImage img = t.GetTile(p.X % p.TilesPerSuperTile, p.Y % p.TilesPerSuperTile, out retrievedFromCache);
                    RasterImage rasterImage = img as RasterImage;
                    // Only raster output is written; any other image type leaves the response body
                    // empty.
                    if (rasterImage != null)
                    {
                        rasterImage.WriteToResponseAsGif(Response, Color.Black);
                    }
                }
            }

            finally
            {
                Logger.Trace("Finished Serving DirectionOverlay Request");
            }
        }
    }

}
