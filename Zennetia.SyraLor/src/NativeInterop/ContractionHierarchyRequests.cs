namespace NativeInterop
{
    using System;
    using System.Xml;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Internal.Routing;
    using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
    using Zennetia.SyraLor.Nii.JSON;
    using Zennetia.SyraLor.Routing;

    /// <summary>
    /// Registers a routing profile (countries, strategy, vehicle) with the contraction hierarchies
    /// server; the server answers with the id of the network built for it.
    /// </summary>
    class ProfileRequest : Request
    {
        internal const string ProfileIdJsonKey = "ProfileId";
        internal const string ProfileIdXmlAttr = "id";

        private readonly Set<Country> countries;
        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec vehicle;
        private readonly Action<Guid> onProfile;

        public ProfileRequest(Set<Country> countries, RoutingStrategy strategy, VehicleSpec vehicle, Action<Guid> onProfile,
                              Action<RoutingStrategy, VehicleSpec> metadataCallback)
            : base(metadataCallback)
        {
            this.countries = countries;
            this.strategy = strategy;
            this.vehicle = vehicle;
            this.onProfile = onProfile;
        }

        public override int Timeout
        {
            get { return 60000; }
        }

        public override string Method
        {
            get { return "POST"; }
        }

        public override string Path
        {
            get { return "/profile"; }
        }

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("ProfileRequest");
            root.SetAttribute(RequestVersionXmlAttr, "1.0");
            foreach (Country country in countries)
            {
                XmlElement countryElement = doc.CreateElement("Country");
                countryElement.InnerText = CountryToIso3166.ToString(country);
                root.AppendChild(countryElement);
            }
            RoutingStrategyXml.StrategyToXml(strategy, root);
            VehicleSpecXml.ToXml(vehicle, root);
            return root;
        }

        internal override JSONObject GetRequestJson()
        {
            return GetRequestBaseJson("Profile", "1.0", countries, vehicle, strategy,
                                      new Pair<DateTime?, LatLon>(null, LatLon.Empty), null, false);
        }

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            if (jsonResponse.has(ResponseErrorJsonKey))
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey]);
            onProfile(new Guid(jsonResponse.get<string>(ProfileIdJsonKey)));
        }

        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            onProfile(new Guid(iResponse.GetAttribute(ProfileIdXmlAttr)));
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            throw new NotSupportedException("Profile responses are not binary");
        }
    }

    /// <summary>
    /// Asks the contraction hierarchies server for the strategy and vehicle of a network (or a
    /// registered profile) by its id.
    /// </summary>
    class StrategyRequest : Request
    {
        private readonly Guid networkId;
        private readonly Action<RoutingStrategy, VehicleSpec> onStrategy;

        public StrategyRequest(Guid networkId, Action<RoutingStrategy, VehicleSpec> onStrategy)
            : base(null)
        {
            this.networkId = networkId;
            this.onStrategy = onStrategy;
        }

        public override int Timeout
        {
            get { return 10000; }
        }

        public override string Method
        {
            get { return "GET"; }
        }

        public override string Path
        {
            get { return "/profile/" + networkId.ToString("D"); }
        }

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            throw new NotSupportedException();
        }

        internal override JSONObject GetRequestJson()
        {
            throw new NotSupportedException();
        }

        public override void WriteXmlToStream(System.IO.Stream stream)
        {
        }

        public override void WriteJsonToStream(System.IO.Stream stream)
        {
        }

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            if (jsonResponse.has(ResponseErrorJsonKey))
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey]);
            RoutingStrategy strategy = RoutingStrategyJson.StrategyFromJson(jsonResponse.get<JSONObject>(RequestStrategyJsonKey));
            VehicleSpec vehicle = VehicleSpecJson.FromJson(jsonResponse.get<JSONObject>(RequestVehicleSpecJsonKey));
            onStrategy(strategy, vehicle);
        }

        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            XmlNode strategyNode = iResponse.SelectSingleNode("RoutingStrategy|Strategy");
            XmlNode vehicleNode = iResponse.SelectSingleNode(VehicleSpecXml.RootElementName);
            if (strategyNode == null || vehicleNode == null)
                throw new ServerException("Profile response does not contain a strategy and a vehicle spec");
            onStrategy(RoutingStrategyXml.StrategyFromXml(strategyNode), VehicleSpecXml.FromXml(vehicleNode));
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            throw new NotSupportedException("Profile responses are not binary");
        }
    }
}

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    using System;
    using System.Xml;
    using NativeInterop;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Nii.JSON;
    using Zennetia.SyraLor.Routing;

    /// <summary>
    /// Asks the contraction hierarchies server how the penalty codes of its costs for a country,
    /// strategy and vehicle are to be decoded: no penalties, or historical traffic approximated by
    /// an eigen decomposition (dimensions, moment bits and scaler, centre and eigen vectors).
    /// </summary>
    [Unobfuscated]
    internal class ContractionHierarchyRequest : Request
    {
        internal const string TranscoderJsonKey = "PenaltyTranscoder";

        private readonly Country country;
        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec vehicle;
        private readonly Action<IPenaltyTranscoder> onTranscoder;
        private readonly long? customerId;

        public ContractionHierarchyRequest(Country country, RoutingStrategy strategy, VehicleSpec vehicle,
                                           Action<IPenaltyTranscoder> onTranscoder, long? customerId)
            : base(null)
        {
            this.country = country;
            this.strategy = strategy;
            this.vehicle = vehicle;
            this.onTranscoder = onTranscoder;
            this.customerId = customerId;
        }

        public override int Timeout
        {
            get { return 10000; }
        }

        public override string Path
        {
            get { return "/transcoder"; }
        }

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            throw new NotSupportedException("The penalty transcoder is only served in JSON");
        }

        internal override JSONObject GetRequestJson()
        {
            var countries = new Set<Country>();
            countries.Add(country);
            return GetRequestBaseJson("PenaltyTranscoder", "1.0", countries, vehicle, strategy,
                                      new Pair<DateTime?, LatLon>(null, LatLon.Empty), customerId, false);
        }

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            if (jsonResponse.has(ResponseErrorJsonKey))
                throw new ServerException((string)jsonResponse[ResponseErrorJsonKey]);
            if (!jsonResponse.has(TranscoderJsonKey))
            {
                onTranscoder(new NullPenaltyTranscoder());
                return;
            }

            JSONObject transcoder = jsonResponse.get<JSONObject>(TranscoderJsonKey);
            var type = (PenaltyTranscoderType)Enum.Parse(typeof(PenaltyTranscoderType), transcoder.get<string>("Type"), true);
            if (type != PenaltyTranscoderType.ApproximatedHistoricalTraffic)
            {
                onTranscoder(new NullPenaltyTranscoder());
                return;
            }

            uint dim1 = transcoder.get<uint>("Dim1");
            uint dim2 = transcoder.get<uint>("Dim2");
            uint momentBits = transcoder.get<uint>("MomentBits");
            float momentScaler = (float)transcoder.get<double>("MomentScaler");
            JsonArray centerJson = transcoder.get<JsonArray>("Center");
            var center = new float[centerJson.Count];
            for (int i = 0; i < center.Length; i++)
                center[i] = Convert.ToSingle(centerJson[i], System.Globalization.CultureInfo.InvariantCulture);
            JsonArray eigenJson = transcoder.get<JsonArray>("Eigen");
            var eigen = new float[dim1, dim2];
            for (int i = 0; i < dim1; i++)
            {
                var row = (JsonArray)eigenJson[i];
                for (int j = 0; j < dim2; j++)
                    eigen[i, j] = Convert.ToSingle(row[j], System.Globalization.CultureInfo.InvariantCulture);
            }
            onTranscoder(new EigenPenaltyTranscoder(dim1, dim2, momentBits, momentScaler, center, eigen));
        }

        internal override void ProcessXmlResponse(XmlElement iResponse)
        {
            onTranscoder(new NullPenaltyTranscoder());
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            throw new NotSupportedException("Penalty transcoder responses are not binary");
        }
    }
}
