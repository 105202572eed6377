/*
 * Defines the error keys the road network client puts into its failed results, each tagged with a
 * ProblemDetail attribute whose text matches the member name. Keys come in threes per endpoint
 * group: unknown for a non-success status, request for an HttpRequestException, and
 * deserialization for a JsonException.
 */
using Zalnetec.ResultObjects.ProblemDetails;

namespace Zalnetec.Road_Network.Sdk.Models
{
    public enum ResultMessageKeyEnum
    {
        [ProblemDetail("roadnetwork_gip_lookup_tables_unknown_error")]
        roadnetwork_gip_lookup_tables_unknown_error,
        [ProblemDetail("roadnetwork_gip_lookup_tables_request_error")]
        roadnetwork_gip_lookup_tables_request_error,
        [ProblemDetail("roadnetwork_gip_lookup_tables_deserialization_error")]
        roadnetwork_gip_lookup_tables_deserialization_error,
        /// <summary>
        /// The road_network keys are used by the GIP, OSM and Munich lane model network calls
        /// alike, so one of these keys alone does not show which of those calls failed.
        /// </summary>
        [ProblemDetail("roadnetwork_road_network_unknown_error")]
        roadnetwork_road_network_unknown_error,
        [ProblemDetail("roadnetwork_road_network_request_error")]
        roadnetwork_road_network_request_error,
        [ProblemDetail("roadnetwork_road_network_deserialization_error")]
        roadnetwork_road_network_deserialization_error,
        [ProblemDetail("roadnetwork_munich_lane_model_categories_unknown_error")]
        roadnetwork_munich_lane_model_categories_unknown_error,
        [ProblemDetail("roadnetwork_munich_lane_model_categories_request_error")]
        roadnetwork_munich_lane_model_categories_request_error,
        [ProblemDetail("roadnetwork_munich_lane_model_categories_deserialization_error")]
        roadnetwork_munich_lane_model_categories_deserialization_error,
    }
}
