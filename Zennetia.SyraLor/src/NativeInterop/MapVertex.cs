/*
 * Stores a geographic location together with a distance value and the screen point it maps to;
 * ordering compares Distance alone.
 */
namespace NativeInterop
{
    using System;
    using System.Drawing;
    using Zennetia.SyraLor;
    
    internal struct MapVertex : System.IComparable<MapVertex>
    {
        public double Distance;
        
        public Zennetia.SyraLor.LatLon Location;
        
        public System.Drawing.Point ScreenPoint;
        
        public MapVertex(Zennetia.SyraLor.IMap map, double distance, Zennetia.SyraLor.LatLon location)
        {
            Distance = distance;
            Location = location;
            int x;
            int y;
            // The screen point is computed once here through the map's LatLontoXY and stored;
            // nothing in this struct recomputes it.
            map.LatLontoXY(out x, out y, Location);
            ScreenPoint = new System.Drawing.Point(x, y);
		}
        
        public int CompareTo(MapVertex other)
        {
            return Distance.CompareTo(other.Distance);
        }
    }
}
