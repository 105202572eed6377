/*
 * Sends HTTP requests to a remote web service through RestSharp. It fetches collection and
 * weighing events, uploads a note file, requests a tour folder export, downloads files and streams
 * progress of a SAP sync. Every request URL goes through GenerateUrl, which resolves a route
 * against the configured base address. GenerateUrl then appends a query from
 * GenerateQueryParameters that always carries customer, username and an auth token for the current
 * account. Most calls turn a non-OK response into an exception by reading the body as
 * ExceptionJsonObject through AwmJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.Waste.Weighing;
using zalnetec.awm.WebService.JsonObjects;
using Zalnetec.Library.Extensions;
using Newtonsoft.Json;
using RestSharp;
namespace zalnetec.awm.WebService
{
    public class AwmWebService
    {
        /// <summary>
        /// Base address that routes are resolved against. A route beginning with "../" moves up
        /// from its path.
        /// </summary>
        private readonly Uri baseUrl;
        /// <summary>
        /// Address that file identifiers are appended to in DownloadFile. No other request uses it.
        /// </summary>
        private readonly Uri downloadUrl;
        
        public AwmWebService()
        {
            // This sets a process-wide static strategy. From then on, every serialization through
            // RestSharp's SimpleJson writes camel-case field names, not only this instance's.
            SimpleJson.CurrentJsonSerializerStrategy = new CamelCaseJsonSerializationStrategy();
            // Both addresses are read from configuration when the service is created. An empty or
            // malformed setting makes the Uri constructor throw here.
            baseUrl = new Uri(PrisatraLibraryConfiguration.Instance.Developer.AwmWebServiceUrl);
            downloadUrl = new Uri(PrisatraLibraryConfiguration.Instance.Developer.AwmWebDownloadUrl);
        }

        protected string GenerateUrl(string route, string parameters = "")
        {
            // An empty parameters string is replaced by the credential-only query. So every URL
            // built here carries credentials, including calls that pass "".
            if (string.IsNullOrEmpty(parameters))
            {
                parameters = GenerateQueryParameters();
            }
            Uri fullUri = new Uri(baseUrl, route + parameters);

            return fullUri.AbsoluteUri;
        }

        protected string GenerateQueryParameters(List<(string, string)> parameters = null)
        {
            // The caller's list is extended in place. The three credential entries therefore
            // always follow the caller's own parameters.
            parameters ??= new List<(string, string)>();
            // A token is requested anew on every URL build, so each request triggers its own token
            // lookup.
            var authToken = Impl.Instance.ZalnetecAdmin.GetAuthTokenForWebAccess(
                Impl.Instance.Account.Customer,
                Impl.Instance.Account.Username);
            parameters.Add(("customer", HttpUtility.UrlEncode(Impl.Instance.Account.Customer)));
            parameters.Add(("username", HttpUtility.UrlEncode(Impl.Instance.Account.Username)));
            parameters.Add(("authToken", HttpUtility.UrlEncode(authToken)));
            System.Text.StringBuilder queryParameters = new System.Text.StringBuilder();
            // After the credential entries there are at least three pairs, so the query always
            // starts with "?".
            if (parameters.Count > 0)
            {
                queryParameters.Append("?");
            }
            foreach (var parameter in parameters)
            {
                // Values are inserted as given, and only the credential values are URL-encoded
                // here, so callers encode their own values as the date parameters do. Each pair is
                // followed by "&", which leaves one after the last pair.
                queryParameters.AppendFormat(parameter.Item1 + "=" + parameter.Item2 + "&");
            }
            if (queryParameters.Length > 0)
            {
                queryParameters.RemoveLast();
            }

            return queryParameters.ToString();
        }

        /// <summary>
        /// Envelope that the list endpoints reply with; only Items is read.
        /// </summary>
        public class GetPageResponse<T>
        {
            public List<T> Items { get; set; }
        }

        public IEnumerable<CollectionEvent> GetCollectionEvents(DateTime fromDate, DateTime untilDate, Vehicle vehicle = null)
        {
            // Starting at index 0 with a count of int.MaxValue asks for every event in the range
            // in one page. Dates are sent in the "yyyy-MM-dd HH:mm:ss" form.
            List<(string, string)> parameters = new List<(string, string)>
            {
                ("startIndex", "0"),
                ("count", int.MaxValue.ToString()),
                ("from", HttpUtility.UrlEncode(fromDate.ToString("yyyy-MM-dd HH:mm:ss"))),
                ("until", HttpUtility.UrlEncode(untilDate.ToString("yyyy-MM-dd HH:mm:ss"))),
            };

            // Without a vehicle no vehicles filter is sent, so events of all vehicles come back.
            if (vehicle != null)
            {
                parameters.Add(("vehicles", vehicle.Id.ToString()));
            }

            RestClient client = new RestClient();
            IRestRequest request = new RestRequest(GenerateUrl("collection-events", GenerateQueryParameters(parameters)), Method.GET);
            var restResponse = client.Get<GetPageResponse<zalnetec.awm.Waste.CollectionEvents.CollectionEvent>>(request);

            // Any status other than 200, including other 2xx codes, is treated as an error. The
            // server's message and trace are copied into the exception text.
            if (restResponse.StatusCode != HttpStatusCode.OK)
            {
                var exception = AwmJsonConverter.ConvertToException(restResponse.Content);
                throw new Exception("Ein Fehler bei der Abfrage von Leerungen ist aufgetreten:\r\n" + exception.Message + "\r\n" + exception.Trace);
            }
            List<CollectionEvent> collectionEvents = new List<CollectionEvent>();
            // A missing body or a missing Items list yields an empty list rather than null.
            if (restResponse.Data?.Items != null)
            {
                collectionEvents = new List<CollectionEvent>(restResponse.Data.Items);
                foreach (var collectionEvent in collectionEvents)
                {
                    // Event times are converted to local time before the list is returned.
                    collectionEvent.Time = collectionEvent.Time.ToLocalTime();
                }
            }
            return collectionEvents;
        }

        public List<WeighingEvent> GetWeighingEvents(DateTime fromDate, DateTime untilDate, Vehicle vehicle = null, Tour tour = null)
        {
            // The types filter is fixed to 1 for every weighing query.
            List<(string, string)> parameters = new List<(string, string)>
            {
                ("startIndex", "0"),
                ("count", int.MaxValue.ToString()),
                ("from", HttpUtility.UrlEncode(fromDate.ToString("yyyy-MM-dd HH:mm:ss"))),
                ("until", HttpUtility.UrlEncode(untilDate.ToString("yyyy-MM-dd HH:mm:ss"))),
                ("types", "1"),
            };

            if (vehicle != null)
            {
                parameters.Add(("vehicles", vehicle.Id.ToString()));
            }
            // A tour's two fractions are sent as repeated "fractions" parameters, for example
            // "fractions=3&fractions=7". A tour with neither fraction sends no fraction filter.
            if (tour != null && tour.FirstFraction != null)
            {
                parameters.Add(("fractions", tour.FirstFraction.Id.ToString()));
            }
            if (tour != null && tour.SecondFraction != null)
            {
                parameters.Add(("fractions", tour.SecondFraction.Id.ToString()));
            }

            IRestRequest request = new RestRequest(GenerateUrl("weighing-events", GenerateQueryParameters(parameters)), Method.GET);
            var client = new RestClient();
            var restResponse = client.Get<GetPageResponse<WeighingEvent>>(request);

            if (restResponse.StatusCode != HttpStatusCode.OK)
            {
                var exception = AwmJsonConverter.ConvertToException(restResponse.Content);
                throw new Exception("Ein Fehler bei der Abfrage von Wiegungen ist aufgetreten:\r\n" + exception.Message + "\r\n" + exception.Trace);
            }
            List<WeighingEvent> weighings = new List<WeighingEvent>();
            if (restResponse.Data?.Items != null)
            {
                weighings = new List<WeighingEvent>(restResponse.Data.Items);
                foreach (var weighingEvent in weighings)
                {
                    weighingEvent.Time = weighingEvent.Time.ToLocalTime();
                }
                // The tour id itself is never sent to the server. Results are narrowed by TourId
                // on the client after download, so a tour limits both the fraction query and the
                // returned list.
                if (tour != null)
                {
                    weighings = weighings.Where(e => e.TourId == tour.Id).ToList();
                }
            }
            return weighings;
        }

        public List<Note> ImportTortaTixNotes(string fileName)
        {
            var list = new List<Note>();

            RestClient client = new RestClient();
            // Passing "" still yields the credential query through GenerateUrl.
            IRestRequest request = new RestRequest(GenerateUrl("import-tortatix-notes", ""), Method.POST);
            // The whole file is read into memory and uploaded as the multipart field "importfile"
            // with a gzip content type. A missing file makes File.ReadAllBytes throw before any
            // request is sent.
            request.AddFileBytes("importfile", File.ReadAllBytes(fileName), fileName, "application/x-gzip");

            IRestResponse<List<NoteJsonObject>> response = client.Execute<List<NoteJsonObject>>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Each returned note object is mapped to a Note through AwmJsonConverter.Convert,
                // keeping the server's order.
                foreach (var noteJson in response.Data)
                {
                    list.Add(AwmJsonConverter.Convert(noteJson));
                }
            }
            else
            {
                var exception = AwmJsonConverter.ConvertToException(response.Content);
                throw new Exception("Fehler am Server:\r\n" + exception.Message + "\r\n" + exception.Trace);
            }

            return list;
        }

        public async Task<string> GetTourFolderExportGuid(TourFolderExportRequest tourFolderExportRequest)
        {
            var client = new RestClient();
            IRestRequest request = new RestRequest(GenerateUrl("tour-folder-export", ""), Method.POST);
            // The request object is sent as the JSON body. On status 200, the response body is
            // deserialized as a string and returned.
            request.AddJsonBody(tourFolderExportRequest);
            var response = await client.ExecuteAsync<string>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var exception = AwmJsonConverter.ConvertToException(response.Content);
                throw new Exception("Beim Erstellen der Tourmappe ist ein Fehler aufgetreten:\r\n" + exception.Message + "\r\n" + exception.Trace);
            }

            return response.Data;
        }

        public async Task<(string, byte[])> DownloadFile(string fileGuid)
        {
            RestClient downloadClient = new RestClient();
            // The file id is appended after a slash to the text of the download address.
            IRestRequest downloadRequest = new RestRequest(string.Format("{0}/{1}", downloadUrl, fileGuid), Method.GET);
            var restResponseFileDownload = await downloadClient.ExecuteAsync<string>(downloadRequest);
            // The Content-Disposition header is matched by name, ignoring case. If it is absent,
            // the method throws before any parsing.
            var contentDisposition = restResponseFileDownload.Headers.ToList().Find(header => header.Name != null && header.Name.Equals("Content-Disposition", StringComparison.InvariantCultureIgnoreCase))?.Value?.ToString();
            if (contentDisposition == null)
            {
                throw new Exception("Die Header-Informationen sind nicht vollständig");
            }
            var isFileParsed = System.Net.Http.Headers.ContentDispositionHeaderValue.TryParse(contentDisposition, out var parsedFileName);
            // Surrounding double quotes are trimmed, so "\"report.pdf\"" becomes "report.pdf".
            var fileName = parsedFileName?.FileName?.Trim('\"');
            if (fileName == null || !isFileParsed)
            {
                throw new Exception("Im Header konnte kein Dateiname ausgelesen werden");
            }

            // Returns the parsed file name together with the raw response bytes.
            return (fileName, restResponseFileDownload.RawBytes);
        }

        /// <summary>
        /// Sync the container plans of the given clusters back to SAP and report
        /// each step sent by the server.
        /// </summary>
        public async Task SyncContainerPlansBackToSap(IReadOnlyList<int> clusterIds, Action<string> onStepUpdate)
        {
            // The leading "../" leaves the base address's last path segment, so this endpoint sits
            // beside the base route rather than under it. The default parameters add the
            // credential query.
            var request = new RestRequest($"{GenerateUrl("../gcc/sap-sync/sync-container-plans-back")}", Method.POST);
            request.AddJsonBody(clusterIds);
            // The response is read as a stream of server-sent-event lines. Only lines starting
            // with "data: " are handled: the six-character prefix is cut off and the rest is
            // deserialized as an OperationReportStep. Its Message is passed to the callback as
            // each line arrives, and all other lines are ignored.
            request.ResponseWriter = responseStream =>
            {
                using var reader = new StreamReader(responseStream);
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (line?.StartsWith("data: ") == true)
                    {
                        var data = line.Substring(6);
                        var step = JsonConvert.DeserializeObject<OperationReportStep>(data);
                        onStepUpdate?.Invoke(step.Message);
                    }
                }
            };
            // A timeout of -1 lets the streamed response run as long as the server keeps sending.
            var client = new RestClient {Timeout = -1};
            var response = await client.ExecuteAsync(request);

            // Only the status is checked here, since the step messages have already gone to the
            // callback by then.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Beim Übertragen der Planungsdaten zu SAP ist ein Fehler aufgetreten.");
            }
        }
    }

    public class CamelCaseJsonSerializationStrategy : PocoJsonSerializerStrategy
    {
        /// <summary>
        /// Only the first character is lowered, so "TourId" becomes "tourId" and "ID" becomes "iD".
        /// </summary>
        protected override string MapClrMemberNameToJsonFieldName(string clrPropertyName)
        {
            return char.ToLower(clrPropertyName[0]) + clrPropertyName.Substring(1);
        }
    }
}
