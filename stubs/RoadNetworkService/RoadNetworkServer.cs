// Stand-in of the road network web service: answers the routes that RoadNetworkServiceClient calls,
// computing GIP lookup tables and GIP road networks from a local GIP data set through Zalnetec.Gip and
// OSM road networks from a local OSM XML file; a street open both ways comes with its reverse arc. With the
// request's IncludeAltitude, intersections and nodes get their heights from an ESRI ASCII grid (GridPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ElevationService;
using Newtonsoft.Json;
using Zalnetec.Gip;
using Zalnetec.Gip.Models;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Gip;
using zalnetec.Road_Network.Objects.Osm;

namespace RoadNetworkService
{
    public sealed class RoadNetworkServer : StandIns.LoopbackServer
    {
        private readonly string _basePath;
        private readonly string _gipDataSetPath;
        private readonly string _osmFilePath;
        private readonly ElevationGrid _grid;

        /// <param name="prefix">e.g. http://127.0.0.1:5081/api/</param>
        /// <param name="gipDataSetPath">Directory of the GIP data set.</param>
        /// <param name="osmFilePath">OSM XML file holding the boundary relations and roads.</param>
        /// <param name="gridPath">ESRI ASCII grid of the heights, read by the elevation stand-in's grid code.</param>
        public RoadNetworkServer(string prefix, string gipDataSetPath, string osmFilePath = null, string gridPath = null) : base(prefix)
        {
            _basePath = new Uri(prefix).AbsolutePath.TrimEnd('/');
            _gipDataSetPath = gipDataSetPath;
            _osmFilePath = osmFilePath;
            _grid = string.IsNullOrEmpty(gridPath) ? null : ElevationGrid.Load(gridPath);
        }

        protected override void Handle(HttpListenerContext context) => Answer(context).Wait();

        private async Task Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var route = context.Request.Url.AbsolutePath.Substring(_basePath.Length).Trim('/');
                var method = context.Request.HttpMethod;
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }

