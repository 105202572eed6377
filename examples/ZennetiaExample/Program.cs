using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Mapping;
using Zennetia.SyraLor.Routing;

namespace ZennetiaExample
{
    /// <summary>
    /// Uses Zennetia as awm does: geocode an address, reverse geocode a point, a route with
    /// directions between two points, and a map image of the route written to a PNG.
    /// </summary>
    internal static class Program
    {
        static readonly LatLon From = new LatLon(48.2085, 16.3731);
        static readonly LatLon To = new LatLon(48.2030, 16.3690);

        static int Main(string[] args)
        {
            string png = args.Length > 0 ? args[0] : "out.png";

            Step("geocode \"Stephansplatz 1, 1010 Wien\"", () =>
            {
                GeocodeAddress[] found = GeoCoder.GeoCode("Stephansplatz 1, 1010 Wien", Country.Austria);
                return found.Length + " addresses" + (found.Length > 0 ? ", first at " + found[0].Location : "");
            });
            Step("reverse geocode " + From, () =>
            {
                Address a = GeoCoder.ReverseGeoCode(From);
                return a == null ? "no address" : a.ToString();
            });
            Step("route " + From + " -> " + To, () =>
            {
                // As awm's SyralorRouteHelper.GetDirections does.
                Route r = new Route();
                r.AddStop(new RouteStop(From));
                r.AddStop(new RouteStop(To));
                Directions dir = r.GetDirections();
                return dir.Count + " directions, " + dir.GetTotalDistance(DistanceUnit.METERS).ToString("0") + " m, " + dir.GetTotalTime();
            });
            Step("map image " + png, () =>
            {
                using (Map map = new Map(new LatLon(48.2058, 16.3711), 512, 512, 1))
                {
                    map.Renderer = new ArrowRenderer(Color.Red, 5, new ArrowProperties { Color = Color.Red, Length = 0 }) { LatLons = new[] { From, To } };
                    using (Image img = map.GetMap())
                        img.Save(png, ImageFormat.Png);
                    int x, y;
                    map.LatLontoXY(out x, out y, From);
                    return "wrote " + png + " (" + map.Size.Width + "x" + map.Size.Height + "), route drawn from pixel " + x + "," + y;
                }
            });
            return 0;
        }

        static void Step(string name, Func<string> step)
        {
            Console.Write(name + ": ");
            try
            {
                Console.WriteLine(step());
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null)
                    inner = inner.InnerException;
                if (e is InvalidLicenseException)
                    Console.WriteLine("refused by the licence check (" + e.Message + ")");
                else if (inner is DllNotFoundException)
                    Console.WriteLine("the native map engine is not present (" + inner.Message + ")");
                else
                    Console.WriteLine("failed: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
