/*
 * Maps route objects to the "route" table and keeps their ordered arc sections in the "arc_route"
 * link table. Saving writes the route row through the base broker and then replaces all of that
 * route's section rows in a single multi-row INSERT. Loading rebuilds each route's sections from
 * those link rows, resolving every arc through the facade. A separate query reports which arcs a
 * route refers to that are no longer in the "arc" table. Loading every route in one call is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Logging;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    internal class ArcRouteBroker : PrisatraBroker<ArcRoute>
    {
        public ArcRouteBroker(IFacade facade)
            : base(facade, "route", false, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // These names match the parameter names built in GetParameters, one per column.
            TableColumns = new string[] { "name", "groupname", "id_cluster" };
        }

        protected override List<IDbDataParameter> GetParameters(ArcRoute item)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>();
            list.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            list.Add(MySqlQueryHelper.CreateParam("groupname", MySqlDbType.VarChar, item.GroupName));
            // A cluster Id of -1 means the route has no cluster and is written as NULL. FillObject
            // turns NULL back into -1, so the two methods must keep this same marker.
            if (item.IdCluster == -1)
            {
                list.Add(MySqlQueryHelper.CreateParam("id_cluster", MySqlDbType.Int32, DBNull.Value));
            }
            else
            {
                list.Add(MySqlQueryHelper.CreateParam("id_cluster", MySqlDbType.Int32, item.IdCluster));
            }

            return list;
        }

        /// <summary>
        /// The section rows use the route's Id, so they are written only after base.Save has run
        /// for every item. Each route's old section rows are then deleted and rewritten, even if
        /// its sections did not change.
        /// </summary>
        public override void Save(IDbConnection connection, IReadOnlyCollection<ArcRoute> items)
        {
            base.Save(connection, items);
            foreach (ArcRoute item in items)
            {
                UpdateRouteSectionsFast(connection, item);
            }
        }

        /// <summary>
        /// Returns the arcs that the route's sections use but that no longer have a row in "arc".
        /// An empty route sends no query and yields an empty list. The Ids are integers joined into
        /// the IN list.
        /// </summary>
        public List<Arc> CheckIfAllUsedArcsStillExist(IDbConnection connection, ArcRoute route)
        {
            List<int> idsUsed = route.Sections.Select((ArcRouteSection x) => ((IdObject)x.Arc).Id).ToList();
            List<int> idsFound = new List<int>();
            using (IDbCommand command = connection.CreateCommand())
            {
                if (idsUsed.Count > 0)
                {
                    command.CommandText = $"SELECT id FROM arc WHERE id IN ({string.Join(",", idsUsed)})";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            idsFound.Add(reader.GetInt32(0));
                        }
                    }
                }
            }

            // Except returns distinct Ids, so an arc used by several sections is reported once.
            // For example, used [3,5,3] and found [3] gives missing [5].
            List<int> missingIds = idsUsed.Except(idsFound).ToList();
            List<Arc> missingArcs = new List<Arc>();
            foreach (int id in missingIds)
            {
                // Takes the first section whose arc has the missing Id, so the caller gets the
                // route's own Arc instance back.
                Arc arc = route.Sections.Select((ArcRouteSection rs) => rs.Arc).FirstOrDefault((Arc a) => ((IdObject)a).Id == id);
                if (arc != null)
                {
                    missingArcs.Add(arc);
                }
            }

            return missingArcs;
        }

        private void UpdateRouteSectionsFast(IDbConnection connection, ArcRoute route)
        {
            try
            {
                this.GetLogger<ArcRouteBroker>().Info("Preparing delete arc_route command");
                // All old rows for the route are removed first. A route with no sections therefore
                // ends with no link rows at all.
                MySqlQueryHelper.Delete(connection, "arc_route", "id_route", ((IdObject)route).Id).ExecuteNonQuery();
                if (route.Sections.Count <= 0)
                {
                    return;
                }

                StringBuilder commandString = new StringBuilder();
                commandString.AppendFormat("INSERT INTO {0} ({1},{2},{3},{4},{5}) VALUES ", "arc_route", "id_arc", "id_route", "sequence", "demand", "is_backwards");
                for (int i = 0; i < route.Sections.Count; i++)
                {
                    int demand = 0;
                    int backwards = 0;
                    if (route.Sections[i].Demand)
                    {
                        demand = 1;
                    }

                    if (route.Sections[i].IsBackwards)
                    {
                        backwards = 1;
                    }

                    // The loop index is stored as sequence, and the booleans are stored as 0 or 1.
                    // For example, route 7 with arcs 12 then 15, the second one backwards, appends
                    // "(12,7,0,0,0),(15,7,1,0,1),".
                    commandString.AppendFormat("({0},{1},{2},{3},{4}),", ((IdObject)route.Sections[i].Arc).Id, ((IdObject)route).Id, i, demand.ToString(), backwards.ToString());
                }

                // Drops the trailing comma left by the last tuple so the VALUES list is valid SQL.
                if (commandString.ToString().EndsWith(","))
                {
                    commandString.Remove(commandString.Length - 1, 1);
                }

                ((IDbCommand)new MySqlCommand(commandString.ToString(), connection as MySqlConnection)).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Any failure in the delete or the insert is logged and rethrown as a
                // DatabaseException that wraps the original exception.
                this.GetLogger<ArcRouteBroker>().Error("Error while updating arc_route entries", ex);
                throw new DatabaseException("Fehler beim Aktualisieren der Kanten-Routen-Zuordnung", ex);
            }
        }

        protected override ArcRoute FillObject(DataRow row, IDbConnection connection)
        {
            ArcRoute route = new ArcRoute();
            ((IdObject)route).Id = (int)row["id"];
            DataSet ds = new DataSet();
            // The section rows are fetched with "sequence" as the final column list. Sections are
            // appended in the order the adapter returns them, and on the next save their list
            // position becomes the new sequence.
            MySqlDataAdapter adapter = new MySqlDataAdapter((MySqlCommand)MySqlQueryHelper.SelectMany(connection, "arc_route", "id_route", ((IdObject)route).Id, new string[4] { "id_arc", "demand", "sequence", "is_backwards" }, new string[1] { "sequence" }));
            adapter.Fill(ds);
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                Arc arc = facade.Get<Arc>(connection, (int)r["id_arc"]);
                // If the facade finds no arc for the Id, that section is skipped. The loaded route
                // can then have fewer sections than there are rows, and the next save rewrites the
                // link table without them.
                if (arc != null)
                {
                    ArcRouteSection section = new ArcRouteSection();
                    section.Arc = arc;
                    // The 0/1 integers written by UpdateRouteSectionsFast are read back here as
                    // booleans.
                    section.Demand = (int)r["demand"] == 1;
                    section.IsBackwards = (int)r["is_backwards"] == 1;
                    route.Sections.Add(section);
                }
            }

            ((IdNameObject)route).Name = DatabaseExtensions.GetString(row, "name");
            route.GroupName = DatabaseExtensions.GetString(row, "groupname");
            route.IdCluster = row.IsNull("id_cluster") ? -1 : Convert.ToInt32(row["id_cluster"]);
            return route;
        }

        public override List<ArcRoute> GetAll(IDbConnection connection)
        {
            // The message tells callers to load the road networks instead of asking this broker
            // for all routes.
            throw new NotSupportedException("Das Laden aller Routen ist nicht möglich. Es müssen alle Streckennetze geladen werden");
        }
    }
}
