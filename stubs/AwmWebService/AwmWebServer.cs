// Stand-in of the awm web service: answers the routes that awm's AwmWebService calls.
// GET collection-events and GET weighing-events page through the collection_event and weighing_event
// tables of the awm database (filters from, until, vehicles, types, fractions; startIndex, count) and
// answer {"items":[…]}, times in UTC. Every call needs the customer, username and authToken parameters
// (401 without). POST import-tortatix-notes reads the uploaded .xlsx file "importfile" through ClosedXML (first
// sheet: a header row, then one note a row with the columns time, latitude, longitude, group, text) and answers
// its notes. POST tour-folder-export makes the tour folder file (Tourmappe.csv: one line per cluster with its
// images) and answers its id, which GET {parent of prefix}files/{id} serves as an attachment (no sign-in).
// The SAP sync (SAP is a host program: a plain stand-in) streams one step "data: {timestamp,message}" per
// cluster id sent, the cluster named (as awm names it) by its tour. Errors carry the body {"message","trace"}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ClosedXML.Excel;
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

        private static readonly Encoding Bytes = Encoding.GetEncoding("ISO-8859-1");

        private readonly string _basePath;
        private readonly string _filesPath;
        private readonly string _connectionString;
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();

        /// <param name="prefix">e.g. http://127.0.0.1:5084/api/awm-desktop/</param>
        /// <param name="connectionString">The awm database.</param>
        public AwmWebServer(string prefix, string connectionString)
            // The SAP sync route lies one segment above the base ("../gcc/sap-sync/…"), so the listener
            // takes the parent path as well.
            : base(new Uri(new Uri(prefix), "..").AbsoluteUri)
        {
            _basePath = new Uri(prefix).AbsolutePath.TrimEnd('/');
            _filesPath = new Uri(new Uri(prefix), "../files/").AbsolutePath;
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
                if (request.HttpMethod == "GET" && path.StartsWith(_filesPath))
                {
                    Download(context.Response, path.Substring(_filesPath.Length).Trim('/'));
                }
                else if (string.IsNullOrEmpty(query["customer"]) || string.IsNullOrEmpty(query["username"]) || string.IsNullOrEmpty(query["authToken"]))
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
                else if (request.HttpMethod == "POST" && route == "import-tortatix-notes")
                {
                    Write(context.Response, 200, ReadNotes(ReadUpload(request, "importfile")), JsonSettings);
                }
                else if (request.HttpMethod == "POST" && route == "tour-folder-export")
                {
                    Write(context.Response, 200, ExportTourFolder(ReadBody(request)), JsonSettings);
                }
                else if (request.HttpMethod == "POST" && route.EndsWith("/sap-sync/sync-container-plans-back"))
                {
                    SyncToSap(context.Response, JsonConvert.DeserializeObject<List<int>>(ReadBody(request)));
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

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The bytes of the multipart/form-data part of that name.</summary>
        private static byte[] ReadUpload(HttpListenerRequest request, string name)
        {
            var boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            // ISO-8859-1 maps every byte to one char and back.
            foreach (var part in Bytes.GetString(body.ToArray()).Split(new[] { boundary }, StringSplitOptions.None))
            {
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd >= 0 && part.Substring(0, headerEnd).Contains($"name=\"{name}\""))
                {
                    return Bytes.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
                }
            }

            throw new InvalidDataException($"Die Anfrage enthält keine Datei '{name}'.");
        }

        private static List<object> ReadNotes(byte[] file)
        {
            var notes = new List<object>();
            using (var workbook = new XLWorkbook(new MemoryStream(file)))
            {
                foreach (var row in workbook.Worksheet(1).RowsUsed().Skip(1))
                {
                    notes.Add(new
                    {
                        Id = 0,
                        LastChange = DateTime.Now,
                        Groupname = row.Cell(4).GetString(),
                        CreationDate = row.Cell(1).GetValue<DateTime>(),
                        Text = row.Cell(5).GetString(),
                        Latitude = row.Cell(2).GetValue<double>(),
                        Longitude = row.Cell(3).GetValue<double>(),
                        EditState = 0
                    });
                }
            }

            return notes;
        }

        private string ExportTourFolder(string json)
        {
            var text = new StringBuilder("Abfuhrgebiet;Bilder\r\n");
            foreach (var cluster in JsonConvert.DeserializeAnonymousType(json, new { Data = new[] { new { ClusterId = 0, Images = new string[0] } } }).Data)
            {
                text.Append(cluster.ClusterId.ToString(CultureInfo.InvariantCulture)).Append(';').Append(string.Join(",", cluster.Images ?? new string[0])).Append("\r\n");
            }

            var id = Guid.NewGuid().ToString("N");
            _files[id] = Encoding.UTF8.GetBytes(text.ToString());
            return id;
        }

        private void Download(HttpListenerResponse response, string id)
        {
            if (!_files.TryGetValue(id, out var bytes))
            {
                WriteError(response, 404, $"Die Datei '{id}' gibt es nicht.");
                return;
            }

            response.AddHeader("Content-Disposition", "attachment; filename=\"Tourmappe.csv\"");
            response.ContentType = "text/csv";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private void SyncToSap(HttpListenerResponse response, List<int> clusterIds)
        {
            var names = new Dictionary<int, string>();
            using (var connection = new MySqlConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT c.id, t.name FROM cluster AS c LEFT JOIN tour AS t ON t.id = c.id_tour WHERE 1 = 1" + InFilter(command, "c.id", "cluster", clusterIds.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToArray());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names[reader.GetInt32(0)] = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    }
                }
            }

            var missing = clusterIds.Where(id => !names.ContainsKey(id)).ToList();
            if (missing.Count > 0)
            {
                WriteError(response, 404, $"Unbekannte Abfuhrgebiete: {string.Join(", ", missing)}");
                return;
            }

            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            using (var writer = new StreamWriter(response.OutputStream, new UTF8Encoding(false)))
            {
                foreach (var id in clusterIds)
                {
                    var step = new { Timestamp = DateTime.Now, Message = $"Abfuhrgebiet '{names[id]}' ({id}) an SAP übertragen" };
                    writer.Write("data: " + JsonConvert.SerializeObject(step, JsonSettings) + "\n\n");
                    writer.Flush();
                }
            }

            response.Close();
        }

        private static void WriteError(HttpListenerResponse response, int status, string message, string trace = "")
        {
            Write(response, status, new { Message = message, Trace = trace }, JsonSettings);
        }

    }
}
