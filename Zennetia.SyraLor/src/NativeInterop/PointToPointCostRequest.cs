/*
 * Builds a point-to-point cost request for a sequence of stops and hands the decoded costs to the
 * caller's callback. The base Request sends it as XML or JSON depending on the protocol version.
 * The matching Process method parses the reply and calls _returnCost with the Cost array. Binary
 * replies are not supported.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.InternalAPI.Routing;
using System.Xml;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    internal class PointToPointCostRequest : CostRequest
    {
        private const string RequestType = "PointToPointCostsRq";
        private const string RequestVersion = "1.0";
        private const string ResponseType = "PointToPointCostsRsp";

        private const string JsonRequestType = "PointToPointCostsRequest";
        private const string JsonRequestVersion = "1.0";

        private const string RequestCostTypesJsonKey = "CostTypes";
        private const string RequestStopsJsonKey = "Stops";
        private const string RequestCostTypesJsonValue = "ATDP"; //Tells the server what cost types we are interested in.
        private const string JsonResponseType = "PointToPointCostsResponse";

        private const string ResponseCostTypesJsonKey = "CostTypes";

        private readonly RouteStop[] _routePoints;
        private readonly RoutingStrategy _strategy;
        private readonly VehicleSpec _vehicleSpec;
        private readonly DateTime? _requestTime;
        private readonly long? _customerId;
        /// <summary>
        /// Receives the decoded costs from both the XML and the JSON response paths.
        /// </summary>
        private readonly Action<Cost[]> _returnCost;

        public PointToPointCostRequest(RouteStop[] routePoints, RoutingStrategy strategy, VehicleSpec vehicleSpec, Action<Cost[]> returnCost, Action<RoutingStrategy, VehicleSpec> metadataCallback, DateTime? requestTime, long? customerId, params CostType[] requestedCostTypes) : base(requestedCostTypes, metadataCallback)
        {
            _requestTime = requestTime;
            _customerId = customerId;
            _routePoints = routePoints;
            _strategy = strategy;
            _vehicleSpec = vehicleSpec;
            _returnCost = returnCost;
        }
        #region Overrides of Request

        /// <summary>
        /// Scales with the number of stops: three stops give 3 * 4000 = 12000, and an empty stop
        /// array gives zero.
        /// </summary>
        public override int Timeout
        {
            get { return _routePoints.Length * 4000; }
        }

        public override string Path
        {
            get { return "/path-cost"; }
        }
        #endregion

        #region Overrides of Request

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            var request = doc.CreateElement(RequestType);
            request.SetAttribute(RequestVersionXmlAttr, RequestVersion);

            VehicleSpecXml.ToXml(_vehicleSpec, request);
            RoutingStrategyXml.StrategyToXml(_strategy, request);
            // The XML form carries only each stop's Location.
            RouteStopsEncoder.WriteStops(request, ArrayUtils.ConvertAll<RouteStop, LatLon>(_routePoints, stop => stop.Location));

            return request;
        }

        internal override JSONObject GetRequestJson()
        {
            // ConvertStops also returns the set of countries, which is passed on as the request's
            // Countries list.
            var jsonPointsArray = RouteStopJson.ConvertStops(_routePoints, out var countries);

            // The routing time is paired with the first stop's location, so the stop array must
            // not be empty. The access-path format flag is set when any stop has an approach or a
            // departure.
            var jsonRequestObject = GetRequestBaseJson(JsonRequestType, JsonRequestVersion
                , countries, _vehicleSpec
                , _strategy, new Pair<DateTime?, LatLon>(_requestTime, _routePoints[0].Location)
                , _customerId, ArrayUtils.Any<RouteStop>(_routePoints, stop => stop.Approaches.Count > 0 || stop.Departures.Count > 0));

            jsonRequestObject.put(RequestCostTypesJsonKey, RequestCostTypesJsonValue);
            jsonRequestObject.put(RequestStopsJsonKey, jsonPointsArray);

            return jsonRequestObject;
        }

        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            // Any root element other than the expected response is treated as an error document
            // and turned into an exception.
            if (iResponse.Name != ResponseType)
                throw ChErrorFactory.CreateException(iResponse);

            // Uses the penaltyTranscoder inherited from CostRequest, as the JSON path does.
            var costs = CostDecoder.DecodeXml(iResponse, penaltyTranscoder);

           _returnCost(costs);
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
	        // This request only expects XML or JSON replies.
	        throw new NotSupportedException();
        }      

        #endregion

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            // An error key wins over any other content and is raised with the server's message.
            if (jsonResponse.has(ResponseErrorJsonKey))
            {
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey], null, string.Empty, string.Empty, string.Empty);
            }
            if (!jsonResponse.has(ResponseCostTypesJsonKey))
            {
                throw new ServerException("PointToPointCostsResponse does not contain CostTypes", null, string.Empty, string.Empty, string.Empty);
            }
            // Costs are parsed by the cost types the response reports, which may differ from the
            // ones requested through the CostTypes value.
            var costTypeFlags = jsonResponse.get<string>(ResponseCostTypesJsonKey);
            var responseCostTypes = CostType.FromFlags(costTypeFlags.ToCharArray());
            var costs = JsonCostParser.ParseCosts(jsonResponse, responseCostTypes, penaltyTranscoder);

            _returnCost(costs);
        }
    }
}
