using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using NativeInterop;
using Xunit;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Clustering;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.CDOLT;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.Facade;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Tests
{
    public class GeoStreamTests
    {
        [Fact]
        public void JsonGeocoderAnswersARequestWithTheLicenceRefusal()
        {
            var body = new StringWriter();
            var response = new HttpResponse(body);
            var context = new HttpContext(new HttpRequest("", "http://localhost/geostream/json", ""), response);

            var handler = new JSONGeocoder();
            bool called = false;
            var result = handler.BeginProcessRequest(context, r => called = true, null);
            handler.EndProcessRequest(result);

            Assert.True(called);
            Assert.Equal(500, response.StatusCode);
            Assert.Equal("An internal error occurred in GeoStream: Failed to validate license", body.ToString());
        }

        [Fact]
        public void RequestReadsBackAsTheServerTakesIt()
        {
            var formatter = new InternalJSONFormatter();
            var text = new MemoryStream();
            formatter.Serialize(text, new JSONRequest("GeoCode", null, new object[] { "Stephansplatz 1, 1010 Wien", "Austria" }, 7), InternalJSONFormatter.JSONFormat.StandardJSON);
            text.Position = 0;

            var request = (JSONRequest)formatter.Deserialize(formatter.Tokenize(text), JSONDeserializeStage.Quick);

            Assert.Equal("GeoCode", request.method);
            Assert.Equal(7, request.id);
            Assert.Equal(new object[] { "Stephansplatz 1, 1010 Wien", "Austria" }, request.parameters);
        }

        [Fact]
        public void TiledLayerWithoutARetinaAddressInitialisesAndServesRetinaTiles()
        {
            // A layers.config entry that gives no RetinaUrl.
            var layer = new XyzLayer { Name = "Basemap", UrlString = "https://tiles.example/{z}/{x}/{y}.png" };

            layer.Initialize();

            Assert.Null(layer.RetinaUrl);
            // A display-scale-2 tile of that layer falls back to its normal address.
            Assert.Null(Record.Exception(() => new XyzTileFetcher(layer, 5, 2, 3, true, GeoStreamSettings.GeoStreamLog)));
        }

        [Fact]
        public void CsvStatisticsKeepTheDecimalPointUnderAnAustrianCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                var view = new StatView("Load", "", "load", null, null);
                var block = new StatBlock(new DateTime(2024, 1, 2, 3, 4, 5), new List<string> { "load" }, new List<double> { 1.5 });

                Assert.Equal("Date,Load\r\n2024-01-02T03:04:05,1.5", new CsvStatFormatter().BuildStatReport(new List<StatView> { view }, new List<StatBlock> { block }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void JsonObjectThatHoldsItselfIsRefused()
        {
            var tour = new JSONObject();
            tour["next"] = tour;
            Assert.Throws<Exceptions.CircularReferenceException>(() => JSONFormatter.Serialize(tour));
        }

        [Fact]
        public void AddressesHeldByAJsonObjectReadBackAsAddresses()
        {
            var stop = new OneLineAddressData("Stephansplatz 1, 1010 Wien", Country.Austria);
            var tour = new JSONObject { { "start", stop }, { "stops", new JSONArray { stop } } };
            Assert.Same(stop, tour.Get<OneLineAddressData>("start", null));

            var back = new JSONObject(new Nii.JSON.JSONObject(JSONFormatter.Serialize(tour)));
            var read = JSONFormatter.DeserializeObject<OneLineAddressData>((JSONObject)((JSONArray)back["stops"])[0]);
            Assert.Equal("Stephansplatz 1, 1010 Wien", read.FullAddress);
        }

        [Fact]
        public void IPv4RangeHoldsItsMappedAddressesOnly()
        {
            var range = NativeInterop.IPRange.Parse("10.0.0.0/8");

            Assert.True(range.Contains(IPAddress.Parse("::ffff:10.1.2.3")));
            Assert.False(range.Contains(IPAddress.Parse("::1")));
            Assert.True(NativeInterop.IPRange.Parse("::ffff:10.0.0.0/104").Contains(IPAddress.Parse("10.1.2.3")));
        }

        [Fact]
        public void RepositoryWithAFolderReachedByTwoPathsLoads()
        {
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml("<Repository>" +
                "<DataFolder Name='a'><DataSetReference Name='b'/><DataSetReference Name='c'/></DataFolder>" +
                "<DataFolder Name='b'><DataSetReference Name='d'/></DataFolder>" +
                "<DataFolder Name='c'><DataSetReference Name='d'/></DataFolder>" +
                "<DataFolder Name='d'/></Repository>");

            var read = new NativeInterop.RepositoryReader().Read(xml.DocumentElement, Path.GetTempPath());

            Assert.Equal(4, read.Count);
        }

        [Fact]
        public void LayerWithTheProportionCheckSwitchedOffStillCountsFailures()
        {
            // A negative sample size switches the proportion check off; the consecutive-failure
            // check still reduces the timeout after three failed fetches.
            var layer = new WmsLayer { UnresponsiveErrorSampleSize = -1 };

            for (int i = 0; i < 3; i++)
                layer.RecordFetchOutcome(false);

            Assert.Equal(TimeSpan.FromSeconds(10), layer.EffectiveRequestTimeout);
        }

        [Fact]
        public void UploadedLayerKeepsItsDisplayName()
        {
            var uploaded = new CustomLayer { Name = "bins_2024", DisplayName = "Bins 2024" };

            var listed = new CDOLTLayer(uploaded, "7_bins.gbfs", "7_bins.cam").ToCustomLayer();

            Assert.Equal("bins_2024", listed.Name);
            Assert.Equal("Bins 2024", listed.DisplayName);
        }

        [Fact]
        public void FacadeSettingsWithAMalformedIssuerLoad()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(path, "<Facade><Service Name='awm'/><NamedLinkDistanceThreshold Value='25'/>" +
                "<Issuers><Issuer Url='not a url'/></Issuers></Facade>");
            try
            {
                Assert.True(FacadeSettings.TryLoadSettings(path));
                Assert.False(FacadeSettings.RequestsPending());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ProxyRelaysAChunkedAnswerToAGetRequest()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                string method = null;
                listener.BeginGetContext(ar =>
                {
                    var remote = listener.EndGetContext(ar);
                    method = remote.Request.HttpMethod;
                    remote.Response.SendChunked = true;
                    var answer = Encoding.UTF8.GetBytes("{\"result\":7}");
                    remote.Response.OutputStream.Write(answer, 0, answer.Length);
                    remote.Response.Close();
                }, null);
                var body = new StringWriter();
                var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", Path.GetTempPath(), "json", "", body));
                var done = new ManualResetEvent(false);

                new HttpRequestProxy().BeginRedirect("http://127.0.0.1:" + port + "/json", new MemoryStream(), context.Request, context.Response, new NullLogger(), ar => done.Set());

                Assert.True(done.WaitOne(10000));
                Assert.Equal("GET", method);
                context.Response.Flush();
                Assert.Equal("{\"result\":7}", body.ToString());
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ProxyToAWorkerThatRefusesCompletesAndEndRedirectThrows()
        {
            var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", Path.GetTempPath(), "json", "", new StringWriter()));
            var proxy = new HttpRequestProxy();
            var done = new ManualResetEvent(false);

            var started = proxy.BeginRedirect("http://127.0.0.1:" + FreePort() + "/json", new MemoryStream(), context.Request, context.Response, new NullLogger(), ar => done.Set());

            Assert.True(done.WaitOne(10000));
            Assert.Throws<WebException>(() => proxy.EndRedirect(started));
        }

        [Fact]
        public void FormPostedJsonKeepsItsAccentedLetters()
        {
            var json = "{\"method\":\"GeoCode\",\"params\":[\"Mariahilfer Straße 1, 1060 Wien\",\"Austria\"],\"id\":1}";
            var handler = new RequestReadingHandler(new HttpContext(new FormPost("JSON-RPC=" + HttpUtility.UrlEncode(json, Encoding.UTF8))));

            Assert.Equal(json, new StreamReader(handler.ReadRequest(), Encoding.UTF8).ReadToEnd());
        }

        private class FormPost : System.Web.Hosting.SimpleWorkerRequest
        {
            private readonly byte[] body;

            public FormPost(string form) : base("/", Path.GetTempPath(), "json", "", new StringWriter())
            {
                body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength)
                    return body.Length.ToString(CultureInfo.InvariantCulture);
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }

        private class RequestReadingHandler : JSONHandler
        {
            public RequestReadingHandler(HttpContext context)
            {
                method = context.Request.HttpMethod;
                Request = context.Request;
            }

            public Stream ReadRequest()
            {
                return GetRequestStream();
            }
        }

        [Fact]
        public void VectorSuperTileThatWasNeverRenderedDisposes()
        {
            new UnrenderedVectorSuperTile().Dispose();
        }

        private class UnrenderedVectorSuperTile : LocalMapVectorSuperTile
        {
        }

        [Fact]
        public void ServerStatisticsStartAndCountALocationSearchWithItsTime()
        {
            // The worker pools size themselves by this variable, which Windows sets.
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
            StatBlock block = GeoStreamStatistics.Collector.GetCurrentStatBlock();
            double searches = block.GetStatValue("LocationSearchesPerformed");
            double time = block.GetStatValue("LocationSearchesPerformedTimeMs");

            GeoStreamStatistics.RecordLocationSearchTime(TimeSpan.FromMilliseconds(40));

            Assert.Equal(searches + 1, block.GetStatValue("LocationSearchesPerformed"));
            Assert.Equal(time + 40, block.GetStatValue("LocationSearchesPerformedTimeMs"));
        }

        [Fact]
        public void RemoteClusterLayerAnswersTheFirstRequestForClusters()
        {
            using (var server = new ClusterServer(request => 200))
            {
                var layer = new RemoteClusterLayer(server.Uri);
                var asked = layer.BeginGetClusters(256, new BoundingBox(new LatLon(48.1, 16.3), new LatLon(48.3, 16.5)), null, null);

                Assert.True(asked.AsyncWaitHandle.WaitOne(10000));
                Assert.Empty(layer.EndGetClusters(asked).Clusters);
                layer.Dispose();
            }
        }

        [Fact]
        public void RemoteClusterLayerAsksAgainAfterTheServerWasUnavailable()
        {
            int answered = 0;
            using (var server = new ClusterServer(request => Interlocked.Increment(ref answered) == 1 ? 503 : 200))
            {
                var layer = new RemoteClusterLayer(server.Uri);
                var asked = layer.BeginGetClusters(256, new BoundingBox(new LatLon(48.1, 16.3), new LatLon(48.3, 16.5)), null, null);

                // The user refreshes the map until the server answers again.
                for (int i = 0; i < 50 && !asked.AsyncWaitHandle.WaitOne(200); i++)
                    layer.BeginRefresh(null, null);

                Assert.True(asked.IsCompleted);
                Assert.Empty(layer.EndGetClusters(asked).Clusters);
                layer.Dispose();
            }
        }

        [Fact]
        public void RemoteClusterLayerWhoseIconIsMissingStillAnswersWithItsClusters()
        {
            using (var server = new ClusterServer(request => request.QueryString["r"] == "image" ? 404 : 200, "bin"))
            {
                var layer = new RemoteClusterLayer(server.Uri);
                var asked = layer.BeginGetClusters(256, new BoundingBox(new LatLon(48.1, 16.3), new LatLon(48.3, 16.5)), null, null);

                Assert.True(asked.AsyncWaitHandle.WaitOne(10000));
                Assert.Equal("bin", Assert.Single(layer.EndGetClusters(asked).Clusters).ImageId);
                layer.Dispose();
            }
        }

        [Fact]
        public void RemoteClusterLayerAsksForANewAreaThatWasChosenDuringAQuery()
        {
            var firstQueryHeld = new ManualResetEvent(false);
            var viewMoved = new ManualResetEvent(false);
            var newAreaAsked = new ManualResetEvent(false);
            using (var server = new ClusterServer(request =>
            {
                if (double.Parse(request.QueryString["p1"].Split(',')[0], CultureInfo.InvariantCulture) < 47.5)
                    newAreaAsked.Set();
                else if (!firstQueryHeld.WaitOne(0))
                {
                    firstQueryHeld.Set();
                    viewMoved.WaitOne(10000);
                }
                return 200;
            }))
            {
                var layer = new RemoteClusterLayer(server.Uri);
                layer.BeginGetClusters(256, new BoundingBox(new LatLon(48.1, 16.3), new LatLon(48.3, 16.5)), null, null);
                Assert.True(firstQueryHeld.WaitOne(10000));

                // The user pans to Graz while the query for Vienna is still running.
                layer.BeginGetClusters(256, new BoundingBox(new LatLon(47.0, 15.4), new LatLon(47.1, 15.5)), null, null);
                viewMoved.Set();

                Assert.True(newAreaAsked.WaitOne(5000));
                layer.Dispose();
            }
        }

        /// <summary>
        /// Answers the clusters requests of a RemoteClusterLayer with the status that the given
        /// function picks; a 200 carries a set with one cluster per given icon id.
        /// </summary>
        private class ClusterServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Func<HttpListenerRequest, int> status;
            private readonly string[] imageIds;

            public ClusterServer(Func<HttpListenerRequest, int> status, params string[] imageIds)
            {
                this.status = status;
                this.imageIds = imageIds;
                Uri = new Uri("http://127.0.0.1:" + FreePort() + "/clusters/");
                listener.Prefixes.Add(Uri.ToString());
                listener.Start();
                listener.BeginGetContext(Answer, null);
            }

            public Uri Uri { get; private set; }

            private void Answer(IAsyncResult ar)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.EndGetContext(ar);
                    listener.BeginGetContext(Answer, null);
                }
                catch (Exception)
                {
                    return;
                }
                context.Response.StatusCode = status(context.Request);
                if (context.Response.StatusCode == 200)
                {
                    var clusters = new List<Cluster>();
                    foreach (var imageId in imageIds)
                        clusters.Add(new Cluster { ImageId = imageId, Count = 3, CenterOfGravityLatLon = new LatLon(48.2, 16.4), BoundingBox = new BoundingBox(new LatLon(48.19, 16.39), new LatLon(48.21, 16.41)) });
                    var set = new ClusterSet { Clusters = clusters.ToArray(), ExpiresAfter = TimeSpan.FromSeconds(30) };
                    new InternalJSONFormatter().Serialize(context.Response.OutputStream, new JSONResponse(set, 0), InternalJSONFormatter.JSONFormat.Compact);
                }
                context.Response.Close();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        [Fact]
        public void ResultIsCompletedOnceItsHandleReleasesAWaiter()
        {
            // A request thread waits on the handle while a worker calls Done; the gap is short, so
            // it is tried many times.
            for (int i = 0; i < 2000; i++)
            {
                var result = new ThreadResult(r => { }, null);
                bool seen = true;
                var waiter = new Thread(() =>
                {
                    while (!result.AsyncWaitHandle.WaitOne(0)) { }
                    seen = result.IsCompleted;
                });
                waiter.Start();
                result.Done();
                waiter.Join();
                Assert.True(seen);
            }
        }

        static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
