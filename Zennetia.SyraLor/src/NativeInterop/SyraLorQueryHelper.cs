/*
 * Answers read queries against the loaded map data: speed limits, streets, polygons, points,
 * lines, addresses, POIs, turn constraints, labels and user-defined custom tables. Most public
 * methods run the data-query license check, either directly or through the method they call. Many
 * then lowercase the type string with the invariant culture and pass the call to GBMarshalHelper.
 * Some build results locally: nearest-address ranking by distance and population, custom-table
 * lookups across the current thread's repository tree, and POI scans inside per-repository
 * transactions. A path search walks street links outward from a point over a graph built from
 * nearby streets.
 */
namespace NativeInterop {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Concurrency;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.RegionalSpeedLimits;
    using Zennetia.SyraLor.Repositories;
    using Zennetia.SyraLor.Routing;
    using Zennetia.SyraLor.Transactional;

    internal static class SyraLorQueryHelper {

        /// <summary>
        /// Cap on collected POIs. The count is checked after each add, so QueryPoisWithFilter
        /// throws DataQueryLimitReachedException when the 100,001st POI is added.
        /// </summary>
        private const int MAXIMUM_POI_RESULTS = 100000;

        public static SpeedLimit GetSpeedLimit(LatLon point, double mph, VehicleSpec vehicleSpec, System.DateTime dateTime) {
            // Same as GetSpeedLimitForProfile with RegionalSpeedLimitProfile.Default.
            return SyraLorQueryHelper.GetSpeedLimitForProfile(point, mph, vehicleSpec, dateTime, RegionalSpeedLimitProfile.Default);
        }

        public static SpeedLimit GetSpeedLimitForProfile(LatLon point, double mph, VehicleSpec vehicleSpec, System.DateTime dateTime,
            RegionalSpeedLimitProfile viewedProfile) {
            // The profile goes before dateTime here, which is the reverse of this method's own
            // parameter order.
            return GBMarshalHelper.GetSpeedLimit(point, mph, vehicleSpec, viewedProfile, dateTime);
        }

        public static Street[] QueryStreetsInRectangle(Rectangle rect, StreetType type, CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            // The rectangle is widened by 16 units on both x edges before the native query, and y
            // is left unchanged. Rectangle is passed by value, so the caller's copy keeps its
            // original bounds.
            rect.x1 -= 16;
            rect.x2 += 16;
            return GBMarshalHelper.QueryStreets(rect, type, cancellationToken);
        }

        public static Street[] QueryStreetsNearPoints(LatLon[] points, StreetType type, CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            return GBMarshalHelper.QueryStreets(points, type, cancellationToken);
        }

        public static Polygon[] QueryPolygons(BoundingBox boundingBox, String polygonType, double simplification,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            // The invariant culture makes "Lake" and "lake" reach the helper as the same string,
            // whatever the current culture is.
            return GBMarshalHelper.QueryPolygons(boundingBox, polygonType.ToLower(CultureInfo.InvariantCulture),
                simplification, cancellationToken);
        }

        public static Polygon[] QueryPolygonsContainingPoint(LatLon point, String polygonType, double simplification,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            // A box made from the same point twice finds candidates whose extent touches the
            // point. The exact Contains test below then removes polygons that only have the point
            // inside their bounds. QueryPolygons runs the license check and lowercasing again.
            var result = SyraLorQueryHelper.QueryPolygons(new BoundingBox(new LatLon[] { point, point }), polygonType.ToLower(CultureInfo.InvariantCulture),
                simplification, cancellationToken);
            return ArrayUtils.FindAll(result, delegate(Polygon polygon) {
                return polygon.Contains(point);
            });
        }

        public static Polygon[] FindNearestPolygons(LatLon point, String polygonType, double searchRadius,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            return GBMarshalHelper.FindNearestPolygons(point, polygonType.ToLower(CultureInfo.InvariantCulture),
                searchRadius, cancellationToken);
        }

        public static PointFeature[] QueryPoints(
            BoundingBox boundingBox,
            String type,
            uint maximumCount,
            CancellationToken cancellationToken) {

            SyraLorLicense.RequireDataQuery();
            PointFeature[] query = GBMarshalHelper.QueryPoints(boundingBox, type.ToLowerInvariant(), maximumCount,
                cancellationToken);
            return query;
        }

        public static PointAddress[] QueryPointAddresses(BoundingBox boundingBox) {
            SyraLorLicense.RequireDataQuery();
            return GBMarshalHelper.QueryPointAddressesDisplay(boundingBox);
        }

        public static PointFeature[] FindNearestPointsByName(LatLon point,
            String type,
            uint maximumCount,
            CancellationToken cancellationToken) {

            // A preference of 0.0 means only distance counts. The type is lowered here and again
            // in FindNearestPoints, and the second lowering changes nothing.
            return FindNearestPoints(point, type.ToLower(CultureInfo.InvariantCulture), maximumCount, 0.0, cancellationToken);
        }

