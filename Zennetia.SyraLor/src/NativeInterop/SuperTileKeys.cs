/*
 * Builds string cache keys for super tiles from a prefix, the zoom and a slash-separated path of
 * the coordinates' base-1000 digits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    class SuperTileKeys
    {
        public const int Radix = 1000;

        public static string BuildKey(string prefix, SuperTileParams parameters)
        {
            // Coordinates above Zoom throw; a value equal to Zoom passes.
            if (parameters.SuperX > parameters.Zoom ||
                 parameters.SuperY > parameters.Zoom)
                throw new ArgumentOutOfRangeException("SuperTile co-ordinates must be less than zoom factor");
            return string.Format("{0}/{1}/{2}", prefix, parameters.Zoom,
                                 BuildCoordinatePath(parameters.Zoom, parameters.SuperX,
                                                     parameters.SuperY));
        }

        private static string BuildCoordinatePath(int zoom, int superX, int superY)
        {
            var parts = new List<string>();
            // One y and x digit pair per base-1000 digit of zoom, low-order first, then reversed;
            // e.g. zoom 1500, x 1234, y 56 gives "1/0/234/56", and zoom 0 gives an empty path.
            for (var n = zoom;
                 n > 0;
                 n /= Radix)
            {
                parts.Add((superY % Radix).ToString(NumberFormatInfo.InvariantInfo));
                superY /= Radix;
                parts.Add((superX % Radix).ToString(NumberFormatInfo.InvariantInfo));
                superX /= Radix;
            }
            parts.Reverse();
            return string.Join("/", parts.ToArray());
        }
    }
}
