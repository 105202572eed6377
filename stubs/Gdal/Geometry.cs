// Stand-in of GDAL/OGR (OSGeo.OGR.Geometry): holds the WKB of a GeoPackage geometry blob.
using System;

namespace OSGeo.OGR
{
    public class Geometry : IDisposable
    {
        private readonly byte[] _wkb;

        private Geometry(byte[] wkb)
        {
            _wkb = wkb;
        }

        /// <summary>
        /// Reads a GeoPackage geometry blob: "GP", version, flags, srs id, the envelope the flags
        /// announce, then standard WKB. Null for an empty geometry.
        /// </summary>
        internal static Geometry FromGeoPackageBinary(byte[] blob)
        {
            if (blob.Length < 8 || blob[0] != (byte)'G' || blob[1] != (byte)'P')
            {
                throw new FormatException("No GeoPackage geometry blob.");
            }

            var flags = blob[3];
            if ((flags & 0x10) != 0)
            {
                return null;
            }

            var envelopeIndicator = (flags >> 1) & 0x07;
            var envelopeLength = envelopeIndicator switch
            {
                0 => 0,
                1 => 32,
                2 => 48,
                3 => 48,
                4 => 64,
                _ => throw new FormatException($"Invalid envelope indicator {envelopeIndicator}.")
            };

            var headerLength = 8 + envelopeLength;
            var wkb = new byte[blob.Length - headerLength];
            Buffer.BlockCopy(blob, headerLength, wkb, 0, wkb.Length);
            return new Geometry(wkb);
        }

        public int WkbSize()
        {
            return _wkb.Length;
        }

        /// <summary>
        /// Copies the WKB into <paramref name="buffer"/>, which must hold WkbSize() bytes.
        /// </summary>
        public int ExportToWkb(byte[] buffer)
        {
            Buffer.BlockCopy(_wkb, 0, buffer, 0, _wkb.Length);
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
