/*
 * Maps VehicleHistoryRecord objects to and from the vehicle_history table. GetParameters writes
 * one typed MySQL parameter per column. It stores the linked Vehicle and Tour only by their Id,
 * and the position as separate latitude and longitude values. FillObject reverses this and, for
 * each non-NULL id, loads the linked Vehicle or Tour through the facade on the same connection.
 * Unlike the vehicle broker, this broker enables bulk queries and sets the base to use
 * transactions for saving and deleting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Vehicles;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Planning.Tours;

namespace zalnetec.awm.Database.Brokers
{
    public class VehicleHistoryRecordBroker : PrisatraBroker<VehicleHistoryRecord>
    {
        public VehicleHistoryRecordBroker(PrisatraDatabaseFacade facade)
            : base(facade, "vehicle_history", false, true)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;
            // Lists twelve columns, each matched by a parameter of the same name in GetParameters.
            // The id column is read in FillObject but not written.
            TableColumns = new string[] { "id_vehicle", "time", "type", "comment", "id_tour", "latitude", "longitude",
                "altitude", "log", "meta_tag", "meta_value", "external_id" };
        }

        protected override object[] GetValuesArray(VehicleHistoryRecord item)
        {
            return new List<object> {
                GetValueString(item.Vehicle),
                GetValueString(item.Time),
                GetValueString(item),
                GetValueString((int)item.Type),
                GetValueString(item.Comment),
                GetValueString(item.Tour),
                GetValueString(item.LastChange),
                GetValueString(item.Position.Lat),
                GetValueString(item.Position.Lon),
                GetValueString(item.Altitude),
                GetValueString(item.Log),
                GetValueString((int)item.MetaTag),
                GetValueString(item.MetaValue),
                GetValueString(item.ExternalId)
            }.ToArray();

        }

        protected override VehicleHistoryRecord FillObject(DataRow row, IDbConnection connection)
        {
            VehicleHistoryRecord ret = new VehicleHistoryRecord();
            ret.Id = row.GetInt("id");
            // The two coordinate columns are combined into one LatLon position, with latitude
            // passed first.
            ret.Position = new Zennetia.SyraLor.LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            if (!DBNull.Value.Equals(row["altitude"]))
                ret.Altitude = row.GetDouble("altitude");
            ret.Type = (PointBaseType)row.GetInt("type");
            ret.Comment = row.GetString("comment");
            // The time column goes through GetValidDateOrNow, a different helper from the one the
            // vehicle broker uses for its dates.
            ret.Time = row.GetValidDateOrNow("time");

            // Linked objects are fetched with facade.Get on the caller's connection. Reading one
            // record can therefore cost up to two more lookups, one for the vehicle and one for
            // the tour.
            if (!DBNull.Value.Equals(row["id_vehicle"]))
                ret.Vehicle = facade.Get<Vehicle>(connection, row.GetInt("id_vehicle"));
            if (!DBNull.Value.Equals(row["id_tour"]))
                ret.Tour = facade.Get<Tour>(connection, row.GetInt("id_tour"));
            if (!DBNull.Value.Equals(row["log"]))
                ret.Log = row.GetString("log");

            // When meta_tag is NULL, MetaTag keeps its default, even though GetParameters always
            // writes an integer for it.
            if (!DBNull.Value.Equals(row["meta_tag"]))
                ret.MetaTag = (MetaTag)row.GetInt("meta_tag");
            if (!DBNull.Value.Equals(row["meta_value"]))
                ret.MetaValue = row.GetString("meta_value");

            if (!DBNull.Value.Equals(row["external_id"]))
                ret.ExternalId = row.GetString("external_id");

            return ret;
        }

        protected override List<IDbDataParameter> GetParameters(VehicleHistoryRecord item)
        {
            var ret = new List<IDbDataParameter>();
            ret.Add(MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, item.Type));
            ret.Add(MySqlQueryHelper.CreateParam("comment", MySqlDbType.VarChar, item.Comment));
            ret.Add(MySqlQueryHelper.CreateParam("time", MySqlDbType.DateTime, item.Time));
            ret.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            ret.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            if (item.Altitude.HasValue)
                ret.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, item.Altitude.Value));
            else
                ret.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, DBNull.Value));

            // References are stored by Id. A missing Tour or Vehicle becomes NULL, which
            // FillObject then skips when it loads related objects.
            var tourId = item.Tour != null ? (object)item.Tour.Id : DBNull.Value;
            ret.Add(MySqlQueryHelper.CreateParam("id_tour", MySqlDbType.Int32, tourId));
            var vehicleId = item.Vehicle != null ? (object)item.Vehicle.Id : DBNull.Value;
            ret.Add(MySqlQueryHelper.CreateParam("id_vehicle", MySqlDbType.Int32, vehicleId));
            ret.Add(MySqlQueryHelper.CreateParam("log", MySqlDbType.Text, item.Log));
            ret.Add(MySqlQueryHelper.CreateParam("meta_tag", MySqlDbType.Int32, (int)item.MetaTag));
            if (item.MetaValue != null)
                ret.Add(MySqlQueryHelper.CreateParam("meta_value", MySqlDbType.Text, item.MetaValue));
            else
                ret.Add(MySqlQueryHelper.CreateParam("meta_value", MySqlDbType.Text, DBNull.Value));
            // The null-coalescing form writes NULL only for a null ExternalId. An empty string is
            // stored as it is, whereas the vehicle broker turns empty values into NULL.
            ret.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, (object)item.ExternalId ?? DBNull.Value));

            return ret;
        }
    }
}
