using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Custom handler for http/json queries
	/// </summary>
    [Unobfuscated]
	public class JSONDataQuery : JSONHandler
	{
	    private const int MaxExpectedDataQueryTime_Index = 1000;
	    private const int MaxExpectedDataQueryTime_Point = 1000;
	    private const int MaxExpectedDataQueryTime_Region = 3000;
	    private const int MaxExpectedExpandedStreetTime = 20000;

		/// <summary>
		/// Constructs new object
		/// </summary>
		public JSONDataQuery()
		{
		}

        /// <summary>
        /// This method checks that the user has permission to make DataQuery calls and 
        /// decrements the users remaining quota of DataQueries.
        /// </summary>
        /// <exception cref="Zennetia.SyraLor.Exceptions.PermissionException">If the user does not have permission to perform
        /// this operation.</exception>
        [Unobfuscated]
        protected void CheckAuthorization()
        {
            if (this.user == null) return;

            if (!this.user.CanDataQuery())
            {
                throw new PermissionException("execute Data Queries");
            }
            
            this.user.DataQueryDone();
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name="QuerySpeedLimit")]
        [Unobfuscated]
	    internal SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec)
        {
            CheckAuthorization();
            return DataQuery.QuerySpeedLimit(location, heading, spec, DateTime.UtcNow);
	    }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QuerySpeedLimit")]
        [Unobfuscated]
	    internal SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, string time)
        {
            CheckAuthorization();
            return DataQuery.QuerySpeedLimit(location, heading, spec, DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
	    }

	    [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name="GetCorrectedLocation")]
        [Unobfuscated]
        public CorrectedLocation GetCorrectedLocation(LatLon location, string address)
        {
            CheckAuthorization();
            return DataQuery.GetCorrectedLocation(location, address);
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "GetCorrectedLocation")]
        [Unobfuscated]
        public CorrectedLocation GetCorrectedLocation(LatLon location, string streetNumber, string streetName)
        {
            CheckAuthorization();
            return DataQuery.GetCorrectedLocation(location, streetNumber, streetName);
        }

        /// <summary>
        /// Queries the streets index.
        /// </summary>
        /// <param name="bbox">Bounding box.</param>
        /// <param name="type">Street type.</param>
        /// <param name="token">Cancellation token.</param>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryStreets", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable=true)]
        [Unobfuscated]
        public Street[] QueryStreets(BoundingBox bbox, string type, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() =>
                    {
                        var streetType = (StreetType) Enum.Parse(typeof(StreetType), type);
                        return DataQuery.QueryStreets(bbox, streetType, token);
                    });
        }

        /// <summary>
        /// Returns all the links of a given street. The street is retrieved by selecting all the streets in the neighborhood and returning
        /// the one with the matching point list.
        /// </summary>
        [JsonRpcMethod(Name = "QueryStreetLinks", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public List<StreetLink> QueryStreetLinks(LatLon[] points, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() =>
                    {
                        var allStreets = DataQuery.QueryStreets(new BoundingBox(points[0]), StreetType.ALL, token);
                        foreach (Street street in allStreets)
                        {
                            if (ArePointsEqual(points, street.Points))
                            {
                                return new List<StreetLink>(street.Links);
                            }
                        }
                        throw new ArgumentException("No such street to query links from");
                    });
        }

        [MaximumExpectedProcessingTime(MaxExpectedExpandedStreetTime)]
        [JsonRpcMethod(Name = "GetExpandedStreet", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public LogicalStreetLink[] GetExpandedStreet(LatLon location, long linkId, string vendor, ExpansionFlags flags, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() =>
                    {
                        var streetLinks = DataQuery.QueryLinks(new BoundingBox(location), token);
                        StreetLink streetLink = null;
                        foreach (var link in streetLinks)
                        {
                            if ((long)link.LinkId == linkId && link.Vendor == vendor)
                            {
                                streetLink = link;
                                break;
                            }
                        }
                        if (streetLink != null)
                        {
                            return new global::NativeInterop.LinkExpander(streetLink, flags).Expand();
                        }
                        return new LogicalStreetLink[0];
                    });
        }

        static bool ArePointsEqual(LatLon[] points, LatLon[] streetPoints)
        {
            if (streetPoints.Length != points.Length) return false;
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] != streetPoints[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns list of polygons nearest to this location.
        /// </summary>
        /// <param name="location">Location.</param>
        /// <param name="tableName">table.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Polygons.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "FindNearestPolygons", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable=true)]
        [Unobfuscated]
        public Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.FindNearestPolygons(location, tableName, simplificationLevel, token));
        }

        /// <summary>
        /// Returns list of points calculated to be nearby the location.
        /// </summary>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod(Name = "FindNearestPoints", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public PointFeature[] FindNearestPoints(LatLon location, string tableName, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.FindNearestPoints(location, tableName, token));
        }

        /// <summary>
        /// Returns list of populated areas calculated to be nearby the location.
        /// </summary>
        /// <param name="location">Location.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Populated address.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod(Name = "FindNearbyPopulationCenter", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Address FindNearbyPopulationCenter(LatLon location, double maxDistance, uint minPopulation, double sizeFactor, CancellationToken token)
        {
            CheckAuthorization();

            return PerformDataQueryOperation(() => DataQuery.FindNearbyPopulationCenter(location, maxDistance, minPopulation, sizeFactor, token));
        }

        /// <summary>
        /// Returns list of lines calculated to be nearby the location.
        /// </summary>
        /// <param name="location">Location.</param>
        /// <returns>Lines.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod(Name = "FindNearestLines", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Line[] FindNearestLines(LatLon location, string tableName, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.FindNearestLines(location, tableName, 0, token));
        }

        /// <summary>
        /// Returns list of lines calculated to be nearby the location.
        /// </summary>
        /// <param name="location">Location.</param>
        /// <returns>Lines.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [Unobfuscated]
        [Obsolete]
        [JsonRpcMethod(Name = "FindNearestLines", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        public Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel, CancellationToken token)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.FindNearestLines(location, tableName, simplificationLevel, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            object query,
            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, null, QueryType.EQUALS, query, 0, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            string table,
            object query,

            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, table, QueryType.EQUALS, query, 0, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="condition">Query condition to be applied to the index for the query.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            QueryType condition,
            object query,
            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, null, condition, query, 0, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="condition">Query condition to be applied to the index for the query.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            string table,
            QueryType condition,
            object query,
            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, table, condition, query, 0, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="condition">Query condition to be applied to the index for the query.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            QueryType condition,
            object query,
            double simplificationLevel,
            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, null, condition, query, simplificationLevel, token));
        }

        /// <summary>
        /// Queries a geostream index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="condition">Query condition to be applied to the index for the query.</param>
        /// <param name="query">Query object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Array of objects returned by query.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryIndex", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public GISObject[] QueryIndex(
            string index,
            string table,
            QueryType condition,
            object query,
            double simplificationLevel,
            CancellationToken token)
        {
            return
                PerformDataQueryOperation(
                    () => DataQuery.QueryIndex(index, table, condition, query, simplificationLevel, token));
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name="QueryPolygons", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable=true)]
        [Unobfuscated]
        public Polygon[] QueryPolygons(BoundingBox bbox, string tableName, CancellationToken token)
        {
            return PerformDataQueryOperation(()=> DataQuery.QueryPolygons(bbox, tableName, 0, token));
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name="QueryPolygons", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryPolygons(bbox, tableName, simplificationLevel, token));
        }

        /// <summary>
        /// Returns list of polygons that include given location.
        /// </summary>
        /// <param name="loc">Location.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Polygons that containing location.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryPolygonsAtPoint", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryPolygonsAtPoint(loc, tableName, 0, token));
        }

        /// <summary>
        /// Returns list of polygons that include given location.
        /// </summary>
        /// <param name="loc">Location.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Polygons that containing location.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryPolygonsAtPoint", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryPolygonsAtPoint(loc, tableName, simplificationLevel, token));
        }

        /// <summary>
        /// Returns list of points within bounding box.
        /// </summary>
        /// <param name="bbox">Bounding box.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Points.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryPoints", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public PointFeature[] QueryPoints(BoundingBox bbox, string tableName, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryPoints(bbox, tableName, token));
        }

        /// <summary>
        /// List of line strings that exist within given bounding box.
        /// </summary>
        /// <param name="bbox">Bounding box.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Line strings.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryLines", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryLines(bbox, tableName, simplificationLevel, token));
        }

        /// <summary>
        /// List of line strings that exist within given bounding box.
        /// </summary>
        /// <param name="bbox">Bounding box.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Line strings.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryLines", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Line[] QueryLines(BoundingBox bbox, string tableName, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryLines(bbox, tableName, 0, token));
        }

        /// <summary>
        /// Returns list of POI within the given bounding box
        /// </summary>
        /// <param name="type">POI type(s), or 0 for any</param>
        /// <param name="name">POI name</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>POI list.</returns>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryPoi", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public Poi[] QueryPoi(BoundingBox bbox, object[] type, string name, CancellationToken token)
        {
            PoiType[] parsedType = null;
            if (type != null)
            {
                parsedType = new PoiType[type.Length];
                for (int i = 0; i < type.Length; i++)
                {
                    parsedType[i] = (PoiType)Enum.Parse(typeof(PoiType), type[i].ToString(), true);
                }
            }

            return PerformDataQueryOperation(() => DataQuery.QueryPoi(bbox, parsedType, name, token));
        }

        /// <summary>
        /// List of streets from the Links data within a bounding box
        /// </summary>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryLinks", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        public StreetLink[] QueryLinks(BoundingBox bbox, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryLinks(bbox, token));
        }

        /// <summary>
        /// List of streets from the Links data within a path
        /// </summary>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod(Name = "QueryLinksOnPath", AutoCancelTimeKey = "DataQueryTimeLimit", Cancellable = true)]
        [Unobfuscated]
        internal StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args, CancellationToken token)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryLinksOnPath(args, token));
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryConstraintsAtPoint")]
        [Unobfuscated]
        public ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryConstraintsAtPoint(point));
        }

        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod(Name = "QueryConstraintsAtLink")]
        [Unobfuscated]
        public ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, long linkId)
        {
            return PerformDataQueryOperation(() => DataQuery.QueryConstraintsAtLink(points, (ulong)linkId));
        }

	    private T PerformDataQueryOperation<T>(Func<T> dataQueryAction)
        {
            T results = dataQueryAction();
            GeoStreamStatistics.DataQueryPerformed();
            return results;
        }
    }
}
