/*
 * Maps tracking waypoints to rows of the waypoint table and back, and deletes them in batches.
 * GetValuesArray and GetParameters flatten a waypoint, including its position, duration, block
 * type and tracking, into column values for the base broker's writes. FillObject reverses this for
 * one row and resolves the block type from its stored id. FillWaypointObject lets outside code
 * reuse that mapping. Delete splits large id sets into chunks inside one transaction.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste;
using zalnetec.awm.Database.Brokers;
using Zalnetec.Library.Data;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Logging;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Analysis.Trackings.Blocks;

namespace zalnetec.awm.Database.Brokers
{
    public class TrackingWaypointBroker : PrisatraBroker<TrackingWaypoint>
    {
        public TrackingWaypointBroker(IFacade facade)
            : base(facade, "waypoint", false, false)
        {
            this.SupportsBulkQuery = true;
            this.TableColumns = new string[] { "time", "type", "sequence", "comment", "speed", "heading", "duration",
                "id_tracking", "block_type", "log", "latitude", "longitude", "altitude", "meta_tag", "meta_value"};
        }

        protected override object[] GetValuesArray(TrackingWaypoint item)
        {
            return new List<object>()
            {
                this.GetValueString(item.Id),
                this.GetValueString(item.Time),
                this.GetValueString((short)item.Type),
                this.GetValueString(item.Sequence),
                this.GetValueString(item.Comment),
                this.GetValueString(item.Speed),
                this.GetValueString(item.Heading),
                this.GetValueString(item.Duration.Ticks),
                this.GetValueString(item.Tracking.Id),
                this.GetValueString(item.BlockType.Id),
                this.GetValueString(item.Log),
                this.GetValueString(item.Position.Lat),
                this.GetValueString(item.Position.Lon),
                this.GetValueString(item.Altitude),
                this.GetValueString((int)item.MetaTag),
                this.GetValueString(item.MetaValue) }.ToArray();
        }

        /// <summary>
        /// Builds one parameter per column in TableColumns, named like the column. The nullable
        /// altitude and the meta value are sent as DBNull when they are missing.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(TrackingWaypoint item)
        {
            List<IDbDataParameter> newParams = new List<IDbDataParameter>();

            newParams.Add(MySqlQueryHelper.CreateParam("time", MySqlDbType.DateTime, item.Time));
            newParams.Add(MySqlQueryHelper.CreateParam("type", MySqlDbType.Int16, (short)item.Type));
            newParams.Add(MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, item.Sequence));
            newParams.Add(MySqlQueryHelper.CreateParam("comment", MySqlDbType.Text, item.Comment));
            newParams.Add(MySqlQueryHelper.CreateParam("speed", MySqlDbType.Double, item.Speed));
            newParams.Add(MySqlQueryHelper.CreateParam("heading", MySqlDbType.Double, item.Heading));
            // Duration is stored as its tick count, at 100 nanoseconds per tick, so 1.5 seconds
            // becomes 15,000,000. FillObject turns it back with new TimeSpan(ticks).
            newParams.Add(MySqlQueryHelper.CreateParam("duration", MySqlDbType.Int64, item.Duration.Ticks));
            newParams.Add(MySqlQueryHelper.CreateParam("id_tracking", MySqlDbType.Int32, item.Tracking.Id));
            // Only the block type's id is stored; FillObject looks it up again through
            // TrackingBlockType.Get.
            newParams.Add(MySqlQueryHelper.CreateParam("block_type", MySqlDbType.Int16, item.BlockType.Id));
            newParams.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            newParams.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            
            if(item.Altitude.HasValue)
                newParams.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, item.Altitude.Value));
            else
                newParams.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, DBNull.Value));

            newParams.Add(MySqlQueryHelper.CreateParam("log", MySqlDbType.Text, item.Log));
            // MetaTag is stored as its integer enum value and cast back from that integer in
            // FillObject.
            newParams.Add(MySqlQueryHelper.CreateParam("meta_tag", MySqlDbType.Int32, (int)item.MetaTag));
            if(item.MetaValue != null)
                newParams.Add(MySqlQueryHelper.CreateParam("meta_value", MySqlDbType.Text, item.MetaValue));
            else
                newParams.Add(MySqlQueryHelper.CreateParam("meta_value", MySqlDbType.Text, DBNull.Value));

            return newParams;
        }

        /// <summary>
        /// If the altitude, comment, log, meta_tag or meta_value column is NULL, that property
        /// keeps the default of a new TrackingWaypoint. Tracking is never set from the row.
        /// </summary>
        protected override TrackingWaypoint FillObject(DataRow row, IDbConnection connection)
        {
            TrackingWaypoint item = null;

            {
                item = new TrackingWaypoint();

                // Unboxing casts like this one, and the short casts for type and block_type, need
                // the column to come back as exactly that CLR type. A boxed value of any other
                // integer type throws InvalidCastException.
                item.Id = ((int)row["id"]);
                item.Time = row.GetValidDateOrNow("time");
                item.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
                if(!DBNull.Value.Equals(row["altitude"]))
                    item.Altitude = row.GetDouble("altitude");
                item.Type = (PointBaseType)(short)row["type"];
                item.Speed = row.GetDouble("speed");
                item.Heading = row.GetDouble("heading");
                // The tracking query joins the tracking table, whose own duration column comes
                // first, so it passes the waypoint's duration as wp_duration.
                item.Duration = new TimeSpan(row.GetLong(row.Table.Columns.Contains("wp_duration") ? "wp_duration" : "duration"));
                if(!row["comment"].Equals(DBNull.Value))
                    item.Comment = ((string)row["comment"]);
                if(!row["log"].Equals(DBNull.Value))
                    item.Log = ((string)row["log"]);
                if (!DBNull.Value.Equals(row["meta_tag"]))
                    item.MetaTag = (MetaTag)(row.GetInt("meta_tag"));
                if (!DBNull.Value.Equals(row["meta_value"]))
                    item.MetaValue = (string)(row.GetString("meta_value"));
                

                TrackingBlockType typ = TrackingBlockType.Get((short)row["block_type"]);
                

                item.BlockType = typ;
            }

            return item;
        }

        /// <summary>
        /// Public wrapper around the protected FillObject, so code that reads waypoint rows by
        /// itself builds waypoints the same way.
        /// </summary>
        public TrackingWaypoint FillWaypointObject(DataRow row, IDbConnection connection)
        {
            return FillObject(row, connection);
        }

        public List<List<TrackingWaypoint>> GetTrackingWaypoints(DateTime fromDate, DateTime toDate, Fraction filterFraction, LatLon position, double searchRadius)
        {
            return null;
        }

        /// <summary>
        /// Deletes in chunks of 5000 ids between BeginTransaction and Commit. For example, 12,000
        /// ids make three base.Delete calls with 5000, 5000 and 2000 ids. An empty collection makes
        /// no call and just commits.
        /// </summary>
        public override void Delete(IDbConnection connection, IReadOnlyCollection<int> ids)
        {
            using (IDbTransaction t = connection.BeginTransaction())
            {
                try
                {
                    var allIDs = ids.ToList();
                    for (int i = 0; i < allIDs.Count; i += 5000)
                    {
                        base.Delete(connection, allIDs.Skip(i).Take(5000).ToList());
                    }
                    t.Commit();
                }
                catch
                {
                    // If any chunk throws, the transaction is rolled back and the original
                    // exception is rethrown with its stack trace.
                    t.Rollback();
                    throw;
                }
            }
        }
    }
}
