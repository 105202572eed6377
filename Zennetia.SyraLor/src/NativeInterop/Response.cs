/*
 * Decodes cost values from binary and Base64 XML, and defines the cost matrix request that asks
 * for the costs between every pair of stops. The request sends its stops, strategy and vehicle
 * spec as XML or JSON. ProcessResponseStream then dispatches the reply by its declared format to
 * the streamed XML, JSON or binary reader. Every reader hands the matrix back one row at a time
 * through the row callback, as a row index and one Cost per stop. After the reply is processed, a
 * network id on the stream triggers a profile fetch for the metadata callback.
 */
using System;
using System.Xml;
using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Util;
using System.IO;
using NativeInterop;

namespace NativeInterop
{
    using System.IO;
    using System.Xml;
    using Zennetia.SyraLor.InternalAPI.Routing;
    using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;


    // General helpers
    internal static class CostDecoder
    {
        /// <summary>
        /// Reads count consecutive costs that share the same cost types, so the buffer must hold at
        /// least count times the per-cost size; BinaryReader throws at end of stream otherwise.
        /// </summary>
        internal static Cost[] DecodeBinary(byte[] bytes, int count, CostType[] costTypes, IPenaltyTranscoder penaltyTranscoder)
        {
            var costs = new Cost[count];

            using(var stream = new MemoryStream(bytes, false))
            using(var reader = new BinaryReader(stream))
            {
                for(var i = 0; i < count; i++)
                {
                    costs[i] = Cost.ReadBinary(reader, costTypes, penaltyTranscoder);
                }
            }

            return costs;
        }


        internal static Cost[] DecodeXml(XmlElement element, IPenaltyTranscoder penaltyTranscoder)
        {
            CostType[] t;

            // The optional CostType attribute is a string of flag characters, one per cost type;
            // without it the default types are assumed.
            if(element.HasAttribute("CostType"))
            {
                var stringValue = element.GetAttribute("CostType");
                t = CostType.FromFlags(stringValue.ToCharArray());
            }
            else
            {
                t = CostType.Default;
            }

            var bytes = Convert.FromBase64String(element.InnerText);
            var bytesPerCost = CostType.GetBinarySize(t);
            // Integer division drops trailing bytes that do not make a whole cost: with 8 bytes
            // per cost and 36 bytes, 4 costs are decoded and 4 bytes are left unread.
            var count = bytes.Length / bytesPerCost;

            return DecodeBinary(bytes, count, t, penaltyTranscoder);
        } 


        internal static Cost[] DecodeXmlReader(XmlReader reader, int count, IPenaltyTranscoder penaltyTranscoder)
        {
            // XML Attributes are not matched on ReadElementContentAsBase64 so ensure that we are not using
            // any other costs other than just distance/time

            var t = CostType.Default;
            // The buffer holds exactly one row of count costs in the default layout.
            var bytes = new byte[CostType.GetBinarySize(t)*count];

            // Attempt to read the bytes into our buffer
            var totalRead = reader.ReadElementContentAsBase64(bytes, 0, bytes.Length);
            // ReadElementContentAsBase64 keeps its place in the element's content between calls,
            // so each call from ProcessXmlResponseStream continues with the next row of the same
            // Costs element; once the content is exhausted it returns 0, and this method then
            // returns count null entries.
            if(totalRead > 0)
            {
                // Successfully read the stream in, instanitate a row
                return DecodeBinary(bytes, count, t, penaltyTranscoder);
            }

            // Something went wrong
            return new Cost[count];
        }
    }
}


namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// Asks for the full stop-by-stop cost matrix; for n stops, each reader delivers n rows of n
    /// costs through the row callback.
    /// </summary>
    [Unobfuscated]
    internal class CostMatrixRequest : CostRequest
    {
        private const string RequestTypeXmlValue = "CostMatrixRq";
        private const string RequestVersionXmlValue = "1.0";

        private const string ResponseTypeXmlElement = "CostMatrixRsp";
        private const string ResponseCostsXmlElement = "Costs";

        private const string RequestTypeJsonValue = "CostMatrixRequest";
        private const string RequestVersionJsonValue = "1.0";
        private const string RequestCostTypesJsonKey = "CostTypes";
        private const string RequestStopsJsonKey = "Stops";
        private const string RequestCostTypesJsonValue = "ATD";

        private const string ResponseTypeJsonValue = "CostMatrixResponse";
        private const string ResponseCostTypesJsonKey = "CostTypes";
        private const string ResponseMatrixJsonKey = "Matrix";

        /// <summary>
        /// The stops shape both the request and the expected reply, since their count is the row
        /// count and the row length in the readers.
        /// </summary>
        private RouteStop[] _stops;

        private readonly RoutingStrategy _strategy;
        private readonly VehicleSpec _vehicleSpec;
        private readonly long? _customerId;
        private readonly Action<int, Cost[]> _rowCallback;

        internal CostMatrixRequest(
            RouteStop[] stops,
            RoutingStrategy strategy,
            VehicleSpec vehicleSpec,
            Action<int, Cost[]> rowCallback,
            Action<RoutingStrategy, VehicleSpec> metadataCallback,
            long? customerId = null,
            params CostType[] costTypes)
            : base(costTypes, metadataCallback)
        {
            _customerId = customerId;
            _stops = stops;
            _strategy = strategy;
            _vehicleSpec = vehicleSpec;
            _rowCallback = rowCallback;
        }

        /// <summary>
        /// The timeout grows linearly with stop count: 5 stops give 240000.
        /// </summary>
        public override int Timeout { get { return _stops.Length*48000; } }
        public override string Path { get { return "/matrix"; } }
        public override ProtocolFormat GetResponseFormat(Version responseVersion)
        {
            // The binary reply format is asked for whatever the server version.
            return ProtocolFormat.Binary;
        }
        public LatLon[] Stops { get { return ArrayUtils.ConvertAll(_stops, x => x.Location); } }
        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            var rootElement = doc.CreateElement(RequestTypeXmlValue);
            rootElement.SetAttribute(RequestVersionXmlAttr, RequestVersionXmlValue);

            VehicleSpecXml.ToXml(_vehicleSpec, rootElement);
            RoutingStrategyXml.StrategyToXml(_strategy, rootElement);
            // The XML form sends only each stop's location, while the JSON form passes the full
            // stops to RouteStopJson.
            RouteStopsEncoder.WriteStops(rootElement, ArrayUtils.ConvertAll(_stops, x=>x.Location));

            return rootElement;
        }
        internal override JSONObject GetRequestJson()
        {
            Set<Country> countries;

            // ConvertStops also returns a set of countries through the out parameter, which is
            // passed on to the request base.
            var waypointsArray = RouteStopJson.ConvertStops(_stops, out countries);

            // A null time paired with an empty LatLon is passed as is; the last flag is true when
            // any stop has approaches or departures.
            var request = GetRequestBaseJson(
                RequestTypeJsonValue,
                RequestVersionJsonValue,
                countries,
                _vehicleSpec,
                _strategy,
                new Pair<DateTime?, LatLon>(null, LatLon.Empty),
                _customerId,
                ArrayUtils.Any(_stops, x => x.Approaches.Count > 0 || x.Departures.Count > 0)
                );

            // The cost types sent are a fixed string, not the costTypes given to the constructor,
            // which go only to the base.
            request.put(RequestCostTypesJsonKey, RequestCostTypesJsonValue);
            request.put(RequestStopsJsonKey, waypointsArray);

            return request;
        }
        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            // An error key in the reply becomes a ServerException carrying its text.
            if(jsonResponse.has(ResponseErrorJsonKey))
            {
                throw new Exceptions.ServerException((string)jsonResponse[ResponseErrorJsonKey]);
            }

            if(!jsonResponse.has(ResponseCostTypesJsonKey))
                throw new Exceptions.ServerException("CostMatrixResponse does not contain CostTypes");
            var costTypesAsString = jsonResponse.get<string>(ResponseCostTypesJsonKey);
            var costTypes = CostType.FromFlags(costTypesAsString.ToCharArray());

            if(!jsonResponse.has(ResponseMatrixJsonKey))
                throw new Exceptions.ServerException("CostMatrixResponse does not contain Matrix");
            var matrixJson = jsonResponse.get<JSONObject>(ResponseMatrixJsonKey);
            // Matrix is an object keyed by row numbers as strings, read from "0" up to Length()-1;
            // with keys "0" and "2" the length is 2, so row 0 is delivered and row 1 then throws,
            // after earlier rows have already reached the callback.
            for(var rowIndex=0;rowIndex<matrixJson.Length();rowIndex++)
            {
                var hasRow = matrixJson.has(rowIndex.ToString());
                if(!hasRow)
                    throw new Exceptions.ServerException("CostMatrixResponse does not contain results for row: "+rowIndex);

                var costs = JsonCostParser.ParseCosts(matrixJson.get<JSONObject>(rowIndex.ToString()), costTypes, penaltyTranscoder);
                _rowCallback(rowIndex, costs);
            }
        }
        /// <summary>
        /// The element form of ProcessXmlResponseStream (a reply inside a batch): the Costs element
        /// holds the whole matrix, one row of stop count costs after another.
        /// </summary>
        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            // Any other root is an error element and is turned into the matching exception.
            if (iResponse.Name != ResponseTypeXmlElement)
                throw ChErrorFactory.CreateException(iResponse);
            var costs = CostDecoder.DecodeXml((XmlElement)iResponse.SelectSingleNode(ResponseCostsXmlElement), penaltyTranscoder);
            // The flat array is cut into rows of stop count: with 3 stops, the 9 costs give row 1
            // as elements 3 to 5.
            for (var index = 0; index < _stops.Length; index++)
                _rowCallback(index, costs.SubArray(index * _stops.Length, _stops.Length));
        }
        internal void ProcessXmlResponseStream(ResponseStream iResponse)
        {
            using(var reader = XmlReader.Create(iResponse))
            {
                // The reader moves to the response element and then into its Costs child; if
                // either is missing, the reply is treated as a possible error document.
                if(!reader.ReadToFollowing(ResponseTypeXmlElement) || !reader.ReadToDescendant(ResponseCostsXmlElement))
                {
                    // Only a seekable stream can be rewound and reparsed whole to look for an
                    // Error root element and throw its mapped exception.
                    if (iResponse.CanSeek)
                    {
                        // Position is 0 and an error xml element has not come through.
                        iResponse.Position = 0;
                        var doc = new XmlDocument();
                        // A null resolver keeps the document loader from fetching external
                        // resources.
                        doc.XmlResolver = null;
                        doc.Load(iResponse);
                        if (doc.DocumentElement.Name.Equals("Error"))
                        {
                            throw ChErrorFactory.CreateException(doc.DocumentElement);
                        }
                    }
                    else
                    {
                        throw new SerializationException("Error while decoding a response from the CH server.");
                    }
                }

                // Each call continues in the same Costs content, so row i gets the i-th block of
                // stop-count costs.
                for(var index = 0; index < _stops.Length; index++)
                {
                    var costs = CostDecoder.DecodeXmlReader(reader, _stops.Length, penaltyTranscoder);
                    _rowCallback(index, costs);
                }
            }
        }

        internal override void ProcessResponseStream(ResponseStream stream)
        {
            // The stream's declared format picks the parser; a format outside these three parses
            // nothing.
            var format = stream.ResponseFormat;
            switch(format)
            {
                case ProtocolFormat.Xml:
                    ProcessXmlResponseStream(stream);
                    break;
                case ProtocolFormat.Json:
                    // JSON replies are read whole into text before parsing, unlike the streamed
                    // XML path.
                    var sr = new StreamReader(stream);
                    var text = sr.ReadToEnd();
                    var json = new JSONObject(text);
                    ProcessJsonResponse(json);
                    break;
                case ProtocolFormat.Binary:
                    ProcessBinaryResponseStream(stream);
                    break;
            }

            // Only fetch metadata if our stream is a route response.
            if(stream.NetworkId.HasValue && _metadataCallback != null)
            {
                // The stream is closed only after the reply has been processed, and the profile
                // fetch reuses the stream's client.
                stream.Close();
                FetchProfileForNetworkId(stream.NetworkId.Value, stream.Client);
            }
        }
        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            for(var i = 0; i < _stops.Length; i++)
            {
                int index;
                // Each binary row carries its own index, read by ReadCostArray, so the callback
                // gets that index rather than the loop counter; the loop only fixes how many rows
                // are read.
                var costs = CostMatrixReader.ReadCostArray(stream, out index, penaltyTranscoder);
                _rowCallback(index, costs);
            }
        }
    }
}