                if (method == "POST" && route.StartsWith("gip/lookup-tables/"))
                {
                    if (!Enum.TryParse<LookupTableName>(route.Substring("gip/lookup-tables/".Length), out var tableName))
                    {
                        await Write(response, 404, $"Unknown lookup table: {route}");
                        return;
                    }

                    var entries = new List<LookupTableEntry>();
                    await foreach (var entry in new LookupTableRepository(_gipDataSetPath).GetLookupTable(tableName))
                    {
                        entries.Add(entry);
                    }

                    await Write(response, 200, JsonConvert.SerializeObject(entries));
                }
                else if (method == "POST" && route == "gip/road-network")
                {
                    var model = JsonConvert.DeserializeObject<GenerateRoadNetworkViaGipModel>(body);
                    await Write(response, 200, JsonConvert.SerializeObject(AddAltitudes(await GetGipRoadNetwork(model.Filter ?? new GipFilter()), model.Settings?.IncludeAltitude == true)));
                }
                else if (method == "POST" && route == "osm/generate" && !string.IsNullOrEmpty(_osmFilePath))
                {
                    var model = JsonConvert.DeserializeObject<OsmGenerateRoadNetworkDto>(body);
                    await Write(response, 200, JsonConvert.SerializeObject(AddAltitudes(OsmRoadNetworkBuilder.Build(_osmFilePath, model), model.IncludeAltitude)));
                }
                else if (route == "osm/generate" || route.StartsWith("munich-lane-model/"))
                {
                    // No Munich lane model data is part of this stand-in, and OSM data only where a file is set.
                    await Write(response, 501, $"The route '{route}' is not served by the road network service stand-in.");
                }
                else
                {
                    await Write(response, 404, $"Unknown route: {method} {route}");
                }
            }
            catch (Exception exception)
            {
                await Write(response, 500, exception.Message);
            }
        }

        /// <summary>
        /// Each GIP link becomes one arc between the intersections of its two nodes; a link open to the
        /// requested modes in one direction only becomes a oneway arc in that direction, one open both ways
        /// gets its reverse arc as well.
        /// </summary>
        private async Task<GipRoadNetwork> GetGipRoadNetwork(GipFilter filter)
        {
            using (var dataSetRepository = new GipDataSetRepository(_gipDataSetPath))
            {
                var service = new GipService(dataSetRepository, new LookupTableRepository(_gipDataSetPath));
                var network = await service.GetGipNetwork(filter);
                var interestBits = filter.InterestBitIndexAllowList.Aggregate(0, (bits, index) => bits | 1 << index);
                if (interestBits == 0)
                {
                    interestBits = ~0;
                }

                var roadNetwork = new GipRoadNetwork { Version = service.GetGipVersion().Version };
                roadNetwork.Intersections.AddRange(network.Nodes.Select(node => new Intersection
                {
                    Id = node.ObjectId,
                    Latitude = node.Coordinate.Y,
                    Longitude = node.Coordinate.X
                }));

                foreach (var link in network.Links)
                {
                    var towards = (link.AccessTow & interestBits) != 0;
                    var backwards = (link.AccessBkw & interestBits) != 0;
                    var reversed = backwards && !towards;
                    var coordinates = link.Coordinates ?? new NetTopologySuite.Geometries.Coordinate[0];
                    var arc = new GipArc
                    {
                        Id = link.ObjectId,
                        Street = link.StreetNames is { Count: > 0 } ? string.Join(", ", link.StreetNames) : link.NameTextHr,
                        City = link.City,
                        IsOneway = towards != backwards,
                        StartIntersectionId = reversed ? link.NodeToId : link.NodeFromId,
                        EndIntersectionId = reversed ? link.NodeFromId : link.NodeToId,
                        ConstructionStatus = ToInt(link.ConstructionState),
                        FunctionalRoadClass = ToInt(link.FunctionalClass),
                        RegionalCode = link.RegionalCode,
                        SubnetId = ToInt(link.Subnet)
                    };
                    foreach (var coordinate in reversed ? Enumerable.Reverse(coordinates) : coordinates)
                    {
                        arc.Nodes.Add(new Node { Latitude = coordinate.Y, Longitude = coordinate.X, Ordering = arc.Nodes.Count, ArcId = arc.Id });
                    }

                    roadNetwork.Arcs.Add(arc);
                    if (towards && backwards)
                    {
                        roadNetwork.Arcs.Add(Reverse(arc));
                    }
                }

                return roadNetwork;
            }
        }

        /// <summary>
        /// With includeAltitude, every intersection and node gets the height of the grid at its position (none
        /// outside the grid); without it, none.
        /// </summary>
        private RoadNetwork<TArc> AddAltitudes<TArc>(RoadNetwork<TArc> network, bool includeAltitude) where TArc : Arc
        {
            if (includeAltitude)
            {
                if (_grid == null)
                {
                    throw new InvalidOperationException("No elevation grid (GridPath) is set for IncludeAltitude.");
                }

                network.Intersections.ForEach(intersection => intersection.Altitude = _grid.GetElevation(intersection.Latitude, intersection.Longitude));
                network.Arcs.SelectMany(arc => arc.Nodes).ToList().ForEach(node => node.Altitude = _grid.GetElevation(node.Latitude, node.Longitude));
            }

            return network;
        }

        /// <summary>
        /// The arc of the other direction of a street open both ways, as the service's callers read it: it
        /// follows the arc, its id is the arc's with a leading "-", the two name each other as ReverseArcId,
        /// and its intersections and nodes come in the other order.
        /// </summary>
        internal static T Reverse<T>(T arc) where T : Arc
        {
            var reverse = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(arc));
            reverse.Id = "-" + arc.Id;
            reverse.StartIntersectionId = arc.EndIntersectionId;
            reverse.EndIntersectionId = arc.StartIntersectionId;
            reverse.Nodes.Reverse();
            for (var i = 0; i < reverse.Nodes.Count; i++)
            {
                reverse.Nodes[i].Ordering = i;
                reverse.Nodes[i].ArcId = reverse.Id;
            }

            arc.ReverseArcId = reverse.Id;
            reverse.ReverseArcId = arc.Id;
            return reverse;
        }

        private static int ToInt(string value)
        {
            int.TryParse(value, out var number);
            return number;
        }

        private static async Task Write(HttpListenerResponse response, int statusCode, string content)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            response.StatusCode = statusCode;
            response.ContentType = statusCode == 200 ? "application/json" : "text/plain";
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
