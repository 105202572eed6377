/*
 * Step 252 rewrites the validity dates of collectionpoint_tour from the change log in
 * collectionpoint_tour_change, then makes waste_flow_partition.destination_community_id nullable.
 * UpdateCollectionPointTourDateTimes loads the whole change log into memory, grouped by (tour,
 * collection point), and then walks every collectionpoint_tour row. A row with change entries
 * takes its newest change date as valid_from, a row without any gets 2000-01-01, and older
 * create/delete pairs become new rows. Change groups that match no existing row still yield such
 * new rows. All updates and inserts are then written in batches inside one transaction, which is
 * rolled back and rethrown on any error.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using MySql.Data.Types;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate252 : DatabaseUpdate
    {
        public DatabaseUpdate252() : base(252) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Aktualisiere valid_from & valid_until in collectionpoint_tour");
            UpdateCollectionPointTourDateTimes(connection);

            OnMessageAnnounced("Spalte waste_flow_partition.destination_community_id wird nullable");
            // This runs after the date rewrite, so an exception during the rewrite leaves Execute
            // before this column is changed.
            MySqlSchema.Modify(connection,
                "waste_flow_partition",
                "destination_community_id",
                MySql.Data.MySqlClient.MySqlDbType.Int32,
                false
            );
        }
        /// <summary>
        /// Builds two lists in memory: updateObjects holds existing rows (by Id) whose valid_from
        /// changes, and createObjects holds new rows without an Id. The database is only written
        /// once both readers are closed.
        /// </summary>
        private static void UpdateCollectionPointTourDateTimes(IDbConnection connection)
        {
            List<CollectionPointTourObject> createObjects = new List<CollectionPointTourObject>();
            List<CollectionPointTourObject> updateObjects = new List<CollectionPointTourObject>();

            // Create entries dated before this cutoff are ignored when pairing, so only creates on
            // or after 1 January 2022 can start a new inserted row.
            DateTime badDateStart = new DateTime(2022, 1, 1);

            using (var cmd = connection.CreateCommand())
            {


                cmd.CommandText =
@"SELECT * FROM collectionpoint_tour_change;";
                // Groups every change entry by its (tourId, cpId) pair. Entries for the same pair
                // are appended in reader order and sorted later.
                var dConfigs = new Dictionary<(int tourId, int cpId), List<CollectionPointTourChangeObject>>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Unboxing to MySqlDateTime requires the provider to return that struct
                        // for the date column; a boxed DateTime would throw InvalidCastException
                        // here.
                        var eDate = (MySqlDateTime)reader["date"];
                        var dObj = new CollectionPointTourChangeObject()
                        {
                            Id = (int)reader["id"],
                            TourId = (int)reader["tour_id"],
                            CollectionPointId = (int)reader["collectionpoint_id"],
                            Action = (int)reader["action"],
                            Date = (DateTime)eDate
                        };
                        if (dConfigs.ContainsKey((dObj.TourId, dObj.CollectionPointId)))
                        {
                            dConfigs[(dObj.TourId, dObj.CollectionPointId)].Add(dObj);
                        }
                        else
                        {
                            dConfigs.Add((dObj.TourId, dObj.CollectionPointId), new List<CollectionPointTourChangeObject>() { dObj });
                        }
                    }
                }
                cmd.CommandText =
@"SELECT * FROM collectionpoint_tour;";

                // The first reader is disposed before this one opens, because one command and one
                // connection serve both queries.
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = (int)((IDataRecord)reader)["id"];
                        int cpId = (int)((IDataRecord)reader)["collectionpoint_id"];
                        int tourId = (int)((IDataRecord)reader)["tour_id"];
                        var eValidFrom = (MySqlDateTime)reader["valid_from"];
                        // valid_until may be NULL. Both a null reference and DBNull map to a null
                        // MySqlDateTime?, so ValidUntil stays null instead of failing the cast.
                        MySqlDateTime? eValidUntil = reader["valid_until"] != null && !(reader["valid_until"] is DBNull)
                            ? (MySqlDateTime)reader["valid_until"]
                            : default(MySqlDateTime?);

                        var modifiedTo = new CollectionPointTourObject()
                        {
                            Id = id,
                            CollectionPointId = cpId,
                            TourId = tourId,
                            ValidFrom = (DateTime)eValidFrom,
                            ValidUntil = eValidUntil != null
                            ? (DateTime?)eValidUntil
                            : default(DateTime?)
                        };

                        if (dConfigs.ContainsKey((modifiedTo.TourId, modifiedTo.CollectionPointId)))
                        {
                            // Sorted newest first: index 0 supplies valid_from, and the remaining
                            // entries are scanned from newer to older. This way a create is seen
                            // before any delete that lies earlier in time.
                            var cpChangeConfigs = dConfigs[(modifiedTo.TourId, modifiedTo.CollectionPointId)]
                                .OrderByDescending(i => i.Date).ToList();

                            // Hier muss das Valid von / bis auf die vorhandnene Konfiguration angepasst werden
                            bool isFirst = false;
                            (DateTime? Create, DateTime? Delete) validCache = (null, null);
                            for (int i = 0; i < cpChangeConfigs.Count; i++)
                            {
                                var collectionPointConfig = cpChangeConfigs[i];
                                // Only the newest entry sets ValidFrom, whatever its Action, and
                                // the row is queued for update exactly once.
                                if (!isFirst)
                                {
                                    modifiedTo.ValidFrom = collectionPointConfig.Date;
                                    updateObjects.Add(modifiedTo);
                                    isFirst = true;
                                }
                                else
                                {
                                    // Action 1 is treated as a create. A further create found
                                    // before any matching delete replaces the cached date with its
                                    // own, older date.
                                    if (collectionPointConfig.Action == 1
                                        && collectionPointConfig.Date >= badDateStart)
                                    {
                                        //create Entry Date
                                        validCache.Create = collectionPointConfig.Date;
                                    }

                                    // Worked example: entries for one pair dated 2023-03-01
                                    // (action 1), 2022-06-01 (0), 2022-02-01 (1) and 2021-12-01
                                    // (0) are sorted newest first. 2023-03-01 becomes valid_from,
                                    // and 2022-06-01 is skipped because no create is cached yet.
                                    // 2022-02-01 is then cached, and 2021-12-01 produces a new row
                                    // valid from 2021-12-01 until 2022-02-01.
                                    if (collectionPointConfig.Action == 0
                                        && validCache.Create.HasValue
                                        && validCache.Create >= collectionPointConfig.Date)
                                    {
                                        validCache.Delete = collectionPointConfig.Date;

                                        // The new row spans from the older delete date (ValidFrom)
                                        // to the newer create date (ValidUntil). Its Id stays 0
                                        // and is not written by the insert.
                                        var co = new CollectionPointTourObject()
                                        {
                                            CollectionPointId = modifiedTo.CollectionPointId,
                                            TourId = modifiedTo.TourId,
                                            ValidFrom = validCache.Delete.Value,
                                            ValidUntil = validCache.Create.Value
                                        };
                                        createObjects.Add(co);
                                        // Clearing the cache means each create pairs with at most
                                        // one delete.
                                        validCache = (null, null);
                                    }
                                }

                            }

                            // Removing the key leaves only pairs with no collectionpoint_tour row
                            // for the loop after this reader. A second row with the same pair also
                            // finds the key gone and takes the 2000-01-01 branch.
                            dConfigs.Remove((modifiedTo.TourId, modifiedTo.CollectionPointId));
                        }
                        else
                        {
                            // Rows without any change entry get the fixed start 2000-01-01 as
                            // valid_from.
                            modifiedTo.ValidFrom = new DateTime(2000, 1, 1);
                            updateObjects.Add(modifiedTo);
                        }

                    }



                    // Uses the same pairing as above, but for pairs that have change entries and
                    // no existing row. Here no entry is used for valid_from, so the newest entry
                    // also takes part in pairing.
                    if (dConfigs.Any())
                    {

                        foreach (var dConfig in dConfigs)
                        {

                            var cpChangeConfigs = dConfig.Value
                                .OrderByDescending(i => i.Date).ToList();
                            (DateTime? Create, DateTime? Delete) validCache = (null, null);
                            for (int i = 0; i < cpChangeConfigs.Count; i++)
                            {
                                var collectionPointConfig = cpChangeConfigs[i];
                                if (collectionPointConfig.Action == 1
                                    && collectionPointConfig.Date >= badDateStart)
                                {
                                    //create Entry Date
                                    validCache.Create = collectionPointConfig.Date;
                                }

                                if (collectionPointConfig.Action == 0
                                    && validCache.Create.HasValue
                                    && validCache.Create >= collectionPointConfig.Date)
                                {
                                    validCache.Delete = collectionPointConfig.Date;

                                    var co = new CollectionPointTourObject()
                                    {
                                        CollectionPointId = collectionPointConfig.CollectionPointId,
                                        TourId = collectionPointConfig.TourId,
                                        ValidFrom = validCache.Delete.Value,
                                        ValidUntil = validCache.Create.Value
                                    };
                                    createObjects.Add(co);
                                    validCache = (null, null);
                                }
                            }
                        }
                    }


                }



                // Both write phases share one transaction, so an exception from any batch rolls
                // back everything written so far and is rethrown to the caller.
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {

                        int counter = 0;
                        string baseSql = @"UPDATE collectionpoint_tour SET valid_from = ";

                        var sb = new StringBuilder();

                        foreach (var t in updateObjects)
                        {
                            // Flushes once counter exceeds 500, so each batch sends up to 501
                            // semicolon-separated UPDATE statements as one CommandText.
                            if (counter > 500)
                            {
                                cmd.CommandText = sb.ToString();
                                cmd.ExecuteNonQuery();
                                sb = new StringBuilder();
                                counter = 0;
                            }
                            sb.Append(baseSql);
                            // Dates are written as 'yyyy-MM-dd HH:mm:ss' literals, so any fraction
                            // of a second is dropped.
                            sb.Append(string.Format($"'{t.ValidFrom:yyyy-MM-dd HH:mm:ss}' where id = {t.Id};"));
                            counter++;
                        }

                        // Sends the remaining partial batch. When updateObjects is empty, no
                        // UPDATE runs.
                        if (counter > 0)
                        {
                            cmd.CommandText = sb.ToString();
                            cmd.ExecuteNonQuery();
                        }

                        counter = 0;
                        string baseInsert = @"INSERT INTO collectionpoint_tour (collectionpoint_id, tour_id, valid_from, valid_until) VALUES ";
                        // The builder starts with the INSERT header and gains one "(...)," tuple
                        // per row. At each flush the text therefore ends in a comma, and
                        // RemoveLast is applied to it first.
                        sb = new StringBuilder(baseInsert);

                        foreach (var t in createObjects)
                        {
                            // Uses the same limit as the updates: up to 501 rows go into one
                            // multi-row INSERT.
                            if (counter > 500)
                            {
                                sb.RemoveLast();
                                cmd.CommandText = sb.ToString();

                                cmd.ExecuteNonQuery();

                                sb = new StringBuilder(baseInsert);
                                counter = 0;
                            }
                            sb.Append(
                                $"({t.CollectionPointId}," +
                                $" {t.TourId}," +
                                $" '{t.ValidFrom:yyyy-MM-dd HH:mm:ss}'," +
                                $" '{t.ValidUntil:yyyy-MM-dd HH:mm:ss}'),"
                                );
                            counter++;
                        }

                        // No INSERT is sent when createObjects is empty, so the bare header never
                        // reaches the server.
                        if (counter > 0)
                        {
                            sb.RemoveLast();
                            cmd.CommandText = sb.ToString();

                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one row of collectionpoint_tour_change. The pairing loops treat Action 1 as a
        /// create and Action 0 as a delete.
        /// </summary>
        class CollectionPointTourChangeObject
        {
            public int Id { get; set; }
            public int TourId { get; set; }
            public int CollectionPointId { get; set; }
            public int Action { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Holds one collectionpoint_tour row, either to update (with Id) or to insert (Id left 0,
        /// ValidUntil always set).
        /// </summary>
        class CollectionPointTourObject
        {
            public int Id { get; set; }
            public int TourId { get; set; }
            public int CollectionPointId { get; set; }
            public DateTime ValidFrom { get; set; }
            public DateTime? ValidUntil { get; set; }
        }

    }
}
