/*
 * Stores and loads road networks in MySQL, together with their arcs, nodes and arc-to-arc
 * connections. Save suspends arc change notifications around the base save, and the overridden
 * Insert and Update each write the network row, hand its arcs to the facade and rewrite connection
 * rows through SaveConnections. Update also deletes stored arcs that the network no longer holds.
 * Get serves a network from the facade cache or rebuilds it from one joined query, linking
 * connections and reverse arcs in a second pass, and then caches it. FillObject sends row-based
 * loads through Get, so they share that cache.
 */
using System;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using log4net;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Zalnetec.Library.Data;
using Zalnetec.Library.Logging;
using zalnetec.awm.Transport.Intersections;
using MySql.Data.Types;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    public class RoadNetworkBroker : PrisatraBroker<RoadNetwork>
    {
        public RoadNetworkBroker(PrisatraDatabaseFacade facade) : base(facade, "roadnetwork", true, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;
            // TableColumns lists the same four columns that GetParameters fills, so keep the two
            // in step when a column is added.
            TableColumns = new string[] { "name", "raster_size", "raster_center_latitude", "raster_center_longitude"};
        }

        #region Broker<RoadNetwork>
        /// <summary>
        /// The raster center is stored as two double columns, latitude and longitude, taken from
        /// RasterCenter.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(RoadNetwork item)
        {
            var list = new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("raster_size", MySqlDbType.Double, item.RasterSize),
                MySqlQueryHelper.CreateParam("raster_center_latitude", MySqlDbType.Double, item.RasterCenter.Lat),
                MySqlQueryHelper.CreateParam("raster_center_longitude", MySqlDbType.Double, item.RasterCenter.Lon),
            };
            
            return list;
        }

        /// <summary>
        /// Notifications are resumed in the finally block, so an exception during the base save
        /// does not leave any network suspended. Changes made to arcs while saving, such as setting
        /// IdRoadNetwork, happen while notifications are off.
        /// </summary>
        public override void Save(IDbConnection connection, IReadOnlyCollection<RoadNetwork> items)
        {
            try
            {
                foreach (var rn in items)
                {
                    rn.SuspendArcChangeNotifications();
                }

                base.Save(connection, items);
            }
            finally
            {
                foreach (var rn in items)
                {
                    rn.ResumeArcChangeNotifications();
                }
            }
        }

        /// <summary>
        /// Wraps a single network in a list and uses the collection overload.
        /// </summary>
        protected void Insert(IDbConnection connection, RoadNetwork item)
        {
            Insert(connection, new List<RoadNetwork>() { item });
        }

        /// <summary>
        /// Networks are inserted one at a time because each arc is stamped with item.Id after its
        /// network row is written. The arcs are saved before SaveConnections because connection
        /// rows refer to arc ids.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<RoadNetwork> items)
        {
            foreach (var item in items)
            {
                // Insert RoadNetwork
                base.Insert(connection, new List<RoadNetwork>() { item });
                // Save Arcs
                this.GetLogger().Info("Saving roadnetwork's arcs");
                foreach (var arc in item)
                {
                    arc.IdRoadNetwork = item.Id;
                }
                // Enumerating a RoadNetwork yields its arcs, so ToList gives the arc list that the
                // facade saves through the arc broker.
                facade.Save(connection, item.ToList());
                SaveConnections(connection, item);
            }
        }

        /// <summary>
        /// Wraps a single network in a list and uses the collection overload.
        /// </summary>
        protected void Update(IDbConnection connection, RoadNetwork item)
        {
            Update(connection, new List<RoadNetwork>() { item });
        }

        /// <summary>
        /// The network row is rewritten only when IsDirty, and the arcs only when
        /// HasDirtyComponents. For example, if arcs 10, 11 and 12 are stored and the network now
        /// holds 10, 12 and a new arc without an id, then 11 is left in storedArcIds. The new arc
        /// gets IdRoadNetwork, all arcs and connections are saved, and arc 11 is deleted last.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<RoadNetwork> items)
        {
            foreach (var item in items)
            {
                this.GetLogger().InfoFormat("RoadNetworkBroker/Update ID={0}", item.Id);
                if (item.IsDirty)
                {
                    base.Update(connection, new List<RoadNetwork> { item });
                }

                if (item.HasDirtyComponents)
                {
                    var storedArcIds = new HashSet<int>();

                    // Collects the ids of every arc currently stored for this network, so arcs
                    // missing from the in-memory network can be found afterwards.
                    using (var reader = MySqlQueryHelper.Select(connection, "arc", "id_roadnetwork", item.Id, "id").ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            storedArcIds.Add((int) reader["id"]);
                        }
                    }

                    foreach (var arc in item)
                    {
                        storedArcIds.Remove(arc.Id);
                        // Only new arcs are given the network id; arcs that already have an id
                        // keep theirs.
                        if (!arc.HasId)
                        {
                            arc.IdRoadNetwork = item.Id;
                        }
                    }

                    facade.Save(connection, item.ToList());
                    SaveConnections(connection, item);

                    // Deletion goes through a cast to ArcBroker, so the broker that the facade
                    // returns for Arc must be an ArcBroker or an InvalidCastException is thrown.
                    if (storedArcIds.Count > 0)
                    {
                        ((ArcBroker) facade.GetBroker<Arc>()).Delete(connection, storedArcIds);
                    }
                }
            }
            
        }

        /// <summary>
        /// A row of the road network table gives the whole network, loaded through Get.
        /// </summary>
        protected override RoadNetwork FillObject(DataRow row, IDbConnection connection)
        {
            // Only the id column of the row is used; everything else is read again by Get's own
            // query, or the cached instance is returned.
            return Get(connection, row.GetInt("id"));
        }

        /// <summary>
        /// The LEFT JOIN yields one row per combination of arc, outgoing connection and node,
        /// ordered by arc id and then by sequence. So an arc with 3 nodes and 2 outgoing
        /// connections appears in 6 rows, and the loop below removes the repeats with dictionaries.
        /// Null is returned when no network row has this id.
        /// </summary>
        public override RoadNetwork Get(IDbConnection connection, int id)
        {
            try
            {
                var fromCache = facade.GetFromCache<RoadNetwork>(id);
                if (null != fromCache)
                {
                    return fromCache;
                }

                DataSet set = null;
                DataTable tbl = null;

                var query = Stopwatch.StartNew();
                // Sets MySQL's SQL_BIG_SELECTS for the session so the server does not refuse the
                // join for exceeding max_join_size; the join multiplies rows per arc.
                MySqlQueryHelper.Execute("SET SESSION SQL_BIG_SELECTS=1;", connection);
                // The tables share column names such as id and type, so the needed ones get
                // aliases. Because n.* comes first among the starred tables, the plain column "id"
                // in the result refers to the node's id, and later reads rely on this. Reordering
                // the starred tables changes which table the unaliased names belong to.
                var adapter = new MySqlDataAdapter("SELECT n.id AS nId, g.last_change as glc, g.id AS gId, e.id AS eId,"+
                                                         " e.type AS arcType, n.type AS nodeType, n.external_id as nExternalId," +
                    " e.external_id as aExternalId, ac.id_arc_out AS connectionOut, n.*, e.*, g.*, ac.* FROM roadnetwork"
                    + " g LEFT JOIN arc e ON e.id_roadnetwork = g.id"
                    + " LEFT JOIN arc_connection ac ON ac.id_arc = e.id"
                    + " LEFT JOIN node n ON n.id_arc = e.id"
                    + " WHERE g.id = " + id + " ORDER BY eId, sequence;",
                    connection as MySqlConnection);
                set = new DataSet("roadnetwork");
                (adapter as MySqlDataAdapter).SelectCommand.CommandTimeout = 40000;
                adapter.Fill(set);
                tbl = set.Tables[0];
                query.Stop();

                var fill = Stopwatch.StartNew();
                // A network without arcs still returns one row here, with null arc columns, so
                // zero rows means the network id does not exist.
                if (tbl.Rows.Count == 0)
                {
                    return null;
                }
                // Every row carries the same roadnetwork columns, so the network's own fields are
                // read from the first row.
                RoadNetwork roadNetwork = new RoadNetwork
                {
                    Id = tbl.Rows[0].GetInt("gId"),
                    Name = tbl.Rows[0].GetString("name"),
                    RasterSize = tbl.Rows[0].GetDouble("raster_size"),
                    RasterCenter = new LatLon((tbl.Rows[0].GetDouble("raster_center_latitude")), (tbl.Rows[0].GetDouble("raster_center_longitude"))),
                    LastChange = ((MySqlDateTime) tbl.Rows[0]["glc"]).GetDateTime()
                };
                Arc arc = null;
                Node node = null;
                // The arcs dictionary maps id to arc and resolves connection targets and reverse
                // ids. arcsConnections collects each arc's distinct nodes. arcReverseLookup maps
                // an arc id to its reverse id. arcConnLookup maps an arc to its target arc id and
                // that connection's attributes.
                var arcs = new Dictionary<int, Arc>();
                var arcsConnections = new Dictionary<Arc, HashSet<Node>>();
                var arcReverseLookup = new Dictionary<int, int>();
                var arcConnLookup = new Dictionary<Arc, Dictionary<int, ArcConnectionAttribute>>();
                foreach (DataRow row in tbl.Rows)
                {
                    // A null arc id comes only from a network without arcs, and such rows are
                    // skipped.
                    if (!DBNull.Value.Equals(row["eId"]))
                    {
                        // A cached arc is reused with the fields it already has. Only arcs built
                        // here record a reverse id in arcReverseLookup.
                        arc = facade.GetFromCache<Arc>((int)row["eId"]);
                        if (null == arc)
                        {
                            arc = new Arc();
                            arc.Id = (int) row["eId"];
                            arc.Type = (ArcType) (int) row["arcType"];
                            arc.IsOneway = ((int) row["is_oneway"]) == 1;
                            arc.IsBackwardsPreferred = ((int) row["is_backwards_preferred"]) == 1;
                            arc.IsDisabled = ((int) row["is_disabled"]) == 1;
                            arc.IsPreferred = ((int) row["is_preferred"]) == 1;
                            arc.IdRoadNetwork = (int) row["id_roadnetwork"];
                            arc.Category = row.GetString("category");
                            arc.AvgSpeedCollection = row.GetDouble("avg_speed_collection");
                            arc.AvgSpeedConnection = row.GetDouble("avg_speed_connection");
                            arc.AvgSpeedTransfer = row.GetDouble("avg_speed_transfer");
                            arc.ExternalId = row.GetString("aExternalId");

                            if (row["street"] != DBNull.Value)
                                arc.Address.Street = (string) row["street"];
                            if (row["city"] != DBNull.Value)
                                arc.Address.City = (string) row["city"];
                            if (row["zipcode"] != DBNull.Value)
                                arc.Address.Zipcode = (string) row["zipcode"];
                            if (row["country"] != DBNull.Value)
                                arc.Address.Country = (Zennetia.SyraLor.Country) (int) row["country"];

                            // The begin and end intersections are fetched through the facade per
                            // arc and are not taken from this query.
                            arc.Begin = facade.Get<Intersection>(connection, (int) row["id_begin"]);
                            arc.End = facade.Get<Intersection>(connection, (int) row["id_end"]);

                            facade.AddToCache(arc);

                            arcs.Add(arc.Id, arc);

                            if (row["id_reverse"] != DBNull.Value)
                            {
                                arcReverseLookup.Add(arc.Id, (int) row["id_reverse"]);
                            }
                        }

                        // Arcs taken from the cache are registered here too, so connections and
                        // reverse ids that point at them can be resolved.
                        if (!arcs.ContainsKey(arc.Id))
                        {
                            arcs.Add(arc.Id, arc);
                        }

                        if (!arcsConnections.ContainsKey(arc))
                        {
                            arcsConnections.Add(arc, new HashSet<Node>());
                        }

                        //add nodes
                        if (!(row["nId"].Equals(DBNull.Value)))
                        {
                            // row["id"] is the node's id, because node columns come first in the
                            // select list.
                            node = facade.GetFromCache<Node>((int) row["id"]);
                            if (null == node)
                            {
                                node = new Node();
                                if (!(row["comment"].Equals(DBNull.Value)))
                                {
                                    node.Comment = (string) row["comment"];
                                }

                                node.Position = new LatLon((double) row["latitude"], (double) row["longitude"]);
                                if (!DBNull.Value.Equals(row["altitude"]))
                                {
                                    node.Altitude = row.GetDouble("altitude");
                                }

                                node.Type = (PointBaseType) ((int) row["nodeType"]);
                                node.Id = (int) row["id"];
                                node.ExternalId = row.GetString("nExternalId");

                                facade.AddToCache(new List<Node>() {node});
                            }

                            if (!arcsConnections[arc].Contains(node))
                            {
                                arcsConnections[arc].Add(node);
                            }
                        }

                        // A null connectionOut means the arc has no outgoing connection row in
                        // this join combination.
                        if (!(row["connectionOut"].Equals(DBNull.Value)))
                        {
                            if (!arcConnLookup.ContainsKey(arc))
                            {
                                arcConnLookup.Add(arc, new Dictionary<int, ArcConnectionAttribute>());
                            }

                            int connectionOut = (int) row["connectionOut"];

                            // The same arc and target pair repeats once per node row, so only its
                            // first occurrence creates attributes. For example, an arc with 3
                            // nodes sees each connection 3 times.
                            if (!arcConnLookup[arc].ContainsKey(connectionOut))
                            {
                                var attribs = new ArcConnectionAttribute();
                                attribs.Costs = (int) row["costs"];
                                attribs.TurnType = (TurnType) row["turn_type"];

                                arcConnLookup[arc].Add(connectionOut, attribs);
                            }
                        }
                    }
                }

                // This second pass runs after every row is read, so targets and reverse arcs can
                // be looked up no matter where they appeared in the row order.
                foreach (Arc a in arcsConnections.Keys)
                {
                    if (arcConnLookup.ContainsKey(a))
                    {
                        foreach (int arcOut in arcConnLookup[a].Keys)
                        {
                            // Freshly loaded attributes are marked clean so an unchanged network
                            // does not rewrite its connection rows.
                            arcConnLookup[a][arcOut].MarkAsNotDirty();
                            // arcs[arcOut] throws KeyNotFoundException if the connection target is
                            // not an arc of this network.
                            a.AddConnection(arcs[arcOut], arcConnLookup[a][arcOut], false);
                        }
                    }

                    // A reverse id of -1 is logged and left unlinked. Any other reverse id is
                    // looked up in arcs and linked both ways, and a KeyNotFoundException is thrown
                    // if it is not an arc of this network.
                    if (arcReverseLookup.TryGetValue(a.Id, out var reverse))
                    {
                        if (reverse != -1)
                        {
                            var arcReverse = arcs[reverse];
                            a.Reverse = arcReverse;
                            a.Reverse.Reverse = a;
                        }
                        else
                        {
                            this.GetLogger().ErrorFormat("arc {0} has an invalid reverse id {1}", a.Id, arcReverseLookup[a.Id]);
                        }
                    }
                    // Only nodes not already on the arc are appended, so a cached arc that already
                    // holds its nodes does not get duplicates.
                    a.Nodes.AddRange(arcsConnections[a].Where(x => !a.Nodes.Contains(x)).ToList());

                    a.Nodes.ToList().ForEach(x => x.MarkAsNotDirty());
                }

                // The network receives exactly the arcs that appeared in the query rows.
                roadNetwork.Add(arcsConnections.Keys);
                fill.Stop();
                fill = Stopwatch.StartNew();

                // Every arc whose Reverse is set is checked: HashSet.Add returns true only for a
                // reverse that is not already one of the network's arcs. This can happen when a
                // cached arc carries a reverse from elsewhere. All such cases are collected into a
                // single exception message.
                var arcList = new HashSet<Arc>(roadNetwork);
                var errors = new StringBuilder();
                foreach (var fail in arcList.ToList().Where(x => x.Reverse != null))
                {
                    if (arcList.Add(fail.Reverse))
                    {
                        errors.AppendFormat("Arc has reverse set, but it's not in the network: {0}",
                            fail.Id);
                        errors.AppendLine();
                        errors.AppendFormat("arclist contains {0}={1}", fail.Id, arcs.ContainsKey(fail.Id));
                        errors.AppendLine();
                        errors.AppendFormat("arclist contains rev {0}={1}", fail.Reverse.Id,
                            arcs.ContainsKey(fail.Reverse.Id));
                        errors.AppendLine();

                        Arc inMap = arcsConnections.Keys.FirstOrDefault(x => x.Id == fail.Id);

                        Arc inMapRev = arcsConnections.Keys.FirstOrDefault(x => x.Id == fail.Reverse.Id);

                        errors.AppendFormat("map contains {0}={1}", fail.Id, (inMap != null));
                        errors.AppendLine();
                        errors.AppendFormat("arclist contains rev {0}={1}", fail.Reverse.Id,
                            (inMapRev != null));
                        errors.AppendLine();
                    }
                }

                if (errors.Length > 0)
                {
                    throw new Exception(errors.ToString());
                }

                // Loaded arcs are marked clean, so a following Update touches only what changes
                // afterwards.
                roadNetwork.ToList().ForEach(x => x.MarkAsNotDirty());

                fill = Stopwatch.StartNew();
                // Caching the network makes later Get and FillObject calls for this id return this
                // same instance.
                facade.AddToCache(roadNetwork);
                fill.Stop();
                fill = Stopwatch.StartNew();
                return roadNetwork;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Connections are rewritten per arc, and only for arcs with HasDirtyComponents. For
        /// example, with arcs 5 and 9 dirty and 7 clean, the statement is DELETE FROM
        /// arc_connection WHERE id_arc IN (5,9). Then one row is inserted for each current
        /// connection of 5 and of 9. When no arc is dirty, nothing is executed.
        /// </summary>
        private void SaveConnections(IDbConnection connection, RoadNetwork item)
        {
            /* build up arcs to work on. */
            var workList = new List<Arc>();

            var sb = new StringBuilder();
            sb.Append("DELETE FROM ");
            sb.Append("arc_connection");
            sb.Append(" WHERE ");
            sb.Append("id_arc");
            sb.Append(" IN (");
            foreach (Arc a in item)
            {
                if (a.HasDirtyComponents)
                {
                    sb.Append(a.Id);
                    sb.Append(",");
                    workList.Add(a);
                }
            }

            // The IN list is completed and executed only when at least one arc was added, since an
            // empty list would leave the statement as "IN (" with a trailing comma removed from
            // the wrong place.
            if (workList.Count > 0)
            {
                // delete the last ',' from the list
                sb.Remove(sb.Length - 1, 1);
                sb.Append(")");

                MySqlQueryHelper.Execute(sb.ToString(), connection);

                // The insert command is prepared once, and its four parameters are reassigned for
                // each connection row.
                using (var insertCommand = MySqlQueryHelper.Insert(connection, "arc_connection", "id_arc", "id_arc_out", "turn_type", "costs"))
                {
                    var idParam = MySqlQueryHelper.CreateParam("id_arc", MySqlDbType.Int32, DBNull.Value);
                    var idOutParam = MySqlQueryHelper.CreateParam("id_arc_out", MySqlDbType.Int32, DBNull.Value);
                    var turnParam = MySqlQueryHelper.CreateParam("turn_type", MySqlDbType.Int32, DBNull.Value);
                    var costsParam = MySqlQueryHelper.CreateParam("costs", MySqlDbType.Int32, DBNull.Value);
                    insertCommand.Parameters.Add(idParam);
                    insertCommand.Parameters.Add(idOutParam);
                    insertCommand.Parameters.Add(turnParam);
                    insertCommand.Parameters.Add(costsParam);
                    
                    insertCommand.Prepare();

                    foreach (var arc in workList)
                    {
                        idParam.Value = arc.Id;
                        foreach (var con in arc.Connections)
                        {
                            // Turn type and costs come from the arc's attributes for this target,
                            // and the turn type is stored as its integer value.
                            var attribs = arc.GetConnectionAttributes(con);
                            idOutParam.Value = con.Id;
                            turnParam.Value = (int) attribs.TurnType;
                            costsParam.Value = attribs.Costs;
                            insertCommand.ExecuteNonQuery();
                            // Each connection's attributes are marked clean once their row is
                            // written.
                            attribs.MarkAsNotDirty();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the distinct names of the networks that contain an arc beginning or ending at
        /// the given intersection. Placeholder {7} in the format string is the intersection id. The
        /// method opens its own connection from the facade and wraps any failure in a
        /// DatabaseException.
        /// </summary>
        public IList<string> IsUsedBy(Intersection intersection)
        {
            var result = new List<string>();

            try
            {
                using (IDbConnection connection = facade.GetConnection(true))
                {
                    using (IDataReader result1 = MySqlQueryHelper.ExecuteReader(
                        string.Format("SELECT DISTINCT g.{0} FROM {1} AS g INNER JOIN {2} AS a ON a.{3} = g.{4} WHERE a.{5} = {7} OR a.{6} = {7}",
                            "name", "roadnetwork", "arc", "id_roadnetwork", "id", "id_begin", "id_end", intersection.Id), connection,
                        (MySqlParameter[]) null))
                    {
                        while (result1.Read())
                        {
                            result.Add((string) result1["name"]);
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Fehler beim Prüfen der Verwendung einer Kreuzung", ex);
            }
        }

        public IList<ArcRoute> RemoveArcFromRoadNetwork(RoadNetwork roadnetwork, Arc arc)
        {
            return null;
        }

        #region Eigene Methode

        /// <summary>
        /// Returns the last_change value of the first matching row through GetValidDateOrNow. It
        /// returns DateTime.MinValue when no network has this id.
        /// </summary>
        public DateTime GetLastChange(IDbConnection connection,
            int idRoadNetwork)
        {
            using (var c = connection.CreateCommand())
            {
                c.CommandText = "SELECT last_change FROM roadnetwork WHERE id = '" + idRoadNetwork + "';";
                using (var reader = c.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        return reader.GetValidDateOrNow("last_change");
                    }
                }
            }

            return DateTime.MinValue;
        }

        #endregion
    }
}
