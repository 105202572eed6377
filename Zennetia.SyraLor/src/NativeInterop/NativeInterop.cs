/*
 * Translates between the client's routing objects and the server's wire formats. VersionRequest
 * asks the server for its API version and accepts the reply either as a JSON object or as bare
 * text. It checks the parsed Version against ProtocolSupport and passes it to a callback; every
 * other request or response form throws NotSupportedException. RouteStopJson reverse geocodes all
 * route stops in one bulk call before writing them and their access paths as JSON, collecting the
 * stops' countries on the way. RoutingStrategyJson and RoutingStrategyXml map a RoutingStrategy to
 * and from JSON objects and XML Strategy elements. When reading, a missing key or attribute leaves
 * the newly constructed strategy's default in place.
 */
namespace NativeInterop
{
    using System;
    using System.IO;
    using System.Xml;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
    using Zennetia.SyraLor.Nii.JSON;
    using Zennetia.SyraLor.Routing;
    using Zennetia.SyraLor.Util;

    /// <summary>
    /// A GET of /version whose only working response path is ProcessResponseStream, which goes
    /// through ProcessJsonResponse or ProcessVersion and ends in the OnVersion callback.
    /// </summary>
    class VersionRequest : Request
    {
        const string ROOT = "APIVersionResponse";
        const string RESPONSE_PARAM_NAME = "X-API-Version";

        /// <summary>
        /// Invoked only after the version text parses and ProtocolSupport accepts it; it is not
        /// called when any check fails.
        /// </summary>
        Action<Version> OnVersion;

        public VersionRequest(Action<Version> onVersion) : base(null)
        {
            this.OnVersion = onVersion;
        }

        public override int Timeout
        {
            get { return 4000; } // Assume that it is a quick operation
        }

        public override String Path
        {
            get
            {
                return "/version";
            }
        }

        public override String Method
        {
            get
            {
                return "GET";
            }
        }

        /// <summary>
        /// The version request has no body in either format, so both serializers reject use. The
        /// XML and binary response handlers below do the same.
        /// </summary>
        public override void WriteXmlToStream(Stream stream)
        {
            throw new NotSupportedException();
        }

        public override void WriteJsonToStream(Stream stream)
        {
            throw new NotSupportedException();
        }

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            throw new NotSupportedException();
        }

