/*
 * Turns parsed JSON objects into routing values. Parallel arrays of distances, times, costs and
 * penalties become Cost objects, and path point lists with their link ids and functional classes
 * become RoutePath objects. Both parsers line entries up by their position across the arrays.
 * ToTypedList converts each element of a JsonArray for the cost parser. No state is shared, since
 * each call builds fresh lists and returns new arrays.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Nii.JSON;
using System;

namespace NativeInterop
{
    static class JsonCostParser
    {
        /// <summary>
        /// Each element goes through Convert.ChangeType, so an element that cannot be converted to
        /// T throws. An empty array gives an empty list.
        /// </summary>
        internal static List<T> ToTypedList<T>(JsonArray array)
        {
            var result = new List<T>();
            for (int i = 0; i < array.Count; i++)
                result.Add((T)Convert.ChangeType(array[i], typeof(T)));
            return result;
        }

        /// <summary>
        /// Each of the four keys is optional. With none present, count stays 0 and an empty array
        /// is returned. Every Cost built here gets the same costTypes and penaltyTranscoder.
        /// </summary>
        internal static Cost[] ParseCosts(JSONObject json, CostType[] costTypes, IPenaltyTranscoder penaltyTranscoder)
        {
            bool hasDistances = json.has("Distances"), hasTimes = json.has("Times"), hasCosts = json.has("Costs"), hasPenalties = json.has("Penalties");
            int count = 0;

            var distances = new List<double>();
            if (hasDistances) {
                // Distances and Times are read as doubles, while Costs and Penalties are read as
                // unsigned integers, so a negative value in those two fails in conversion.
                distances = ToTypedList<double>(json.get<JsonArray>("Distances"));
                count = Math.Max(count, distances.Count);
            }

            var times = new List<double>();
            if (hasTimes) {
                times = ToTypedList<double>(json.get<JsonArray>("Times"));
                count = Math.Max(count, times.Count);
            }

            var costs = new List<UInt64>();
            if (hasCosts) {
                costs = ToTypedList<UInt64>(json.get<JsonArray>("Costs"));
                count = Math.Max(count, costs.Count);
            }

            var penalties = new List<UInt32>();
            if (hasPenalties) {
                penalties = ToTypedList<UInt32>(json.get<JsonArray>("Penalties"));
                count = Math.Max(count, penalties.Count);
            }
            var result = new List<Cost>();
            // The count is the longest array present; a shorter present array throws when indexed
            // past its end, while absent arrays contribute zero.
            for (int i = 0; i < count; i++) {
                double distance = hasDistances ? distances[i] : 0;
                double time = hasTimes ? times[i] : 0;
                UInt64 cost = (UInt64)(hasCosts ? costs[i] : 0);
                UInt32 penalty = (UInt32)(hasPenalties ? penalties[i] : 0);
                // For example, Distances [100, 200] with Times absent gives two Costs with time 0,
                // and Times [5] alongside them would throw at i = 1.
                result.Add(new Cost(costTypes, distance, time, cost, penalty, penaltyTranscoder));
            }
            return result.ToArray();
        }
    }

    static class JsonPathParser
    {
        /// <summary>
        /// One RoutePath is returned per entry of Paths, in the same order. Distances and Times are
        /// read at each path position.
        /// </summary>
        internal static RoutePath[] ParsePaths(JSONObject json)
        {
            // Paths, Distances and Times are required and are indexed together by path position.
            var paths = json.get<JsonArray>("Paths");
            var distances = json.get<JsonArray>("Distances");
            var times = json.get<JsonArray>("Times");

            Dictionary<String, Object> dictionary = json.getDictionary();

            JsonArray linkIds = null;
            // Link ids and functional classes are optional; when absent each path gets empty
            // arrays.
            if (dictionary.ContainsKey("GbLinkIds"))
                linkIds = json.get<JsonArray>("GbLinkIds");

            JsonArray functionalClasses = null;
            if (dictionary.ContainsKey("LinkFunctionalClasses"))
                functionalClasses = json.get<JsonArray>("LinkFunctionalClasses");

            var result = new List<RoutePath>();
            for (int pathIndex = 0; pathIndex < paths.Count; pathIndex++) {
                // Each Paths entry is cast to an array of point objects, and a different element
                // type throws InvalidCastException.
                var pathPoints = (JsonArray)paths[pathIndex];
                Double distance = Convert.ToDouble(distances[pathIndex]);
                Double time = Convert.ToDouble(times[pathIndex]);

                List<Zennetia.SyraLor.LatLon> points = new List<Zennetia.SyraLor.LatLon>();
                for (int pointIndex = 0; pointIndex < pathPoints.Count; pointIndex++) {
                    var point = (JSONObject)pathPoints[pointIndex];
                    // RouteStopJson.LatLonFromJson turns each point object into a location, and
                    // points keep their JSON order.
                    var location = RouteStopJson.LatLonFromJson(point);
                    points.Add(location);
                }

                List<ulong> pathLinkIds = new List<ulong>();
                if (linkIds != null) {
                    // When present, these arrays must have an entry per path.
                    var linkIdArray = (JsonArray)linkIds[pathIndex];
                    for (int linkIdIndex = 0; linkIdIndex < linkIdArray.Count; linkIdIndex++)
                        pathLinkIds.Add(Convert.ToUInt64(linkIdArray[linkIdIndex]));
                }

                List<String> pathFunctionalClasses = new List<String>();
                if (functionalClasses != null) {
                    var functionalClassArray = (JsonArray)functionalClasses[pathIndex];
                    for (int linkIdIndex = 0; linkIdIndex < functionalClassArray.Count; linkIdIndex++)
                        pathFunctionalClasses.Add(Convert.ToString(functionalClassArray[linkIdIndex]));
                }

                // The path's Cost carries only the Time and Distance types, filled from this
                // path's entries. The other fields take the collected lists as arrays, which are
                // empty when the optional keys are absent.
                var path = new RoutePath() {
                    Points = points.ToArray(),
                    Cost = new Cost(new CostType[] { CostType.Time, CostType.Distance }) {
                        TimeSeconds = time,
                        DistanceMeters = distance
                    },
                    LinkIds = pathLinkIds.ToArray(),
                    FunctionalClasses = pathFunctionalClasses.ToArray()
                };
                result.Add(path);
            }

            return result.ToArray();
        }
    }
}
