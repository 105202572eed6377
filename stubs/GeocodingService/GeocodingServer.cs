// Stand-in of the geocoding web service: answers the calls of awm's ZalnetecGeoCodingService from the
// address data. GET {prefix}Geocoding/address?country=N&zipcode&city&street&housenumber (N the Country
// number) answers {"found","latitude","longitude"}; GET {prefix}ReverseGeocoding?latitude&longitude&
// maxDistanceInMeters answers the nearest address within the distance as {"found","distanceInMeters",
// "country" (name of the Country),"zipCode","city","street","housenumber"}. Not found: found false.
// GET {prefix}Geocoding/search-term?searchTerm answers as the address query; POST {prefix}Geocoding with
// the GeocodedAddress JSON keeps that address (in memory) for later queries. GET {prefix}coordinates/
// transform?x=longitude&y=latitude&input=WGS84&output=LV95 answers {"x" (east),"y" (north),"format"},
// transformed by ProjNET (EPSG:2056: Bessel ellipsoid, datum shift, Swiss oblique Mercator); other
// pairs are unknown requests.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Zennetia.SyraLor;

namespace GeocodingService
{
    public sealed class GeocodingServer : StandIns.LoopbackServer
    {
        private const string Lv95Wkt = "PROJCS[\"CH1903+ / LV95\",GEOGCS[\"CH1903+\",DATUM[\"CH1903+\",SPHEROID[\"Bessel 1841\",6377397.155,299.1528128],"
            + "TOWGS84[674.374,15.056,405.346,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],"
            + "PROJECTION[\"Hotine_Oblique_Mercator_Azimuth_Center\"],PARAMETER[\"latitude_of_center\",46.9524055555556],"
            + "PARAMETER[\"longitude_of_center\",7.43958333333333],PARAMETER[\"azimuth\",90],PARAMETER[\"rectified_grid_angle\",90],"
            + "PARAMETER[\"scale_factor\",1],PARAMETER[\"false_easting\",2600000],PARAMETER[\"false_northing\",1200000],UNIT[\"metre\",1]]";

        private static readonly ICoordinateTransformation Wgs84ToLv95 = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
            GeographicCoordinateSystem.WGS84, new CoordinateSystemFactory().CreateFromWkt(Lv95Wkt));

        private readonly string _basePath;
        private readonly AddressBook _addresses;

        /// <param name="prefix">e.g. http://127.0.0.1:5085/api/</param>
        public GeocodingServer(string prefix, AddressBook addresses) : base(prefix)
        {
            _basePath = new Uri(prefix).AbsolutePath.TrimEnd('/') + "/";
            _addresses = addresses;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var route = path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : path;
            // The client sends the address parts URL-encoded: the query is read as UTF-8 (System.Web's parser
            // would switch Mono's configuration to the web one).
            var query = new NameValueCollection();
            foreach (var pair in request.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }

            try
            {
                if (request.HttpMethod == "GET" && route.Equals("Geocoding/address", StringComparison.OrdinalIgnoreCase))
                {
                    var country = CountryToIso3166.ToString((Country)int.Parse(query["country"], CultureInfo.InvariantCulture));
                    var address = _addresses.Find(country, query["zipcode"], query["city"], query["street"], query["housenumber"]);
                    WriteFound(context.Response, address);
                }
                else if (request.HttpMethod == "GET" && route.Equals("Geocoding/search-term", StringComparison.OrdinalIgnoreCase))
                {
                    var address = _addresses.Find(query["searchTerm"]);
                    WriteFound(context.Response, address);
                }
                else if (request.HttpMethod == "POST" && route.Equals("Geocoding", StringComparison.OrdinalIgnoreCase))
                {
                    var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                    _addresses.Save(new Address
                    {
                        Country = CountryToIso3166.ToString((Country)(int)body["Country"]), Postcode = (string)body["ZipCode"], City = (string)body["City"],
                        Street = (string)body["Street"], Housenumber = (string)body["Housenumber"], Position = new LatLon((double)body["Latitude"], (double)body["Longitude"])
                    });
                    Write(context.Response, 200, new { saved = true });
                }
                else if (request.HttpMethod == "GET" && route.Equals("coordinates/transform", StringComparison.OrdinalIgnoreCase)
                    && query["input"] == "WGS84" && query["output"] == "LV95")
                {
                    var lv95 = Wgs84ToLv95.MathTransform.Transform(new[] { Number(query["x"]), Number(query["y"]) });
                    Write(context.Response, 200, new { x = lv95[0], y = lv95[1], format = "LV95" });
                }
                else if (request.HttpMethod == "GET" && route.Equals("ReverseGeocoding", StringComparison.OrdinalIgnoreCase))
                {
                    var position = new LatLon(Number(query["latitude"]), Number(query["longitude"]));
                    var address = _addresses.Nearest(position, out var distance);
                    if (address == null || distance > Number(query["maxDistanceInMeters"] ?? "Infinity"))
                    {
                        Write(context.Response, 200, new { found = false });
                        return;
                    }

                    var country = Enum.GetValues(typeof(Country)).Cast<Country>().FirstOrDefault(c => c != Country.Unknown && CountryToIso3166.ToString(c) == address.Country);
                    Write(context.Response, 200, new
                    {
                        found = true, distanceInMeters = distance, country = country == Country.Unknown ? null : country.ToString(),
                        zipCode = address.Postcode, city = address.City, street = address.Street, housenumber = address.Housenumber
                    });
                }
                else
                {
                    Write(context.Response, 404, new { message = $"Unbekannte Anfrage: {request.HttpMethod} {route}" });
                }
            }
            catch (Exception exception)
            {
                Write(context.Response, 400, new { message = exception.Message });
            }
        }

        /// <summary>The answer of the address and search-term queries: the address's position, or found false.</summary>
        private static void WriteFound(HttpListenerResponse response, Address address)
        {
            Write(response, 200, new { found = address != null, latitude = address?.Position.Lat ?? 0, longitude = address?.Position.Lon ?? 0 });
        }

        private static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
