/*
 * Maps tracking log messages to rows of the tracking_log table and back, and loads all messages of
 * one tracking. GetValuesArray and GetParameters turn a message into values for the base broker's
 * writes, and FillObject builds a message from a row. GetLogMessages runs its own query, builds
 * each row through FillObject and then attaches the tracking it was given. Both write paths read
 * item.Tracking.Id, so a message must have its Tracking set before it is saved.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Data;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Logging;
using System.Linq;

namespace zalnetec.awm.Database.Brokers
{
    public class TrackingLogMessageBroker : PrisatraBroker<TrackingLogMessage>
    {
        public TrackingLogMessageBroker(IFacade facade)
            : base(facade, "tracking_log", false, false)
        {
            this.SupportsBulkQuery = true;
            // These names match the parameter names built in GetParameters, one parameter per
            // listed column.
            this.TableColumns = new string[] { "time", "useraccount", "message",
                "id_tracking"
            };
        }

        protected override object[] GetValuesArray(TrackingLogMessage item)
        {
            return new List<object>()
            {
                this.GetValueString(item.Id),
                this.GetValueString(item.Time),
                this.GetValueString(item.Message),
                this.GetValueString(item.UserAccount),
                this.GetValueString(item.Tracking.Id)
            }.ToArray();
        }

        protected override List<IDbDataParameter> GetParameters(TrackingLogMessage item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("id_tracking", MySqlDbType.Int32, item.Tracking.Id),
                MySqlQueryHelper.CreateParam("time", MySqlDbType.DateTime, item.Time),
                MySqlQueryHelper.CreateParam("message", MySqlDbType.Text, item.Message),
                MySqlQueryHelper.CreateParam("useraccount", MySqlDbType.VarChar, item.UserAccount),
            };
        }

        /// <summary>
        /// The row holds only id_tracking and not the tracking itself, so Tracking is left null
        /// here and callers must assign it, as GetLogMessages does.
        /// </summary>
        protected override TrackingLogMessage FillObject(DataRow row, IDbConnection connection)
        {
            return new TrackingLogMessage()
            {
                Id = ((int)row["id"]),
                Time = row.GetValidDateOrNow("time"),
                Message = row.GetString("message"),
                UserAccount = row.GetString("useraccount"),
            };
        }

        public List<TrackingLogMessage> GetLogMessages(IDbConnection connection, Tracking t)
        {
            List<TrackingLogMessage> items = new List<TrackingLogMessage>();
            // For tracking 17 this gives "SELECT * FROM tracking_log WHERE id_tracking = 17 ORDER
            // BY time;". No DESC is given, so messages come back oldest first.
            string sql = string.Format("SELECT * FROM {0} WHERE {1} = {2} ORDER BY {3};", "tracking_log", "id_tracking", t.Id, "time");
            MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connection as MySqlConnection);

            // fill the data set
            DataSet dataset = new DataSet("tracking-logs");
            adapter.Fill(dataset);

            foreach (DataRow row in dataset.Tables[0].Rows)
            {
                TrackingLogMessage item = this.FillObject(row, connection);
                // Every row gets the same Tracking instance that was passed in; no tracking is
                // loaded per row.
                item.Tracking = t;
                // Called after Tracking is assigned, so the loaded item ends up marked as
                // unchanged.
                item.MarkAsNotDirty();
                items.Add(item);
            }

            return items;
        }
    }
}
