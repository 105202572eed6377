/*
 * Talks to a configured geocoding web service over HTTP. It turns addresses or free-text search
 * terms into coordinates, turns a position back into an address, stores a known
 * address-to-position pair, and converts coordinates between WGS84, LV95 and EPSG31256. Every
 * request starts from the same base URL in PrisatraLibraryConfiguration, with any trailing slash
 * trimmed, and carries the user agent captured at construction. Replies are read as JSON and
 * mapped through the private nested types into AddressInformation, LatLon or Coordinate. The
 * lookup methods turn failures into empty results (ReverseGeoCode only for WebException), whereas
 * the coordinate conversions let exceptions from GetResponse reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis.Geocoding.Services;
using zalnetec.awm.Gis.Transformations.Coordinates;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Newtonsoft.Json;
using Zennetia.SyraLor;

namespace zalnetec.awm.Gis
{
    /// <summary>
    /// Each method builds one request and sends it synchronously. Apart from the user agent and the
    /// reverse-geocoding radius, no state is kept between calls, so the methods may be called in
    /// any order.
    /// </summary>
    public class ZalnetecGeoCodingService : AbstractGeoCodingService
    {
        #region Nested Types

        /// <summary>
        /// Body posted by SaveGeocodedAddress. Newtonsoft writes these property names as JSON keys,
        /// so renaming one changes the payload the service receives. Country holds the integer
        /// value of the address's Country.
        /// </summary>
        private class GeocodedAddress
        {
            public int Country { get; set; }
            public string ZipCode { get; set; }
            public string City { get; set; }
            public string Street { get; set; }
            public string Housenumber { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// Shape of the forward-geocoding reply read by both GeoCode overloads. Latitude and
        /// Longitude are used only when Found is true.
        /// </summary>
        private class GeocoderResponse
        {
            public bool Found { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// Shape of the reverse-geocoding reply. Country arrives as text and is mapped by
        /// CountryNames.ToCountry, and the address fields are copied only when Found is true.
        /// </summary>
        private class ReverseGeocderResponse
        {
            public bool Found { get; set; }
            public double? DistanceInMeters { get; set; }
            public string Country { get; set; }
            public string ZipCode { get; set; }
            public string City { get; set; }
            public string Street { get; set; }
            public string Housenumber { get; set; }
        }

        #endregion

        #region Class Fields

        /// <summary>
        /// Read once from Impl.UserAgent in the constructor and sent with every request this
        /// instance makes.
        /// </summary>
        private readonly string _userAgent;

        #endregion

        #region Class Properties

        /// <summary>Gets or sets the maximum distance in meters for reverse geocoding.</summary>
        public double MaxDistanceInMetersForReverseGeocoding { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The radius defaults to 100 meters and is sent as maxDistanceInMeters on each reverse
        /// lookup. It can be changed later through the property.
        /// </summary>
        public ZalnetecGeoCodingService(double maxDistanceInMetersForReverseGeocoding = 100)
            : base()
        {
            MaxDistanceInMetersForReverseGeocoding = maxDistanceInMetersForReverseGeocoding;
            _userAgent = Impl.UserAgent;
        }

        #endregion

        #region Instance Methods

        /// <summary>Queries the specified reverse geo code.</summary>
        /// <param name="position">The position.</param>
        public override AddressInformation ReverseGeoCode(LatLon position)
        {
            try
            {
                // Example: position 47.5/8.7 with the default radius appends
                // ReverseGeocoding?latitude=47.5&longitude=8.7&maxDistanceInMeters=100 to the
                // trimmed base URL.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format(
                        "{0}/ReverseGeocoding?latitude={1}&longitude={2}&maxDistanceInMeters={3}",
                        PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                        position.Lat.ToInvariantString(),
                        position.Lon.ToInvariantString(),
                        MaxDistanceInMetersForReverseGeocoding.ToInvariantString()));


                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = _userAgent;
                // GetResponse throws WebException for HTTP error statuses and connection failures,
                // and the catch below turns these into an empty address.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                string json = string.Empty;

                // Disposing the reader also closes the response stream. The whole body is read
                // into one string before it is parsed.
                using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    json = sr.ReadToEnd();
                }

                // By default Newtonsoft matches JSON keys to these properties regardless of case.
                // Only Found decides whether the address fields are used.
                ReverseGeocderResponse response = JsonConvert.DeserializeObject<ReverseGeocderResponse>(json);
                AddressInformation addressInformation = new AddressInformation();

                //country, zipcode, city, street, housenumber

                if (response.Found)
                {
                    // The other fields are copied exactly as received, so they may be null.
                    addressInformation.Country = CountryNames.ToCountry(response.Country);
                    addressInformation.Zipcode = response.ZipCode;
                    addressInformation.City = response.City;
                    addressInformation.Street = response.Street;
                    addressInformation.Housenumber = response.Housenumber;
                }

                // When Found is false, the caller gets a fresh AddressInformation with nothing
                // set. This is the same value as on a web failure, so the two cases look alike.
                return addressInformation;
            }
            catch (WebException)
            {
                // Only WebException is handled here. Other exceptions, such as ones from
                // deserialization, reach the caller.
                return new AddressInformation();
            }
        }

        /// <summary>Queries the geocode service.</summary>
        /// <param name="address">The address.</param>
        public override LatLon GeoCode(AddressInformation address)
        {
            // Stays LatLon.Empty unless the service reports a match, so callers get Empty both on
            // no match and on any exception.
            LatLon result = LatLon.Empty;

            // Null address parts are sent as empty values; for example, a missing street yields
            // "street=" with nothing after it. The country is sent as its integer value, and the
            // service type and caching flag come from configuration.
            try
            {
                // The address parts are URL-encoded, so characters such as & or # stay part of their value.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format(
                        "{0}" +
                        "/Geocoding/address" +
                        "?country={1}" +
                        "&zipcode={2}" +
                        "&city={3}" +
                        "&street={4}" +
                        "&housenumber={5}" +
                        "&geocodingServiceType={6}" +
                        "&useCache={7}",

                        PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                        (int)address.Country,
                        Uri.EscapeDataString(address.Zipcode ?? string.Empty),
                        Uri.EscapeDataString(address.City ?? string.Empty),
                        Uri.EscapeDataString(address.Street ?? string.Empty),
                        Uri.EscapeDataString(address.Housenumber ?? string.Empty),
                        PrisatraLibraryConfiguration.Instance.Maps.DefaultGeocodingService,
                        PrisatraLibraryConfiguration.Instance.Maps.UseGeocodingCaching));

                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = _userAgent;
                // Any failure here or in reading and parsing the reply is caught below.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                string json = string.Empty;

                using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    json = sr.ReadToEnd();
                }

                GeocoderResponse response = JsonConvert.DeserializeObject<GeocoderResponse>(json);

                // A reply with Found false leaves result at Empty.
                if (response.Found)
                {
                    result = new LatLon(response.Latitude, response.Longitude);
                }
            }
            catch (Exception e)
            {
                // Every exception is both announced through OnMessageAnnounced and logged, after
                // which the method returns Empty.
                OnMessageAnnounced(e.Message);
                this.GetLogger().Error(e);
            }

            return result;
        }

        /// <summary>Queries the geocode service.</summary>
        /// <param name="searchTerm">The search term.</param>
        public override LatLon GeoCode(string searchTerm)
        {
            // Follows the same flow as the address overload, but the whole search term goes into
            // one escaped parameter. A null term is sent as an empty value.
            LatLon result = LatLon.Empty;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format(
                        "{0}/Geocoding/search-term?searchTerm={1}",
                        PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                        Uri.EscapeDataString(searchTerm ?? string.Empty)));

                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = _userAgent;
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                string json = string.Empty;

                using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    json = sr.ReadToEnd();
                }

                GeocoderResponse response = JsonConvert.DeserializeObject<GeocoderResponse>(json);

                if (response.Found)
                {
                    result = new LatLon(response.Latitude, response.Longitude);
                }
            }
            catch (Exception e)
            {
                // Failures here are only logged; unlike the address overload, they are not
                // announced through OnMessageAnnounced.
                this.GetLogger().Error(e);
            }

            return result;
        }

        /// <summary>Saves the geocoded address in the geocoding service.</summary>
        /// <param name="address">The address.</param>
        /// <param name="position">The position.</param>
        public bool SaveGeocodedAddress(AddressInformation address, LatLon position)
        {
            // An invalid position is rejected before any request is built, so nothing is sent and
            // false is returned.
            if (!position.IsReallyValid())
            {
                return false;
            }

            string json = JsonConvert.SerializeObject(new GeocodedAddress()
            {
                Country = (int)address.Country,
                ZipCode = address.Zipcode,
                City = address.City,
                Street = address.Street,
                Housenumber = address.Housenumber,
                Latitude = position.Lat,
                Longitude = position.Lon,
            });

            // Posted to the bare Geocoding endpoint of the base URL, with the body sent as
            // text/json.
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format(
                    "{0}/Geocoding",
                    PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/')));

            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "text/json";
            httpWebRequest.UserAgent = _userAgent;

            // The body is written before the try block, so failures while opening or writing the
            // request stream reach the caller instead of returning false.
            using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(json);
            }

            try
            {
                using HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                // Only 200 OK counts as saved. Any other non-throwing status returns false.
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }

                return false;
            }
            catch (WebException e)
            {
                // An HTTP error status arrives as a WebException with a Response. Its body is read
                // and false is returned, just as when no response exists at all.
                if (e.Response != null)
                {
                    using (HttpWebResponse errorResponse = (HttpWebResponse)e.Response)
                    {
                        using (StreamReader streamReader = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            string error = streamReader.ReadToEnd();
                            return false;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>Converts coordinates from WGS84 to LV95.</summary>
        /// <param name="position">The position.</param>
        public Coordinate ConvertWGS84ToLV95(LatLon position)
        {
            // The service takes x and y, so longitude is sent as x and latitude as y. The reply is
            // deserialized directly into a Coordinate.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format(
                "{0}/coordinates/transform?x={1}&y={2}&input={3}&output={4}",
                PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                position.Lon.ToInvariantString(),
                position.Lat.ToInvariantString(),
                CoordinateFormat.WGS84,
                CoordinateFormat.LV95));

            webRequest.UserAgent = _userAgent;
            // No exception handling here: a WebException from GetResponse reaches the caller. The
            // null return below covers only non-OK statuses that do not throw.
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Coordinate result;
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    result = JsonConvert.DeserializeObject<Coordinate>(streamReader.ReadToEnd());
                }
            }
            else
            {
                return null;
            }

            return result;
        }

        /// <summary>Converts coordinates from LV95 to WGS84.</summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public LatLon ConvertLV95TOWGS84(double x, double y)
        {
            // x and y are passed unchanged as the LV95 input. The WGS84 reply carries longitude in
            // X and latitude in Y.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format(
                "{0}/coordinates/transform?x={1}&y={2}&input={3}&output={4}",
                PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                x.ToInvariantString(),
                y.ToInvariantString(),
                CoordinateFormat.LV95,
                CoordinateFormat.WGS84));

            webRequest.UserAgent = _userAgent;
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Coordinate coordinate;
            LatLon result;
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    coordinate = JsonConvert.DeserializeObject<Coordinate>(streamReader.ReadToEnd());
                    // LatLon takes latitude first, so Y comes before X here.
                    result = new LatLon(coordinate.Y, coordinate.X);
                }
            }
            else
            {
                // A non-OK status yields LatLon.Empty rather than null, matching the GeoCode
                // methods.
                return LatLon.Empty;
            }

            return result;
        }

        /// <summary>
        /// Converts coordinates from EPSG31256 to WGS84.
        /// </summary>
        /// <param name="coordinate">The coordinate.</param>
        /// <returns>The converted coordinate.</returns>
        public Coordinate ConvertEPSG31256TOWGS84(Coordinate coordinate)
        {
            // Wraps the single coordinate in a list for the batch call. First throws
            // InvalidOperationException if the batch returns an empty list, which happens on a
            // non-OK status.
            List<Coordinate> coordinates = new List<Coordinate>();
            coordinates.Add(coordinate);
            return ConvertEPSG31256TOWGS84(coordinates).First();
        }

        /// <summary>
        /// Converts coordinates from EPSG31256 to WGS84.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        public List<Coordinate> ConvertEPSG31256TOWGS84(List<Coordinate> coordinates)
        {
            // All coordinates go in one POST to transform-batch, declared as EPSG31256 input and
            // WGS84 output.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(
                string.Format("{0}/coordinates/transform-batch?input={1}&output={2}",
                PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi.TrimEnd('/'),
                CoordinateFormat.EPSG31256,
                CoordinateFormat.WGS84));

            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.UserAgent = _userAgent;

            string jsonCoordinates = JsonConvert.SerializeObject(coordinates);
            webRequest.ContentLength = jsonCoordinates.Length;

            using (StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream()))
            {
                streamWriter.Write(jsonCoordinates);
            }

            // As in the other conversions, a WebException from GetResponse is not caught here.
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Coordinate[] convertedCoordinates;
            List<Coordinate> result;

            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    convertedCoordinates = JsonConvert.DeserializeObject<Coordinate[]>(streamReader.ReadToEnd());
                    foreach (Coordinate convertedCoordinate in convertedCoordinates)
                    {
                        // Each returned coordinate is tagged WGS84, so its Format matches the
                        // requested output whatever the JSON contained.
                        convertedCoordinate.Format = CoordinateFormat.WGS84;
                    }

                    result = convertedCoordinates.ToList();
                }
            }
            else
            {
                // An empty list signals a non-OK status. The single-coordinate overloads react to
                // it differently.
                return new List<Coordinate>();
            }

            return result;
        }


        /// <summary>
        /// Converts coordinates from EPSG31256 to WGS84.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public Coordinate ConvertEPSG31256TOWGS84(double x, double y)
        {
            // Builds the input tagged EPSG31256 and uses FirstOrDefault, so an empty batch result
            // gives null here instead of an exception.
            List<Coordinate> coordinates = new List<Coordinate>();
            coordinates.Add(new Coordinate(x, y, CoordinateFormat.EPSG31256));
            return ConvertEPSG31256TOWGS84(coordinates).FirstOrDefault();
        }


        #endregion
    }
}
