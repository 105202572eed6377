/*
 * Fetches an OSM road network from a remote road-network web service and merges it into the
 * application's resources, either as a new road network or as an update of an existing one.
 * GetOsmRoadNetwork returns an OsmRoadNetwork, which is the input ImportRoadNetwork expects.
 * ImportRoadNetwork builds lookups of existing arcs and intersections, passes them to a
 * RoadNetworkImportFromOsmService that computes the changes, and then applies those changes to the
 * target network while map updates are suspended. Messages and progress from the import service
 * are passed on through this object, so its subscribers also see the work done inside GetChanges.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using zalnetec.awm.Transport.RoadNetworks.Creation.OSM.Models;
using Zalnetec.Library.Controllers;
using zalnetec.Road_Network.Objects.Osm;
using Zalnetec.Road_Network.Sdk;
using Zalnetec.Road_Network.Sdk.Models;
using Zalnetec.Utils.ExternalIds;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.OSM
{
    public class OsmRoadNetworkService : Verbose
    {
        /// <summary>
        /// One HttpClient and one service client are static and shared by every instance of this
        /// service.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// The base URL is read from the "RoadNetworkServiceUrl" app setting once, when the type is
        /// initialised, with a built-in fallback when the setting is absent.
        /// </summary>
        private static readonly RoadNetworkConfiguration RoadNetworkConfiguration = new RoadNetworkConfiguration
        {
            RoadNetworkWebServiceBaseUrl = new Uri(System.Configuration.ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] ?? "https://roadnetwork.example/api"),
            RoadNetworkApiKey = "YOUR_API_KEY"
        };

        private static readonly RoadNetworkServiceClient RoadNetworkServiceClient = new RoadNetworkServiceClient(RoadNetworkConfiguration, HttpClient);

        private readonly RoadNetworkImportFromOsmService importService;

        public OsmRoadNetworkService() : base(false)
        {
            importService = new RoadNetworkImportFromOsmService();

            // The handlers are attached once per instance; GetChanges reports its progress only
            // through these events.
            importService.MessageAnnounced += ForwardMessageAnnounced;
            importService.ProgressChanged += ForwardProgressChanged;
        }

        /// <summary>
        /// Throws when the service reports failure, with ResultMessage and ErrorData in the
        /// message; OnFinished is raised only on success.
        /// </summary>
        public async Task<OsmRoadNetwork> GetOsmRoadNetwork(OsmGenerateRoadNetworkDto generationSettings, CancellationToken cancellationToken = default)
        {
            OnMessageAnnounced($"OSM-Streckennetz wird von {RoadNetworkConfiguration.RoadNetworkWebServiceBaseUrl} abgerufen…");

            var result = await RoadNetworkServiceClient.GetOsmRoadNetwork(generationSettings, cancellationToken);

            if (!result.IsSuccess)
            {
                throw new Exception($"Fehler beim Abrufen der Daten: {result.ResultMessage} - {result.ErrorData}");
            }

            OnFinished("Das OSM-Streckennetz wurde erfolgreich geladen.");

            return result.Data;
        }

        public RoadNetworkImportChanges ImportRoadNetwork(OsmRoadNetwork osmRoadNetwork, RoadNetwork existingRoadNetwork, ImportFromOsmModel importModel)
        {
            // A null existingRoadNetwork means a fresh import; otherwise the OSM data is
            // reconciled against that network.
            OnMessageAnnounced(existingRoadNetwork != null ? "Abgleich mit bestehendem Streckennetz starten..." : "Import von OSM-Streckennetz starten...");

            var existingArcsByExternalId = new System.Collections.Generic.Dictionary<string, Arc>();
            var existingIntersectionSet = new System.Collections.Generic.HashSet<zalnetec.awm.Transport.Intersections.Intersection>();

            if (existingRoadNetwork != null)
            {
                foreach (var scenarioName in Impl.Instance.Resources.GetScenarioNamesForRoadNetwork(existingRoadNetwork))
                {
                    Impl.Instance.Resources.Get<Planning.Scenarios.Scenario>(scenarioName);
                }

                // Only arcs whose ExternalId carries the import service's postfix are keyed, with
                // the postfix stripped, so arcs from other sources are never matched, updated or
                // removed; two arcs with the same stripped id make ToDictionary throw.
                existingArcsByExternalId = existingRoadNetwork.GetAllArcs(true)
                    .Where(arc => !string.IsNullOrEmpty(arc.ExternalId) && ExternalIdHelperService.HasExternalIdPostfix(arc.ExternalId, importService.ExternalIdPostfix))
                    .ToDictionary(arc => ExternalIdHelperService.GetExternalId(arc.ExternalId, importService.ExternalIdPostfix));

                existingIntersectionSet = existingRoadNetwork.GetIntersections(false).ToHashSet();
            }

            // HashSet.TryGetValue returns the instance stored in the set that equals the arc's
            // endpoint; when that is a different object, the arc is repointed to the stored
            // instance so every arc shares the network's own intersection objects.
            foreach (var existingArcEntry in existingArcsByExternalId)
            {
                if (existingIntersectionSet.TryGetValue(existingArcEntry.Value.Begin, out var matchingExistingBeginIntersection) && !ReferenceEquals(existingArcEntry.Value.Begin, matchingExistingBeginIntersection))
                {
                    existingArcEntry.Value.Begin = matchingExistingBeginIntersection;
                }

                if (existingIntersectionSet.TryGetValue(existingArcEntry.Value.End, out var matchingExistingEndIntersection) && !ReferenceEquals(existingArcEntry.Value.End, matchingExistingEndIntersection))
                {
                    existingArcEntry.Value.End = matchingExistingEndIntersection;
                }
            }

            // Keyed by the OSM ids that GetChanges matches against existingArcsByExternalId; a
            // duplicate Id makes ToDictionary throw.
            var importArcsByExternalId = osmRoadNetwork.Arcs.ToDictionary(arc => arc.Id);
            var importIntersectionsByExternalId = osmRoadNetwork.Intersections.ToDictionary(intersection => intersection.Id);

            var roadNetwork = existingRoadNetwork ?? new RoadNetwork()
            {
                Name = importModel.RoadNetworkName
            };

            // Map updates are suspended only when an existing network is modified, and the finally
            // block restores the previous flag rather than forcing it to false.
            var oldMapUpdateDisabled = Impl.Instance.RenderingService.MapUpdateDisabled;
            if (existingRoadNetwork != null)
            {
                Impl.Instance.RenderingService.MapUpdateDisabled = true;
            }

            try
            {
                RoadNetworkImportChanges importChanges =
                    importService.GetChanges(
                        importModel,
                        importArcsByExternalId,
                        importIntersectionsByExternalId,
                        existingArcsByExternalId);

                if (importChanges.Any())
                {
                    OnMessageAnnounced("Änderungen übernehmen...");

                    // Arcs are added before removals are applied.
                    roadNetwork.Add(importChanges.ArcsToSave);
                    roadNetwork.Remove(importChanges.RemovedArcs);

                    // A new network is registered in the resources only when there are changes, so
                    // an import with nothing to add leaves no empty network behind.
                    if (existingRoadNetwork == null)
                    {
                        Impl.Instance.Resources.Add(roadNetwork);
                    }

                    roadNetwork.NotifyChanges();

                    OnProgressChanged(100, 100, true);
                    OnMessageAnnounced("Das Streckennetz wurde erfolgreich importiert!");
                }
                else
                {
                    OnProgressChanged(100, 100, true);
                    OnMessageAnnounced("Keine Änderungen am Streckennetz gefunden!");
                }

                return importChanges;
            }
            catch (Exception e)
            {
                // On failure, progress is reset to 0 and the exception is rethrown with its
                // original stack.
                OnProgressChanged(0, 100, true);
                OnMessageAnnounced("Error: " + e.Message);
                throw;
            }
            finally
            {
                Impl.Instance.RenderingService.MapUpdateDisabled = oldMapUpdateDisabled;
            }
        }
    }
}
