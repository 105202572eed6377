// Stand-in of the geocoding web service: answers the calls of awm's ZalnetecGeoCodingService from the
// address data. GET {prefix}Geocoding/address?country=N&zipcode&city&street&housenumber (N the Country
// number) answers {"found","latitude","longitude"}; GET {prefix}ReverseGeocoding?latitude&longitude&
// maxDistanceInMeters answers the nearest address within the distance as {"found","distanceInMeters",
// "country" (name of the Country),"zipCode","city","street","housenumber"}. Not found: found false.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using Zennetia.SyraLor;

namespace GeocodingService
{
    public sealed class GeocodingServer : StandIns.LoopbackServer
    {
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
            // The client sends the address parts unencoded: the query is read as UTF-8 (System.Web's parser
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
                    Write(context.Response, 200, new { found = address != null, latitude = address?.Position.Lat ?? 0, longitude = address?.Position.Lon ?? 0 });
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

        private static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