        private static PointFeature[] FindNearestPoints(LatLon point,
            String type,
            uint maximumCount,
            double preferLargerPopulation,
            CancellationToken cancellationToken) {

            SyraLorLicense.RequireDataQuery();
            return GBMarshalHelper.FindNearestPoints(point, type.ToLower(CultureInfo.InvariantCulture), maximumCount,
                preferLargerPopulation,
                cancellationToken);
        }

        /// <summary>
        /// Returns null when no point feature qualifies. Otherwise it returns the reverse-geocoded
        /// address of the chosen feature, with its city reconciled to the feature name.
        /// </summary>
        public static Address FindNearestAddress(LatLon point, double searchRadius, uint maximumCount, double preferLargerPopulation,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            PointFeature nearestFeature = null;
            // A zero preference means only distance counts, so the nearest-point query is enough.
            // A nearest point farther away than searchRadius is not used.
            if (preferLargerPopulation == 0.0) {
                // The type "all" searches every point type. Only the first result is checked
                // against searchRadius.
                PointFeature[] nearestFeatures = FindNearestPoints(point, "all", maximumCount, preferLargerPopulation, cancellationToken);
                if (nearestFeatures.Length > 0 &&
                    nearestFeatures[0].DistanceTo(point, DistanceUnit.METERS) <= searchRadius) {
                    nearestFeature = nearestFeatures[0];
                }
            } else {
                nearestFeature = FindBestRankedPointFeature(point, searchRadius, maximumCount, preferLargerPopulation, cancellationToken);
            }

            // A null feature produces a null address.
            return AddressFromPointFeature(nearestFeature);
        }

        /// <summary>
        /// Scores each point feature in a box around the point and returns the one with the highest
        /// blend of distance and population confidence. Returns null if none ranks above zero.
        /// </summary>
        private static PointFeature FindBestRankedPointFeature(LatLon point, double searchRadius, uint maximumCount, double preferLargerPopulation,
            CancellationToken cancellationToken) {
            PointFeature bestResult = null;


            BoundingBox boundingBox = new BoundingBox(new LatLon[] { point });

            // Heading 0 moves the point by searchRadius meters, and the latitude difference turns
            // that distance into degrees for Inflate. For example, 1000 m is about 0.009 degrees
            // of latitude.
            LatLon northPoint = MathUtil.MoveAhead(point, 0, searchRadius, DistanceUnit.METERS);
            double searchRadiusInDegreesLatitude = northPoint.Lat - point.Lat;
            boundingBox.Inflate(searchRadiusInDegreesLatitude);


            // maximumCount is the cap passed to the query, so at most that many candidates are
            // scored.
            PointFeature[] pointsInBoundingBox = GBMarshalHelper.QueryPoints(boundingBox, "all", maximumCount
                , cancellationToken);
            // Both bests start at 0. A feature takes the lead only with a rank above 0, or a rank
            // of exactly 0 with a positive distance confidence.
            double bestConfidence = 0;
            double bestDistanceConfidence = 0;
            double resultRank;

            // Population is scored on a base-2.8 logarithmic scale between 500 and 2,000,000.
            // logMinPopulation is the log value of the lower bound, and logPopulationRange is the
            // width of the range, so the scaled result falls between 0 and 1.
            double logMinPopulation = Math.Log(500, 2.8);
            double logPopulationRange = Math.Log(2000000, 2.8) - logMinPopulation;

            foreach (PointFeature pf in pointsInBoundingBox) {
                if (cancellationToken.IsCancellationRequested) {
                    throw new DataQueryCanceledException();
                }

                // Cubing (1 - d/r) favours near features strongly. With r = 1000 m, d = 0 gives 1,
                // d = 500 gives 0.125 and d = 1000 gives 0. A feature in a corner of the box
                // beyond r gives a negative value, because the cube keeps the sign.
                double distanceDeterminedConfidence =
                    Math.Pow((1 - pf.DistanceTo(point, DistanceUnit.METERS) / searchRadius), 3);
                // Clamping keeps the log within [logMinPopulation, logMinPopulation +
                // logPopulationRange], so populationDeterminedConfidence stays between 0 and 1. A
                // population of 500 or less scores 0, and one of 2,000,000 or more scores 1.
                int population = Math.Max(500, Math.Min(2000000, pf.Population));
                // The log base cancels in this ratio. A population of about 31,623, the geometric
                // midpoint of 500 and 2,000,000, gives log(63.2)/log(4000) = 0.5.
                double populationDeterminedConfidence = (Math.Log(population, 2.8) - logMinPopulation) / logPopulationRange;

                // This is a linear blend weighted by preferLargerPopulation. With 0.25, distance
                // 0.125 and population 0.5, the rank is 0.75*0.125 + 0.25*0.5 = 0.21875.
                resultRank = (1 - preferLargerPopulation) * distanceDeterminedConfidence +
                             preferLargerPopulation * populationDeterminedConfidence;
                // On an exact tie in rank, the feature with the higher distance confidence,
                // meaning the closer one, wins.
                if (resultRank > bestConfidence ||
                    (resultRank == bestConfidence && distanceDeterminedConfidence > bestDistanceConfidence)) {
                    bestConfidence = resultRank;
                    bestDistanceConfidence = distanceDeterminedConfidence;
                    bestResult = pf;
                }
            }
            return bestResult;
        }

