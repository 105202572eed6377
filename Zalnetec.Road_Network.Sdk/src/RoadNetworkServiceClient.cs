/*
 * Wraps the road network web service's HTTP endpoints in five async calls, each of which builds a
 * URL from the configured base, sends it with the injected HttpClient, and turns the reply into a
 * DataResultObject instead of throwing. Every call follows the same path: read the body as text,
 * return that text under an unknown-error key on a non-success status, and otherwise deserialize
 * it with Newtonsoft.Json into the result type. Transport failures and JSON failures are caught
 * separately and mapped to request and deserialization keys, while other exceptions, including
 * cancellation, propagate to the caller. The constructor sets the API key header that every call
 * depends on.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalnetec.Gip.Models;
using Zalnetec.Road_Network.Sdk.Models;
using zalnetec.Road_Network.Objects.Gip;
using zalnetec.Road_Network.Objects.MunichLaneModel;
using zalnetec.Road_Network.Objects.Osm;
using Zalnetec.ResultObjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Zalnetec.Road_Network.Sdk
{
    /// <summary>
    /// Its only state is the three fields set in the constructor, and no method writes to them
    /// afterwards.
    /// </summary>
    public class RoadNetworkServiceClient
    {
        private readonly HttpClient _httpClient;
        private readonly RoadNetworkConfiguration _roadNetworkConfiguration;
        /// <summary>
        /// Optional, and every log call uses ?. on it, so a null logger just means nothing is
        /// logged.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Changes the HttpClient it is given: the API key header goes into its default headers, so
        /// it is also sent on any other request made through that same client instance.
        /// </summary>
        public RoadNetworkServiceClient(
            RoadNetworkConfiguration roadNetworkConfiguration,
            HttpClient httpClient,
            ILogger<RoadNetworkServiceClient> logger = null)
        {
            _httpClient = httpClient;
            _roadNetworkConfiguration = roadNetworkConfiguration;
            // The key is read only here, so changing RoadNetworkApiKey on the configuration later
            // leaves the header unchanged, whereas the base URL is read again on every call.
            _httpClient.DefaultRequestHeaders.Add("X-ApiKey", _roadNetworkConfiguration.RoadNetworkApiKey);
            _logger = logger;
        }

        /// <summary>
        /// Fetches the entries of one lookup table with an empty-body POST rather than a GET.
        /// </summary>
        public async Task<DataResultObject<ResultMessageKeyEnum, IEnumerable<LookupTableEntry>>> GetGipLookupTables(LookupTableName lookupTable, CancellationToken cancellationToken)
        {
            try
            {
                // The base is joined as plain text, so a base ending in /api gives
                // …/api/gip/lookup-tables/ followed by the ToString text of the table value, and a
                // base ending in '/' would put a double slash into the path.
                var uriBuilder = new UriBuilder(
                    string.Format("{0}/gip/lookup-tables/{1}", _roadNetworkConfiguration.RoadNetworkWebServiceBaseUrl, lookupTable));

                var response = await _httpClient.PostAsync(uriBuilder.ToString(), new StringContent(""), cancellationToken);
                // The body is read before the status check so that on failure the service's own
                // error text becomes the result's message.
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // Logged without an exception object, because a non-success status does not
                    // throw here.
                    _logger?.LogError(
                        "Unbekannter Fehler beim Abrufen der GIP Lookup-Tables!");
                    return DataResultObject<
                        ResultMessageKeyEnum, IEnumerable<LookupTableEntry>>.Error(
                        ResultMessageKeyEnum.roadnetwork_gip_lookup_tables_unknown_error,
                        content);
                }

                // A body consisting of the JSON literal null deserializes to null, and that is
                // still returned as Success with null data.
                var entries = JsonConvert.DeserializeObject<IEnumerable<LookupTableEntry>>(content);
                return DataResultObject<ResultMessageKeyEnum, IEnumerable<LookupTableEntry>>.Success(entries);
            }
            catch (HttpRequestException httpRequestException)
            {
                // Reached when sending fails at the transport level, and here the exception
                // message, not a response body, becomes the error text.
                _logger?.LogError(
                    httpRequestException,
                    "Fehler beim Abrufen der GIP Lookup-Tables!");
                return DataResultObject<
                    ResultMessageKeyEnum, IEnumerable<LookupTableEntry>>.Error(
                    ResultMessageKeyEnum.roadnetwork_gip_lookup_tables_request_error,
                    httpRequestException.Message);
            }
            catch (JsonException serializationException)
            {
                // Newtonsoft's JsonException is the base of its reader and serialization
                // exceptions, so malformed JSON or JSON that doesn't fit the target type ends up
                // here.
                _logger?.LogError(
                    serializationException,
                    "Fehler beim De-Serialisieren der GIP Lookup-Tables!");
                return DataResultObject<
                    ResultMessageKeyEnum, IEnumerable<LookupTableEntry>>.Error(
                    ResultMessageKeyEnum.roadnetwork_gip_lookup_tables_deserialization_error,
                    serializationException.Message);
            }
        }

        /// <summary>
        /// Posts the model as a UTF-8 JSON body and returns the GIP network the service builds from
        /// it.
        /// </summary>
        public async Task<DataResultObject<ResultMessageKeyEnum, GipRoadNetwork>> GetGipRoadNetwork(
            GenerateRoadNetworkViaGipModel model, CancellationToken cancellationToken)
        {
            try
            {
                var uriBuilder = new UriBuilder(string.Format("{0}/gip/road-network", _roadNetworkConfiguration.RoadNetworkWebServiceBaseUrl));
                // The model is serialized inside the try, so a failure while serializing it would
                // also be a JsonException and would come back under the deserialization key.
                var response = await _httpClient.PostAsync(
                    uriBuilder.ToString(),
                    new StringContent(
                        JsonConvert.SerializeObject(model),
                        Encoding.UTF8,
                        "application/json"), cancellationToken);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _logger?.LogError(
                        "Unbekannter Fehler beim Abrufen des GIP Streckennetzes!");
                    // Shares the road_network error keys with the OSM and lane model calls, and
                    // only the log text tells those failures apart.
                    return DataResultObject<
                        ResultMessageKeyEnum, GipRoadNetwork>.Error(
                        ResultMessageKeyEnum.roadnetwork_road_network_unknown_error,
                        content);
                }

                var entries = JsonConvert.DeserializeObject<GipRoadNetwork>(content);
                return DataResultObject<ResultMessageKeyEnum, GipRoadNetwork>.Success(entries);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger?.LogError(
                    httpRequestException,
                    "Fehler beim Abrufen des GIP Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, GipRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_request_error,
                    httpRequestException.Message);
            }
            catch (JsonException serializationException)
            {
                _logger?.LogError(
                    serializationException,
                    "Fehler beim De-Serialisieren des GIP Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, GipRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_deserialization_error,
                    serializationException.Message);
            }
        }

        /// <summary>
        /// Has the same request shape as the GIP network call, but targets osm/generate and
        /// deserializes into OsmRoadNetwork.
        /// </summary>
        public async Task<DataResultObject<ResultMessageKeyEnum, OsmRoadNetwork>> GetOsmRoadNetwork(
            OsmGenerateRoadNetworkDto model, CancellationToken cancellationToken)
        {
            try
            {
                var uriBuilder = new UriBuilder(string.Format("{0}/osm/generate", _roadNetworkConfiguration.RoadNetworkWebServiceBaseUrl));
                var response = await _httpClient.PostAsync(
                    uriBuilder.ToString(),
                    new StringContent(
                        JsonConvert.SerializeObject(model),
                        Encoding.UTF8,
                        "application/json"), cancellationToken);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _logger?.LogError(
                        "Unbekannter Fehler beim Abrufen des Osm Streckennetzes!");
                    // Reuses the road_network unknown key, because ResultMessageKeyEnum has no
                    // OSM-specific key.
                    return DataResultObject<
                        ResultMessageKeyEnum, OsmRoadNetwork>.Error(
                        ResultMessageKeyEnum.roadnetwork_road_network_unknown_error,
                        content);
                }

                var entries = JsonConvert.DeserializeObject<OsmRoadNetwork>(content);
                return DataResultObject<ResultMessageKeyEnum, OsmRoadNetwork>.Success(entries);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger?.LogError(
                    httpRequestException,
                    "Fehler beim Abrufen des OSM Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, OsmRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_request_error,
                    httpRequestException.Message);
            }
            catch (JsonException serializationException)
            {
                _logger?.LogError(
                    serializationException,
                    "Fehler beim De-Serialisieren des OSM Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, OsmRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_deserialization_error,
                    serializationException.Message);
            }
        }

        /// <summary>
        /// The only GET call in the class: it sends no body and has its own three categories keys.
        /// </summary>
        public async Task<DataResultObject<ResultMessageKeyEnum, List<string>>> GetMunichLaneModelCategories(CancellationToken cancellationToken)
        {
            try
            {
                var uriBuilder = new UriBuilder(
                    string.Format("{0}/munich-lane-model/categories", _roadNetworkConfiguration.RoadNetworkWebServiceBaseUrl));

                // With the default completion option the whole body is buffered during this call,
                // so the token also covers the download and the read below works on buffered
                // content.
                var response = await _httpClient.GetAsync(uriBuilder.ToString(), cancellationToken);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _logger?.LogError(
                        "Unbekannter Fehler beim Abrufen der Lane-Model Kategorien!");
                    return DataResultObject<
                        ResultMessageKeyEnum, List<string>>.Error(
                        ResultMessageKeyEnum.roadnetwork_munich_lane_model_categories_unknown_error,
                        content);
                }

                // Expects a JSON array of strings, and any other JSON shape ends in the
                // JsonException branch.
                var entries = JsonConvert.DeserializeObject<List<string>>(content);
                return DataResultObject<ResultMessageKeyEnum, List<string>>.Success(entries);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger?.LogError(
                    httpRequestException,
                    "Fehler beim Abrufen der Lane-Model Kategorien!");
                return DataResultObject<
                    ResultMessageKeyEnum, List<string>>.Error(
                    ResultMessageKeyEnum.roadnetwork_munich_lane_model_categories_request_error,
                    httpRequestException.Message);
            }
            catch (JsonException serializationException)
            {
                _logger?.LogError(
                    serializationException,
                    "Fehler beim De-Serialisieren der Lane-Model Kategorien!");
                return DataResultObject<
                    ResultMessageKeyEnum, List<string>>.Error(
                    ResultMessageKeyEnum.roadnetwork_munich_lane_model_categories_deserialization_error,
                    serializationException.Message);
            }
        }

        /// <summary>
        /// Posts the lane model generation request, and its failures use the shared road_network
        /// keys, not the categories keys.
        /// </summary>
        public async Task<DataResultObject<ResultMessageKeyEnum, MunichLaneModelRoadNetwork>> GetMunichLaneModelRoadNetwork(
            GenerateRoadNetworkViaMunichLaneModel model, CancellationToken cancellationToken)
        {
            try
            {
                var uriBuilder = new UriBuilder(string.Format("{0}/munich-lane-model/generate", _roadNetworkConfiguration.RoadNetworkWebServiceBaseUrl));
                var response = await _httpClient.PostAsync(
                    uriBuilder.ToString(),
                    new StringContent(
                        JsonConvert.SerializeObject(model),
                        Encoding.UTF8,
                        "application/json"), cancellationToken);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _logger?.LogError(
                        "Unbekannter Fehler beim Abrufen des Lane-Model Streckennetzes!");
                    return DataResultObject<
                        ResultMessageKeyEnum, MunichLaneModelRoadNetwork>.Error(
                        ResultMessageKeyEnum.roadnetwork_road_network_unknown_error,
                        content);
                }

                // Under Newtonsoft's default settings unknown JSON properties are ignored, so only
                // malformed JSON or type mismatches make this step fail.
                var entries = JsonConvert.DeserializeObject<MunichLaneModelRoadNetwork>(content);
                return DataResultObject<ResultMessageKeyEnum, MunichLaneModelRoadNetwork>.Success(entries);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger?.LogError(
                    httpRequestException,
                    "Fehler beim Abrufen des Lane-Model Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, MunichLaneModelRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_request_error,
                    httpRequestException.Message);
            }
            catch (JsonException serializationException)
            {
                _logger?.LogError(
                    serializationException,
                    "Fehler beim De-Serialisieren des Lane-Model Streckennetzes!");
                return DataResultObject<
                    ResultMessageKeyEnum, MunichLaneModelRoadNetwork>.Error(
                    ResultMessageKeyEnum.roadnetwork_road_network_deserialization_error,
                    serializationException.Message);
            }
        }
    }
}
