/*
 * Decodes packed route paths into RoutePath objects. ReadFromXml base64-decodes an element's text
 * into a read-only memory stream and hands it to ReadFromStream, which reads records until the
 * stream ends. Each record is a zero-terminated run of 64-bit point values followed by a time and
 * a distance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.InternalAPI.Routing;

namespace NativeInterop
{
    internal static class CostPathReader
    {
        internal static RoutePath[] ReadFromXml(XmlElement element)
        {
            var base64Data = Convert.FromBase64String(element.InnerText);
            using (var stream = new MemoryStream(base64Data, false))
            {
                return ReadFromStream(stream);
            }
        }

        internal static RoutePath[] ReadFromStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            var results = new List<RoutePath>();

            // Records are read back to back, and a stream that ends partway through a record makes
            // BinaryReader throw EndOfStreamException.
            while (stream.Position < stream.Length)
            {
                var points = new List<LatLon>();

                while (true)
                {
                    ulong link;

                    // A zero value ends the point list, so a record with two points takes five
                    // 8-byte values: two points, the zero, the time and the distance, 40 bytes in
                    // all.
                    if ((link = reader.ReadUInt64()) == 0)
                        break;

                    points.Add(new LatLon(link));
                }

                ulong time = reader.ReadUInt64();
                ulong distance = reader.ReadUInt64();

                results.Add(new RoutePath
                {
                    Points = points.ToArray(),
                    Cost = new Cost(CostType.Time, CostType.Distance)
                    {
                        TimeSeconds = time,
                        DistanceMeters = distance
                    }
                });
            }

            return results.ToArray();
        }
    }
}
