/*
 * Updates an existing road network arc from an imported OSM arc. It also supplies the OSM-specific
 * parts of the generic import: the external id postfix, the arc type rule and the intersection
 * position. UpdateArc compares each field and assigns only when the value differs. It uses
 * intersectionMapping, keyed by OSM intersection id, to turn the imported start and end ids into
 * intersections.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport.RoadNetworks.Creation.OSM.Models;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Osm;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.OSM
{
    public class RoadNetworkImportFromOsmService : RoadNetworkImportService<Intersection, OsmArc, ImportFromOsmModel>
    {
        /// <summary>
        /// Appended to each imported arc id when UpdateArc builds the arc's external id.
        /// </summary>
        public override string ExternalIdPostfix => RoadNetworkExternalIdPostfix.Osm;

        protected override void UpdateArc(Arc arc, OsmArc importArc, ImportFromOsmModel importModel, IReadOnlyDictionary<string, zalnetec.awm.Transport.Intersections.Intersection> intersectionMapping)
        {
            if (arc.Address.Street != importArc.Street)
            {
                arc.Address.Street = importArc.Street;
            }

            if (arc.Address.City != importArc.City)
            {
                arc.Address.City = importArc.City;
            }

            if (arc.Address.Zipcode != importArc.Zipcode)
            {
                arc.Address.Zipcode = importArc.Zipcode;
            }

            // Converted before comparing, so the check is against the stored form of the country.
            var country = zalnetec.awm.Geographic.Addresses.AddressInformation.ConvertCountry(importArc.Country);

            if (arc.Address.Country != country)
            {
                arc.Address.Country = country;
            }

            // The mapping indexer throws KeyNotFoundException when the start or end id is missing.
            if (arc.Begin != intersectionMapping[importArc.StartIntersectionId])
            {
                arc.Begin = intersectionMapping[importArc.StartIntersectionId];
            }

            if (arc.End != intersectionMapping[importArc.EndIntersectionId])
            {
                arc.End = intersectionMapping[importArc.EndIntersectionId];
            }

            // The new nodes follow the import's Ordering, and each one points back to arc.
            var newNodes = new System.Collections.ObjectModel.ObservableCollection<Node>(importArc.Nodes.OrderBy(node => node.Ordering).Select(node => new Node() { Latitude = node.Latitude, Longitude = node.Longitude, Altitude = node.Altitude, Arc = arc }));
            // A different count always replaces the whole node list.
            if (arc.Nodes.Count != newNodes.Count)
            {
                arc.Nodes = newNodes;
            }
            else
            {
                // With equal counts, the list is kept only if every existing node matches some new
                // node: latitude and longitude each within NodeTolerance, altitude absent on both
                // or within tolerance on both, and the same Arc, so existing nodes must reference
                // arc. Matching is by set, not by position or one to one. Example: an existing
                // altitude of null against a new altitude of 12 finds no match, so the list is
                // replaced.
                foreach (var existingNode in arc.Nodes)
                {
                    if (newNodes.FirstOrDefault(node =>
                        System.Math.Abs(node.Latitude - existingNode.Latitude) < NodeTolerance
                        && System.Math.Abs(node.Longitude - existingNode.Longitude) < NodeTolerance
                        && ((!node.Altitude.HasValue && !existingNode.Altitude.HasValue)
                            || (node.Altitude.HasValue
                                && existingNode.Altitude.HasValue
                                && System.Math.Abs(node.Altitude.Value - existingNode.Altitude.Value) < NodeTolerance))
                        && node.Arc == existingNode.Arc) is null)
                    {
                        arc.Nodes = newNodes;
                        // One miss is enough, and the list has already been swapped, so the scan
                        // stops.
                        break;
                    }
                }
            }

            var type = DetermineArcType(importArc, importModel);
            if (arc.Type != type)
            {
                arc.Type = type;
            }

            if (arc.IsOneway != importArc.IsOneway)
            {
                arc.IsOneway = importArc.IsOneway;
            }

            // Rebuilt from the import id and the OSM postfix on every update.
            var externalId = Zalnetec.Utils.ExternalIds.ExternalIdHelperService.CreateExternalId(importArc.Id, ExternalIdPostfix);
            if (arc.ExternalId != externalId)
            {
                arc.ExternalId = externalId;
            }
        }

        /// <summary>
        /// A one-way arc is always BothSides; otherwise the type comes from the OSM street type.
        /// </summary>
        protected override ArcType DetermineArcType(OsmArc importArc, ImportFromOsmModel importModel)
        {
            return importArc.IsOneway ? ArcType.BothSides : ArcSideHelper.GetArcTypeFromOsmStreetType(importArc.StreetType);
        }

        protected override (LatLon, double?) GetIntersectionPosition(Intersection importIntersection)
        {
            return (new LatLon(importIntersection.Latitude, importIntersection.Longitude), importIntersection.Altitude);
        }

    }
}