        /// <summary>
        /// Reverse-geocodes the feature's point, then makes the address agree with the feature's
        /// name before stripping non-region parts.
        /// </summary>
        private static Address AddressFromPointFeature(PointFeature pf) {
            if (pf == null) {
                return null;
            }

            Address address = GeoCoder.ReverseGeoCode(pf.Point);
            bool removeAllRegions = false;
            // There are three cases. If the city already equals the name, the address is kept. If
            // the first subregion equals the name, every region is stripped. Otherwise the city is
            // overwritten with the feature name.
            if (address.City != pf.Name) {
                if (!ArrayUtils.IsNullOrEmpty(address.SubRegions) && address.SubRegions[0] == pf.Name) {
                    removeAllRegions = true;
                }
                else {
                    address.City = pf.Name;
                }
            }


            address.StripNonRegionInformation(removeAllRegions);

            return address;
        }

        public static Line[] QueryLines(BoundingBox boundingBox, String streetType, double maxSegLength,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            return GBMarshalHelper.QueryLines(boundingBox, streetType.ToLower(CultureInfo.InvariantCulture),
                maxSegLength, cancellationToken);
        }

        public static Line[] FindNearestLines(LatLon point, String streetType, double searchRadius,
            CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            return GBMarshalHelper.FindNearestLines(point, streetType.ToLower(CultureInfo.InvariantCulture), searchRadius,
                                         cancellationToken);
        }

        public static GISObject[] QueryGISObjects(string indexName, string table, Object val, double maxSegLength) {
            // Equality lookup with a fresh CancellationToken, limited to the given table (a null
            // table means every table that uses the index).
            return SyraLorQueryHelper.QueryGISObjectsByCondition(indexName, table, QueryType.EQUALS, val, maxSegLength, new CancellationToken());
        }

        public static PointAddress[] GetLinkPointAddresses(ulong streetLinkId) {
            // Country.Unknown is passed when the caller gives no country.
            return SyraLorQueryHelper.GetLinkPointAddressesForCountry(streetLinkId, Country.Unknown);
        }

        public static PointAddress[] GetLinkPointAddressesForCountry(ulong streetLinkId, Country country) {
            SyraLorLicense.RequireDataQuery();

            return GBMarshalHelper.GetLinkPointAddresses(streetLinkId, country);
        }

        /// <summary>
        /// Gathers custom GIS objects whose index value matches the condition. It searches every
        /// simple repository under the current thread's repository that has the index, and every
        /// matching table in each. Results are appended in repository order, then table order.
        /// </summary>
        public static GISObject[] QueryGISObjectsByCondition(string indexName, string table, QueryType queryType,
            Object val,
            double maxSegLength, CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            // The index name is lowercased here with the current culture, and this form is used
            // for every later Indices lookup. Table names are lowercased with the invariant
            // culture.
            indexName = indexName.ToLower();

            List<GISObject> customObjects = new List<GISObject>();

            List<SimpleRepository> sourceRepositories =
                FindSimpleRepositoriesWithIndex(indexName, Repository.CurrentThreadRepository);

            if (sourceRepositories.Count == 0) {
                // No repository has the index, so the result is an empty array, not null.
                return customObjects.ToArray();
            }

            foreach (SimpleRepository r in sourceRepositories) {
                List<String> tableNames;
                if (table == null) {
                    // A null table means every table in this repository whose Indices holds the
                    // index name.
                    tableNames = GetTablesUsingIndex(indexName, r);
                } else {
                    tableNames = new List<String> { table };
                }

                foreach (string s in tableNames) {
                    // A table name that is not among this repository's custom tables is skipped
                    // without error.
                    if (r.CustomTables.ContainsKey(s.ToLower(CultureInfo.InvariantCulture))) {
                        customObjects.AddRange(ImplQueryCustomObjects(
                            s.ToLower(CultureInfo.InvariantCulture),
                            indexName,
                            queryType, val, maxSegLength,
                            r, cancellationToken));
                    }
                }
            }

            return customObjects.ToArray();
        }

        /// <summary>
        /// Only string values are converted, through the index's SerializeOut. Other values, or any
        /// value when the index is null, pass through unchanged.
        /// </summary>
        private static object SerializeIndexValue(Object val, CustomIndex index) {
            if (index != null && val is string) {
                val = index.SerializeOut((string)val);
            }
            return val;
        }

