/*
 * Adds a valid_until column to bin_service_info and fills it for each row that has a later row
 * with the same bin and service type. It then adds selected_intervals columns to
 * cluster_collectionpoint and collectionpoint_tour. Before the fill, valid_from is cut to the day,
 * and the system table decides whether the fill runs at all. The fill reads all rows, computes
 * each end date in memory, and writes the results back in batches inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using zalnetec.awm.Waste.CollectionVats;
using MySql.Data.MySqlClient;
using MySql.Data.Types;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Release 2.26.3
    /// </summary>
    public class DatabaseUpdate263 : DatabaseUpdate
    {
        #region Konstruktor

        public DatabaseUpdate263()
            : base(263)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte VALID_UNTIL zur Tabelle BIN_SERVICE_INFO hinzu");
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "bin_service_info",
                "valid_until",
                MySqlDbType.DateTime,
                false, false, false, false,
                "NULL", "AFTER valid_from");

            // date() drops the time part, so a value at 14:30 on some day becomes midnight of that
            // day. The end dates written later also carry 00:00:00, so both columns compare on
            // whole days.
            OnMessageAnnounced("Normalisiere VALID_FROM in BIN_SERVICE_INFO auf Tagesdatum");
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE bin_service_info SET valid_from = date(valid_from) WHERE valid_from IS NOT NULL";
                cmd.ExecuteNonQuery();
            }

            // Starts as true, so the fill also runs when the system table has no row for this
            // setting. When there are several rows, the last row read decides.
            var allowMultipleBinServiceInfos = true;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = $"SELECT * FROM {connection.Database}.system WHERE attribute = 'allow_multiple_bin_service_infos';";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // reader[0] is the first column of the row returned by SELECT *. Only the
                        // exact strings 1 and true turn the fill on.
                        var value = reader[0].ToString();
                        allowMultipleBinServiceInfos = value == "1" || value == "true";
                    }
                }
            }

            if (allowMultipleBinServiceInfos)
            {
                SetBinServiceInfoValidUntilWhereNecessary(connection);
            }

            // Both selected_intervals columns are added after the fill and do not depend on its
            // outcome.
            OnMessageAnnounced("Füge Spalte SELECTED_INTERVALS zur Tabelle CLUSTER_COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(
                connection, 
                connection.Database, 
                "cluster_collectionpoint", 
                "selected_intervals",
                MySqlDbType.VarChar,
                false, false, false, false,
                "NULL");

            OnMessageAnnounced("Füge Spalte SELECTED_INTERVALS zur Tabelle COLLECTIONPOINT_TOUR hinzu");
            MySqlSchema.AddColumn(
                connection, 
                connection.Database, 
                "collectionpoint_tour", 
                "selected_intervals",
                MySqlDbType.VarChar,
                false, false, false, false,
                "NULL");
        }

        /// <summary>
        /// Derives valid_until for each row of bin_service_info that has a successor in its bin and
        /// service type group. The newest row of each group is left untouched and keeps the NULL
        /// default of the new column.
        /// </summary>
        private static void SetBinServiceInfoValidUntilWhereNecessary(IDbConnection connection)
        {
            List<BinServiceInfo> toUpdate = new List<BinServiceInfo>();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = $"SELECT * FROM bin_service_info order by bin_id, valid_from;";
                using (var reader = cmd.ExecuteReader())
                {
                    // Grouping by both bin and service type means rows of different service types
                    // for the same bin do not shorten each other's period.
                    Dictionary<(int, BinServiceType), List<BinServiceInfo>> binServicesInfosGrouped = new();
                    while (reader.Read())
                    {
                        BinServiceInfo binServiceInfo = new BinServiceInfo();
                        binServiceInfo.Id = (int)reader["id"];
                        binServiceInfo.ServiceType = (BinServiceType)reader["service_type"];
                        binServiceInfo.BinId = (int)reader["bin_id"];
                        binServiceInfo.ValidFrom = ((MySqlDateTime)reader["valid_from"]).Value;

                        if (binServicesInfosGrouped.ContainsKey((binServiceInfo.BinId, binServiceInfo.ServiceType)))
                        {
                            binServicesInfosGrouped[(binServiceInfo.BinId, binServiceInfo.ServiceType)].Add(binServiceInfo);
                        }
                        else
                        {
                            binServicesInfosGrouped.Add((binServiceInfo.BinId, binServiceInfo.ServiceType), new List<BinServiceInfo> { binServiceInfo });
                        }
                    }

                    foreach (var binServiceGroup in binServicesInfosGrouped.Values)
                    {
                        var ordered = binServiceGroup.OrderBy(i => i.ValidFrom).ToList();
                        // The loop stops before the last entry, because that entry has no
                        // successor to take an end date from.
                        for (int i = 0; i < ordered.Count - 1; i++)
                        {
                            // The period ends one day before the next start, but never before its
                            // own start. If the next row starts on the 10th, this row ends on the
                            // 9th. If the next row starts on the same day as this one, the day
                            // before would come too early, so the row's own start is used.
                            ordered[i].ValidUntil = new DateTime(Math.Max(ordered[i].ValidFrom.Ticks, ordered[i + 1].ValidFrom.AddDays(-1).Ticks));
                            if (ordered[i].ValidUntil < ordered[i].ValidFrom)
                            {
                                ordered[i].ValidUntil = ordered[i].ValidFrom;
                            }

                            toUpdate.Add(ordered[i]);
                        }
                    }
                }

                // The transaction begins only after the reader is disposed, because a MySQL
                // connection allows just one open reader and the same command is reused for the
                // writes.
                using var transaction = connection.BeginTransaction();

                try
                {
                    int updatesInBatch = 0;
                    string statementCommon = "UPDATE bin_service_info SET valid_until = ";
                    StringBuilder query = new StringBuilder();
                    foreach (var updateInfo in toUpdate)
                    {
                        // The counter is checked before appending, so each batch holds 501
                        // statements. For example, 1203 updates are sent as batches of 501, 501
                        // and 201.
                        if (updatesInBatch > 500)
                        {
                            cmd.CommandText = query.ToString();
                            cmd.ExecuteNonQuery();
                            query = new StringBuilder();
                            updatesInBatch = 0;
                        }

                        query.Append(statementCommon);
                        // Each UPDATE ends with a semicolon, so several statements fit in one
                        // CommandText. Only the date part of ValidUntil is written, with the time
                        // fixed at 00:00:00.
                        query.Append($"'{updateInfo.ValidUntil:yyyy-MM-dd} 00:00:00' where id = {updateInfo.Id};");
                        updatesInBatch++;
                    }

                    // Sends the remaining statements. When there is nothing to update, no
                    // statement runs and the empty transaction is still committed.
                    if (updatesInBatch > 0)
                    {
                        cmd.CommandText = query.ToString();
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                catch
                {
                    // Any failure rolls back every batch of this method and rethrows, so
                    // valid_until stays NULL on all rows. The new column and the earlier
                    // valid_from change are not undone.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion
    }
}
