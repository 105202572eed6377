using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// One direction of a route service response: its kind (depart, turn, arrive), its points,
    /// its length and what is known of the movement (speed limit, headings).
    /// </summary>
    internal class RouteDirection
    {
        internal MovementType Type;
        internal readonly List<LatLon> Points = new List<LatLon>();
        internal readonly MovementInfo Info = new MovementInfo();
        internal double Length;
    }
}
