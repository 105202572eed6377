/*
 * Downloads the areas of an OSM relation through OsmRequest and returns the one with the most
 * nodes as a GeographicRegion, warning the user in a message box when there is more than one.
 */
using OpenStreetMaps.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using zalnetec.awm.Geographic.Regions;
using System.Windows;

namespace zalnetec.awm.Gis.OpenStreetMaps
{
    public class OsmRelationToGeographicRegionConverter
    {
        public async Task<GeographicRegion> Convert(long relationId)
        {
            var osmRequest = new global::OpenStreetMaps.Services.OsmRequest(Impl.UserAgent);
            List<List<global::OpenStreetMaps.Model.Node>> areas = await osmRequest.GetAreasOfRelationAsync(relationId);
            if (areas.Count > 1)
            {
                MessageBox.Show("Die ausgewählte Region besteht aus mehreren Flächen. Es wird nur die größte Fläche importiert!", "Region besteht aus mehreren Flächen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            var region = new GeographicRegion();
            // "Largest" means most nodes, not most surface; with equal counts the later area wins,
            // and an empty area list makes Last throw.
            region.AddRange(areas.OrderBy(e => e.Count).Last().Select(n => new LatLon(n.Lat, n.Lon)).ToList());

            return region;
        }
    }
}