        /// <summary>
        /// Works in two stages. First it reads record positions from the index file, then it
        /// fetches geometries for those positions by calling the helper that matches the table's
        /// geometry type.
        /// </summary>
        private static List<GISObject> ImplQueryCustomObjects(string tableName, string indexName,
            QueryType queryType, Object val, double maxSegLength,
            SimpleRepository repository, CancellationToken cancellationToken) {

            List<GISObject> customObjects = new List<GISObject>();
            List<uint> resultPositions = new List<uint>();

            var indexTypeName = string.Empty;
            CustomIndex customIndex = repository.CustomTables[tableName].Indices[indexName];
            val = SerializeIndexValue(val, customIndex);

            uint customTableId;

            // A "bktree" index is read through MultiFileIndex using the value's string form. Only
            // EQUALS is accepted.
            if (customIndex.Type.ToLower() == "bktree") {
                if (!queryType.Equals(QueryType.EQUALS)) {
                    throw new ArgumentException("BKTrees can only be queried with the QueryType.EQUALS condition.");
                }

                // For example, table "roads" with index "name" gives "roads.name.user.idx".
                indexTypeName = string.Format("{0}.{1}.user.idx", tableName, indexName);
                var tree = new MultiFileIndex(indexTypeName);
                var results = tree.ReadAllEntries(val.ToString());
                // ReadAllEntries yields a position list per matched key, and these lists are
                // flattened into one list.
                foreach (var resultPositionsForWord in results.Values) {
                    resultPositions.AddRange(resultPositionsForWord);
                }
            }
            else {
                // Other index types live in a file named after the repository file, joined with
                // '!'. It is opened read-only, and EnsureTransaction wraps the read.
                indexTypeName = string.Format("{0}!{1}.{2}.user.idx", repository.FileName, tableName, indexName);
                using (var customIndexFile = new TransactionalRepository(indexTypeName, true, FileAccess.Read)) {
                    using (new EnsureTransaction(customIndexFile)) {
                        var columnFilters = new[] { CreateColumnFilter(queryType, val) };

                        // Both the table and the index inside the file carry the index name.
                        var query = customIndexFile.Tables[indexName].Indexes[indexName].Query(columnFilters);

                        foreach (Record r in query) {
                            // The "position" column is parsed from its string form. A value that
                            // is not a uint makes Parse throw.
                            resultPositions.Add(uint.Parse(r["position"].ToString()));
                        }
                    }
                }
            }

            customTableId = repository.Id;

            // A table type other than the five listed adds nothing, so the result is an empty
            // list.
            switch ((repository.CustomTables[tableName.ToLower(CultureInfo.InvariantCulture)]).Type.ToLower()) {
                case "line":
                case "multilinestring":
                customObjects.AddRange(GBMarshalHelper.QueryCustomLines(
                    resultPositions.ToArray(),
                    tableName,
                    customTableId,
                    maxSegLength,
                    cancellationToken));
                break;

                case "point":
                case "multipoint":
                customObjects.AddRange(GBMarshalHelper.QueryCustomPoints(
                    resultPositions.ToArray(),
                    tableName,
                    customTableId,
                    cancellationToken));
                break;

                case "polygon":
                customObjects.AddRange(GBMarshalHelper.QueryCustomPolygons(
                    resultPositions.ToArray(),
                    tableName,
                    customTableId,
                    maxSegLength,
                    cancellationToken));
                break;
            }


            return customObjects;
        }

        /// <summary>
        /// Flattens a repository tree depth-first into its simple repositories, keeping the order
        /// of each MultiRepository's enumeration.
        /// </summary>
        private static List<SimpleRepository> TraverseRepositories(Repository r) {
            List<SimpleRepository> sourceRepositories = new List<SimpleRepository>();
            if (r is MultiRepository) {
                MultiRepository mr = (MultiRepository)r;
                foreach (Repository source in mr) {
                    sourceRepositories.AddRange(TraverseRepositories(source));
                }
            } else if (r is SimpleRepository) {
                sourceRepositories.Add((SimpleRepository)r);
            }
            return sourceRepositories;
        }

        /// <summary>
        /// Returns t.Name as stored. The caller lowercases it before looking up CustomTables.
        /// </summary>
        private static List<string> GetTablesUsingIndex(string indexName, SimpleRepository r) {
            List<string> names = new List<string>();
            foreach (CustomTable t in r.CustomTables.Values) {
                if (t.Indices.ContainsKey(indexName)) {
                    names.Add(t.Name);
                }
            }
            return names;
        }

        /// <summary>
        /// Every filter targets the "key" column. GREATER covers val up to Double.MaxValue, and
        /// LESS covers 0 up to val, so negative keys never match LESS. CONTAINS needs a string
        /// value, or the cast throws. A query type not listed returns null.
        /// </summary>
        internal static ColumnFilter CreateColumnFilter(QueryType queryType, Object val) {
            ColumnFilter filter = null;
            switch (queryType) {
                case QueryType.CONTAINS:
                filter = new ContainsFilter("key", (string)val);
                break;

                case QueryType.EQUALS:
                filter = new EqualFilter("key", val);
                break;

                case QueryType.GREATER:
                filter = new RangeFilter("key", val, Double.MaxValue);
                break;

                case QueryType.LESS:
                filter = new RangeFilter("key", 0, val);
                break;
            }
            return filter;
        }

