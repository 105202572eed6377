// Stand-in of the awm web service: answers the routes that awm's AwmWebService calls.
// GET collection-events and GET weighing-events page through the collection_event and weighing_event
// tables of the awm database (filters from, until, vehicles, types, fractions; startIndex, count) and
// answer {"items":[…]}, times in UTC. Every call needs the customer, username and authToken parameters
// (401 without). The notes import, tour folder export, file download and SAP sync have no data source
// here and answer 501. Errors carry the body {"message","trace"}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AwmWebServiceStandIn
{
    public sealed class AwmWebServer : StandIns.LoopbackServer
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly string _basePath;
        private readonly string _connectionString;

        /// <param name="prefix">e.g. http://127.0.0.1:5084/api/awm-desktop/</param>
        /// <param name="connectionString">The awm database.</param>
        public AwmWebServer(string prefix, string connectionString)
            // The SAP sync route lies one segment above the base ("../gcc/sap-sync/…"), so the listener
            // takes the parent path as well.
            : base(new Uri(new Uri(prefix), "..").AbsoluteUri)
        {
            _basePath = new Uri(prefix).AbsolutePath.TrimEnd('/');
            _connectionString = connectionString;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var route = path.StartsWith(_basePath + "/") ? path.Substring(_basePath.Length + 1) : path;
            var query = request.QueryString;
            try
            {
                if (string.IsNullOrEmpty(query["customer"]) || string.IsNullOrEmpty(query["username"]) || string.IsNullOrEmpty(query["authToken"]))
                {
                    WriteError(context.Response, 401, "Kunde, Benutzer und Token werden benötigt.");
                }
                else if (request.HttpMethod == "GET" && route == "collection-events")
                {
                    Write(context.Response, 200, new { items = GetCollectionEvents(query) }, JsonSettings);
                }
                else if (request.HttpMethod == "GET" && route == "weighing-events")
                {
                    Write(context.Response, 200, new { items = GetWeighingEvents(query) }, JsonSettings);
                }
                else if (route == "import-tortatix-notes" || route == "tour-folder-export" || route.EndsWith("/sap-sync/sync-container-plans-back"))
                {
                    WriteError(context.Response, 501, $"Die Route '{route}' wird vom Stand-in des awm-Webservice nicht bedient.");
                }
                else
                {
                    WriteError(context.Response, 404, $"Unbekannte Route: {request.HttpMethod} {route}");
                }
            }
            catch (Exception exception)
            {
                WriteError(context.Response, 500, exception.Message, exception.StackTrace);
            }
        }

        private List<object> GetCollectionEvents(NameValueCollection query)
        {
            var items = new List<object>();
            using (var connection = new MySqlConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT id, time, weight, chipnumber, is_locked, latitude, longitude, id_vehicle FROM collection_event WHERE time >= @from AND time <= @until"
                    + InFilter(command, "id_vehicle", "vehicle", query.GetValues("vehicles"))
                    + Page(command, query);
                AddPeriod(command, query);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(new
                        {
                            Id = reader.GetInt32(0),
                            Time = ToUtc(reader.GetDateTime(1)),
                            Weight = reader.IsDBNull(2) ? 0m : Convert.ToDecimal(reader.GetValue(2)),
                            Chipnumber = reader.IsDBNull(3) ? "" : reader.GetString(3),
                            IsLocked = !reader.IsDBNull(4) && Convert.ToBoolean(reader.GetValue(4)),
                            Latitude = reader.GetDouble(5),
                            Longitude = reader.GetDouble(6),
                            VehicleId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7)
                        });
                    }
                }
            }

            return items;
        }

        private List<object> GetWeighingEvents(NameValueCollection query)
        {
            var items = new List<object>();
            using (var connection = new MySqlConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT weight_net, time, vehicle_id, tour_id, fraction_id FROM weighing_event WHERE time >= @from AND time <= @until"
                    + InFilter(command, "weighing_event_type", "type", query.GetValues("types"))
                    + InFilter(command, "vehicle_id", "vehicle", query.GetValues("vehicles"))
                    + InFilter(command, "fraction_id", "fraction", query.GetValues("fractions"))
                    + Page(command, query);
                AddPeriod(command, query);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(new
                        {
                            WeightNet = reader.IsDBNull(0) ? 0d : reader.GetDouble(0),
                            Time = ToUtc(reader.GetDateTime(1)),
                            VehicleId = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                            TourId = reader.IsDBNull(3) ? 0 : reader.GetInt32(3),
                            FractionId = reader.IsDBNull(4) ? 0 : reader.GetInt32(4)
                        });
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// from and until are local times "yyyy-MM-dd HH:mm:ss", as the database keeps them.
        /// </summary>
        private static void AddPeriod(MySqlCommand command, NameValueCollection query)
        {
            command.Parameters.AddWithValue("@from", DateTime.ParseExact(query["from"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            command.Parameters.AddWithValue("@until", DateTime.ParseExact(query["until"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A key given once or more restricts the column to the given ids; an absent key does not filter.
        /// </summary>
        private static string InFilter(MySqlCommand command, string column, string name, string[] values)
        {
            if (values == null || values.Length == 0)
            {
                return "";
            }

            var names = new List<string>();
            foreach (var value in values.SelectMany(v => v.Split(',')))
            {
                var parameter = $"@{name}{names.Count}";
                command.Parameters.AddWithValue(parameter, int.Parse(value, CultureInfo.InvariantCulture));
                names.Add(parameter);
            }

            return $" AND {column} IN ({string.Join(", ", names)})";
        }

        private static string Page(MySqlCommand command, NameValueCollection query)
        {
            command.Parameters.AddWithValue("@startIndex", int.Parse(query["startIndex"] ?? "0", CultureInfo.InvariantCulture));
            command.Parameters.AddWithValue("@count", int.Parse(query["count"] ?? int.MaxValue.ToString(), CultureInfo.InvariantCulture));
            return " ORDER BY time, id LIMIT @startIndex, @count";
        }

        private static DateTime ToUtc(DateTime local)
        {
            return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
        }

        private static void WriteError(HttpListenerResponse response, int status, string message, string trace = "")
        {
            Write(response, status, new { Message = message, Trace = trace }, JsonSettings);
        }

    }
}
