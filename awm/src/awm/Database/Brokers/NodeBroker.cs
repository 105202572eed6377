/*
 * Persists road-network Node objects in the node table, each linked to an Arc through id_arc.
 * GetParameters writes the arc's id, sequence, type, comment, the position split into latitude and
 * longitude, and the optional altitude and external id, using NULL when those are missing.
 * FillObject rebuilds the node and fetches its Arc through the facade on the same connection.
 * SupportsBulkQuery is on, and GetValuesArray gives the values positionally.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    internal class NodeBroker : PrisatraBroker<Node>
    {
        public NodeBroker(IFacade facade) : base(facade, "node", false, true)
        {
            // Set together with the GetValuesArray override below.
            SupportsBulkQuery = true;
            TableColumns = new string[] { "type", "comment", "id_arc", "sequence", "latitude", "longitude", "altitude", "external_id" };
        }

        protected override object[] GetValuesArray(Node item)
        {
            // The values are positional, in this order: id, type, comment, arc id, sequence, last
            // change, latitude, longitude, altitude, external id.
            return new List<object>()
            {
                GetValueString( item.Id ),
                GetValueString((int)item.Type),
                GetValueString( item.Comment ),
                GetValueString( item.Arc.Id ),
                GetValueString( item.Sequence ),                
                GetValueString( item.LastChange ),
                GetValueString( item.Position.Lat ),
                GetValueString( item.Position.Lon ),
                GetValueString( item.Altitude ),
                GetValueString( item.ExternalId )
            }.ToArray();
        }

        protected override List<IDbDataParameter> GetParameters(Node item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            // Arc.Id is read directly, so a node with a null Arc throws NullReferenceException
            // here.
            parameters.Add(MySqlQueryHelper.CreateParam("id_arc", MySqlDbType.Int32, item.Arc.Id)); 
            parameters.Add(MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, item.Sequence));
            parameters.Add(MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, item.Type));
            parameters.Add(MySqlQueryHelper.CreateParam("comment", MySqlDbType.VarChar, item.Comment));
            parameters.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            
            
            if (item.Altitude.HasValue)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, item.Altitude.Value));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, DBNull.Value));
            }            

            // Both a null and an empty external id are stored as NULL.
            if (!string.IsNullOrEmpty(item.ExternalId))
            {
                parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, DBNull.Value));
            }

            return parameters;
        }

        protected override Node FillObject(DataRow row, IDbConnection connection)
        {
            Node node = null;                   

            node = new Node();            
            node.Id = (int)row["id"];
            // Each node load also fetches its arc by id through the facade, using the same
            // connection.
            node.Arc = facade.Get<Arc>(connection, (int)row["id_arc"]);
            node.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));

            if (!DBNull.Value.Equals(row["altitude"]))
            {
                node.Altitude = row.GetDouble("altitude");
            }
            // The stored integer is cast back to PointBaseType, so it must match the enum's
            // numbering.
            node.Type = (PointBaseType)row.GetInt("type");
            node.ExternalId = row.GetString("external_id");

            // The comment is read only when it is not NULL; otherwise it stays at its default.
            if (!row["comment"].Equals(DBNull.Value))
            {
                node.Comment = (string)row["comment"];
            }
            return node;
        }
    }
}
