/*
 * Maps point routes to and from the "pointroute" table and keeps each route's ordered points in
 * step with it. Saving a route writes its own row through the base broker first and then passes
 * its points to the facade. Updating routes that have dirty components reads the stored point ids,
 * saves every current point and deletes the ids no longer present. Get loads a route, its points
 * and their collection point links with one joined query, building the points through the owned
 * PointRoutePointBroker and taking collection points from the facade cache.
 */
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Database.Brokers
{
    class PointRouteBroker : PrisatraBroker<PointRoute>
    {
        /// <summary>
        /// Used only by Get, to turn joined result rows into point objects.
        /// </summary>
        private PointRoutePointBroker prpBroker;
        public PointRouteBroker(PrisatraDatabaseFacade facade) : base(facade, "pointroute", false, true)
        {
            // GetParameters must supply one parameter for each of these column names.
            TableColumns = new String[] { "name", "description", "edit_state", "id_tour", "released" };
            prpBroker = new PointRoutePointBroker(facade);
        }

        protected override List<IDbDataParameter> GetParameters(PointRoute item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            parameters.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.VarChar, item.Description));
            parameters.Add(MySqlQueryHelper.CreateParam("edit_state", MySqlDbType.Int16, item.EditState));
            parameters.Add(MySqlQueryHelper.CreateParam("released", MySqlDbType.Int32, item.IsReleased));

            // A route without a tour stores NULL in id_tour, and FillObject then leaves Tour
            // unset.
            if (item.Tour != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySqlDbType.Int32, item.Tour.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySqlDbType.Int32, DBNull.Value));
            }

            return parameters;
        }

        protected override PointRoute FillObject(DataRow row, IDbConnection connection)
        {
            PointRoute pr = new PointRoute();
            // Get overwrites this with the pr_id alias, because its joined row holds several id
            // columns.
            pr.Id = (Int32)row["id"];
            pr.Name = row.GetString("name");
            pr.LastChange = row.GetValidDateOrNow("last_change");
            // The boxed value is unboxed as Int16 before the enum cast, so the column must come
            // back as a 16-bit integer or the cast throws.
            pr.EditState = (EditState)(Int16)row["edit_state"];
            pr.IsReleased = row.GetBool("released");

            if (!DBNull.Value.Equals(row["description"]))
                pr.Description = (String)row["description"];

            // Each route read also loads its tour through the facade on the same connection.
            if (!row["id_tour"].Equals(DBNull.Value))
            {
                pr.Tour = this.facade.Get<Tour>(connection, (Int32)row["id_tour"]);
            }
            return pr;
        }

        /// <summary>
        /// Wraps the item in a one-element list for the base collection insert. The route row goes
        /// in before its points, whose id_pointroute comes from their route's Id.
        /// </summary>
        new protected void Insert(IDbConnection connection, PointRoute item)
        {
            base.Insert(connection, new List<PointRoute>() { item });
            this.facade.Save<PointRoutePoint>(connection, item.ToList());
        }


        /// <summary>
        /// Gathers the points of every route into one list, so all points are saved in a single
        /// facade call after all route rows.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<PointRoute> items)
        {
            base.Insert(connection, items);
            List<PointRoutePoint> prpList = new List<PointRoutePoint>();
            foreach (var item in items)
            {
                prpList.AddRange(item);
            }
            this.facade.Save<PointRoutePoint>(connection, prpList);
        }

        /// <summary>
        /// The route row is always updated, but its points are synchronised only when
        /// HasDirtyComponents is set.
        /// </summary>
        new protected void Update(IDbConnection connection, PointRoute item)
        {
            base.Update(connection, new List<PointRoute>() { item });
            if (item.HasDirtyComponents)
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    // The route id is written into the SQL text as an integer, and the table and
                    // column names go through the command helpers.
                    cmd.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
                        cmd.Column("id"),
                        cmd.Table("pointroutepoint"),
                        cmd.Column("id_pointroute"),
                        item.Id);

                    var dataSet = new DataSet();
                    cmd.CreateDataAdapter().Fill(dataSet);
                    // Starts as all stored point ids; each point still in the route is removed,
                    // and what remains is deleted. Example: stored 5, 6 and 7, and the route holds
                    // 5, 7 and a new point: 5 and 7 are updated, the new point is inserted and 6
                    // is deleted.
                    List<int> prpIds = new List<int>();

                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        prpIds.Add(row.GetInt("id"));
                    }

                    List<PointRoutePoint> saveItems = new List<PointRoutePoint>();
                    foreach (PointRoutePoint prp in item)
                    {
                        saveItems.Add(prp);
                        prpIds.Remove(prp.Id);

                        // New points get their Route set so that their id_pointroute binds to this
                        // route.
                        if (!prp.HasId)
                        {
                            prp.Route = item;
                        }
                    }

                    // Saving comes before deleting, and the delete runs only when some stored id
                    // was not matched.
                    this.facade.Save<PointRoutePoint>(connection, saveItems);

                    if (prpIds.Count > 0)
                    {
                        this.facade.Delete<PointRoutePoint>(connection, prpIds);
                    }
                }


            }
        }

        /// <summary>
        /// Same synchronisation as the single-item Update, but it covers every dirty route with one
        /// IN query, one save call and one delete call. Routes without dirty components only get
        /// their own row updated.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<PointRoute> items)
        {
            base.Update(connection, items);
            var prs = items.Where(x => x.HasDirtyComponents).ToList();

            if (prs.Count > 0)
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2} IN ({3})",
                        cmd.Column("id"),
                        cmd.Table("pointroutepoint"),
                        cmd.Column("id_pointroute"),
                        String.Join(",", prs.Select(x => x.Id)));

                    var dataSet = new DataSet();
                    cmd.CreateDataAdapter().Fill(dataSet);
                    List<int> prpIds = new List<int>();

                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        prpIds.Add(row.GetInt("id"));
                    }

                    List<PointRoutePoint> saveItems = new List<PointRoutePoint>();
                    foreach (var pr in prs)
                    {
                        foreach (PointRoutePoint prp in pr)
                        {
                            saveItems.Add(prp);
                            prpIds.Remove(prp.Id);

                            if (!prp.HasId)
                            {
                                prp.Route = pr;
                            }
                        }
                    }

                    this.facade.Save<PointRoutePoint>(connection, saveItems);

                    if (prpIds.Count > 0)
                    {
                        this.facade.Delete<PointRoutePoint>(connection, prpIds);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no pointroute row has the given id.
        /// </summary>
        public override PointRoute Get(IDbConnection connection, Int32 id)
        {
            PointRoute pr = null;

            DataSet pointRouteSet = null;
            MySqlConnection mySqlConnection = connection as MySqlConnection;

            // Lets MySQL run the joined select for this session even when it estimates a large
            // number of examined rows.
            MySqlQueryHelper.Execute($"SET SESSION SQL_BIG_SELECTS=1;", connection);

            // Yields one row per point and collection point pair; a route without points still
            // yields one row with NULL point columns. The aliases pr_id, prp_id and cp_id tell
            // apart the id columns that SELECT * repeats.
            using (MySqlDataAdapter sqlAdapter = new MySqlDataAdapter($"SELECT *, pr.id as pr_id, prp.id as prp_id, prpcp.id_cp as cp_id FROM pointroute pr "
                                                                        + "LEFT JOIN pointroutepoint prp ON prp.id_pointroute = pr.id "
                                                                        + "LEFT JOIN prp_cp prpcp ON prpcp.id_prp = prp.id "
                                                                        + "WHERE pr.id = ?id ORDER BY prp.sequence;",
                                                                                    mySqlConnection))
            {
                sqlAdapter.SelectCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?id", MySqlDbType.Int32, id));
                pointRouteSet = new DataSet("pointroute");
                sqlAdapter.Fill(pointRouteSet);
            }
            var dataTable = pointRouteSet.Tables[0];

            // Maps point id to point object so that collection points from later rows can be
            // attached by id.
            Dictionary<int, PointRoutePoint> prpList = new Dictionary<int, PointRoutePoint>();
            // A point object is created only when prp_id differs from the previous row, so rows of
            // one point must be adjacent.
            int lastPrpId = -1;
            foreach (DataRow row in dataTable.Rows)
            {
                // The first row builds the route, and later rows add only points and links.
                if (pr is null)
                {
                    pr = FillObject(row, connection);
                    pr.Id = row.GetInt("pr_id");
                }

                if (!row["prp_id"].Equals(DBNull.Value))
                {
                    int prpId = row.GetInt("prp_id");
                    if (prpId != lastPrpId)
                    {
                        var routePoint = prpBroker.FillPointRoutePointObject(row, connection);
                        routePoint.Id = prpId;
                        pr.Add(routePoint);
                        prpList[routePoint.Id] = routePoint;
                    }

                    if (!row["cp_id"].Equals(DBNull.Value))
                    {
                        // get additional data that is not given with the database request
                        int cpId = row.GetInt("cp_id");
                        // Collection points are taken only from the facade cache; an id that is
                        // not cached is skipped.
                        var cp = facade.GetFromCache<zalnetec.awm.Waste.CollectionPoints.CollectionPoint>(cpId);

                        if (cp != null)
                        {
                            prpList[prpId].CollectionPoints.Add(cp);
                        }
                    }
                    lastPrpId = prpId;
                }
            }
            return pr;
        }

        /// <summary>
        /// Returns the id of the first route for the tour whose released flag matches, or -1 when
        /// there is none. For example, isReleased true binds released = 1.
        /// </summary>
        public int GetIdOfReleasedPointRouteForTour(IDbConnection connection, Int32 idTour, Boolean isReleased)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM pointroute WHERE id_tour = ?idTour AND released = ?isReleased";
                cmd.Parameters.Add(MySqlQueryHelper.CreateParam("?idTour", MySqlDbType.Int32, idTour));
                cmd.Parameters.Add(MySqlQueryHelper.CreateParam("?isReleased", MySqlDbType.Int32, isReleased.ToInt()));

                // If several rows match, only the first returned route is used.
                var pointRoute = this.GetAll(connection, cmd).FirstOrDefault();

                if (pointRoute != null)
                {
                    return pointRoute.Id;
                }
                return -1;
            }
        }

    }
}