        /// <summary>
        /// Recursive search for simple repositories holding the index. Children that are neither
        /// simple nor multi repositories are ignored.
        /// </summary>
        internal static List<SimpleRepository> FindSimpleRepositoriesWithIndex(string indexName, Repository r) {
            List<SimpleRepository> sourceRepositories = new List<SimpleRepository>();
            if (r is MultiRepository) {
                MultiRepository mr = r as MultiRepository;
                foreach (Repository source in mr) {
                    if (source is SimpleRepository || source is MultiRepository) {
                        sourceRepositories.AddRange(FindSimpleRepositoriesWithIndex(indexName, source));
                    }
                }
                return sourceRepositories;
            }

            if (r is SimpleRepository) {
                SimpleRepository sr = r as SimpleRepository;
                foreach (CustomTable t in sr.CustomTables.Values) {
                    // The list is new on each call, so the Contains check only keeps this
                    // repository from being added once per table that has the index.
                    if (t.Indices.ContainsKey(indexName) && !sourceRepositories.Contains(sr)) {
                        sourceRepositories.Add(sr);
                    }

                }
            }

            return sourceRepositories;
        }

        public static Poi[] QueryPois(BoundingBox boundingBox,
            PoiType[] poiTypes,
            string desiredName, CancellationToken cancellationToken) {
            // No country restriction, no per-POI filter and a fresh CancellationToken.
            return SyraLorQueryHelper.QueryPoisWithFilter(boundingBox, poiTypes, desiredName, null, null, cancellationToken);
        }

        /// <summary>
        /// Queries a series of growing boxes, smallest first, and appends each step's POIs. The
        /// caller's filter decides whether to continue. POIs already seen in an earlier step are
        /// passed over without asking the caller's filter.
        /// </summary>
        public static Poi[] QueryPoisByRadiusSteps(BoundingBox boundingBox,
            PoiType[] poiTypes,
            string desiredName, Country[] countries, Func<Poi, DataQueryContinue> filter, int boxGrowCount) {
            var expandSizes = GetExpandSizesForRect(boundingBox, boxGrowCount);

            Poi[] pois = new Poi[0];
            bool moreData = true;

            foreach (var expandSize in expandSizes) {
                // Snapshot of how many POIs earlier steps produced, so duplicate checks are
                // skipped on the first step.
                var poisPos = pois.Length;

                var currentFilter = filter;
                var action = DataQueryContinue.KeepGoing;
                Func<Poi, bool> theFilter = poi => {
                    if (poisPos > 0) {
                        // A duplicate means the same location and name as a POI from an earlier
                        // step. Returning true keeps the scan going.
                        if (ArrayUtils.Exists(pois, (p) => p.Location.Equals(poi.Location) && p.Name == poi.Name)) {
                            return true;
                        }
                    }

                    // The caller's last answer is saved in action, so the loop can stop once the
                    // caller asks for no more.
                    // FinishStep lets the current box run to its end; only Stop ends it early.
                    action = currentFilter(poi);
                    return action != DataQueryContinue.Stop;
                };
                // Each step inflates a fresh copy, so the caller's box is never changed.
                var newBB = new BoundingBox(boundingBox);
                newBB.InflateBy(expandSize);
                var newPois = SyraLorQueryHelper.QueryPoisWithFilter(newBB, poiTypes, desiredName, countries, theFilter, new CancellationToken());
                // An empty step leaves pois as it is, and the loop still moves on to the next
                // size.
                moreData = newPois.Length > 0;

                if (moreData) {
                    pois = pois.Length > 0 ? ArrayUtils.Concat(pois, newPois) : newPois;
                }

                // Either FinishStep or Stop ends the search after the step that received it.
                if (action != DataQueryContinue.KeepGoing) {
                    return pois;
                }
            }

            return pois;
        }

        /// <summary>
        /// Returns expansion factors in ascending order, ending at 1. With boxGrowCount 3, growVal
        /// is 1 + 10/3 ≈ 4.333, giving 1, 0.2308 and 0.0533, which are reversed to 0.0533, 0.2308,
        /// 1. If boxGrowCount is 1 or less, or the box's smaller side is 0.05 or less, only 1 is
        /// returned.
        /// </summary>
        private static List<double> GetExpandSizesForRect(BoundingBox boundingBox, int boxGrowCount) {
            var expandSizes = new List<double>();
            var minSize = Math.Min(boundingBox.Width, boundingBox.Height);
            expandSizes.Add(1);
            if (boxGrowCount > 1 && minSize > 0.05) {
                var growVal = 1 + 10.0 / boxGrowCount;
                double expandSize = 1;
                for (int i = 0; i < boxGrowCount - 1; i++) {
                    expandSize /= growVal;
                    expandSizes.Add(expandSize);
                }
            }

            expandSizes.Reverse();
            return expandSizes;
        }

