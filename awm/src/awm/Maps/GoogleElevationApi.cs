/*
 * Fetches terrain elevations for latitude/longitude pairs from the Google Maps Elevation web
 * service. CalculateElevations splits the coordinates into batches and sends one HTTP request per
 * batch. Each response is deserialized into the nested result types, and the elevations are
 * appended to one list in request order. CalculateElevation wraps a single point and blocks until
 * the asynchronous call completes.
 */
using Zalnetec.Library.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Web;
using RestSharp;
using System.Threading.Tasks;

namespace zalnetec.awm.Maps
{
        public class ZalnetecAltitudeApi
        {
            private const string ELEVATION_API_URL = "https://maps.googleapis.com/maps/api/elevation/json";
            private const string ELEVATION_API_KEY = "YOUR_API_KEY";

            public static double CalculateElevation(double latitude, double longitude)
            {
                // Blocking on Result here is why the awaited request below uses
                // ConfigureAwait(false). An empty result gives 0, so 0 cannot be told apart from a
                // missing elevation.
                var elevations = CalculateElevations(new List<(double latitude, double longitude)>() {(latitude, longitude)}).Result;
                return elevations?.FirstOrDefault() ?? 0;
            }

            public static async Task<IReadOnlyCollection<double>> CalculateElevations(IReadOnlyCollection<(double latitude, double longitude)> coordinates)
            {
                var elevations = new List<double>();
                if (coordinates == null)
                {
                    return elevations;
                }

                // Requests hold at most 300 locations. For example, 650 coordinates give batches
                // starting at 0, 300 and 600, holding 300, 300 and 50 points.
                const int apiAllowedLocationsCount = 300;
                for (var batchStart = 0; batchStart < coordinates.Count; batchStart += apiAllowedLocationsCount)
                {
                    // The endpoint can be overridden by the ElevationApiUrl app setting. Without
                    // that setting the built-in constant is used.
                    var requestContent = new StringBuilder((System.Configuration.ConfigurationManager.AppSettings["ElevationApiUrl"] ?? ELEVATION_API_URL) + "?locations=");

                    //fill req with locations
                    foreach (var coord in coordinates.Skip(batchStart).Take(apiAllowedLocationsCount))
                    {
                        // Invariant formatting keeps a dot as the decimal separator under any
                        // culture. Points are written as "lat,lng|".
                        requestContent.AppendFormat($"{coord.latitude.ToInvariantString()},{coord.longitude.ToInvariantString()}|");
                    }
                    //Remove the last |
                    requestContent.RemoveLast();
                    //Add apiKey to url
                    requestContent.Append($"&key={ELEVATION_API_KEY}");

                    //Get the response
                    var request = WebRequest.Create(requestContent.ToString());
                    using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false)) //IDisposable -> using
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            //Get the results object containing the elevations from the results
                            var results = JsonConvert.DeserializeObject<ElevationApiResponse>(streamReader.ReadToEnd());
                            // A batch without results adds nothing, so the returned list can hold
                            // fewer values than coordinates were passed in.
                            if (results.Results != null && results.Results.Any())
                            {
                                elevations.AddRange(results.Results.Select(x => x.Elevation));
                            }
                        }
                    }
                }

                return elevations;
            }

            /// <summary>
            /// Newtonsoft matches the JSON property names to these properties case-insensitively,
            /// so "results" and "elevation" map here.
            /// </summary>
            public class ElevationApiResponseResult
            {
                public double Elevation { get; set; }
            }

            public class ElevationApiResponse
            {
                public ZalnetecAltitudeApi.ElevationApiResponseResult[] Results { get; set; }
            }
        }
    
}
