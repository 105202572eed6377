/*
 * Overlay serves map overlay tiles. It builds a cache key from the concrete type and the tile
 * parameters, has a super tile rendered through the overlay itself, and writes the requested tile
 * to the response. Render(Graphics, RenderContext) forwards to Render(Graphics, IMap) unless
 * overridden. RouteOverlay overrides it to draw the directions of a Route cached under the GUID
 * from the "route" query parameter, and only in the pre-labelling pass.
 */
using System;
using System.Web;
using System.Globalization;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.ImageUtils;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public abstract class Overlay : NoUserTileBase
    {
        /// <summary>
        /// The default path works only for subclasses that implement IMapRenderer. Any other
        /// subclass must override this method.
        /// </summary>
        protected override void DoRequest( AuthenticatedUser user, TileParams p, bool debug )
        {
            if ( this is IMapRenderer )
            {
                // Prefixing the assembly-qualified type name keeps tiles of different overlay
                // types apart even when their tile parameters give equal keys.
                string cachekey = this.GetType().AssemblyQualifiedName + "-" + GetCacheKey( p );
                DoRequest( p, cachekey, (IMapRenderer)this );
            }
            else
                throw new InvalidOperationException( "Overlays must implement IMapRenderer or DoRequest must be overriden" );
        }

        protected void DoRequest( TileParams p, string cacheKey, IMapRenderer renderer )
        {

            Logger.Trace( "Started Serving RouteOverlay Request" );

            TileCacheSettings tileCache = new TileCacheSettings();
            tileCache.Key = cacheKey;

            SuperTile st = GenerateSuperTile( p, null, null, TileRequestType.GBMap, String.Empty, MapType.MapOverlay, renderer, tileCache );

            bool cached;
            // Modulo picks the tile's position inside its super tile. For example, with 4 tiles
            // per super tile, X = 10 selects column 2.
            ITileImage ptile = st.GetTile( p.X % p.TilesPerSuperTile, p.Y % p.TilesPerSuperTile, out cached );
            RasterImage tile = ptile as RasterImage;
            if ( tile != null )
            {
                // Clients without transparency support get a GIF. Color.Black is passed to that
                // conversion.
                if ( ASPGraphicsUtils.ClientSupportsTransparency( Request ) )
                    tile.WriteToResponse( Response );
                else
                    tile.WriteToResponseAsGif( Response, System.Drawing.Color.Black );
            }

            Logger.Trace( "Finished Serving RouteOverlay Request" );
        }

        /// <summary>
        /// The Render is called when the map is rendered prior to labelling. This is the function to use
        /// for custom overlays
        /// </summary>
        /// <param name="g">
        /// The graphics to draw with
        /// </param>
        /// <param name="m">
        /// The map to draw on
        /// </param>
        protected virtual void Render( System.Drawing.Graphics g, IMap m )
        {
        }

        /// <summary>
        /// Indicates to the map when you overlay wants to be drawn
        /// </summary>
        virtual public RenderMode RequiredRendermodes
        {
            get
            {
                return RenderMode.PostLabelling;
            }
        }

        virtual public void Render( System.Drawing.Graphics graphics, RenderContext rc )
        {
            Render( graphics, rc.Map );
        }
    }

    public class RouteOverlay : Overlay
    {
        protected Route GetRouteByGuid( Guid guid )
        {
            // The "as" cast gives null both for a missing entry and for an entry of another type,
            // and both cases throw below.
            Route route = this.Context.Cache[guid.ToString()] as Route;

            if ( route == null )
                throw new SyraLorInternalException( InternalExceptions.RouteNonExistantRouteGuid );

            return route;
        }

        /// <summary>
        /// Left empty because RouteOverlay does its drawing in the RenderContext overload.
        /// </summary>
        protected override void Render( System.Drawing.Graphics g, IMap m )
        {
        }

        public override void Render( System.Drawing.Graphics graphics, RenderContext rc )
        {
            // Drawing happens only during the pre-labelling pass, and every other pass returns
            // without drawing.
            if ( rc.Mode != RenderMode.PreLabelling )
                return;
            Route route = null;
            // Any failure, including a missing or malformed "route" value or an unknown GUID,
            // redirects. Redirect with true ends the request, so the lock is not reached with a
            // null route.
            try {
                route = GetRouteByGuid( new Guid( Request["route"] ) );
            }
            catch ( Exception ) {
                Response.Redirect( "routenotfound.aspx", true );
            }
            // Calls to Calculate are serialised across requests that share this cached Route.
            lock ( route ) {
                route.Calculate();
            }
            Directions r = route.GetDirections();

            if ( Request["color"] != null )
            {
                bool isMozilla = ( Request["HTTP_USER_AGENT"].IndexOf("Firefox") ) != -1;
                // The parameter is read as hex. For example, a Firefox client sending "FF0000"
                // gets 0xFF0000, which is within range and is ORed to 0xAAFF0000, so the color is
                // red with alpha 170. Eight-digit values with a high top byte parse as negative
                // and keep their own alpha.
                int col = int.Parse( Request["color"], System.Globalization.NumberStyles.HexNumber );
                if ( (col <= 0xFFFFFF) && ( col >= 0 ) && isMozilla ) { // This is a work around for a firefox bug.
                    col = col | unchecked( (int) 0xAA000000 );
                }
                r.RenderColor = System.Drawing.Color.FromArgb( col );
            }

            r.Render( graphics, rc );
        }
    }
}