        /// <summary>
        /// Scans each POI repository selected for the countries and box, inside its own
        /// transaction. The POI that makes the filter return false is already in the list when the
        /// scan stops.
        /// </summary>
        public static Poi[] QueryPoisWithFilter(BoundingBox boundingBox,
            PoiType[] poiTypes,
            string desiredName, Country[] countries, Func<Poi, bool> filter, CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            List<ColumnFilter> filters = GetPoiColumnFilters(boundingBox, poiTypes, desiredName);

            // The current thread's repository must be a LocalRepository, or this cast throws.
            var repo = ((LocalRepository)Repository.CurrentThreadRepository);
            List<Poi> poiList = new List<Poi>();
            var poisRepos = repo.GetTransactionalRepositories("poi.gbdb", true, countries, boundingBox);
            bool stop = false;
            foreach (TransactionalRepository tdf in poisRepos) {
                if (cancellationToken.IsCancellationRequested) {
                    throw new DataQueryCanceledException();
                }

                try {
                    Index idx = tdf.Indexes["poiByLocationType"];

                    // The transaction starts after the index lookup. The catch block aborts it
                    // only if it is still open, then rethrows.
                    tdf.BeginTransaction();
                    var query = idx.Query(filters.ToArray());
                    foreach (Record r in query) {
                        var poi = ExtractPoi(r);
                        poiList.Add(poi);
                        if (filter != null && !filter(poi)) {
                            stop = true;
                            break;

                        }
                        if (poiList.Count > MAXIMUM_POI_RESULTS) {
                            throw new DataQueryLimitReachedException(
                                "Too many results returned by POI query. Try querying a smaller area");
                        }
                    }

                    // The transaction is closed before the stop check, so breaking out never
                    // leaves it open.
                    tdf.EndTransaction();
                    if (stop) {
                        break;
                    }

                    if (cancellationToken.IsCancellationRequested) {
                        throw new DataQueryCanceledException();
                    }
                }
                catch (Exception e) {
                    if (tdf.InTransaction) {
                        tdf.AbortTransaction();
                    }

                    throw e;
                }
            }
            return poiList.ToArray();
        }

        /// <summary>
        /// Builds the index filters: a location intersect for a non-null box, a name contains
        /// filter for a non-empty name, and a type filter for non-empty types.
        /// </summary>
        private static List<ColumnFilter> GetPoiColumnFilters(BoundingBox boundingBox, PoiType[] poiTypes,
            string desiredName) {
            var filters = new List<ColumnFilter>();

            if (boundingBox != null) {
                filters.Add(new IntersectFilter("location", boundingBox));
            }

            if (!String.IsNullOrEmpty(desiredName)) {
                // The LIKE pattern is built from the name, transliterable characters are turned
                // into "?" wildcards, and then every character outside 0x20 to 0x7F is removed.
                // The plain name is only stripped of non-printable characters.
                var likePattern = desiredName;
                likePattern = StringUtil.ToSqlLikeFilter(likePattern);
                StringUtil.ReplaceTransliterable(ref likePattern, "?");
                likePattern = Regex.Replace(likePattern, @"[^\u0020-\u007F]",
                    String.Empty); // Remove invalid unicode chars
                desiredName = StringUtil.RemoveNonPrintable(desiredName);
                filters.Add(new ContainsFilter("name", desiredName, likePattern));
            }

            if (!ArrayUtils.IsNullOrEmpty(poiTypes)) {
                var poiValues =
                    ArrayUtils.ConvertAll<PoiType, int>(poiTypes,
                        poiTypeEnum => (int)poiTypeEnum);
                ColumnFilter poiFilter = new ListFilter<int>("type", poiValues);

                //Special case handling of restaurants that might have a secondary type
                if (ArrayUtils.Contains(poiTypes, PoiType.Restaurant)) {
                    // Restaurants may be stored under subtype codes 5801 to 5899, so that range is
                    // OR'd with the plain type list. ExtractPoi maps those codes back to
                    // Restaurant.
                    ColumnFilter restaurantFilter = new RangeFilter("type", 5801, 5899);
                    poiFilter = new OrFilter("type", poiFilter, restaurantFilter);
                }

                filters.Add(poiFilter);
            }
            return filters;
        }

        private static Poi ExtractPoi(Record r) {
            Poi poi = new Poi();
            // The type column is unboxed as Int64, so the record must store it as a long.
            var typeInt = (Int64)r["type"];
            // Integer division keeps the hundreds. For example, 5812 / 100 * 100 = 5800, which
            // picks the restaurant branch, and the remainder from Restaurant's value becomes
            // FoodType.
            if ((int)((typeInt / 100) * 100) == 5800) {
                poi.Type = PoiType.Restaurant;
                poi.FoodType = (PoiRestaurantType)(typeInt - (Int64)poi.Type);
            } else {
                poi.Type = (PoiType)typeInt;
                poi.FoodType = PoiRestaurantType.UNKNOWN;
            }
            poi.Location = (LatLon)r["location"];
            poi.Name = (string)r["name"];
            poi.Phone = (string)r["phone"];
            return poi;
        }

