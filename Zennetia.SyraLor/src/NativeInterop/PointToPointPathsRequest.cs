using System;
using System.IO;
using System.Xml;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    /// <summary>
    /// Callbacks and request data are fixed at construction; results are delivered through the
    /// result handler, failures through the base failure handler.
    /// </summary>
    internal class PointToPointPathsRequest : Request
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointToPointPathsRequest"/> class.
        /// </summary>
        /// <param name="stops">The stops.</param>
        /// <param name="strategy">The routing strategy.</param>
        /// <param name="spec">The vehicle spec.</param>
        /// <param name="atd">The moment to use for traffic patterns.</param>
        /// <param name="refId">The reference id.</param>
        /// <param name="resultHandler">Handles results.</param>
        /// <param name="failureHandler">Handles failures.</param>
        public PointToPointPathsRequest
            (RouteStop[] stops, RoutingStrategy strategy, VehicleSpec spec, DateTime atd, long? refId
            , Action<RoutePath[]> resultHandler, Action<RoutingStrategy, VehicleSpec> failureHandler)
            : base(failureHandler)
        {
            this.atd = atd;
            this.refId = refId;
            this.stops = stops;
            this.strategy = strategy;
            this.spec = spec;
            this.resultHandler = resultHandler;
        }

        /// <summary>
        /// Gets the timeout in ms.
        /// </summary>
        /// <value>The timeout.</value>
        public override int Timeout
        {
            // Scales linearly with stop count at 4000 ms per stop, so an empty stops array gives a
            // timeout of zero.
            get { return stops.Length * 4000; }
        }

        /// <summary>
        /// Gets the server path.
        /// </summary>
        /// <value>The path.</value>
        public override string Path
        {
            get { return "/path"; }
        }

        /// <summary>
        /// Gets the stop locations.
        /// </summary>
        /// <value>The stop locations.</value>
        public LatLon[] StopLocations
        {
            // Builds a new array on each access.
            get { return ArrayUtils.ConvertAll(stops, s => s.Location); }
        }

        /// <summary>
        /// Creates the XML request.
        /// </summary>
        /// <param name="doc">The document to append to</param>
        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            // Create the result element
            var result = doc.CreateElement("PointToPointPathsRq");
            result.SetAttribute(RequestVersionXmlAttr, xmlRequestVersion);

            // Add the vehicle spec
            VehicleSpecXml.ToXml(spec, result);

            // Add the routing strategy
            RoutingStrategyXml.StrategyToXml(strategy, result);

            // Now append the stops as a separate child element.
            RouteStopsEncoder.WriteStops(result, ArrayUtils.ConvertAll(stops, s => s.Location));
            return result;
        }

        /// <summary>
        /// Gets the request in a format suitable for submission to the server as a JSONObject.
        /// </summary>
        /// <value>The request as a json object.</value>
        internal override JSONObject GetRequestJson()
        {
            Set<Country> c;
            // ConvertStops also reports the set of countries the stops fall in, which is passed
            // into the base request.
            JsonArray stops = RouteStopJson.ConvertStops(this.stops, out c);

            // Assumes at least one stop: the first stop's location is paired with the departure
            // time, so an empty stops array throws here.
            JSONObject json = GetRequestBaseJson(pathsRequest, jsonrpcPointToPointPathsRqVersion,
                                                 c, 
                                                 spec, strategy, new Pair<DateTime?, LatLon>(atd, this.stops[0].Location), refId,
                                                 ArrayUtils.Any(this.stops, s => s.Approaches.Count > 0 || s.Departures.Count > 0));
            // Asks for path geometry at intersection detail, ATD cost type, and link info
            // alongside each path.
            json.put(geometry, intersections);
            json.put(costTypes, atdCostType);
            json.put(stopsKey, stops);
            json.put(returnGbLinkInfo, true);

            return json;
        }

        /// <summary>
        /// Processes the XML response.
        /// </summary>
        /// <param name = "iResponse">The response.</param>
        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            // Any root other than the expected response element is treated as an error document
            // and turned into an exception.
            if (iResponse.Name != "PointToPointPathsRsp")
            {
                throw ChErrorFactory.CreateException(iResponse);
            }

            resultHandler(CostPathReader.ReadFromXml(iResponse));
        }

        /// <summary>
        /// Processes the binary response stream.
        /// </summary>
        /// <param name="stream">includes the response to be handled</param>
        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            // This request only supports XML and JSON responses.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Processes the JSON response.
        /// </summary>
        /// <param name="jsonResponse">The JSON response to process.</param>
        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            // A server-reported error takes precedence over the payload checks below.
            if (jsonResponse.has(ResponseErrorJsonKey))
            {
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey], null, String.Empty, string.Empty,
                                          string.Empty);
            }

            // Paths, Distances and Times must all be present before parsing; each missing key
            // fails with its own message.
            if (!jsonResponse.has(paths))
            {
                throw new ServerException("PointToPointPathsResponse does not contain Paths", null, string.Empty,
                                          string.Empty, string.Empty);
            }

            if (!jsonResponse.has(distances))
            {
                throw new ServerException("PointToPointPathsResponse does not contain Distances", null, string.Empty,
                                          string.Empty, string.Empty);
            }

            if (!jsonResponse.has(times))
            {
                throw new ServerException("PointToPointPathsResponse does not contain Times", null, string.Empty,
                                          string.Empty, string.Empty);
            }

            resultHandler(JsonPathParser.ParsePaths(jsonResponse));
        }

        private const string root = "PointToPointPathsRq";
        private const string xmlRequestVersion = "1.0";

        private const string pathsResponse = "PointToPointPathsRsp";
        private const string pathsRequest = "PointToPointPathsRequest";
        private const string jsonrpcPointToPointPathsRqVersion = "1.0";

        private const string geometry = "PathGeometry";
        private const string intersections = "Intersections";
        private const string costTypes = "CostTypes";
        private const string stopsKey = "Stops";
        private const string atdCostType = "ATD";
        private const string returnGbLinkInfo = "ReturnGbLinkInfo";

        private const string pointToPointPathsResponse = "PointToPointPathsResponse";
        private const string paths = "Paths";
        private const string distances = "Distances";
        private const string times = "Times";
        private const string gbLinkIdsJSON = "GbLinkIds";
        private const string linkFuncClasses = "LinkFunctionalClasses";

        private readonly RouteStop[] stops;
        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec spec;
        private readonly DateTime atd;
        private readonly long? refId;
        private readonly Action<RoutePath[]> resultHandler;
    }
}
