/*
 * Converts between geographic locations and integer pixel coordinates on a map, in both
 * directions. It also exposes the map's size, rotation angle, meters per pixel and step length in
 * meters, and creates map queries. One ReadCoordinates overload adds an exact switch, and
 * LocateNearest can either return a LatLon or write the latitude and longitude to out parameters.
 */
using System.Drawing;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal interface IMapProjection
    {
        void ReadCoordinates(out int x, out int y, bool exact, LatLon location);
        void ReadCoordinates(out int x, out int y, LatLon location);
        LatLon LocateNearest(int x, int y);
        void LocateNearest(int x, int y, out double latitude, out double longitude);
        Size MapSize { get; }
        double RotationAngle { get; }
        MapQuery CreateMapQuery();
        double MetersPerPixel { get; }
        double StepMeters { get; }
    }
}
