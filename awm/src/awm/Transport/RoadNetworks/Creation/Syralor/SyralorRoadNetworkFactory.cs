using zalnetec.awm.Algorithms.Networks;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Syralor
{
    /// <summary>
    /// Builds a road network from the SyraLor street links inside the given regions. The regions
    /// are queried in square tiles of RasterSize metres; unbranched chains of links become one arc,
    /// two-way streets get a reverse arc shifted by half the road width.
    /// </summary>
    public class SyralorRoadNetworkFactory : UseCase
    {
        private const double MetresPerDegree = 111320;
        private readonly ResourceManager resources;
        private IntersectionController intersectionController;

        public SyralorRoadNetworkFactory(ResourceManager resources) : base("Streckennetz aus SyraLor erstellen")
        {
            this.resources = resources;
            RasterSize = 2000;
        }

        public List<GeographicRegion> Regions { get; } = new List<GeographicRegion>();

        public string Name { get; set; }

        /// <summary>Metres within which link ends share one intersection.</summary>
        public int IntersectionSearchRadius { get; set; }

        public int AnchorNodeDistance { get; set; }

        public ArcTypeDetermination ArcTypeDetermination { get; set; }

        /// <summary>Road width in metres; each direction of a two-way street is shifted by half of it.</summary>
        public int RoadWidth { get; set; }

        /// <summary>Edge length in metres of the tiles the regions are queried in.</summary>
        public double RasterSize { get; set; }

        public bool DeadEndsBackwardsPreferred { get; set; }

        public bool IgnoreTollways { get; set; }

        public bool IgnoreHighways { get; set; }

        /// <summary>Links closed to trucks are left out.</summary>
        public bool RespectTruckAttributes { get; set; }

        public bool ForbidUturnsOnRightSideArcs { get; set; }

        /// <summary>The network built by the last run.</summary>
        public RoadNetwork Network { get; private set; }

        public override void Validate()
        {
            if (Regions.Count == 0)
                throw new UserErrorException("Es muss mindestens eine Region ausgewählt werden.");
            if (string.IsNullOrWhiteSpace(Name))
                throw new UserErrorException("Es muss ein Name für das Streckennetz angegeben werden.");
            if (RasterSize <= 0)
                throw new UserErrorException("Die Rastergröße muss größer als 0 sein.");
        }

        protected override void Implementation()
        {
            try
            {
                intersectionController = new IntersectionController(resources);
                var network = new RoadNetwork { Name = Name, RasterSize = RasterSize };

                OnMessageAnnounced("Straßen werden aus SyraLor abgefragt");
                var links = QueryLinks();

                var grouping = new StreetLinkGrouping();
                grouping.MessageAnnounced += (s, m) => OnMessageAnnounced(m);
                var groups = grouping.CreateConcatenableGroups(links);

                OnMessageAnnounced("Streckenabschnitte werden erstellt");
                var arcs = new List<Arc>();
                for (int i = 0; i < groups.Count; i++)
                {
                    OnProgressChanged(i + 1, groups.Count);
                    var group = groups[i];
                    var first = group.Links.First();
                    bool isOneway = first.Flags.DIR_TRAVEL == 'F' || first.Flags.DIR_TRAVEL == 'T';
                    var arc = CreateArc(group.GetPoints(), isOneway, GetArcType(first, isOneway), intersectionController, IntersectionSearchRadius, AnchorNodeDistance);
                    if (arc == null || arc.IsLoop()) continue;
                    SetAddress(arc, first);
                    arcs.Add(arc);

                    if (!isOneway)
                    {
                        var reverse = new ArcToolHelper().CreateReverse(arc, RoadWidth / 2d);
                        if (reverse != null)
                        {
                            var nodesToMove = new List<Node>(arc.Nodes);
                            nodesToMove.Insert(0, new Node(arc.Begin));
                            GeographicHelper.Shift(nodesToMove, RoadWidth / 2d);
                            arc.Reverse = reverse;
                            reverse.Reverse = arc;
                        }
                    }
                }
                network.Add(arcs);

                OnMessageAnnounced("Abbiegungen werden berechnet");
                foreach (var arc in network)
                {
                    if (arc.Reverse != null && !arc.IsConnected(arc.Reverse))
                    {
                        arc.AddConnection(arc.Reverse, new ArcConnectionAttribute { TurnType = TurnType.UTURN, Costs = 0 }, true);
                    }
                }
                if (ForbidUturnsOnRightSideArcs)
                {
                    ArcSideHelper.ForbidUturnsOnRightSideArcs(network);
                }
                if (DeadEndsBackwardsPreferred)
                {
                    // The arc leading into the tip of each dead end is driven backwards.
                    foreach (var deadEnd in new DeadEndLocator().GetDeadEnds(network))
                    {
                        var into = deadEnd[0].Reverse;
                        if (into != null) into.IsBackwardsPreferred = true;
                    }
                }

                Network = network;
                OnFinished("Das Streckennetz '{0}' wurde mit {1} Streckenabschnitten erstellt.", Name, network.Count);
            }
            catch (Exception ex)
            {
                OnAborted(ex);
            }
        }

        /// <summary>
        /// All links with a point inside one of the regions that pass the filters, each once.
        /// </summary>
        private List<StreetLink> QueryLinks()
        {
            var links = new Dictionary<ulong, StreetLink>();
            foreach (var region in Regions)
            {
                var box = region.GetBoundingBox();
                double minLat = Math.Min(box.TopLeft.Lat, box.BottomRight.Lat), maxLat = Math.Max(box.TopLeft.Lat, box.BottomRight.Lat);
                double minLon = Math.Min(box.TopLeft.Lon, box.BottomRight.Lon), maxLon = Math.Max(box.TopLeft.Lon, box.BottomRight.Lon);
                double latStep = RasterSize / MetresPerDegree;
                double lonStep = RasterSize / (MetresPerDegree * Math.Max(0.01, Math.Cos((minLat + maxLat) / 2 * Math.PI / 180)));

                for (double lat = minLat; lat < maxLat; lat += latStep)
                {
                    for (double lon = minLon; lon < maxLon; lon += lonStep)
                    {
                        var tile = new BoundingBox(new LatLon(lat, lon), new LatLon(Math.Min(lat + latStep, maxLat), Math.Min(lon + lonStep, maxLon)));
                        foreach (var link in DataQuery.QueryLinks(tile))
                        {
                            if (!links.ContainsKey(link.LinkId) && IsIncluded(link) && link.Points.Any(p => region.Contains(p)))
                            {
                                links.Add(link.LinkId, link);
                            }
                        }
                    }
                }
            }
            return links.Values.ToList();
        }

        private bool IsIncluded(StreetLink link)
        {
            if (IgnoreTollways && link.Flags.TOLLWAY) return false;
            if (IgnoreHighways && (link.Flags.CONTRACC || link.Flags.FUNC_CLASS == 1)) return false;
            if (RespectTruckAttributes && !link.Flags.AR_TRUCK) return false;
            return link.Points.Length > 1;
        }

        private ArcType GetArcType(StreetLink link, bool isOneway)
        {
            switch (ArcTypeDetermination)
            {
                case ArcTypeDetermination.AllRightSide:
                    return ArcType.RightSide;
                case ArcTypeDetermination.AllBothSides:
                    return ArcType.BothSides;
                default:
                    // Oneways and minor streets (functional class above 4) are collected from both sides.
                    return isOneway || link.Flags.FUNC_CLASS > 4 ? ArcType.BothSides : ArcType.RightSide;
            }
        }

        private static void SetAddress(Arc arc, StreetLink link)
        {
            if (link.Names != null && link.Names.Length > 0)
            {
                arc.Address.Street = link.Names[0];
            }
        }

        /// <summary>
        /// Arc along one street link, ending at the link end nearest to end. A oneway link always
        /// runs in its direction of travel.
        /// </summary>
        public static Arc CreateArc(StreetLink link, LatLon end, ArcType type, IntersectionController intersectionController, double intersectionSearchRadius, int anchorNodeDistance)
        {
            var points = new List<LatLon>(link.Points);
            bool isOneway = link.Flags.DIR_TRAVEL == 'F' || link.Flags.DIR_TRAVEL == 'T';
            if (link.Flags.DIR_TRAVEL == 'T'
                || (!isOneway && end.QuickDistanceTo(link.FirstPoint, DistanceUnit.METERS) < end.QuickDistanceTo(link.LastPoint, DistanceUnit.METERS)))
            {
                points.Reverse();
            }
            var arc = CreateArc(points, isOneway, type, intersectionController, intersectionSearchRadius, anchorNodeDistance);
            if (arc != null) SetAddress(arc, link);
            return arc;
        }

        /// <summary>
        /// Arc along the points: the first and last become intersections (an existing one within
        /// intersectionSearchRadius metres is reused), the others its nodes. Null for fewer than two
        /// points.
        /// </summary>
        public static Arc CreateArc(List<LatLon> points, bool isOneway, ArcType type, IntersectionController intersectionController, double intersectionSearchRadius, int anchorNodeDistance)
        {
            if (points == null || points.Count < 2)
                return null;

            var arc = new Arc
            {
                Type = type,
                IsOneway = isOneway,
                Begin = intersectionController.AddIntersection(points.First(), intersectionSearchRadius, false, false)
                    ?? intersectionController.AddIntersection(points.First(), false),
                End = intersectionController.AddIntersection(points.Last(), intersectionSearchRadius, false, false)
                    ?? intersectionController.AddIntersection(points.Last(), false),
            };
            for (int i = 1; i < points.Count - 1; i++)
            {
                arc.Nodes.Add(new Node(points[i], PointBaseType.WEGPUNKT));
            }
            RoadNetworkHelper.CreateAnchorNodes(arc, anchorNodeDistance, true, true);
            return arc;
        }
    }
}
