/*
 * Fetches a generated road network from a remote service and converts it into the application's
 * RoadNetwork. GenerateRoadNetwork posts the settings as JSON and deserializes the OsmRoadNetwork
 * reply. It then imports all intersections through the given IntersectionController first, and
 * afterwards builds arcs whose ends are looked up among them by imported id. Arcs are paired with
 * their reverse by id and grouped by intersection pair, and the settings decide whether loops are
 * skipped and whether only one arc per intersection pair is added.
 */
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Osm;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Zennetia.SyraLor;
using Node = zalnetec.awm.Transport.Node;
using Newtonsoft.Json;
using Intersection = zalnetec.awm.Transport.Intersections.Intersection;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.RoadNetworkingMicroservice
{
    public class RNRoadNetworkFactory : Verbose
    {
        private readonly IntersectionController _intersectionController;
        /// <summary>
        /// Read once from app settings; a trailing slash is trimmed before the path is appended, so
        /// a base ending in "/api/" gives a URL ending in "/api/osm/generate".
        /// </summary>
        private static readonly string RoadNetworkingMicroserviceUrl = (System.Configuration.ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] ?? "https://roadnetwork.example/api").TrimEnd('/') + "/osm/generate";
        /// <summary>
        /// Sent with every request of the client as the X-ApiKey header.
        /// </summary>
        private const string RoadNetworkingMicroserviceApiKey = @"YOUR_API_KEY";

        public RNRoadNetworkFactory(IntersectionController intersectionController) : base(false)
        {
            _intersectionController = intersectionController;
        }
        public async Task<RoadNetwork> GenerateRoadNetwork(OsmGenerateRoadNetworkDto generationSettings, double intersectionDistance)
        {
            OnMessageAnnounced($"Daten werden von {RoadNetworkingMicroserviceUrl} abgerufen…");
            var client = new RestClient(RoadNetworkingMicroserviceUrl);
            client.AddDefaultHeader("X-ApiKey", RoadNetworkingMicroserviceApiKey);
            var request = new RestRequest("", Method.POST);
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(generationSettings);

            // Any status other than 200 OK, other success codes included, raises an exception
            // carrying status and body.
            var response = await client.ExecuteAsync(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception($"Fehler beim Abrufen der Daten: {response.StatusCode} - {response.Content}");
            
            var networkModel = JsonConvert.DeserializeObject<global::zalnetec.Road_Network.Objects.Osm.OsmRoadNetwork>(response.Content);
            var generatedRoadNetwork = new RoadNetwork();
            // Maps imported intersection id to the intersection returned by the controller; the
            // arc loop needs every start and end id to be present here.
            var intersectionIdDictionary = new Dictionary<string, Intersection>();
            for (var i = 0; i < networkModel.Intersections.Count; i++)
            {
                var importedIntersection = networkModel.Intersections[i];
                // Progress is reported only at indices 0, 100, 200 and so on, shown one-based.
                if (i % 100 == 0)
                {
                    OnMessageAnnounced($"Kreuzungen werden importiert… ({i + 1} / {networkModel.Intersections.Count})");
                    OnProgressChanged(i + 1, networkModel.Intersections.Count);
                }
                // A repeated id is skipped, so its first occurrence decides the position.
                if (intersectionIdDictionary.ContainsKey(importedIntersection.Id))
                {
                    OnMessageAnnounced($"Kreuzung {importedIntersection.Id} existiert bereits.");
                    continue;
                }
                var intersection = _intersectionController.AddIntersection(new LatLon(importedIntersection.Latitude, importedIntersection.Longitude), intersectionDistance, false, out _, false);
                intersection.Altitude = importedIntersection.Altitude;
                // The returned intersection can already carry an ExternalId; the imported id is
                // then appended unless the text already contains it, giving for example
                // "a@road-network;b@road-network;".
                if (string.IsNullOrEmpty(intersection.ExternalId))
                {
                    intersection.ExternalId = $"{importedIntersection.Id}@road-network;";
                }
                else if (!intersection.ExternalId.Contains(importedIntersection.Id))
                {
                    intersection.ExternalId += $"{importedIntersection.Id}@road-network;";
                }

                intersectionIdDictionary.Add(importedIntersection.Id, intersection);
            }
            
            
            
            var arcIdDictionary = new Dictionary<string, Transport.RoadNetworks.Arc>();
            // Groups arcs by their two end intersections regardless of direction; tuple keys
            // compare through the intersections' Equals.
            var arcsByIntersections = new Dictionary<Tuple<object, object>, List<Transport.RoadNetworks.Arc>>();
            for (var i = 0; i < networkModel.Arcs.Count; i++)
            {
                var importedArc = networkModel.Arcs[i];
                if (i % 100 == 0)
                {
                    OnMessageAnnounced($"Streckenabschnitte werden importiert… ({i + 1} / {networkModel.Arcs.Count})");
                    OnProgressChanged(i + 1, networkModel.Arcs.Count);
                }

                // Repeated arc ids are skipped, keeping the first occurrence.
                if (arcIdDictionary.ContainsKey(importedArc.Id))
                {
                    OnMessageAnnounced($"Streckenabschnitt {importedArc.Id} existiert bereits.");
                    continue;
                }
                // Start and end ids must have been imported above, otherwise the indexer throws.
                // ExternalId keeps the id up to its first underscore: "17_2" gives
                // "17@road-network;".
                var myArc = new Transport.RoadNetworks.Arc
                {
                    Begin = intersectionIdDictionary[importedArc.StartIntersectionId],
                    End = intersectionIdDictionary[importedArc.EndIntersectionId],
                    Type = importedArc.IsOneway ? ArcType.BothSides : ArcSideHelper.GetArcTypeFromOsmStreetType(importedArc.StreetType),
                    IsOneway = importedArc.IsOneway,
                    ExternalId = $"{importedArc.Id.Split('_')[0]}@road-network;",
                    Address = new Geographic.Addresses.AddressInformation
                    {
                        City = importedArc.City,
                        CountryCode = importedArc.Country,
                        Street = importedArc.Street
                    }
                };
                foreach (var importedNode in importedArc.Nodes)
                {
                    var myNode = new Node
                    {
                        Type = PointBaseType.WEGPUNKT,
                        Latitude = importedNode.Latitude,
                        Longitude = importedNode.Longitude,
                        Altitude = importedNode.Altitude
                    };
                    myArc.Nodes.Add(myNode);
                }

                // With SplitLoops set, a loop arc is dropped before it is registered, so it ends
                // up in neither dictionary.
                if (myArc.IsLoop() && generationSettings.SplitLoops)
                {
                    OnMessageAnnounced($"Streckenabschnitt {importedArc.Id} wird übersprungen.");
                    continue;
                }
                arcIdDictionary.Add(importedArc.Id, myArc);
                // An id with a leading minus names the reverse of the arc with the same id without
                // it; that arc must come earlier in the list, and the two are linked to each
                // other.
                if (importedArc.Id.StartsWith("-"))
                {
                    myArc.Reverse = arcIdDictionary[importedArc.Id.Substring(1)];
                    arcIdDictionary[importedArc.Id.Substring(1)].Reverse = myArc;
                }

                // Both orders are looked up, so A→B and B→A land in the same bucket.
                var forwardKey = new Tuple<object, object>(myArc.Begin, myArc.End);
                var reverseKey = new Tuple<object, object>(myArc.End, myArc.Begin);
                if (arcsByIntersections.ContainsKey(forwardKey))
                    arcsByIntersections[forwardKey].Add(myArc);
                else if (arcsByIntersections.ContainsKey(reverseKey))
                    arcsByIntersections[reverseKey].Add(myArc);
                else
                    arcsByIntersections.Add(forwardKey, new List<Transport.RoadNetworks.Arc>{myArc});
            }

            // With SplitMulticonnections only the first arc of each intersection pair is added
            // through Add; otherwise every registered arc, reverse partners included, is added
            // through AddWithoutReverse.
            if (generationSettings.SplitMulticonnections)
            {
                arcsByIntersections.Values.ForEach(arcList => generatedRoadNetwork.Add(arcList.First()));
            }
            else
            {
                arcIdDictionary.Values.ForEach(arc => generatedRoadNetwork.AddWithoutReverse(arc));
            }
            OnFinished("Das Streckennetz wurde erfolgreich importiert.");
            // Progress is set to complete after the finish message.
            OnProgressChanged(networkModel.Arcs.Count, networkModel.Arcs.Count);
            return generatedRoadNetwork;
        }
    }
}
