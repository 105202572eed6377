using System.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.Models;
using Zalnetec.Library.Controllers;
using Zalnetec.ResultObjects;
using zalnetec.Road_Network.Objects.MunichLaneModel;
using Zalnetec.Road_Network.Sdk;
using Zalnetec.Road_Network.Sdk.Models;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel;

/// <summary>
/// Service to import Lane-Model road networks into an <see cref="RoadNetwork"/>.
/// </summary>
public class MunichLaneModelRoadNetworkService : Verbose
{
    /// <summary>
    /// One HttpClient and one service client are shared by all instances, so every request reuses
    /// the same connection pool.
    /// </summary>
    private static readonly HttpClient HttpClient = new HttpClient();
    private static readonly RoadNetworkConfiguration RoadNetworkConfiguration = new RoadNetworkConfiguration
    {
        RoadNetworkWebServiceBaseUrl = new System.Uri(System.Configuration.ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] ?? "https://roadnetwork.example/api"),
        RoadNetworkApiKey = "<road-network-api-key>"
    };
    private static readonly RoadNetworkServiceClient RoadNetworkServiceClient = new RoadNetworkServiceClient(RoadNetworkConfiguration, HttpClient);

    private readonly RoadNetworkImportFromMunichLaneModelService importService;

    /// <inheritdoc cref="Verbose"/>
    public MunichLaneModelRoadNetworkService()
        : base()
    {
        this.importService = new RoadNetworkImportFromMunichLaneModelService();
        // Importer messages and progress are forwarded, so subscribers of this service also see
        // import events. The importer lives exactly as long as this instance.
        this.importService.MessageAnnounced += this.ForwardMessageAnnounced;
        this.importService.ProgressChanged += this.ForwardProgressChanged;
    }

    /// <inheritdoc cref="RoadNetworkServiceClient.GetMunichLaneModelCategories" />
    public async Task<IEnumerable<string>> GetMunichLaneModelCategories(CancellationToken cancellationToken = default)
    {
        var result = await RoadNetworkServiceClient.GetMunichLaneModelCategories(cancellationToken);

        // A failed result is turned into an exception that carries the result message and the
        // error data.
        if (!result.IsSuccess)
        {
            throw new Exception($"Fehler beim Abrufen der Kategorien: {result.ResultMessage} - {result.ErrorData}");
        }

        return result.Data;
    }

    /// <summary>
    ///     Gets the München Lane-Model road network.
    /// </summary>
    /// <param name="generationModel">The request data for generating a new road network via Munich Lane-Model data.</param>
    /// <param name="cancellationToken">A token to cancel the request.</param>
    /// <returns>The requested Lane-Model road network.</returns>
    /// <exception cref="Exception">
    ///     Likely errors:<br />
    ///     <see cref="ResultMessageKeyEnum.ErrorRoadBaseNotConfigured" />: Road network web service URL has not been
    ///     configured yet.<br />
    ///     <see cref="ResultMessageKeyEnum.ErrorRoadBaseUnauthorized" />: API key not accepted.<br />
    ///     <see cref="ResultMessageKeyEnum.ErrorNotFound" />: Data cannot be found.<br />
    ///     <see cref="ResultMessageKeyEnum.ErrorHttpRequestFailed" />: Data cannot be loaded.
    /// </exception>
    public async Task<MunichLaneModelRoadNetwork> GetMunichLaneModelRoadNetwork(
        GenerateRoadNetworkViaMunichLaneModel generationModel,
        CancellationToken cancellationToken = default)
    {
        OnMessageAnnounced($"Lane-Model-Streckennetz wird von {RoadNetworkConfiguration.RoadNetworkWebServiceBaseUrl} abgerufen…");
        var result = await RoadNetworkServiceClient.GetMunichLaneModelRoadNetwork(generationModel, cancellationToken);

        if (!result.IsSuccess)
        {
            throw new Exception($"Fehler beim Abrufen der Daten: {result.ResultMessage} - {result.ErrorData}");
        }

        OnFinished("Das Lane-Model-Streckennetz wurde erfolgreich geladen.");

        return result.Data;
    }

    /// <summary>
    ///     Imports a Lane-Model road network.
    /// </summary>
    /// <param name="laneModelRoadNetwork">The Lane-Model road network.</param>
    /// <param name="existingRoadNetwork">
    ///     The road network to update. If <see langword="null" /> a new road network will be created.
    /// </param>
    /// <param name="importModel">Infos which should be used for the import.</param>
    /// <returns>The changed road network arcs.</returns>
    public RoadNetworkImportChanges ImportRoadNetwork(
        MunichLaneModelRoadNetwork laneModelRoadNetwork,
        RoadNetwork? existingRoadNetwork,
        ImportFromMunichLaneModelModel importModel)
    {
        OnMessageAnnounced(existingRoadNetwork is not null ? "Abgleich mit bestehendem Streckennetz starten..." : "Import von Lane-Model-Streckennetz starten...");

        var existingArcs = new Dictionary<string, Arc>();
        var existingIntersections = new HashSet<Transport.Intersections.Intersection>();
        if (existingRoadNetwork is not null)
        {
            // Warning: Trigger scenario loading, otherwise the methods below return wrong scenarios (lazy binding!)
            foreach (var scenarioName in Impl.Instance.Resources.GetScenarioNamesForRoadNetwork(existingRoadNetwork))
            {
                // The returned scenario is discarded. The call is made only so that loading
                // happens before the arcs are read.
                Impl.Instance.Resources.Get<Planning.Scenarios.Scenario>(scenarioName);
            }

            // Only arcs whose external ID carries this importer's postfix are matched. They are
            // keyed by the ID with the postfix removed. ToDictionary throws if two such arcs
            // reduce to the same ID.
            existingArcs = existingRoadNetwork
                .GetAllArcs()
                .Where(
                    arc => !string.IsNullOrEmpty(arc.ExternalId)
                           && Zalnetec.Utils.ExternalIds.ExternalIdHelperService.HasExternalIdPostfix(
                               arc.ExternalId,
                               this.importService.ExternalIdPostfix))
                .ToDictionary(
                    arc => Zalnetec.Utils.ExternalIds.ExternalIdHelperService.GetExternalId(
                        arc.ExternalId,
                        this.importService.ExternalIdPostfix));

            // Used below to find the instance the network already holds for each arc endpoint.
            existingIntersections = existingRoadNetwork.GetIntersections().ToHashSet();
        }

        // Warning: The arcs and intersections have to be updated before they are added to the database
        // (otherwise database tries again to create the existing new objects)
        foreach (var arc in existingArcs.Values)
        {
            // HashSet.TryGetValue returns the stored element that is equal to arc.Begin.
            // Reassigning only when it is a different object makes the arc point to the network's
            // own instance.
            if (existingIntersections.TryGetValue(arc.Begin, out var existingIntersection)
                && !ReferenceEquals(arc.Begin, existingIntersection))
            {
                arc.Begin = existingIntersection;
            }

            if (existingIntersections.TryGetValue(arc.End, out existingIntersection)
                && !ReferenceEquals(arc.End, existingIntersection))
            {
                arc.End = existingIntersection;
            }
        }

        // ToDictionary throws on duplicate arc or intersection IDs in the downloaded data.
        var importArcs = laneModelRoadNetwork.Arcs.ToDictionary(arc => arc.Id);
        var importIntersections = laneModelRoadNetwork.Intersections.ToDictionary(
            intersection => intersection.Id);

        // For a new network the name comes from the import model and may be null.
        var roadNetwork = existingRoadNetwork ?? new RoadNetwork { Name = importModel.RoadNetworkName };
        // The caller's setting is kept so that finally can restore it, even if map updates were
        // already disabled.
        var mapUpdateDisabled = Impl.Instance.RenderingService.MapUpdateDisabled;

        // Try to speed up if existing road network is updated
        if (existingRoadNetwork is not null)
        {
            Impl.Instance.RenderingService.MapUpdateDisabled = true;
        }

        try
        {
            // An empty change set skips all writes. A new network is then never added to the
            // resources.
            var changes = this.importService.GetChanges(importModel, importArcs, importIntersections, existingArcs);

            if (changes.Any())
            {
                OnMessageAnnounced("Änderungen übernehmen...");

                // Arcs are added before removed ones are taken out. A new network is registered
                // only after it holds its arcs.
                roadNetwork.Add(changes.ArcsToSave);
                roadNetwork.Remove(changes.RemovedArcs);

                if (existingRoadNetwork is null)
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

            // The change set is returned whether or not it is empty.
            return changes;
        }
        catch (Exception ex)
        {
            // On failure, progress is reported as finished at zero before the exception is
            // rethrown. The map flag is still restored in finally.
            OnProgressChanged(0, 100, true);
            OnMessageAnnounced($"Error: {ex.Message}");
            throw;
        }
        finally
        {
            Impl.Instance.RenderingService.MapUpdateDisabled = mapUpdateDisabled;
        }
    }
}