        public static StreetLink[] QueryStreetLinks(Rectangle rect, CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();

            // Clearing the low 4 bits of x1 and setting them on x2 snaps both edges outward to
            // multiples of 16. For example, x1 0x1234567 becomes 0x1234560 and x2 0x89 becomes
            // 0x8F.
            rect.x1 &= 0xFFFFFFF0u;
            rect.x2 |= 0xFu;
            int count = 0;
            FeatureInfo[] idInfos = new FeatureInfo[64];
            // The buffer starts at 64 entries and grows fourfold on each retry (256, 1024, …)
            // while under 2^30. A negative count from the native call means the query did not
            // complete, so it repeats with the larger buffer.
            for (int size = idInfos.Length; size < 1 << 30; size <<= 2) {
                if (size > idInfos.Length) {
                    idInfos = new FeatureInfo[size];
                }
                count = size;
                unsafe {
                    // fixed pins the array so the native call can write FeatureInfo entries
                    // straight into it.
                    fixed (FeatureInfo* idArray = &idInfos[0]) {
                        NativeMethods2.QueryFeaturesInRect(ref rect, idArray, ref count,
                            cancellationToken.NativeFlagPointer);
                    }
                }

                if (count >= 0) {
                    break;
                }
            }
            // The capacity assumes about three links per street.
            var streetLinks = new List<StreetLink>(count * 3);
            var rectD = new BoundingBox(rect);
            for (int i = 0; i < count; i++) {
                if (cancellationToken.IsCancellationRequested) {
                    throw new DataQueryCanceledException();
                }

                Street street = GBMarshalHelper.QueryStreet(idInfos[i]);
                foreach (StreetLink t in street.Links) {
                    // Only links whose own bounding box intersects the snapped rectangle are kept.
                    // Other links of the same street are dropped.
                    if (rectD.Intersects(new BoundingBox(t.Points))) {
                        streetLinks.Add(t);
                    }
                }
            }
            return streetLinks.ToArray();
        }

        /// <summary>
        /// Depth-first walk from the base point over link endpoints. Links whose IDs are in the
        /// list are collected and always followed, with depth reset to 0. With SearchNearbyLinks,
        /// other links are followed only while depth is below 3, so up to three off-path hops can
        /// reach another listed link.
        /// </summary>
        internal static StreetLink[] FindLinksOnPath(LatLon basePoint, ulong[] links,
            QueryLinksOnPathArgs.SearchType searchType,
            CancellationToken cancellationToken) {
            var ids = new Set<ulong>(links);
            var toReturn = new Set<StreetLink>();
            var processed = new Set<LatLon>();
            var toProcess = new Stack<KeyValuePair<LatLon, int>>();
            var dict = new Dictionary<LatLon, Set<StreetLink>>();
            // The base point is snapped to a listed link's endpoint. If there is none, the stack
            // stays empty and an empty array is returned.
            basePoint = FindNearestSidedPointOnPath(basePoint, ids, cancellationToken);
            if (basePoint != LatLon.Empty) {
                toProcess.Push(new KeyValuePair<LatLon, int>(basePoint, 0));
            }

            while (toProcess.Count > 0) {
                if (cancellationToken.IsCancellationRequested) {
                    throw new DataQueryCanceledException();
                }

                KeyValuePair<LatLon, int> node = toProcess.Pop();

                // A point can be pushed several times but is expanded only once. This is what ends
                // the walk on looped street networks.
                if (!processed.Contains(node.Key)) {
                    processed.Add(node.Key);
                    // dict accumulates across iterations, so links found near earlier points
                    // remain available.
                    GetLinksAtPoint(node.Key, ref dict);
                    if (dict.ContainsKey(node.Key)) {
                        foreach (StreetLink sl in dict[node.Key]) {
                            if (ids.Contains(sl.LinkId)) {
                                toReturn.Add(sl);
                                toProcess.Push(new KeyValuePair<LatLon, int>(sl.GetOtherEnd(node.Key), 0));
                            } else if (searchType == QueryLinksOnPathArgs.SearchType.SearchNearbyLinks &&
                                       node.Value < 3) {
                                //max connecting order to look
                                toProcess.Push(new KeyValuePair<LatLon, int>(sl.GetOtherEnd(node.Key), node.Value + 1));
                            }
                        }
                    }
                }
            }
            return toReturn.ToArray();
        }




