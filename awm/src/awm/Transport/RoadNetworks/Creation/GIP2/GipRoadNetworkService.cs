/*
 * Wraps the road network web service and the GIP import for callers. Two async methods fetch
 * lookup tables and a GIP road network through one shared static client, and they turn any
 * unsuccessful result into an exception. ImportRoadNetwork takes a fetched GipRoadNetwork and
 * merges it into a new or existing RoadNetwork. To do this it builds dictionaries of existing arcs
 * keyed by their external id without the postfix, and of GIP arcs and intersections keyed by id.
 * The static ImportService computes the changes from these, and the method then adds and removes
 * arcs and notifies. Messages and progress from ImportService are passed on through this
 * instance's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalnetec.Gip.Models;
using Zalnetec.Library.Controllers;
using zalnetec.Road_Network.Objects.Gip;
using Zalnetec.Road_Network.Sdk;
using Zalnetec.Road_Network.Sdk.Models;
using Zalnetec.Utils.ExternalIds;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.Models;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP2;

public class GipRoadNetworkService : Verbose
{
    /// <summary>
    /// Each instance adds its own handlers to the single static ImportService, so every message and
    /// progress update from it is forwarded by every instance created so far.
    /// </summary>
    public GipRoadNetworkService() : base(false)
    {
        ImportService.MessageAnnounced += ForwardMessageAnnounced;
        ImportService.ProgressChanged += ForwardProgressChanged;
    }

    /// <summary>
    /// Lädt die GIP-Lookup-Tables
    /// </summary>
    /// <param name="tableName">der Name des Lookup-Tables</param>
    /// <param name="cancellationToken"></param>
    /// <exception cref="Exception"></exception>
    public async Task<IEnumerable<LookupTableEntry>> GetGipLookupTables(LookupTableName tableName, CancellationToken cancellationToken = default)
    {
        var gipLookupTablesResult = await RoadNetworkServiceClient.GetGipLookupTables(tableName, cancellationToken);
            
        // An unsuccessful result becomes a plain Exception carrying the service's ResultMessage
        // and ErrorData, so callers only ever receive Data from a successful call.
        if (!gipLookupTablesResult.IsSuccess)
        {
            throw new Exception($"Fehler beim Abrufen der Daten: {gipLookupTablesResult.ResultMessage} - {gipLookupTablesResult.ErrorData}");
        }
            
        return gipLookupTablesResult.Data;
    }
        
    /// <summary>
    /// Lädt das GIP-Streckennetz von dem angegebenen Webservice herunter
    /// </summary>
    /// <param name="model">das Model mit den Werten für den Webservice-Aufruf</param>
    /// <param name="cancellationToken"></param>
    /// <exception cref="Exception"></exception>
    public async Task<GipRoadNetwork?> GetGipRoadNetwork(GenerateRoadNetworkViaGipModel model, CancellationToken cancellationToken = default)
    {
        // The announced address is the configured base URL, read once from the app settings when
        // the static configuration is created.
        OnMessageAnnounced($"GIP-Streckennetz wird von {RoadNetworkConfiguration.RoadNetworkWebServiceBaseUrl} abgerufen…");
            
        var roadNetworkResult = await RoadNetworkServiceClient.GetGipRoadNetwork(model, cancellationToken);
            
        if (!roadNetworkResult.IsSuccess)
        {
            throw new Exception($"Fehler beim Abrufen des GIP-Streckennetz: {roadNetworkResult.ResultMessage} - {roadNetworkResult.ErrorData}");
        }
            
        // OnFinished is reached only after a successful result, because a failure throws before
        // this point.
        OnFinished($"Das GIP-Streckennetz wurde erfolgreich geladen.");
            
        // Data is returned as the service delivers it, and the nullable return type allows it to
        // be null.
        return roadNetworkResult.Data;
    }

    public void ImportRoadNetwork(
        GipRoadNetwork gipRoadNetwork,
        RoadNetwork? existingRoadNetwork,
        ImportFromGipModel importModel)
    {
        OnMessageAnnounced(existingRoadNetwork is null ? "Import von GIP-Streckennetz starten..." : "Abgleich mit bestehendem Streckennetz starten...");
            
        // Both stay empty when there is no existing network, so GetChanges finds no existing arcs
        // to match and always receives a non-null mapping.
        var existingArcMapping = new Dictionary<string, Arc>();
        var mergableIntersections = new HashSet<Intersection>();

        if (existingRoadNetwork is not null)
        {
            foreach (string scenarioName in Impl.Instance.Resources.GetScenarioNamesForRoadNetwork(existingRoadNetwork))
            {
                Impl.Instance.Resources.Get<Planning.Scenarios.Scenario>(scenarioName);
            }

            //Das Mapping mit existierenden Strecken erstellen
            existingArcMapping = existingRoadNetwork
                .GetAllArcs(true)
                .Where(arc => !string.IsNullOrEmpty(arc.ExternalId) && ExternalIdHelperService.HasExternalIdPostfix(arc.ExternalId, ImportService.ExternalIdPostfix))
                .ToDictionary(
                    arc => ExternalIdHelperService.GetExternalId(arc.ExternalId!, ImportService.ExternalIdPostfix),//die 'ursprüngliche' externe Id ohne '#GIP2'
                    arc => arc
                );

            //Versuche die Streckenanfänge und -enden mit den existierenden Kreuzungen zu mergen
            mergableIntersections = existingRoadNetwork.GetIntersections(false).ToHashSet();
            // The ToDictionary above throws if two arcs share the same external id once the
            // postfix is stripped. This loop replaces each mapped arc's Begin and End with the
            // equal intersection held in the set from GetIntersections(false), so an arc that
            // points to an equal but separate object ends up sharing that instance.
            foreach (var kvp in existingArcMapping)
            {
                // TryGetValue returns the element stored in the set, and the reference check skips
                // the assignment when the arc already holds that exact object.
                if (mergableIntersections.TryGetValue(kvp.Value.Begin, out var mergableBeginIntersection) && !ReferenceEquals(kvp.Value.Begin, mergableBeginIntersection))
                {
                    kvp.Value.Begin = mergableBeginIntersection;
                }

                if (mergableIntersections.TryGetValue(kvp.Value.End, out var mergableEndIntersection) && !ReferenceEquals(kvp.Value.End, mergableEndIntersection))
                {
                    kvp.Value.End = mergableEndIntersection;
                }
            }
        }
            
        //Die Mappings für die Kreuzungen und Strecken von GIP-Entities erstellen
        var gipArcMapping = gipRoadNetwork.Arcs.ToDictionary(arc => arc.Id);
        // Both GIP dictionaries are keyed by id, so a duplicate id makes ToDictionary throw before
        // any arc is added or removed.
        var gipIntersectionMapping = gipRoadNetwork.Intersections.ToDictionary(intersection => intersection.Id);

        // With an existing network the changes go into it; otherwise a new network is created and
        // named from importModel.RoadNetworkName.
        var roadNetwork = existingRoadNetwork ?? new RoadNetwork
        {
            Name = importModel.RoadNetworkName!
        };

        // Any exception from computing or applying the changes resets progress to 0, announces the
        // message and is rethrown.
        try
        {
            //Abgleich und Änderung ermitteln
            var changes = ImportService.GetChanges(importModel, gipArcMapping, gipIntersectionMapping, existingArcMapping);
                
            //Änderungen einpflegen
            if (changes.Any())
            {
                OnMessageAnnounced("Änderungen übernehmen...");
                    
                //Geänderte/Neue Strecken einpflegen
                roadNetwork.Add(changes.ArcsToSave);
                    
                //Gelöschte Strecken einpflegen
                roadNetwork.Remove(changes.RemovedArcs);

                //erst jetzt mit ResourceManagement-Objekt verknüpfen (statt durch direkte Konstruktorinjects in die verschiedenen Strecken-Objekte), da bereits mehrfach beim Importieren über externe ID gemeckert wurde, dass die Strecken bereits in einem Streckennetzt enthalten sind, Streckennetzt schon im Resource-Management-Service vorhanden ist, datenbankseitige Constraint-Updates fehlschlagen etc.
                if (existingRoadNetwork is null)
                {
                    Impl.Instance.Resources.Add(roadNetwork);
                }

                // NotifyChanges runs for both new and existing networks; a new network is
                // registered with the resources first.
                roadNetwork.NotifyChanges();

                OnProgressChanged(100, 100, true);
                OnMessageAnnounced("Das Streckennetz wurde erfolgreich importiert!");
            }
            else
            {
                // Progress still reaches 100 when nothing changed, so a listener sees the run as
                // finished in either case.
                OnProgressChanged(100, 100, true);
                OnMessageAnnounced("Keine Änderungen am Streckennetz gefunden!");
            }
        }
        catch (Exception exception)
        {
            OnProgressChanged(0, 100, true);
            OnMessageAnnounced("Error: " + exception.Message);

            // A bare throw keeps the original stack trace.
            throw;
        }
    }
        
    /// <summary>
    /// Static field initializers run in declaration order, so this client and the configuration
    /// below must stay above RoadNetworkServiceClient, which takes both.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    /// <summary>
    /// Konfiguration für den Streckennetz-Webservice
    /// </summary>
    private static readonly RoadNetworkConfiguration RoadNetworkConfiguration = new()
    {
        RoadNetworkWebServiceBaseUrl = new(System.Configuration.ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] ?? "https://roadnetwork.example/api"),
        RoadNetworkApiKey = "YOUR_ROAD_NETWORK_API_KEY"
    };
        
    /// <summary>
    /// Clientklasse für den Streckennetz-Webservice
    /// </summary>
    private static readonly RoadNetworkServiceClient RoadNetworkServiceClient =
        new(RoadNetworkConfiguration, HttpClient, null);

    /// <summary>
    /// One import service is shared by every instance, and its ExternalIdPostfix decides which
    /// existing arcs ImportRoadNetwork matches.
    /// </summary>
    private static readonly RoadNetworkImportFromGipService ImportService = new();
}
