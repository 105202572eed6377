/*
 * Builds a truck-route query for a remote routing service and turns its key=value reply into
 * directions that are passed to a callback. Save writes the stops and the fixed service parameters
 * as one ASCII query string, signed when a client id is set. Load reads the reply, ParseResponse
 * fills the directions list, and BuildDirections merges that list into one point array with
 * movements that index into it. The directions list is never cleared, so a second Load on the same
 * instance would append to directions already parsed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
    class RouteRequest : IStreamSerializable
    {
        RouteStop[] stops;
        string clientId;
        string sharedSecretKey;
        /// <summary>
        /// Zero means unset. See TimeoutMilliseconds for the value used in that case.
        /// </summary>
        int timeoutMilliseconds;
        Action<Directions> directionsCallback;
        /// <summary>
        /// Filled by ParseResponse in reply order and read by BuildDirections.
        /// </summary>
        List<RouteDirection> directions;

        public RouteRequest(RouteStop[] routeStops, string routeClientId, string routeSharedSecretKey, Action<Directions> callback)
        {
            clientId = routeClientId; //clientId
            sharedSecretKey = routeSharedSecretKey; //sharedSecretKey
            stops = routeStops; //stops            
            timeoutMilliseconds = 0; 
            directionsCallback = callback;
            directions = new List<RouteDirection>();
        }

        /// <summary>
        /// These parameters are appended to every query after the stop coordinates.
        /// </summary>
        Dictionary<string, string> GetServiceParameters()
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            a.Add("Service", "Route::GetTruckRoute");
            a.Add("OutputTurnAngles", "Enable");
            a.Add("OutputPointList", "Enable");
            a.Add("PointListFormat", "Big");
            a.Add("RouteType", "custom");
            a.Add("Units", "Metric");
            return a;
        }

        /// <summary>
        /// The points of all directions are concatenated in order, and c tracks where each
        /// direction's first point sits in that array. With directions of 3, 1 and 2 points, the
        /// departure gives movements (0,0) and a turn (1,2), the next direction gives (3,3) and the
        /// last gives (4,5).
        /// </summary>
        Directions BuildDirections()
        {
            var a = new List<LatLon>();
            foreach (var direction in directions)
                a.AddRange(direction.Points);

            DirectionsFactory b = new DirectionsFactory(a.ToArray());

            int c = 0;
            foreach (var direction in directions) {
                if (direction.Type == MovementType.Depart) {
                    b.AddMovement(c, c, direction.Type, direction.Info);
                    if (direction.Points.Count > 1) // the server may return a long departure direction; its remaining points become a turn movement
                        b.AddMovement(c + 1, c + direction.Points.Count - 1, MovementType.Turn, direction.Info);
                } else
                    b.AddMovement(c, c + direction.Points.Count - 1, direction.Type, direction.Info);
                c += direction.Points.Count;
            }

            var d = b.GenerateDirections();            
            return d;
        }

        /// <summary>
        /// Each hash byte becomes two lowercase hex digits, so the result is always 32 characters.
        /// </summary>
        private static string Md5Hex(string text)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(text));
            var builder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                builder.Append(hash[i].ToString("x2"));
            return builder.ToString();
        }

        public void Save(Stream stream)
        {           
            var query = new StringBuilder(String.Format("Config={0}", clientId));

            // An empty client id sends no Signature parameter.
            if (clientId.Length > 0) {
                var sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
                // The whole seconds since the Unix epoch, written in lowercase hex without
                // padding; for example, 255 seconds would give "ff".
                String timestamp = ((Int32)(sinceEpoch.TotalSeconds)).ToString("x");
                String signatureInput = sharedSecretKey + timestamp + clientId;
                String signatureHash = Md5Hex(signatureInput);
                // The signature is the hex timestamp followed by the hash of key, timestamp and
                // client id, in that order.
                query.Append(String.Format("&Signature={0}{1}", timestamp, signatureHash));
            }

            query.Append(String.Format("&ClientId={0}", clientId));

            // Stops are numbered from zero in array order: Addr0_Lon, Addr0_Lat, Addr1_Lon, and so
            // on.
            for (int i = 0; i < stops.Length; i++) {
                // Values are not escaped; coordinates are formatted with the invariant culture.
                query.Append(String.Format("&Addr{0}_Lon={1}", i, stops[i].Point.Lon.ToString(CultureInfo.InvariantCulture)));
                query.Append(String.Format("&Addr{0}_Lat={1}", i, stops[i].Point.Lat.ToString(CultureInfo.InvariantCulture)));
            }
            foreach (var kvp in GetServiceParameters())
                query.Append(String.Format("&{0}={1}", kvp.Key, kvp.Value));
            // Encoding.ASCII replaces any non-ASCII character with '?'.
            var bytes = Encoding.ASCII.GetBytes(query.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Only lines with at least one character before the first '=' are kept, and the value
        /// keeps everything after that '=', including any further '='. A repeated key keeps its
        /// last value. Disposing the reader also closes the stream. The callback runs only if
        /// parsing succeeds; otherwise the exception propagates to the caller.
        /// </summary>
        public void Load(Stream stream)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (StreamReader re = new StreamReader(stream)) {
                while (re.Peek() >= 0) {
                    String line = re.ReadLine();
                    int separatorPos = line.IndexOf("=");
                    if (separatorPos > 0) {
                        String key = line.Substring(0, separatorPos);
                        String value = line.Substring(separatorPos + 1);
                        values[key] = value;
                    }
                }                
            }
            ParseResponse(values);
            directionsCallback(BuildDirections());            
        }

        private void ParseResponse(Dictionary<string, string> values)
        {
            if (values.ContainsKey("ErrorMessage"))
                throw new NavigoServiceFailedException(values["ErrorMessage"]);
            // Directions must be numbered consecutively from Dir0, because parsing stops at the
            // first missing index.
            for (int i = 0; values.ContainsKey(String.Format("Dir{0}_Type", i)); i++)
            {
                var direction = new RouteDirection();
                String type = values[String.Format("Dir{0}_Type", i)].ToLower();
                if (type.Equals("origin"))
                    direction.Type = MovementType.Depart;
                else if (type.Equals("navigation"))
                    direction.Type = MovementType.Turn;
                else if (type.Equals("destination"))
                    direction.Type = MovementType.Arrive;
                else
                    throw new NavigoServiceFailedException(String.Format("Response contained an unknown direction type \"{0}\"", type));

                // A point list takes precedence over a single Lat/Lon pair. Its points are
                // separated by spaces, and each is "lon,lat", which is swapped to "lat,lon" before
                // LatLon parses it.
                if (values.ContainsKey(String.Format("Dir{0}_PointList", i))) {
                    String pointList = values[String.Format("Dir{0}_PointList", i)];
                    string[] points = pointList.Split(' ');
                    foreach (var point in points)
                    {
                        String[] coordinates = point.Split(',');                        
                        direction.Points.Add(new LatLon(coordinates[1] + "," + coordinates[0]));
                    }
                }                
                else if (values.ContainsKey(String.Format("Dir{0}_Lat", i)) && values.ContainsKey(String.Format("Dir{0}_Lon", i)))
                {
                    var location = new LatLon(values[String.Format("Dir{0}_Lat", i)] + "," + values[String.Format("Dir{0}_Lon", i)]);
                    direction.Points.Add(location);
                }

                if (values.ContainsKey(String.Format("Dir{0}_Speed", i)))
                    direction.Info.SetSpeedLimit(Int32.Parse(values[String.Format("Dir{0}_Speed", i)]), SpeedUnit.KilometersPerHour);
                else
                    direction.Info.SetSpeedLimit(1, SpeedUnit.KilometersPerHour);
                if (values.ContainsKey(String.Format("Dir{0}_Length", i)))
                    direction.Length = Int32.Parse(values[String.Format("Dir{0}_Length", i)]);
                if (values.ContainsKey(String.Format("Dir{0}_ArrivalBearing", i)))
                    direction.Info.EntryHeading = Int32.Parse(values[String.Format("Dir{0}_ArrivalBearing", i)]);
                if (values.ContainsKey(String.Format("Dir{0}_DepartureBearing", i)))
                    direction.Info.ExitHeading = Int32.Parse(values[String.Format("Dir{0}_DepartureBearing", i)]);
                directions.Add(direction);
            }

            // A Warning message, if the reply has one, is reported in preference to the generic
            // message.
            if (directions.Count == 0)
            {
               
                if (values.ContainsKey("Warning"))
                    throw new NavigoServiceFailedException("Warning: " + values["Warning"]);
                throw new NavigoServiceFailedException("Could not parse a route from the server's response");
            }

            if (directions[directions.Count - 1].Type != MovementType.Arrive)
                throw new NavigoServiceFailedException("Last direction was not a destination");

            // LatLon.Empty marks that there is no previous direction yet, so the first direction
            // keeps its own start point.
            LatLon previousEnd = LatLon.Empty;
            foreach (var direction in directions)
            {
                if (previousEnd != LatLon.Empty && direction.Points[0] != previousEnd) // Start each direction where the previous one ended
                    direction.Points[0] = previousEnd;
                previousEnd = direction.Points[direction.Points.Count - 1];
            }
        }
        public int TimeoutMilliseconds
        {
            get {
                // An unset (zero) timeout falls back to 20000 per stop, e.g. 3 stops give 60000.
                return timeoutMilliseconds == 0 ? stops.Length * 20000 : timeoutMilliseconds;
            }
            set {
                timeoutMilliseconds = value;
            }
        }
    }
}
