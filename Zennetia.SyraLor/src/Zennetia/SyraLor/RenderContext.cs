using System.Drawing;
using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A render context is used when rendering maps and labels.
    /// </summary>
    public abstract class RenderContext : IDisposable
    {
        /// <summary>
        /// The map which is being rendered.
        /// </summary>
        public abstract IMap Map { get; }

        /// <summary>
        /// The rendering stage being carried out
        /// </summary>
        public abstract RenderMode Mode { get; set; }
        /// <summary>
        /// Tests whether a rectangle is available on the provided mask(s).
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to test.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract bool Test(System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which);
        /// <summary>
        /// Tests whether a rectangle is available on the Primary mask.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract bool Test(System.Drawing.Rectangle rect, int buffer, double angle);
        /// <summary>
        /// Tests whether a rectangle is available on the provided mask(s).
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to test.</param>
        /// <param name="y">The y-component of the corner of the rectangle to test.</param>
        /// <param name="width">The width of the rectangle to test.</param>
        /// <param name="height">The height of the rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to test.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract bool Test(int x, int y, int width, int height, int buffer, double angle, RenderMask which);
        /// <summary>
        /// Tests whether a rectangle is available on the Primary mask.
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to test.</param>
        /// <param name="y">The y-component of the corner of the rectangle to test.</param>
        /// <param name="width">The width of the rectangle to test.</param>
        /// <param name="height">The height of the rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract bool Test(int x, int y, int width, int height, int buffer, double angle);
        /// <summary>
        /// Places a rectangle in a provided mask(s).
        /// </summary>
        /// <param name="rect">The rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to place in.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract void Place(System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which);
        /// <summary>
        /// Places a rectangle in Primary mask.
        /// </summary>
        /// <param name="rect">The rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract void Place(System.Drawing.Rectangle rect, int buffer, double angle);
        /// <summary>
        /// Places a rectangle in a provided mask(s).
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to place.</param>
        /// <param name="y">The y-component of the corner of the rectangle to place.</param>
        /// <param name="width">The width of the rectangle to place.</param>
        /// <param name="height">The height of the rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to place in.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract void Place(int x, int y, int width, int height, int buffer, double angle, RenderMask which);
        /// <summary>
        /// Places a rectangle in Primary mask.
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to place.</param>
        /// <param name="y">The y-component of the corner of the rectangle to place.</param>
        /// <param name="width">The width of the rectangle to place.</param>
        /// <param name="height">The height of the rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <exception cref="MapLabelException">Thrown when the current Mode is PostLabelling.</exception>
        public abstract void Place(int x, int y, int width, int height, int buffer, double angle);

        internal abstract bool CanReuse(IMap map);
        internal abstract void Reset();
        public abstract void Dispose();

        /// <summary>
        /// A shared context is returned as is when it can serve the given map; otherwise it is
        /// disposed before a new one is created, so callers must not keep using a rejected shared
        /// context.
        /// </summary>
        internal static RenderContext GetOrCreate(IMap map, RenderContext sharedContext)
        {
            if (sharedContext != null)
            {
                // CanReuse may also rebind the shared context to the new map, as the bitmask
                // context does.
                if(sharedContext.CanReuse(map))
                    return sharedContext;
                else
                    sharedContext.Dispose();
            }

            // The concrete context type follows the repository mode, and the bitmask context
            // refuses reuse outside binary mode, so a mode switch forces a new context.
            if (Repository.IsUseBinaryRepository)
                return new NativeInterop.GdiRenderContext(map);
            else
                return new NativeInterop.NativeLabelRenderContext(map);
        }

        /// <summary>
        /// Resolves the label placement index behind Map whether Map is the index itself, a Map, or
        /// a MapCtrl wrapping a Map; any other combination returns null.
        /// </summary>
        internal NativeInterop.RasterMap GetLocalMap()
        {
            NativeInterop.RasterMap mctrl = null;
            if(Map is NativeInterop.RasterMap)
            {
                mctrl = (NativeInterop.RasterMap)Map;
            }
            else if (Map is Map)
            {
                mctrl = ((Map)Map).LocalMap;
            }
            else if(Map is Zennetia.SyraLor.MapCtrl)
            {
                var surface = (Zennetia.SyraLor.MapCtrl)Map;
                // A MapCtrl whose inner map is not a Map leaves the result null.
                if(surface.Map is Zennetia.SyraLor.Map)
                {
                    var map = (Zennetia.SyraLor.Map)surface.Map;
                    mctrl = map.LocalMap;
                }
            }
            return mctrl;
        }
    }
}
