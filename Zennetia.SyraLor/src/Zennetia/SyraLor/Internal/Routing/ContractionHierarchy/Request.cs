/*
 * Serves as the base for routing server requests. Subclasses supply the path, the timeout, the XML
 * or JSON body and the reply parsing. This class picks the wire format from the protocol version,
 * builds the REST URI and the shared JSON fields, and dispatches responses by format. Versions
 * below 4.0 use XML and put custom routing access keys in the query string, while later versions
 * use JSON. After a response that carries a network id, it reports the matching routing profile
 * through the metadata callback.
 */
using System;
using System.IO;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;

// ReSharper disable VirtualMemberCallInConstructor

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    [Unobfuscated]
    internal abstract class Request
    {
        internal const string RequestTypeJsonKey = "Type";
        internal const string RequestVersionJsonKey = "Version";
        internal const string RequestCountriesJsonKey = "Countries";
        internal const string RequestVehicleSpecJsonKey = "VehicleSpec";
        internal const string RequestStrategyJsonKey = "Strategy";
        internal const string RequestCustomerIdJsonKey = "CustomerId";
        internal const string RequestDateTimeJsonKey = "RoutingDateTime";
        internal const string RequestCrakJsonKey = "CRAK";
        internal const string RequestAccessPathFormatKey = "AccessPathFormat";
        internal const string RequestAccessPathFormatValue = "SyraLor";

        internal const string ResponseErrorJsonKey = "error";

        internal const string RequestVersionXmlAttr = "version";

	    /// <summary>
	    /// These caches are static, so profiles and versions fetched by one request are shared by
	    /// all later requests.
	    /// </summary>
	    internal static NetworkIdCache ProfileCache = new NetworkIdCache();
        internal static VersionCache ApiVersionCache = new VersionCache();
       
        /// <summary>
        /// The keys are stored as numbers, and the string-typed CustomRoutingAccessKeys property
        /// converts in both directions.
        /// </summary>
        private uint[] _customRoutingAccessKeys;
        /// <summary>
        /// When this is null, ProcessResponseStream never triggers a profile lookup.
        /// </summary>
        protected Action<RoutingStrategy, VehicleSpec> _metadataCallback;

        public Request(Action<RoutingStrategy, VehicleSpec> metadataCallback)
        {
            _metadataCallback = metadataCallback;
        }

        public abstract int Timeout { get; }

        public virtual string Method
        {
            get { return "PUT"; }
        }

        public abstract string Path { get; }

        public virtual string GetQueryString(Version requestVersion)
        {
            // Keys go in the query only for versions below 4.0; from 4.0 on they travel in the
            // JSON body as CRAK. Keys 3 and 17 give custom_routing_access_keys=3,17.
            if (requestVersion < ProtocolSupport.Version4_0 && _customRoutingAccessKeys != null && _customRoutingAccessKeys.Length > 0)
            {
                var stringKeysArray = Array.ConvertAll(_customRoutingAccessKeys, Convert.ToString);
                var stringKeys = String.Join(",", stringKeysArray);
                return String.Format("custom_routing_access_keys={0}", stringKeys);
            }

            return String.Empty;
        }

        public virtual ProtocolFormat GetResponseFormat(Version requestVersion)
        {
            if (requestVersion < ProtocolSupport.Version4_0)
            {
                return ProtocolFormat.Xml;
            }
            
            return ProtocolFormat.Json;
        }

        internal Uri GetRestUri(Uri baseUri, Version requestVersion)
        {
            // Only the scheme, host and port of the base URI are kept, so any path or query on it
            // is dropped. With Path /path-cost, the result path is /api/path-cost.
            var builder = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port);
            builder.Path = "/api" + Path;

            if (requestVersion < ProtocolSupport.Version4_0)
            {
                builder.Query = GetQueryString(requestVersion);
            }

            return builder.Uri;
        }

        internal abstract XmlElement GetRequestXml(XmlDocument doc);
        internal abstract JSONObject GetRequestJson();

        /// <summary>
        /// The getter returns a new string array each time, or null when no keys are set. The
        /// setter parses the strings into numbers.
        /// </summary>
        internal string[] CustomRoutingAccessKeys
        {
            get
            {
                return _customRoutingAccessKeys == null
                           ? null
                           : Array.ConvertAll(_customRoutingAccessKeys, Convert.ToString);
            }
            set
            {
                _customRoutingAccessKeys = Route.ConvertCustomRoutingAccessKeysFromStrings(value);
            }
        }

        /// <summary>
        /// The default ignores the protocol version, and subclasses whose parsing depends on it
        /// override this overload.
        /// </summary>
        internal virtual void ProcessJsonResponse(JSONObject jsonResponse, Version protocolVersion)
        {
            ProcessJsonResponse(jsonResponse);
        }
        internal abstract void ProcessJsonResponse(JSONObject jsonResponse);
        internal abstract void ProcessXmlResponse(XmlElement iResponse);
        internal abstract void ProcessBinaryResponseStream(ResponseStream stream);
        
        protected JsonArray GetCountriesJson(Set<Country> countries)
        {
            var jsonArray = new JsonArray();

            foreach (var country in countries)
            {
                jsonArray.put(CountryToIso3166.ToString(country));
            }

            return jsonArray;
        }

        /// <summary>
        /// This assumes keys are set; GetRequestBaseJson calls it only when the array is non-null
        /// and non-empty.
        /// </summary>
        protected JsonArray GetCrakJson()
        {
            var jsonArray = new JsonArray();

            foreach (var crak in _customRoutingAccessKeys)
            {
                jsonArray.put(crak);
            }

            return jsonArray;
        }

        protected JSONObject GetRequestBaseJson(string requestType, string requestVersion, Set<Country> countries, VehicleSpec vehicleSpec, RoutingStrategy strategy, Pair<DateTime?, LatLon> requestTimeAndLoc, long? customerId, bool stateAPFormat)
        {
            var requestJson = new JSONObject();
            requestJson.put(RequestTypeJsonKey, requestType);
            requestJson.put(RequestVersionJsonKey, requestVersion);
            requestJson.put(RequestCountriesJsonKey, GetCountriesJson(countries));
            requestJson.put(RequestVehicleSpecJsonKey, VehicleSpecJson.ToJson(vehicleSpec));
            requestJson.put(RequestStrategyJsonKey, RoutingStrategyJson.StrategyToJson(strategy));

            // The routing time is sent only when one was given. It is converted to the time zone
            // found by reverse-geocoding the paired location, and falls back to this machine's
            // local zone when none is found.
            if (requestTimeAndLoc.first != null)
            {
                var geoCode = GeoCoder.ReverseGeoCodeFull(requestTimeAndLoc.second);
                if (geoCode != null && geoCode.TimeZone.HasValue)
                {
                    // The K specifier emits an offset such as +02:00, and removing the colons
                    // turns it into +0200.
                    requestJson.put(RequestDateTimeJsonKey, geoCode.TimeZone.Value.ConvertTime(requestTimeAndLoc.first.Value).ToString("yyyyMMddTHHmmssK").Replace(":", ""));
                }
                else
                {
                    requestJson.put(RequestDateTimeJsonKey, requestTimeAndLoc.first.Value.ToLocalTime().ToString("yyyyMMddTHHmmssK").Replace(":", ""));
                }
            }

            if (customerId != null)
            {
                requestJson.put(RequestCustomerIdJsonKey, customerId.Value);
            }

            if (_customRoutingAccessKeys != null && _customRoutingAccessKeys.Length > 0)
            {
                requestJson.put(RequestCrakJsonKey, GetCrakJson());
            }

            if (stateAPFormat)
            {
                requestJson.put(RequestAccessPathFormatKey, RequestAccessPathFormatValue);
            }

            return requestJson;
        }

        public virtual void WriteXmlToStream(Stream stream)
        {
            var doc = new XmlDocument();
            var root = GetRequestXml(doc);
            doc.AppendChild(root);
            doc.Save(stream);
        }

        /// <summary>
        /// Disposing the StreamWriter also closes the caller's stream, so nothing more can be
        /// written to it afterwards.
        /// </summary>
        public virtual void WriteJsonToStream(Stream stream)
        {
            var request = GetRequestJson();

            using (TextWriter writer = new StreamWriter(stream))
            {
                request.WriteAsString(writer, SortOrderKind.Ascending);
                writer.Flush();
            }
        }

        /// <summary>
        /// Dispatches by the stream's format. The JSON path also passes the response's protocol
        /// version, so subclasses can vary their parsing. A format outside the three cases falls
        /// through without processing.
        /// </summary>
        internal virtual void ProcessResponseStream(ResponseStream stream)
        {
            // Process response into a usable state
            switch (stream.ResponseFormat)
            {
                case ProtocolFormat.Xml:
                    var xml = new XmlDocument();
                    xml.Load(stream);
                    ProcessXmlResponse(xml.DocumentElement);
                    break;

                case ProtocolFormat.Json:
                    var reader = new StreamReader(stream);
                    var response = reader.ReadToEnd();
                    var jsonObject = new JSONObject(response);
                    ProcessJsonResponse(jsonObject, stream.ResponseVersion);
                    break;

                case ProtocolFormat.Binary:
                    ProcessBinaryResponseStream(stream);
                    break;
            }

            // The profile lookup happens only after the body has been fully processed, and only
            // when the server reported a network id and a metadata callback exists.
            if (stream.NetworkId != null && _metadataCallback != null)
            {
                // Close open streams before issuing another request
                stream.Close();
                FetchProfileForNetworkId(stream.NetworkId.Value, stream.Client);
            }
        }

	    /// <summary>
	    /// Reports the routing profile for a network id through _metadataCallback. The cache is
	    /// asked first, with a callback for a stored profile. The fallback action sends a
	    /// StrategyRequest carrying the same access keys, and its reply is stored in ProfileCache
	    /// before being reported, so later requests for the same network can be answered from the
	    /// cache.
	    /// </summary>
	    protected void FetchProfileForNetworkId(Guid networkId, Client client)
	    {
	        Action requestChangeProfile = () =>
	        {
	            var request = new StrategyRequest(networkId, (routingStrategy, vehicleSpec) =>
	            {
	                ProfileCache.Store(networkId, new RoutingRequestOptions(routingStrategy, vehicleSpec));
                    _metadataCallback(routingStrategy, vehicleSpec);
	            }) { CustomRoutingAccessKeys = CustomRoutingAccessKeys };

	            client.PerformRequest(request);
	        };

	        ProfileCache.TryGet(networkId, profile =>
	        {
	            _metadataCallback(profile.Strategy, profile.Vehicle);
	        }, requestChangeProfile);
	    }

        /// <summary>
        /// Returns the API version for a client. It asks the cache first; otherwise it sends a
        /// VersionRequest whose reply is cached per client identifier. The result is whatever value
        /// the callbacks have assigned by the time TryGet returns, and Version4_0 if none has run.
        /// </summary>
        internal Version FetchApiVersionForClient(Client client)
        {
            Version version = ProtocolSupport.Version4_0;
            Action<Version> assignVersion = (ver) => version = ver;

            Action requestVersion = () =>
            {
                var request = new VersionRequest((ver) =>
                {
                    ApiVersionCache.Store(client.Identifier, ver);
                    assignVersion(ver);
                });

                client.PerformRequest(request);
            };

            ApiVersionCache.TryGet(client.Identifier, assignVersion, requestVersion);

            return version;
        }
    }
}