        internal override JSONObject GetRequestJson()
        {
            throw new NotSupportedException();
        }

        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            throw new NotSupportedException();
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            throw new NotSupportedException();
        }

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            // The error key is checked before the version key, so a server-reported error is
            // surfaced with its own text rather than the generic missing-version message.
            if (jsonResponse.has(ResponseErrorJsonKey))
            {
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey]);
            }
            if (!jsonResponse.has(RESPONSE_PARAM_NAME))
            {
                throw new ServerException("APIVersionResponse does not contain X-API-Version");
            }

            // The value is read as a string and may still carry surrounding quotes; ProcessVersion
            // strips them.
            string versionJson = jsonResponse.get<string>(RESPONSE_PARAM_NAME);

            ProcessVersion(versionJson);
        }

        internal void ProcessVersion(string versionJson)
        {
            // Removes only leading and trailing double quotes, so a value of "\"2.1\"" becomes 2.1
            // while inner characters are left untouched.
            string versionText = versionJson.Trim(new char[] { '"' });

            try
            {
                var parsedVer = new Version(versionText);
                // An unsupported version is turned into a FormatException, so the catch below
                // reports it with the same message as unparsable text.
                if (!ProtocolSupport.VersionIsSupported(parsedVer))
                {
                    throw new FormatException();
                }
                // The callback runs inside the try, so a FormatException thrown by the callback
                // itself is also reported as an unsupported API version.
                OnVersion(parsedVer);
            }
            catch (FormatException)
            {
                throw new ServerException("API version is not supported: " + versionText);
            }
        }        

        internal override void ProcessResponseStream(ResponseStream stream)
        {            
            // Reads the whole response as text, because the body may be either a JSON object or
            // just the version string.
            var reader = new StreamReader(stream);
            var contents = reader.ReadToEnd();

            JSONObject ret = new JSONObject();
            // Any exception while parsing JSON, for example from a bare body such as 2.1, sends
            // the text to ProcessVersion as the version itself.
            try {
                ret = new JSONObject(contents);
            }
            catch {
                ProcessVersion(contents);
                return;
            }
            // Called outside the try, so a ServerException from the JSON path propagates instead
            // of being retried as raw version text.
            ProcessJsonResponse(ret);
        }
    }

    static class RouteStopJson
    {
        /// <summary>
        /// Writes the serialized latitude and longitude; ZLevel is added only when the location has
        /// one, so an absent key means no Z level.
        /// </summary>
        internal static JSONObject LatLonToJson(LatLon location)
        {
            var ret = new JSONObject();
            ret.put("Lat", location.SerializeLat);
            ret.put("Lon", location.SerializeLon);

            if (location.HasZ)
            {
                ret.put("ZLevel", location.ZLevel);
            }

            return ret;
        }

        internal static LatLon LatLonFromJson(JSONObject json)
        {
            // Lat and Lon are read as doubles. ZLevel is read as an unsigned value and only when
            // present, mirroring LatLonToJson.
            var ret = new LatLon(json.get<double>("Lat"), json.get<double>("Lon"));
            if (json.has("ZLevel"))
            {
                ret.ZLevel = json.get<uint>("ZLevel");
            }
            return ret;
        }

        /// <summary>
        /// Builds one JSON entry per stop, in stop order, and returns through countries the
        /// reverse-geocoded country of every stop. Any stop that fails a check throws, so no
        /// partial array is returned.
        /// </summary>
        internal static JsonArray ConvertStops(RouteStop[] stops, out Set<Country> countries)
        {
            // One geocoding argument per stop in the same order, restricted to vehicle-accessible
            // results. The loop below relies on reverseCodedStops[i] belonging to stops[i].
            ReverseGeoCodeArgs[] reverseGeoCodeArgs = ArrayUtils.ConvertAll<RouteStop, ReverseGeoCodeArgs>(stops, x => new ReverseGeoCodeArgs(x.Location) { Mode = ReverseGeoCodeMode.VehiclesAllowedOnly });
            var reverseCodedStops = GeoCoder.BulkReverseGeoCodeFull(reverseGeoCodeArgs);

            var ret = new JsonArray();
            countries = new Set<Country>();
            for (int i = 0; i < stops.Length; ++i)
            {
                // This check runs after the bulk geocoding call, so an empty location has already
                // been sent to the geocoder before it is rejected here.
                if(stops[i].Location==LatLon.Empty)
                {
                    throw new NotSupportedException("Stops cannot be empty.");
                }
                if (reverseCodedStops[i] == null)
                {
                    throw new NotSupportedException("Unable to reverse geocode stop at " + stops[i]);
                }
                if (reverseCodedStops[i].Address.Country == Country.Unknown)
                {
                    throw new NotSupportedException("Country unknown for stop at " + stops[i]);
                }

                countries.Add(reverseCodedStops[i].Address.Country);
                var stop = new JSONObject();

                stop.put("Location", LatLonToJson(stops[i].Location));
                // The hint is the intersection found by reverse geocoding, not the stop's own
                // location, so the entry carries both points.
                stop.put("ConnectionHint", LatLonToJson(reverseCodedStops[i].Intersection));
                stop.put("AccessPaths", AccessPathsToJson(stops[i])); // Prefetch access paths
                ret.push(stop);
            }
            return ret;
        }

        private static JsonArray AccessPathsToJson(RouteStop routeStop)
        {
            var ret = new JsonArray();
            // Approaches come first, then departures. Each entry's Type is taken from the path's
            // IsApproach flag, not from the array it came from.
            foreach (var accessPath in ArrayUtils.Concat(routeStop.Approaches, routeStop.Departures))
            {
                var ap = new JSONObject();

                ap.put("Type", accessPath.IsApproach ? "Approach" : "Departure");

                var listOfPoints = new JsonArray();
                foreach (var point in accessPath.Points)
                {
                    var pp = new JSONObject();
                    pp.put("Point", LatLonToJson(point.Point));
                    pp.put("IsOnStreet", point.IsOnStreet);
                    pp.put("IsKeyPoint", point.IsKeyPoint);
                    // The point type is sent as its enum name text.
                    pp.put("Type", point.Type.ToString());

                    // Link ids equal to 1 are left out of the point's JSON; every other value is
                    // written.
                    if (point.PrevLinkID != 1UL) { pp.put("PrevLinkId", point.PrevLinkID); }
                    if (point.NextLinkID != 1UL) { pp.put("NextLinkId", point.NextLinkID); }

                    listOfPoints.push(pp);
                }
                ap.put("Points", listOfPoints);

                ret.push(ap);
            }
            return ret;
        }
    }

    static class RoutingStrategyJson
    {
        internal const string StrategyKey = "Strategy";
        internal const string TypeKey = "Type";

        internal const string FastestValue = "Fastest";
        internal const string ShortestValue = "Shortest";
        internal const string PedestrianValue = "Pedestrian";

        internal const string AllowUTurnsKey = "AllowUTurns";
        internal const string AllowCrossingTurnsKey = "AllowCrossingTurns";
        internal const string AllowNonCrossingTurnsKey = "AllowNonCrossingTurns";
        internal const string AllowTollRoadsKey = "AllowTollRoads";
        internal const string PreferHighwaysKey = "PreferHighways";
        internal const string UTurnPenaltyKey = "UTurnPenalty";
        internal const string CrossingTurnPenaltyKey = "CrossingTurnPenalty";
        internal const string NonCrossingTurnPenaltyKey = "NonCrossingTurnPenalty";
        internal const string PenalizeCrossingKey = "PenalizeCrossingAtTrafficSignals";
        internal const string RoadCrossingBehaviorKey = "RoadCrossingBehavior";
        internal const string AllowFerriesKey = "AllowFerries";

        /// <summary>
        /// Every strategy that is neither fastest nor shortest is written with the Pedestrian type.
        /// </summary>
        internal static JSONObject StrategyToJson(RoutingStrategy strategy)
        {
            var ret = new JSONObject();
            if (strategy is RoutingStrategyFastest)
            {
                ret.put(TypeKey, FastestValue);
            }
            else if (strategy is RoutingStrategyShortest)
            {
                ret.put(TypeKey, ShortestValue);
            }
            else
            {
                ret.put(TypeKey, PedestrianValue);
            }
            ret.put(AllowUTurnsKey, strategy.AllowUTurns);
            // Crossing and non-crossing turns are sent as allowed whatever the strategy holds.
            ret.put(AllowCrossingTurnsKey, true);
            ret.put(AllowNonCrossingTurnsKey, true);
            ret.put(RoadCrossingBehaviorKey, strategy.RoadCrossingBehavior.ToString());
            ret.put(AllowFerriesKey, strategy.UseFerries);
            ret.put(AllowTollRoadsKey, strategy.UseTollRoads);
            ret.put(PreferHighwaysKey, strategy.ObeyPreferredConstraints);
            // Penalties are sent only for the fastest strategy, as seconds from TotalSeconds, so a
            // 2.5 s penalty becomes 2.5. PenalizeCrossing is the negation of
            // CrossAtTrafficSignalsUnpenalized, and the non-crossing penalty is fixed at 0.
            if (strategy is RoutingStrategyFastest)
            {
                var fastest = strategy as RoutingStrategyFastest;
                ret.put(UTurnPenaltyKey, fastest.UTurnPenalty.TotalSeconds);
                ret.put(CrossingTurnPenaltyKey, fastest.CrossingTurnPenalty.TotalSeconds);
                ret.put(PenalizeCrossingKey, !fastest.CrossAtTrafficSignalsUnpenalized);
                ret.put(NonCrossingTurnPenaltyKey, 0);
            }
            return ret;
        }

        /// <summary>
        /// Only Fastest and Shortest are accepted. Pedestrian, which StrategyToJson can write,
        /// throws ServerException here like any other unknown type.
        /// </summary>
        internal static RoutingStrategy StrategyFromJson(JSONObject json)
        {
            RoutingStrategy ret;
            string strategyType = json.get<string>(TypeKey);
            if (strategyType.Equals(FastestValue))
            {
                ret = new RoutingStrategyFastest();
            }
            else if (strategyType.Equals(ShortestValue))
            {
                ret = new RoutingStrategyShortest();
            }
            else
            {
                throw new ServerException(String.Format("Server returned unknown strategy type {0}", strategyType));
            }
            // Each opt falls back to the property's current value, so a missing key keeps the
            // default of the strategy just constructed.
            ret.AllowUTurns = json.opt<bool>(AllowUTurnsKey, ret.AllowUTurns);
            ret.UseTollRoads = json.opt<bool>(AllowTollRoadsKey, ret.UseTollRoads);
            ret.ObeyPreferredConstraints = json.opt<bool>(PreferHighwaysKey, ret.ObeyPreferredConstraints);
            ret.UseFerries = json.opt<bool>(AllowFerriesKey, ret.UseFerries);
            // The flag is read for both types, but it is applied only to the fastest strategy. The
            // JSON key means the opposite of the property, so it is negated both on the default
            // and on assignment.
            bool penalizeCrossing = json.opt<bool>(PenalizeCrossingKey, !ret.CrossAtTrafficSignalsUnpenalized);
            if (ret is RoutingStrategyFastest)
            {
                (ret as RoutingStrategyFastest).CrossAtTrafficSignalsUnpenalized = !penalizeCrossing;
            }
            string roadCrossingBehavior = json.opt<string>(RoadCrossingBehaviorKey, ret.RoadCrossingBehavior.ToString());
            // Parsed case-insensitively; a name that is not a RoadCrossingBehavior member makes
            // Enum.Parse throw ArgumentException.
            ret.RoadCrossingBehavior = (RoadCrossingBehavior)Enum.Parse(typeof(RoadCrossingBehavior), roadCrossingBehavior, true);
            // JSON carries seconds while the strategy stores centiseconds, so the default is
            // divided by 100 and the result multiplied back and rounded. For example, 1.234 s
            // becomes 123.4 and is stored as 123. Unlike in StrategyToJson, both penalties here
            // are set for shortest strategies too.
            double uTurnPenalty = json.opt<double>(UTurnPenaltyKey, ret.InternalUTurnPenaltyCentiseconds / 100.0);
            ret.InternalUTurnPenaltyCentiseconds = (uint)Math.Round(uTurnPenalty * 100);
            double crossingTurnPenalty = json.opt<double>(CrossingTurnPenaltyKey, ret.InternalCrossingTurnPenaltyCentiseconds / 100.0);
            ret.InternalCrossingTurnPenaltyCentiseconds = (uint)Math.Round(crossingTurnPenalty * 100);

            return ret;
        }
    }

    static class RoutingStrategyXml
    {
        /// <summary>
        /// The name of the Strategy element in XML
        /// </summary>
        internal const string StrategyElementName = "Strategy";
        internal const string TypeAttribute = "Type";

        internal const string FastestValue = "Fastest";
        internal const string ShortestValue = "Shortest";
        internal const string PedestrianValue = "Pedestrian";

        internal const string AllowUTurnsAttribute = "AllowUTurns";
        internal const string ForbidRoadCrossingAttribute = "ForbidRoadCrossing";
        internal const string RoadCrossingBehaviorAttribute = "RoadCrossingBehavior";
        internal const string UseFerriesAttribute = "UseFerries";
        internal const string UseTollRoadsAttribute = "UseTollRoads";
        internal const string EnableConstraintsAttribute = "EnableConstraints";
        internal const string IgnoreConstraintsAttribute = "IgnoreConstraints";
        internal const string IgnoreDrivingDirectionAttribute = "IgnoreDrivingDirection";
        internal const string ObeyPreferredConstraintsAttribute = "ObeyPreferredConstraints";
        internal const string UTurnPenaltyAttribute = "UTurnPenalty";
        internal const string CrossingTurnPenaltyAttribute = "CrossingTurnPenalty";
        internal const string CrossAtTrafficSignalsUnpenalisedAttribute = "CrossAtTrafficSignalsUnpenalised";
        internal const string PenalizeCrossingAttribute = "PenalizeCrossingAtTrafficSignals";

        /// <summary>
        /// Create RoutingStrategy from Routing Element xml
        /// </summary>
        /// <param name="node">XmlNode to parse the Routing strategy from</param>
        internal static RoutingStrategy StrategyFromXml(XmlNode node)
        {
            // The cast requires an element node; any other node kind throws InvalidCastException.
            XmlElement strategyElement = (XmlElement)node;

            RoutingStrategy ret;
            // GetAttribute returns an empty string when Type is missing, which falls to the
            // default case. The match is case-sensitive.
            string desiredStrategy = strategyElement.GetAttribute(TypeAttribute);

            switch (desiredStrategy)
            {
                case FastestValue:
                    ret = new RoutingStrategyFastest();
                    break;
                case ShortestValue:
                    ret = new RoutingStrategyShortest();
                    break;
                case PedestrianValue:
                    ret = new RoutingStrategyForPedestrian();
                    break;
                default:
                    throw new XmlException(String.Format("Unknown strategy name : {0}", desiredStrategy));
            }

            if (strategyElement.HasAttribute(AllowUTurnsAttribute))
            {
                // Boolean.Parse accepts true or false in any letter case and throws
                // FormatException for other text.
                ret.AllowUTurns = Boolean.Parse(strategyElement.GetAttribute(AllowUTurnsAttribute));
            }

            // ForbidRoadCrossing is applied before RoadCrossingBehavior, so when both attributes
            // are present the explicit behavior wins.
            if (strategyElement.HasAttribute(ForbidRoadCrossingAttribute))
            {
                Boolean forbidRoadCrossing = Boolean.Parse(strategyElement.GetAttribute(ForbidRoadCrossingAttribute));
                if (forbidRoadCrossing)
                {
                    ret.RoadCrossingBehavior = RoadCrossingBehavior.Forbidden;
                }
                else
                {
                    ret.RoadCrossingBehavior = RoadCrossingBehavior.Allowed;
                }
            }

            // Unlike the Type switch, this name is parsed case-insensitively.
            if (strategyElement.HasAttribute(RoadCrossingBehaviorAttribute))
            {
                ret.RoadCrossingBehavior = (RoadCrossingBehavior)Enum.Parse(typeof(RoadCrossingBehavior), strategyElement.GetAttribute(RoadCrossingBehaviorAttribute), true);
            }

            if (strategyElement.HasAttribute(UseFerriesAttribute))
            {
                ret.UseFerries = Boolean.Parse(strategyElement.GetAttribute(UseFerriesAttribute));
            }

            if (strategyElement.HasAttribute(UseTollRoadsAttribute))
            {
                ret.UseTollRoads = Boolean.Parse(strategyElement.GetAttribute(UseTollRoadsAttribute));
            }

            if (strategyElement.HasAttribute(ObeyPreferredConstraintsAttribute))
            {
                ret.ObeyPreferredConstraints = Boolean.Parse(strategyElement.GetAttribute(ObeyPreferredConstraintsAttribute));
            }

            // EnableConstraints sets IgnoreConstraints inverted. IgnoreConstraints is read after
            // it, so that attribute wins when both appear.
            if (strategyElement.HasAttribute(EnableConstraintsAttribute))
            {
                ret.IgnoreConstraints = !Boolean.Parse(strategyElement.GetAttribute(EnableConstraintsAttribute));
            }

            if (strategyElement.HasAttribute(IgnoreConstraintsAttribute))
            {
                ret.IgnoreConstraints = Boolean.Parse(strategyElement.GetAttribute(IgnoreConstraintsAttribute));
            }

            if (strategyElement.HasAttribute(IgnoreDrivingDirectionAttribute))
            {
                ret.IgnoreDrivingDirection = Boolean.Parse(strategyElement.GetAttribute(IgnoreDrivingDirectionAttribute));
            }

            // Penalty and traffic-signal attributes are read only for the fastest strategy and are
            // ignored on other types.
            if (ret is RoutingStrategyFastest)
            {
                // The value is seconds in invariant culture, so "1.5" gives a 1.5 second TimeSpan
                // regardless of the machine's locale.
                if (strategyElement.HasAttribute(UTurnPenaltyAttribute))
                {
                    (ret as RoutingStrategyFastest).UTurnPenalty = TimeSpan.FromSeconds(Double.Parse(strategyElement.GetAttribute(UTurnPenaltyAttribute), System.Globalization.CultureInfo.InvariantCulture));
                }

                if (strategyElement.HasAttribute(CrossingTurnPenaltyAttribute))
                {
                    (ret as RoutingStrategyFastest).CrossingTurnPenalty = TimeSpan.FromSeconds(Double.Parse(strategyElement.GetAttribute(CrossingTurnPenaltyAttribute), System.Globalization.CultureInfo.InvariantCulture));
                }

                if (strategyElement.HasAttribute(CrossAtTrafficSignalsUnpenalisedAttribute))
                {
                    (ret as RoutingStrategyFastest).CrossAtTrafficSignalsUnpenalized = Boolean.Parse(strategyElement.GetAttribute(CrossAtTrafficSignalsUnpenalisedAttribute));
                }

                // Read after CrossAtTrafficSignalsUnpenalised and inverted, so
                // PenalizeCrossingAtTrafficSignals overrides it when both are present.
                if (strategyElement.HasAttribute(PenalizeCrossingAttribute))
                {
                    (ret as RoutingStrategyFastest).CrossAtTrafficSignalsUnpenalized = !Boolean.Parse(strategyElement.GetAttribute(PenalizeCrossingAttribute));
                }
            }

            return ret;
        }

        /// <summary>
        /// Append routing Element and Strategy to an XML Request
        /// </summary>
        /// <param name="strategy">Strategy to append to request</param>
        /// <param name="requestElement">Request Xml to append strategy to</param>
        internal static void StrategyToXml(RoutingStrategy strategy, XmlElement requestElement)
        {
            // The element is created from the request's own document so it can be appended under
            // the request element.
            XmlDocument doc = requestElement.OwnerDocument;
            XmlElement strategyElement = doc.CreateElement(StrategyElementName);
            requestElement.AppendChild(strategyElement);

            // Any strategy that is neither fastest nor shortest is written as Pedestrian, which
            // StrategyFromXml reads back as RoutingStrategyForPedestrian.
            if (strategy is RoutingStrategyFastest)
            {
                strategyElement.SetAttribute(TypeAttribute, FastestValue);
            }
            else if (strategy is RoutingStrategyShortest)
            {
                strategyElement.SetAttribute(TypeAttribute, ShortestValue);
            }
            else
            {
                strategyElement.SetAttribute(TypeAttribute, PedestrianValue);
            }

            // Booleans are written as lower-case true or false, which Boolean.Parse in
            // StrategyFromXml reads back.
            strategyElement.SetAttribute(AllowUTurnsAttribute, strategy.AllowUTurns.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            strategyElement.SetAttribute(RoadCrossingBehaviorAttribute, strategy.RoadCrossingBehavior.ToString());
            strategyElement.SetAttribute(UseFerriesAttribute, strategy.UseFerries.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            strategyElement.SetAttribute(UseTollRoadsAttribute, strategy.UseTollRoads.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            strategyElement.SetAttribute(ObeyPreferredConstraintsAttribute, strategy.ObeyPreferredConstraints.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));

            // IgnoreConstraints and IgnoreDrivingDirection are written only when true. On reading,
            // an absent attribute leaves the constructed default in place.
            if (strategy.IgnoreConstraints)
            {
                strategyElement.SetAttribute(IgnoreConstraintsAttribute, strategy.IgnoreConstraints.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (strategy.IgnoreDrivingDirection)
            {
                strategyElement.SetAttribute(IgnoreDrivingDirectionAttribute, strategy.IgnoreDrivingDirection.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (strategy is RoutingStrategyFastest)
            {
                var fastest = strategy as RoutingStrategyFastest;
                // Invariant culture keeps the decimal point, for example 1.5 rather than 1,5,
                // which matches the invariant Double.Parse on the reading side.
                strategyElement.SetAttribute(UTurnPenaltyAttribute, fastest.UTurnPenalty.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
                strategyElement.SetAttribute(CrossingTurnPenaltyAttribute, fastest.CrossingTurnPenalty.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

                // Only the inverted PenalizeCrossingAtTrafficSignals form is written.
                // CrossAtTrafficSignalsUnpenalised, ForbidRoadCrossing and EnableConstraints are
                // read but never emitted.
                strategyElement.SetAttribute(PenalizeCrossingAttribute, (!fastest.CrossAtTrafficSignalsUnpenalized).ToString().ToLowerInvariant());
            }
        }
    }
}
