/*
 * Supplies the GIP-specific steps for the generic import service: the external id postfix, the
 * update of an arc from a GIP arc, the choice of arc type and an intersection's position.
 * UpdateArc compares each field with the imported value and writes only what differs. It resolves
 * begin and end through the intersection mapping and rebuilds the node list when the imported
 * geometry no longer matches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zalnetec.Road_Network.Objects.Gip;
using Zalnetec.Utils.ExternalIds;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.Models;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using Node = zalnetec.awm.Transport.Node;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP2;

public class RoadNetworkImportFromGipService : RoadNetworkImportService<Road_Network.Objects.Intersection, Road_Network.Objects.Gip.GipArc, ImportFromGipModel>
{
    public override string ExternalIdPostfix { get; } = RoadNetworkExternalIdPostfix.Gip2;
        
    /// <summary>
    /// Both StartIntersectionId and EndIntersectionId must be keys of intersectionMapping;
    /// otherwise the indexer throws KeyNotFoundException.
    /// </summary>
    protected override void UpdateArc(Arc arc, Road_Network.Objects.Gip.GipArc importArc, ImportFromGipModel importModel, IReadOnlyDictionary<string, Intersection> intersectionMapping)
    {
        //RoadNetworkArcAddress aktualisieren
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

        // The country is not taken from the import, so every updated arc ends up with Austria.
        if (arc.Address.Country != Country.Austria)
        {
            arc.Address.Country = Country.Austria;
        }

        //Start- & Endpunkte eintragen
        if (arc.Begin != intersectionMapping[importArc.StartIntersectionId])
        {
            arc.Begin = intersectionMapping[importArc.StartIntersectionId];
        }

        if (arc.End != intersectionMapping[importArc.EndIntersectionId])
        {
            arc.End = intersectionMapping[importArc.EndIntersectionId];
        }

        //Nodes auf eventuelle Änderungen testen
        var roadNetworkNodes = new ObservableCollection<Node>(importArc.Nodes.OrderBy(node => node.Ordering).Select(node => new Node
        {
            Latitude = node.Latitude,
            Longitude = node.Longitude,
            Altitude = node.Altitude,
            Arc = arc
        }));
        // A different node count replaces the list outright. With equal counts, each existing node
        // must find some imported node that is within NodeTolerance on latitude and longitude, has
        // altitudes either both missing or both within tolerance, and has the same Arc. The first
        // node without a match replaces the whole list. Matching ignores order, so the same points
        // in a different sequence count as unchanged.
        if (arc.Nodes.Count != roadNetworkNodes.Count)
        {
            arc.Nodes = roadNetworkNodes;
        }
        else
        {
            foreach (var existingNode in arc.Nodes)
            {
                var matchingNode = roadNetworkNodes.FirstOrDefault(node =>
                    (System.Math.Abs(node.Latitude - existingNode.Latitude) < NodeTolerance &&
                     System.Math.Abs(node.Longitude - existingNode.Longitude) < NodeTolerance) &&
                    ((!node.Altitude.HasValue && !existingNode.Altitude.HasValue) ||
                     (node.Altitude.HasValue && existingNode.Altitude.HasValue && System.Math.Abs(node.Altitude.Value - existingNode.Altitude.Value) < NodeTolerance)) &&
                    node.Arc == existingNode.Arc);

                if (matchingNode is null)
                {
                    arc.Nodes = roadNetworkNodes;
                    break;
                }
            }
        }

        //RoadNetworkArcType aktualisieren
        var arcType = importArc.IsOneway ? ArcType.BothSides : DetermineArcType(importArc, importModel);
        // One-way arcs always get BothSides, and the functional class mapping decides only for
        // two-way arcs.
        if (arc.Type != arcType)
        {
            arc.Type = arcType;
        }

        //IsOneway aktualisieren
        if (arc.IsOneway != importArc.IsOneway)
        {
            arc.IsOneway = importArc.IsOneway;
        }

        //die ExternalId stets 'ephemer' mit dem Postfix '#GIP2' versehen; das heißt: der Postfix wird ausschließlich hier hinzugefügt und sonst nirgens eingetragen; dadurch können anschließend probemlos zwei verschiedene Providers auf die gleiche RoadNetworkArc-Instanz zugreifen ohne Inkompatibiltäten in der ExternalId zu verursachen
        var externalId = ExternalIdHelperService.CreateExternalId(importArc.Id, ExternalIdPostfix);
        if (arc.ExternalId != externalId)
        {
            arc.ExternalId = externalId;
        }
    }

    protected override ArcType DetermineArcType(Road_Network.Objects.Gip.GipArc importArc, ImportFromGipModel importModel)
    {
        // Takes the first mapping whose key converts to the arc's FunctionalRoadClass, so class 5
        // matches key "5", and falls back to RightSide when none matches. A null Mappings makes
        // FirstOrDefault throw ArgumentNullException.
        return importModel.Mappings.FirstOrDefault(mapping => mapping.FunctionalClass.Key.ToInt() == importArc.FunctionalRoadClass)?.Type ?? ArcType.RightSide;
    }

    protected override (LatLon position, double? altitude) GetIntersectionPosition(Road_Network.Objects.Intersection importIntersection)
    {
        // The altitude is passed through unchanged and may be null.
        return (new LatLon(importIntersection.Latitude, importIntersection.Longitude), importIntersection.Altitude);
    }
}
