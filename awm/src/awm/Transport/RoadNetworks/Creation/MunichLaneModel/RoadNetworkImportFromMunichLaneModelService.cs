/*
 * Supplies the Lane-Model-specific parts of a generic road network import: the external-ID
 * postfix, how an existing arc is brought in line with an imported arc, how an arc type is chosen
 * and where an intersection lies. UpdateArc compares each field with its imported value and
 * assigns it only when it differs, so an arc that already matches gets no setter calls. Endpoints
 * come from a caller-supplied mapping from import intersection IDs to network intersections. The
 * arc type comes from DetermineArcType, which checks the import model's mappings before falling
 * back to category defaults.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.Models;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.MunichLaneModel;
using Zennetia.SyraLor;
using ArcType = zalnetec.awm.Transport.RoadNetworks.ArcType;
using Intersection = zalnetec.Road_Network.Objects.Intersection;
using Node = zalnetec.Road_Network.Objects.Node;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel;

/// <summary>
///     Service for road networks imports from Lane-Model.
/// </summary>
public class RoadNetworkImportFromMunichLaneModelService : RoadNetworkImportService<Intersection, MunichLaneModelArc, ImportFromMunichLaneModelModel>
{
    /// <summary>
    /// Written into every updated arc's address whatever the import data holds, just as the country
    /// is always set to Germany.
    /// </summary>
    private const string City = "München";

    /// <inheritdoc cref="RoadNetworkImportService{TImportIntersection,TImportArc,TImportModel}.ExternalIdPostfix" />
    public override string ExternalIdPostfix => RoadNetworkExternalIdPostfix.MunichLaneModel;

    /// <inheritdoc
    ///     cref="RoadNetworkImportService{TImportIntersection,TImportArc,TImportModel}.UpdateArc(Arc,TImportArc,TImportModel,IReadOnlyDictionary{string,zalnetec.awm.Transport.Intersections.Intersection})" />
    protected override void UpdateArc(
        Arc arc,
        MunichLaneModelArc importArc,
        ImportFromMunichLaneModelModel importModel,
        IReadOnlyDictionary<string, zalnetec.awm.Transport.Intersections.Intersection> intersectionMapping)
    {
        // Address

        if (arc.Address.Street != importArc.Street)
        {
            arc.Address.Street = importArc.Street;
        }

        if (arc.Address.City != City)
        {
            arc.Address.City = City;
        }

        if (arc.Address.Country != Country.Germany)
        {
            arc.Address.Country = Country.Germany;
        }

        // Intersections

        if (!ReferenceEquals(arc.Begin, intersectionMapping[importArc.StartIntersectionId]))
        {
            // The indexer throws if an endpoint ID is missing from the mapping. ReferenceEquals is
            // used so that an equal but distinct intersection object is still replaced by the
            // mapped instance.
            arc.Begin = intersectionMapping[importArc.StartIntersectionId];
        }

        if (!ReferenceEquals(arc.End, intersectionMapping[importArc.EndIntersectionId]))
        {
            arc.End = intersectionMapping[importArc.EndIntersectionId];
        }

        // Nodes

        var nodes = new ObservableCollection<zalnetec.awm.Transport.Node>(
            importArc.Nodes.OrderBy(node => node.Ordering)
                .Select(
                    node => new zalnetec.awm.Transport.Node
                    {
                        Latitude = node.Latitude, Longitude = node.Longitude, Altitude = node.Altitude, Arc = arc
                    }));

        // The imported nodes are sorted by Ordering and point at this arc; when the counts differ,
        // the whole collection is replaced without comparing nodes.
        if (arc.Nodes.Count != nodes.Count)
        {
            arc.Nodes = nodes;
        }
        else
        {
            foreach (var existingNode in arc.Nodes)
            {
                // The match ignores order: each existing node needs some imported node within
                // NodeTolerance in latitude and longitude, and with altitude either absent on both
                // or within tolerance. Because every new node's Arc is this arc, the existing node
                // must also point at this arc. Example: existing nodes A,B against imported B,A
                // match, so nothing is replaced.
                var matchingNode = nodes.FirstOrDefault(
                    node =>
                        Math.Abs(node.Latitude - existingNode.Latitude) < NodeTolerance
                        && Math.Abs(node.Longitude - existingNode.Longitude) < NodeTolerance
                        && ((!node.Altitude.HasValue && !existingNode.Altitude.HasValue)
                            || (node.Altitude.HasValue && existingNode.Altitude.HasValue
                                                       && Math.Abs(node.Altitude.Value - existingNode.Altitude.Value) < NodeTolerance))
                        && ReferenceEquals(node.Arc, existingNode.Arc));

                // The first unmatched existing node causes the full imported list to be assigned,
                // and scanning stops; if every node matches, the existing node objects stay in
                // place.
                if (matchingNode is null)
                {
                    arc.Nodes = nodes;

                    break;
                }
            }
        }

        // Type
        var type = DetermineArcType(importArc, importModel);
        if (arc.Type != type)
        {
            arc.Type = type;
        }

        // IsOneway
        if (arc.IsOneway != importArc.IsOneway)
        {
            arc.IsOneway = importArc.IsOneway;
        }

        // External ID {originalExternalId}_{postfix}
        var externalId = Zalnetec.Utils.ExternalIds.ExternalIdHelperService.CreateExternalId(
            importArc.Id,
            this.ExternalIdPostfix);
        // Built from the import ID plus this service's postfix; MunichLaneModelRoadNetworkService
        // strips the same postfix to key existing arcs, which lets a later import find this arc
        // again.
        if (arc.ExternalId != externalId)
        {
            arc.ExternalId = externalId;
        }
    }

    /// <inheritdoc
    ///     cref="RoadNetworkImportService{TImportIntersection,TImportArc,TImportModel}.DetermineArcType" />
    protected override ArcType DetermineArcType(
        MunichLaneModelArc importArc,
        ImportFromMunichLaneModelModel importModel)
    {
        // One-way arcs get BothSides whatever their category or the user mappings say.
        if (importArc.IsOneway)
        {
            return ArcType.BothSides;
        }

        // Takes the first mapping whose Category equals the arc's category exactly; a null
        // Mappings or no match leaves the type null. The mapping's Selected flag plays no part
        // here.
        var type = importModel.Mappings?
            .FirstOrDefault(mapping => mapping.Category == importArc.LaneModelCategory)
            ?.Type;
        // Fallback example: "Radweg" with no mapping gives BothSides; an unlisted or null category
        // gives DefaultType, RightSide.
        return type
               ?? LaneModelCategoryToArcTypeMapping.GetDefaultType(
                   importArc.LaneModelCategory);
    }

    /// <inheritdoc
    ///     cref="RoadNetworkImportService{TImportIntersection,TImportArc,TImportModel}.GetIntersectionPosition" />
    protected override (LatLon position, double? altitude) GetIntersectionPosition(Intersection importIntersection)
    {
        // Altitude is passed through unchanged and may be null.
        return (new LatLon(importIntersection.Latitude, importIntersection.Longitude),
            importIntersection.Altitude);
    }
}
