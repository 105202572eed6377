using System;
using System.Drawing;
using Zennetia.SyraLor.Addresses;
using System.Windows.Forms;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Map query parameters.
    /// </summary>
   [Unobfuscated, MakeNativeStruct("map_query_t_gen.h", "map_query_t", pack = 8, cName = "map_query_t")]
    struct MapQuery
    {
        /// <summary>
        /// Layout must match the native map_query_t with 8-byte packing; adding, removing or
        /// reordering any field breaks the native side.
        /// </summary>
        public Rectangle query;
        public LatLon mapSize, topleft, topright, bottomleft, bottomright,
            center, topcenter, bottomcenter, leftcenter, rightcenter;
        /// <summary>
        /// Projection parameters are kept precomputed here so native code does not recompute
        /// cosines and sines for each point.
        /// </summary>
        public double rel_proj_x, rel_proj_y;
        public double phi1, lambda0, cos_phi1, sin_phi1;
        public double easting, radius, northing, SemiMinorAxis, PerspectiveScale;
        public double rotation;
        /// <summary>
        /// Opaque native pointer passed through unchanged; managed code must not dereference or
        /// free it.
        /// </summary>
        public IntPtr context;
        /// <summary>
        /// Cosine and sine of rotation are stored alongside it and must be updated together
        /// whenever rotation changes.
        /// </summary>
        public double CosRotation, SinRotation;
        /// <summary>
        /// Integer flags rather than bool, so the field width matches the native int.
        /// </summary>
        public int projected;
        public int pack;
        public int recenter_x, recenter_y;
        public int retryNegatives;
        /// <summary>
        /// Enum marshals as a 32-bit int, which the native struct must expect in this position.
        /// </summary>
        public MapPerspective perspective;
        public double perspectiveAngle;
        public double perspectiveShift;
        /// <summary>
        /// Must stay the last field; any new field changes the total size that native code relies
        /// on.
        /// </summary>
        public int bigR;
    }

    #region Interfaces

    /// <summary>
    /// An interface for objects that handle mouse events on a map.
    /// </summary>
    public interface IMapMouseHandler
    {
        /// <summary>
        /// Finds the mouse handler at the given map position.
        /// </summary>
        /// <param name="x">The x coordinate, in pixels.</param>
        /// <param name="y">The y coordinate, in pixels.</param>
        /// <param name="aMap">The map being tested.</param>
        /// <returns>The mouse handler at the position.</returns>
        IMapMouseHandler HitTest( int x, int y, IMap aMap );
        /// <summary>
        /// The handler of the mouse events.
        /// </summary>
        MapMouseEventsHandler MapMouseEventsHandler { get; }
    }

    /// <summary>
    /// An interface for objects that render themselves onto a map.
    /// </summary>
    public interface IMapRenderer
    {
        /// <summary>
        /// Renders the object with the passed graphics object and render context.
        /// </summary>
        /// <param name="graphics">The graphics object to recieve commands.</param>
        /// <param name="rc">The current rendering context.</param>
        void Render( Graphics graphics, RenderContext rc );
        /// <summary>
        /// Which render modes will this IMapRenderer be waiting for?
        /// (It is assumed they will call <see cref="IMap.NeedsRender(RenderMode)"/>.)
        /// </summary>
        RenderMode RequiredRendermodes { get; }
    }
    #endregion
}
namespace Zennetia.SyraLor.Diagnostics
{
    /// <summary>
    /// A stopwatch used to time operations.
    /// </summary>
    [Unobfuscated]
    interface IStopwatch
    {
        /// <summary>
        /// Starts timing.
        /// </summary>
        void Start();
        /// <summary>
        /// Stops timing.
        /// </summary>
        void Stop();
        /// <summary>
        /// Resets the elapsed time.
        /// </summary>
        void Reset();

        /// <summary>
        /// Whether the stopwatch is running.
        /// </summary>
        bool IsRunning { get; }
        /// <summary>
        /// The elapsed time in seconds.
        /// </summary>
        double ElapsedSeconds { get; }
        /// <summary>
        /// The elapsed time in milliseconds.
        /// </summary>
        double ElapsedMilliseconds { get; }
        /// <summary>
        /// The elapsed time.
        /// </summary>
        TimeSpan Elapsed { get; }
    }

    /// <exclude/>
    public interface ILogger
    {
        /// <exclude/>
        ILogger WithCategory(string category);
        /// <exclude/>
        ILogger WithRequest(string requestId, RequestStringDelegate req);
        /// <exclude/>
        void LogException( Exception ex );
        /// <exclude/>
        void LogException( Exception ex, string message, params object[] formatArgs );
        /// <exclude/>
        void Trace( string message, params object[] formatArgs );
        /// <exclude/>
        void Debug( string message, params object[] formatArgs );
        /// <exclude/>
        void Info( string message, params object[] formatArgs );
        /// <exclude/>
        void Incoming(string message, params object[] formatArgs);
        /// <exclude/>
        void Outgoing(string message, params object[] formatArgs);
        /// <exclude/>
        void Warn( string message, params object[] formatArgs );
        /// <exclude/>
        void Error( string message, params object[] formatArgs );

        /// <exclude/>
        void WriteEntry(LogEntry entry);
    }
    
    /// <exclude/>
    public delegate void LogEventHandler( LogEntry ev );
    /// <exclude/>
    public delegate string RequestStringDelegate();
}
