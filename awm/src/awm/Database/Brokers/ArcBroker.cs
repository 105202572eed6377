using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Stores arcs with their intersections, nodes and reverse-arc links; reading is served only
    /// from the cache.
    /// </summary>
    internal class ArcBroker : PrisatraBroker<Arc>
    {
        public ArcBroker(PrisatraDatabaseFacade facade) : base(facade, "arc", false, true)
        {
            this.SupportsBulkQuery = true;
            this.UseTransactionWhenDeleting = true;
            this.UseTransactionWhenSaving = true;
            this.TableColumns = new string[] { "is_oneway", "street", "city", "id_roadnetwork", "type", "id_reverse", "id_begin", "id_end", "zipcode", "country", "is_backwards_preferred", "is_disabled", "is_preferred", "avg_speed_collection", "avg_speed_connection", "avg_speed_transfer", "category", "toll_road_category", "external_id" };
        }

        protected override object[] GetValuesArray(Arc item)
        {
            // Order follows the physical arc table columns, which differs from TableColumns:
            // last_change sits after is_backwards_preferred. id_reverse is written as NULL and
            // filled later by UpdateReverseReferences, because a reverse arc in the same batch may
            // not have an id yet.
            List<object> values = new List<object>()
            {
                GetValueString(item.Id),
                GetValueString(item.IsOneway),
                GetValueString(item.Address.Street),
                GetValueString(item.Address.City),
                GetValueString(item.IdRoadNetwork),
                GetValueString((int) item.Type),
                GetValueString(null),
                GetValueString(item.Begin),
                GetValueString(item.End),
                GetValueString(item.Address.Zipcode),
                GetValueString((int) item.Address.Country),
                GetValueString(item.IsBackwardsPreferred),
                GetValueString(item.LastChange),
                GetValueString(item.IsDisabled),
                GetValueString(item.IsPreferred),
                GetValueString(item.AvgSpeedCollection),
                GetValueString(item.AvgSpeedConnection),
                GetValueString(item.AvgSpeedTransfer),
                GetValueString(item.Category),
                GetValueString(item.TollRoadCategory),
                GetValueString(item.ExternalId)
            };

            return values.ToArray();
        }

        protected override Arc FillObject(DataRow row, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        protected override List<IDbDataParameter> GetParameters(Arc item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            parameters.Add(MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street));
            parameters.Add(MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City));
            parameters.Add(MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode));
            parameters.Add(MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, item.Address.Country));
            parameters.Add(MySqlQueryHelper.CreateParam("id_roadnetwork", MySqlDbType.Int32, item.IdRoadNetwork));
            parameters.Add(MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, (int)item.Type));
            parameters.Add(MySqlQueryHelper.CreateParam("is_oneway", MySqlDbType.Int32, item.IsOneway));
            parameters.Add(MySqlQueryHelper.CreateParam("is_backwards_preferred", MySqlDbType.Int32, item.IsBackwardsPreferred));
            parameters.Add(MySqlQueryHelper.CreateParam("is_disabled", MySqlDbType.Int32, item.IsDisabled));
            parameters.Add(MySqlQueryHelper.CreateParam("is_preferred", MySqlDbType.Int32, item.IsPreferred));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_collection", MySqlDbType.Double, item.AvgSpeedCollection));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_connection", MySqlDbType.Double, item.AvgSpeedConnection));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_transfer", MySqlDbType.Double, item.AvgSpeedTransfer));
            parameters.Add(MySqlQueryHelper.CreateParam("category", MySqlDbType.Text, item.Category));
            parameters.Add(MySqlQueryHelper.CreateParam("toll_road_category", MySqlDbType.Int32, item.TollRoadCategory));
            parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.Text, item.ExternalId));
            // Without a reverse arc the column is set to NULL instead of being left out, so an
            // update clears an old link.
            if (item.Reverse != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_reverse", MySqlDbType.Int32, item.Reverse.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_reverse", MySqlDbType.Int32, DBNull.Value));
            }
            parameters.Add(MySqlQueryHelper.CreateParam("id_begin", MySqlDbType.Int32, item.Begin.Id));
            parameters.Add(MySqlQueryHelper.CreateParam("id_end", MySqlDbType.Int32, item.End.Id));
            return parameters;
        }

        protected override void Insert(IDbConnection connection, IReadOnlyCollection<Arc> items)
        {
            // Assign ids to intersections to avoid updating arcs later
            // Create all intersections first, bulk-copy arcs, then update the arcs with new reverse arc ids
            HashSet<Intersection> intersections = new HashSet<Intersection>();

            // Store all nodes in additionally, so we can update their ids as well
            // Leaving them unassigned would cause nodes being written into the database alone.
            List<Node> nodes = new List<Node>();

            // Begin and end intersections are collected once each; nodes are gathered for saving
            // after their arcs exist.
            foreach (Arc item in items)
            {
                if (!intersections.Contains(item.Begin))
                {
                    intersections.Add(item.Begin);
                }
                if (!intersections.Contains(item.End))
                {
                    intersections.Add(item.End);
                } 

                nodes.AddRange(item.Nodes);
            }

            // Save intersections and nodes first. This will make sure, all nodes have ids before arcs are
            // being bulk-saved. Afterwards we can just update the reverse arc ids.
            // This will make the saving much faster, because updating the ids is a pretty slow task ( a lot of x )
            this.facade.Save(connection, intersections);

            // Call base.Insert so nodes etc. are not written into db using bulk queries
            // Writing them via bulk is faster, but we'd have to take care of the ids of the intersections, start and end node as well
            base.Insert(connection, items);

            // Update reverse ids
            UpdateReverseReferences(connection, items);

            // We can simply insert them directly because their parent arcs are complete already
            // We don't even have to update the arc reference, because it's set automatically once we associate
            // the node with it's child arc (each arc has a LINQ Setter, which always updates the arc value of its nodes)
            this.facade.Save(connection, nodes);
        }

        /// <summary>
        /// Moves every arc of one road network to another in a single statement.
        /// </summary>
        public void MoveArcsTo(IDbConnection connection, int idSourceRoadNetwork, int idTargetRoadNetwork)
        {
            MySqlQueryHelper.Execute(connection, "UPDATE {0} SET {1} = '{2}' WHERE {1} = '{3}';",
                new object[] { "arc", "id_roadnetwork", idTargetRoadNetwork, idSourceRoadNetwork });
        }

        protected override void Update(IDbConnection connection, IReadOnlyCollection<Arc> items)
        {
            // Only arcs flagged dirty get their own columns rewritten; changes only in nodes are
            // handled below.
            var itemsToSave = items.Where(x => x.IsDirty).ToList();
            if (itemsToSave.Any())
            {
                base.Update(connection, itemsToSave);
                UpdateReverseReferences(connection, itemsToSave);
            }

            // Detect changes in coordinates. As nodes aren't stored, dirty information are
            // managed by the arcs
            var arcsToSave = items.Where(x => x.HasDirtyComponents).ToList();
            if (arcsToSave.Any())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    // Loads the stored node ids of the changed arcs; ids still on an arc are
                    // removed from this set, and whatever is left has been dropped from the arc
                    // and is deleted.
                    command.CommandText =
                        "SELECT " + command.Column("id") +
                        " FROM " + command.Table("node") +
                        " WHERE " + command.Column("id_arc") + " IN (" +
                        string.Join(",", arcsToSave.Select(x => x.Id)) +
                        ")";

                    var ds = new DataSet();
                    command.CreateDataAdapter().Fill(ds);

                    HashSet<int> toRemove = new HashSet<int>();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        toRemove.Add(row.GetInt("id"));
                    }

                    HashSet<Intersection> intersections = new HashSet<Intersection>();
                    List<Node> nodes = new List<Node>();

                    foreach (Arc item in arcsToSave)
                    {
                        intersections.Add(item.Begin);
                        intersections.Add(item.End);

                        foreach (Node node in item.Nodes)
                        {
                            nodes.Add(node);
                            toRemove.Remove(node.Id);

                            // New nodes are bound to their arc so the saved row carries id_arc.
                            if (!node.HasId)
                            {
                                node.Arc = item;
                            }
                        }
                    }

                    this.facade.Save(connection, intersections);
                    this.facade.Save(connection, nodes);

                    if (toRemove.Any())
                    {
                        this.facade.Delete<Node>(connection, toRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the reverse idReverse field references for all arcs. Performs 1 SQL query for every 1000 modified arc.
        /// </summary>
        /// <param name="connection">Connection opened to the database.</param>
        /// <param name="arcs">Arcs whose reverse reference should be updated.</param>
        private void UpdateReverseReferences(IDbConnection connection, IReadOnlyCollection<Arc> arcs)
        {
            // Map each arc id to the id of its reverse arc, in both directions
            var arcIdToReverseArcId = new Dictionary<int, int>();
            // Both directions are recorded, so a partner outside this batch also points back; an
            // arc or partner without an id is skipped.
            foreach (Arc item in arcs)
            {
                if (item.HasId && item.Reverse != null && item.Reverse.HasId)
                {
                    arcIdToReverseArcId[item.Id] = item.Reverse.Id;
                    arcIdToReverseArcId[item.Reverse.Id] = item.Id;
                }
            }

            // Convert dictionary to a list so that elements are read once per iteration
            List<KeyValuePair<int, int>> arcIdToReverseArcIdList = arcIdToReverseArcId.ToList();

            // Write 1k references at a time
            for (int i = 0; i < arcIdToReverseArcIdList.Count; i += 1000)
            {
                // Batches of 1000 keep each CASE statement bounded in size; e.g. 2500 pairs give 3
                // statements.
                List<KeyValuePair<int, int>> items = arcIdToReverseArcIdList.Skip(i).Take(1000).ToList();

                // Create a query after the Key (Id)
                string caseWhenThenData = string.Join<string>(" ", items.Select(x => string.Format("WHEN {0} THEN {1}", x.Key, x.Value)));
                string whereInData = string.Join(",", items.Select(x => x.Key));
                MySqlQueryHelper.Execute("UPDATE arc SET id_reverse = CASE id " + caseWhenThenData + " END WHERE id IN (" + whereInData + ");", connection);
            }
        }

        /// <summary>
        /// Arcs are only served from the cache, which the road-network loader fills; a cache miss
        /// throws.
        /// </summary>
        public override Arc Get(IDbConnection connection, int itemId)
        {
            Arc arcInCache = this.facade.GetFromCache<Arc>(itemId);
            if (arcInCache != null)
            {
                return arcInCache;
            }
            else
            {
                throw new NotSupportedException(string.Format("The arc with id {0} was not in the cache and was requested via arcBroker.Get. RoadNetworkBroker should have loaded this arc already", itemId));
            }
        }

        public override List<Arc> GetAll(IDbConnection connection)
        {
            throw new NotImplementedException();
        }
    }
}
