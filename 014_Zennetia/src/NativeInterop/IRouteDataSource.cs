using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Paired getters and setters for both pixel points and geographic locations, plus a name.
    /// </summary>
    internal interface IRouteDataSource
    {
        List<NativePoint> GetPoints();
        void SetPoints(List<NativePoint> points);
        List<LatLon> GetLocations();
        void SetLocations(List<LatLon> locations);
        string GetName();
    }
}
