/*
 * Maps route points to the pointroutepoint table and their links to collection points in prp_cp.
 * Inserts and updates write the point rows through the base broker and then write the prp_cp rows.
 * Updates first delete all existing links of the given points, so that the stored links end up
 * matching each point's CollectionPoints. PointRouteBroker reads points from its own joined query
 * through FillPointRoutePointObject.
 */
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
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    public class PointRoutePointBroker : PrisatraBroker<PointRoutePoint>
    {
        public PointRoutePointBroker(IFacade facade) : base(facade, "pointroutepoint", false, false)
        {
            SupportsBulkQuery = true;
            TableColumns = new String[] { "type", "sequence", "comment", "is_popup", "id_pointroute", "latitude", "longitude", "altitude" };
        }

        /// <summary>
        /// Values follow the TableColumns order with the id first. item.Route must be non-null,
        /// since its Id fills id_pointroute.
        /// </summary>
        protected override object[] GetValuesArray(PointRoutePoint item)
        {
            return new List<object>
            {
                GetValueString(item.Id),
                GetValueString((Int16)item.Type),
                GetValueString(item.Sequence),
                GetValueString(item.Comment),
                GetValueString((Int16)item.IsPopup.ToInt()),
                GetValueString(item.Route.Id),
                GetValueString(item.Position.Lat),
                GetValueString(item.Position.Lon),
                GetValueString(item.Altitude)
            }.ToArray();

        }

        protected override List<IDbDataParameter> GetParameters(PointRoutePoint item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            // The point's Route must be set and must carry the id of a saved route.
            parameters.Add(MySqlQueryHelper.CreateParam("id_pointroute", MySqlDbType.Int32, item.Route.Id));
            parameters.Add(MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, item.Sequence));
            parameters.Add(MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, item.Type));
            parameters.Add(MySqlQueryHelper.CreateParam("comment", MySqlDbType.Text, item.Comment));
            // The flag is stored as 0 or 1.
            parameters.Add(MySqlQueryHelper.CreateParam("is_popup", MySqlDbType.Int16, (Int16)item.IsPopup.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));

            // A missing altitude is stored as NULL, and FillObject then leaves Altitude unset.
            if (item.Altitude.HasValue)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, item.Altitude.Value));

            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, DBNull.Value));
            }
            return parameters;
        }

        protected override PointRoutePoint FillObject(DataRow row, IDbConnection connection)
        {
            PointRoutePoint prp = new PointRoutePoint();
            // PointRouteBroker.Get replaces this with prp_id, because its joined row holds several
            // id columns.
            prp.Id = (Int32)row["id"];
            prp.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            if (!DBNull.Value.Equals(row["altitude"]))
            {
                prp.Altitude = row.GetDouble("altitude");
            }

            prp.Type = (PointBaseType)row.GetInt("type");
            prp.IsPopup = row.GetBool("is_popup");
            if (!row["comment"].Equals(DBNull.Value))
                prp.Comment = (String)row["comment"];
            return prp;
        }

        /// <summary>
        /// Special method, because this DAO never returns the PRP directly. These objects are only used in PointRoute objects. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public PointRoutePoint FillPointRoutePointObject(DataRow row, IDbConnection connection)
        {
            return FillObject(row, connection);
        }

        /// <summary>
        /// Point rows go in before their links, because prp_cp rows use each point's Id.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<PointRoutePoint> items)
        {
            base.Insert(connection, items);
            SavePointRoutePointCollectionPointAssociations(connection, items);
        }
        protected override void Update(IDbConnection connection, IReadOnlyCollection<PointRoutePoint> items)
        {
            base.Update(connection, items);
            // With no items, the delete is skipped; an empty IN list would be invalid SQL.
            if (items.Count > 0)
            {
                // delete old associations
                StringBuilder sb = new StringBuilder();
                sb.Append("DELETE FROM prp_cp WHERE id_prp IN (");
                sb.Append(String.Join(",", items.Select(x => x.Id)));
                sb.Append(")");

                using (IDbCommand cmd1 = connection.CreateCommand())
                {
                    cmd1.CommandText = sb.ToString();
                    cmd1.ExecuteNonQuery();
                }
            }

            // Re-inserts links from the current CollectionPoints, so a point whose list is now
            // empty ends up with no links.
            SavePointRoutePointCollectionPointAssociations(connection, items);
        }

        /// <summary>
        /// Builds one multi-row INSERT. Example: point 4 with collection points 10 and 11, and
        /// point 9 with 12, give VALUES (4,10),(4,11),(9,12).
        /// </summary>
        private void SavePointRoutePointCollectionPointAssociations(IDbConnection connection, IReadOnlyCollection<PointRoutePoint> items)
        {
            var prpWithCps = items.Where(x => x.CollectionPoints.Count > 0).ToList();
            if (prpWithCps.Count() > 0)
            {
                var query = new StringBuilder();
                query.Append("INSERT INTO prp_cp (id_prp, id_cp) VALUES ");
                foreach (var prp in prpWithCps)
                {
                    foreach (var cp in prp.CollectionPoints)
                    {
                        query.Append("(");
                        query.Append(prp.Id);
                        query.Append(",");
                        query.Append(cp.Id);
                        query.Append("),");
                    }
                }
                // Drops the trailing comma; at least one tuple exists, because every point kept
                // here has a collection point.
                query.Length--;
                // save associations
                using (IDbCommand cmd2 = connection.CreateCommand())
                {
                    cmd2.CommandText = query.ToString();
                    cmd2.ExecuteNonQuery();
                }
            }
        }
    }
}
