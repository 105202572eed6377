using System;
using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Queries of the map data of the current thread's repository: streets, links, points of
    /// interest, the features of data tables and speed limits. A GeoStream repository answers
    /// through its server (<see cref="DataQueryClient"/>), local data through the engine
    /// (<see cref="SyraLorQueryHelper"/>).
    /// </summary>
    public static class DataQuery
    {
        private static bool Remote
        {
            get { return Repository.IsGeoStream; }
        }

        public static Street[] QueryStreets(BoundingBox bounds, StreetType type)
        {
            return QueryStreets(bounds, type, new CancellationToken());
        }

        public static Street[] QueryStreets(BoundingBox bounds, StreetType type, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetStreetsInBox(bounds, type, token)
                : SyraLorQueryHelper.QueryStreetsInRectangle(bounds.Rectangle, type, token);
        }

        public static Street[] QueryStreets(LatLon[] points, StreetType type)
        {
            return QueryStreets(points, type, new CancellationToken());
        }

        public static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetStreetsAlongPoints(points, type, token)
                : SyraLorQueryHelper.QueryStreetsNearPoints(points, type, token);
        }

        public static StreetLink[] QueryLinks(BoundingBox bounds)
        {
            return QueryLinks(bounds, new CancellationToken());
        }

        public static StreetLink[] QueryLinks(BoundingBox bounds, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetLinksInBox(bounds, token)
                : SyraLorQueryHelper.QueryStreetLinks(bounds.Rectangle, token);
        }

        /// <summary>
        /// The links at a point.
        /// </summary>
        public static StreetLink[] QueryLinks(LatLon point)
        {
            return QueryLinks(new BoundingBox(point));
        }

        internal static StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetLinksOnPath(args, token)
                : SyraLorQueryHelper.FindLinksOnPath(args.Origin, args.Links, args.Type, token);
        }

        public static Poi[] QueryPoi(BoundingBox bounds, PoiType[] types, string name)
        {
            return QueryPoi(bounds, types, name, new CancellationToken());
        }

        public static Poi[] QueryPoi(BoundingBox bounds, PoiType[] types, string name, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetPois(bounds, types, name, token)
                : SyraLorQueryHelper.QueryPois(bounds, types, name, token);
        }

        /// <summary>
        /// Points of interest in <paramref name="bounds"/>, searched in growing boxes around it
        /// (<paramref name="boxGrowCount"/> steps, see
        /// <see cref="SyraLorQueryHelper.QueryPoisByRadiusSteps"/>). Each point of interest is
        /// handed to <paramref name="filter"/> as it is found; its answer decides whether the
        /// search goes on (<see cref="DataQueryContinue"/>).
        /// </summary>
        internal static Poi[] QueryPoiInSteps(BoundingBox bounds, PoiType[] types, string name, Country[] countries, Func<Poi, DataQueryContinue> filter, int boxGrowCount)
        {
            if (!Remote)
                return SyraLorQueryHelper.QueryPoisByRadiusSteps(bounds, types, name, countries, filter, boxGrowCount);

            // The server answers the whole box at once; the filter still sees the results one
            // by one and can end the list early.
            var found = new System.Collections.Generic.List<Poi>();
            foreach (Poi poi in DataQueryClient.GetPois(bounds, types, name, new CancellationToken()))
            {
                found.Add(poi);
                if (filter(poi) == DataQueryContinue.Stop)
                    break;
            }
            return found.ToArray();
        }

        public static Polygon[] QueryPolygons(BoundingBox bounds, string table)
        {
            return QueryPolygons(bounds, table, 0, new CancellationToken());
        }

        public static Polygon[] QueryPolygons(BoundingBox bounds, string table, double simplification)
        {
            return QueryPolygons(bounds, table, simplification, new CancellationToken());
        }

        public static Polygon[] QueryPolygons(BoundingBox bounds, string table, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetPolygons(bounds, table, simplification, token)
                : SyraLorQueryHelper.QueryPolygons(bounds, table, simplification, token);
        }

        public static Polygon[] QueryPolygonsAtPoint(LatLon point, string table)
        {
            return QueryPolygonsAtPoint(point, table, 0, new CancellationToken());
        }

        public static Polygon[] QueryPolygonsAtPoint(LatLon point, string table, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetPolygonsAtPoint(point, table, simplification, token)
                : SyraLorQueryHelper.QueryPolygonsContainingPoint(point, table, simplification, token);
        }

        public static Line[] QueryLines(BoundingBox bounds, string table, double simplification)
        {
            return QueryLines(bounds, table, simplification, new CancellationToken());
        }

        public static Line[] QueryLines(BoundingBox bounds, string table, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetLines(bounds, table, simplification, token)
                : SyraLorQueryHelper.QueryLines(bounds, table, simplification, token);
        }

        public static PointFeature[] QueryPoints(BoundingBox bounds, string table)
        {
            return QueryPoints(bounds, table, new CancellationToken());
        }

        public static PointFeature[] QueryPoints(BoundingBox bounds, string table, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.GetPoints(bounds, table, token)
                : SyraLorQueryHelper.QueryPoints(bounds, table, uint.MaxValue, token);
        }

        public static Line[] FindNearestLines(LatLon point, string table)
        {
            return FindNearestLines(point, table, 0, new CancellationToken());
        }

        public static Line[] FindNearestLines(LatLon point, string table, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.FindNearestLines(point, table, simplification, token)
                : SyraLorQueryHelper.FindNearestLines(point, table, simplification, token);
        }

        public static PointFeature[] FindNearestPoints(LatLon point, string table)
        {
            return FindNearestPoints(point, table, new CancellationToken());
        }

        public static PointFeature[] FindNearestPoints(LatLon point, string table, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.FindNearestPoints(point, table, token)
                : SyraLorQueryHelper.FindNearestPointsByName(point, table, uint.MaxValue, token);
        }

        public static Polygon[] FindNearestPolygons(LatLon point, string table, double simplification)
        {
            return FindNearestPolygons(point, table, simplification, new CancellationToken());
        }

        public static Polygon[] FindNearestPolygons(LatLon point, string table, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.FindNearestPolygons(point, table, simplification, token)
                : SyraLorQueryHelper.FindNearestPolygons(point, table, simplification, token);
        }

        /// <summary>
        /// The address of the most important populated place within
        /// <paramref name="maxDistance"/>, preferring larger places by
        /// <paramref name="sizeFactor"/>.
        /// </summary>
        public static Address FindNearbyPopulationCenter(LatLon point, double maxDistance, uint maximumCount, double sizeFactor, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.FindNearbyPopulationCenter(point, maxDistance, maximumCount, sizeFactor, token)
                : SyraLorQueryHelper.FindNearestAddress(point, maxDistance, maximumCount, sizeFactor, token);
        }

        public static CorrectedLocation GetCorrectedLocation(LatLon location, string source)
        {
            return Remote
                ? DataQueryClient.GetCorrectedLocation(location, source)
                : SyraLorQueryHelper.CreateCorrectedLocation(location, source);
        }

        public static CorrectedLocation GetCorrectedLocation(LatLon location, string source, string alias)
        {
            return Remote
                ? DataQueryClient.GetCorrectedLocationWithSuffix(location, source, alias)
                : SyraLorQueryHelper.CreateCorrectedLocationWithAlias(location, source, alias);
        }

        public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
        {
            return Remote
                ? DataQueryClient.GetConstraintsAtPoint(point)
                : SyraLorQueryHelper.QueryConstraintsAtPoint(point);
        }

        public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
        {
            return Remote
                ? DataQueryClient.GetConstraintsAtLink(points, linkId)
                : SyraLorQueryHelper.QueryConstraintLinks(points, linkId);
        }

        public static GISObject[] QueryIndex(string index, QueryType condition, object value, double simplification)
        {
            return Remote
                ? DataQueryClient.QueryIndex(index, condition, value, simplification)
                : SyraLorQueryHelper.QueryGISObjectsByCondition(index, null, condition, value, simplification, new CancellationToken());
        }

        public static GISObject[] QueryIndex(string index, string table, QueryType condition, object value, double simplification, CancellationToken token)
        {
            return Remote
                ? DataQueryClient.QueryIndexInArea(index, table, condition, value, simplification, token)
                : SyraLorQueryHelper.QueryGISObjectsByCondition(index, table, condition, value, simplification, token);
        }

        public static SpeedLimit QuerySpeedLimit(LatLon point, double heading, VehicleSpec vehicle, DateTime time)
        {
            return Remote
                ? DataQueryClient.GetSpeedLimit(point, heading, vehicle, time)
                : SyraLorQueryHelper.GetSpeedLimit(point, heading, vehicle, time);
        }
    }
}