        /// <summary>
        /// Looks up links near the base point, within a box inflated by 0.0005. It returns the base
        /// point at once if it is an endpoint of a listed link. Otherwise it replaces its choice
        /// when a listed link's first point, or failing that its last point, is closer in meters
        /// than the best so far. Returns LatLon.Empty if no listed link is found.
        /// </summary>
        private static LatLon FindNearestSidedPointOnPath(LatLon basePoint, Set<ulong> links,
            CancellationToken cancellationToken) {
            var innerBoundingBox = new BoundingBox(new LatLon[] { basePoint });
            innerBoundingBox.Inflate(0.0005);
            StreetLink[] found = SyraLorQueryHelper.QueryStreetLinks(innerBoundingBox.Rectangle, cancellationToken);
            LatLon pointToReturn = LatLon.Empty;
            double distance = Double.MaxValue;
            foreach (StreetLink sl in found) {
                if (links.Contains(sl.LinkId)) {
                    if (sl.FirstPoint == basePoint || sl.LastPoint == basePoint) {
                        return basePoint;
                    }
                    if (sl.FirstPoint.DistanceTo(basePoint, DistanceUnit.METERS) < distance) {
                        distance = sl.FirstPoint.DistanceTo(basePoint, DistanceUnit.METERS);
                        pointToReturn = sl.FirstPoint;
                    } else if (sl.LastPoint.DistanceTo(basePoint, DistanceUnit.METERS) < distance) {
                        distance = sl.LastPoint.DistanceTo(basePoint, DistanceUnit.METERS);
                        pointToReturn = sl.LastPoint;
                    }
                }
            }
            return pointToReturn;
        }



        /// <summary>
        /// Indexes every link of the streets near the point under both of its endpoints. Sets stop
        /// a link from appearing twice under one endpoint. The Z level is dropped from the query
        /// point only.
        /// </summary>
        private static void GetLinksAtPoint(LatLon point,
            ref Dictionary<LatLon, Set<StreetLink>> table) {
            Street[] streets = SyraLorQueryHelper.QueryStreetsNearPoints(
                new LatLon[] { point.WithNoZLevel }, StreetType.ALL, new CancellationToken());
            foreach (Street s in streets) {
                foreach (StreetLink sl in s.Links) {
                    if (!table.ContainsKey(sl.FirstPoint)) {
                        table[sl.FirstPoint] = new Set<StreetLink>();
                    }
                    if (!table.ContainsKey(sl.LastPoint)) {
                        table[sl.LastPoint] = new Set<StreetLink>();
                    }
                    table[sl.FirstPoint].Add(sl);
                    table[sl.LastPoint].Add(sl);
                }
            }
        }

        /// <summary>
        /// Accumulates street links built from a feature and a link index. Each read of StreetLinks
        /// returns a new typed array.
        /// </summary>
        internal class StreetLinkCollector {
            private ArrayList streetLinks;

            internal StreetLinkCollector() {
                this.streetLinks = new ArrayList();
            }

            internal StreetLink[] StreetLinks {
                get {
                    return (StreetLink[])this.streetLinks.ToArray(typeof(StreetLink));
                }
            }
            internal void AddStreetLink(FeatureInfo fi, uint linkIndex) {
                streetLinks.Add(LocalStreetLink.GetStreetLink(fi, linkIndex));
            }
        }

        public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point) {
            SyraLorLicense.RequireDataQuery();
            return GBMarshalHelper.QueryConstraintsAtPoint(point);
        }

        /// <summary>
        /// Gathers, for each point in order, the constraints at that point whose from-link is the
        /// given street link.
        /// </summary>
        public static ConstraintLinks[] QueryConstraintLinks(LatLon[] points, ulong streetLinkId) {
            SyraLorLicense.RequireDataQuery();

            var constraints = new List<ConstraintLinks>();
            foreach (LatLon point in points) {
                foreach (ConstraintLinks cl in SyraLorQueryHelper.QueryConstraintsAtPoint(point)) {
                    if (cl.fromLinkId == streetLinkId) {
                        constraints.Add(cl);
                    }
                }
            }
            return constraints.ToArray();
        }

        public static ConstraintLinks[] QueryConstraintLinksForArgs(QueryConstraintsArgs args) {
            return SyraLorQueryHelper.QueryConstraintLinks(args.Points, args.LinkId);
        }

        public static CorrectedLocation CreateCorrectedLocation(LatLon location, string sourceDataName) {
            // Thin factory wrappers over the CorrectedLocation constructors.
            return new CorrectedLocation(location, sourceDataName);
        }

        public static CorrectedLocation CreateCorrectedLocationWithAlias(LatLon location, string sourceDataName, string semanticDataName) {
            return new CorrectedLocation(location, sourceDataName, semanticDataName);
        }

        public static LabelFeature[] QueryLabelFeatures(BoundingBox boundingBox, String streetName, double maxSegLength,
                                     CancellationToken cancellationToken) {
            SyraLorLicense.RequireDataQuery();
            // Unlike the type strings elsewhere, the street name is passed without lowercasing.
            return GBMarshalHelper.QueryLabelFeatures(boundingBox, streetName, maxSegLength, cancellationToken);
        }
    }
}
