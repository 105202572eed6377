/*
 * Reads, writes and soft-deletes waste bins (CollectionVat) in the MySQL bin table, along with the
 * records hanging off each bin. GetAll runs one joined query of bins and their service info rows,
 * builds one bin per id through FillObject, and attaches each service info built by
 * FillBinServiceInfoObject. It then adds the latest movement date, dump locations, blocklist
 * entries without a deletion date, and the current customer, and puts service infos and bins into
 * the facade cache. Save writes the bins through the base broker first, then child records through
 * the facade, copying each bin's Id into its service infos and blocklist entries. Delete only
 * flags rows as deleted.
 */
using Zalnetec.Library.Data;
using System;
using Zalnetec.Library.Database;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using System.Linq;
using MySql.Data.MySqlClient;
using zalnetec.awm.Data;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using System.Data.Common;
using log4net;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Extensions;
using System.Diagnostics;

namespace zalnetec.awm.Database.Brokers
{
    public class BinBroker : PrisatraBroker<CollectionVat>
    {
        private const string BSI_COLUMN_PREFIX = "bsi_";

        /// <summary>
        /// Turns on bulk queries and transactions for saving and deleting, then sets the joined
        /// select and the list of writable columns that the base broker works with.
        /// </summary>
        public BinBroker(PrisatraDatabaseFacade facade) : base(facade, "bin", true, true)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // The LEFT JOIN yields one row per service info of a bin, or a single row with NULL
            // bsi_ columns when the bin has none. The valid_from filter sits in the join condition
            // rather than in WHERE, so bins whose service infos all lack valid_from still appear.
            // The bsi_ aliases keep service info columns such as id, name, description,
            // external_id and last_change apart from the bin columns returned by bin.*.
            SelectAllCommand.CommandText = @"SELECT bin.*,
bsi.id AS bsi_id,
bsi.name AS bsi_name,
bsi.description AS bsi_description,
bsi.sequence AS bsi_sequence,
bsi.bin_id AS bsi_bin_id,
bsi.service_type AS bsi_service_type,
bsi.weekday AS bsi_weekday,
bsi.collections_per_year AS bsi_collections_per_year,
bsi.valid_from AS bsi_valid_from,
bsi.valid_until AS bsi_valid_until,
bsi.season_start AS bsi_season_start,
bsi.season_end AS bsi_season_end,
bsi.divergent_start AS bsi_divergent_start,
bsi.tariff_id AS bsi_tariff_id,
bsi.last_change AS bsi_last_change,
bsi.external_id AS bsi_external_id
FROM bin LEFT JOIN bin_service_info bsi ON bsi.bin_id = bin.id AND bsi.valid_from IS NOT NULL
WHERE bin.is_deleted = 0;";

            // Columns written for a bin. Neither id nor last_change is listed, although FillObject
            // reads both.
            TableColumns = new[]
            {
                "name",
                "volume",
                "servicetime",
                "alternative_servicetime",
                "fraction_id",
                "current_collectionpoint_id",
                "material",
                "construction_type",
                "weight",
                "alternative_weight",
                "groupname",
                "created",
                "activation_date",
                "deleted",
                "is_deleted",
                "description",
                "chipnumber",
                "chipnumber_alternative",
                "current_depot_id",
                "type_id",
                "external_id",
                "is_inactive",
                "owner_number",
                "owner_name",
                "collectiontime",
                "service_id",
                "sensor_id",
                "invoice_type"
            };
        }

        /// <summary>
        /// Turns each bin property into a value string; Material and ConstructionType are cast to
        /// int first, so the enums are handled as their numbers.
        /// </summary>
        protected override object[] GetValuesArray(CollectionVat item)
        {
            return new List<object>
            {
                GetValueString(item.Id),
                GetValueString(item.Name),
                GetValueString(item.Volume),
                GetValueString(item.Fraction),
                GetValueString(item.ServiceTime),
                GetValueString(item.AlternativeServiceTime),
                GetValueString(item.CollectionPoint),
                GetValueString(item.LastChange),
                GetValueString((int) item.Material),
                GetValueString((int) item.ConstructionType),
                GetValueString(item.Weight),
                GetValueString(item.AlternativeWeight),
                GetValueString(item.Group),
                GetValueString(item.Created),
                GetValueString(item.ActivationDate),
                GetValueString(item.Deleted),
                GetValueString(item.IsDeleted),
                GetValueString(item.Description),
                GetValueString(item.Chipnumber),
                GetValueString(item.ChipnumberAlternative),
                GetValueString(item.CollectionVatDepot),
                GetValueString(item.Type),
                GetValueString(item.ExternalId),
                GetValueString(item.IsInactive),
                GetValueString(item.Ownernumber),
                GetValueString(item.Ownername),
                GetValueString(item.CollectionTime),
                GetValueString(item.Service),
                GetValueString(item.SensorId),
                GetValueString(item.InvoiceType)
            }.ToArray();
        }

        /// <summary>
        /// Builds one named parameter per writable column. Referenced objects (collection point,
        /// depot, fraction, type, service) are stored by their Id, or as DBNull when the reference
        /// is null, and is_inactive becomes 1 or 0.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(CollectionVat item)
        {
            var result = new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam(DatabaseExtensions.Param("current_collectionpoint_id"), MySqlDbType.Int32, item.CollectionPoint != null ? (object) item.CollectionPoint.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam(DatabaseExtensions.Param("current_depot_id"), MySqlDbType.Int32, item.CollectionVatDepot != null ? (object)item.CollectionVatDepot.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("volume", MySqlDbType.Int32, item.Volume),
                MySqlQueryHelper.CreateParam("fraction_id", MySqlDbType.Int32, item.Fraction != null ? (object) item.Fraction.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("type_id", MySqlDbType.Int32, item.Type != null ? (object) item.Type.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("servicetime", MySqlDbType.Double, item.ServiceTime),
                MySqlQueryHelper.CreateParam("alternative_servicetime", MySqlDbType.Double, item.AlternativeServiceTime),
                MySqlQueryHelper.CreateParam("material", MySqlDbType.Int32, item.Material),
                MySqlQueryHelper.CreateParam("construction_type", MySqlDbType.Int32, item.ConstructionType),
                MySqlQueryHelper.CreateParam("weight", MySqlDbType.Double, item.Weight),
                MySqlQueryHelper.CreateParam("alternative_weight", MySqlDbType.Double, item.AlternativeWeight),
                MySqlQueryHelper.CreateParam("groupname", MySqlDbType.Text, item.Group),
                MySqlQueryHelper.CreateParam("created", MySqlDbType.DateTime, item.Created),
                MySqlQueryHelper.CreateParam("is_inactive", MySqlDbType.Int32, item.IsInactive ? 1 : 0),
                MySqlQueryHelper.CreateParam("collectiontime", MySqlDbType.Double, item.CollectionTime),
                MySqlQueryHelper.CreateParam("service_id", MySqlDbType.Int32, item.Service != null ? (object)item.Service.Id : DBNull.Value)
            };
            // A Deleted date without a value becomes SQL NULL rather than a default date.
            result.Add(MySqlQueryHelper.CreateParam("deleted", MySqlDbType.DateTime, item.Deleted.HasValue ? (object) item.Deleted : DBNull.Value));
            result.Add(MySqlQueryHelper.CreateParam("is_deleted", MySqlDbType.Int32, item.IsDeleted));
            result.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.Text, item.Description));
            result.Add(MySqlQueryHelper.CreateParam("chipnumber", MySqlDbType.VarChar, item.Chipnumber));
            result.Add(MySqlQueryHelper.CreateParam("chipnumber_alternative", MySqlDbType.VarChar, item.ChipnumberAlternative));
            result.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.Text, item.ExternalId));
            result.Add(MySqlQueryHelper.CreateParam("owner_name", MySqlDbType.Text, item.Ownername));
            result.Add(MySqlQueryHelper.CreateParam("owner_number", MySqlDbType.Text, item.Ownernumber));
            // A null or empty sensor id is stored as NULL, so FillObject leaves SensorId unset
            // when the bin is read again; invoice_type below follows the same rule.
            result.Add(MySqlQueryHelper.CreateParam("sensor_id", MySqlDbType.Text, string.IsNullOrEmpty(item.SensorId) ? (object) DBNull.Value: item.SensorId));
            result.Add(MySqlQueryHelper.CreateParam("activation_date", MySqlDbType.DateTime, item.ActivationDate.HasValue ? (object)item.ActivationDate : DBNull.Value));
            result.Add(MySqlQueryHelper.CreateParam("invoice_type", MySqlDbType.VarChar, string.IsNullOrEmpty(item.InvoiceType) ? (object)DBNull.Value : item.InvoiceType));
            return result;
        }

        /// <summary>
        /// Soft delete: rows stay in the table but get is_deleted = 1 and a deletion timestamp,
        /// which removes them from the SelectAll query. They are also detached from their
        /// collection point and depot. Ids are joined straight into the IN list; for example, ids
        /// {3, 7} give "WHERE id IN (3,7)".
        /// </summary>
        public override void Delete(IDbConnection connection, IReadOnlyCollection<int> itemIds)
        {
            // An empty collection returns before any SQL is built, because it would otherwise
            // produce "IN ()", which MySQL rejects.
            if (itemIds.Count <= 0)
                return;

            using (var command = connection.CreateCommand())
            {
                var binIds = string.Join(",", itemIds);
                command.CommandText =
                    "UPDATE bin\r\n" +
                        "SET\r\n" +
                        "    is_deleted = 1,\r\n" +
                        "    deleted = CURRENT_TIMESTAMP(),\r\n" +
                        "    current_collectionpoint_id = NULL,\r\n" +
                        "    current_depot_id = NULL\r\n" +
                    "WHERE id IN (" + binIds + ");";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads every non-deleted bin with its related data, caches the results in the facade, and
        /// logs how long the whole load took.
        /// </summary>
        public override List<CollectionVat> GetAll(IDbConnection connection)
        {
            Stopwatch sw = Stopwatch.StartNew();

            Dictionary<int, CollectionVat> data = new Dictionary<int, CollectionVat>();
            List<BinServiceInfo> cl = new List<BinServiceInfo>();

            SelectAllCommand.Connection = connection;
            // The timeout is in seconds, so the joined select may run for up to ten minutes.
            SelectAllCommand.CommandTimeout = 600;
            MySqlDataAdapter dataAdapter = new MySqlDataAdapter((MySqlCommand)(object)selectAllCommand);
            DataSet dataSet = new DataSet();
            dataAdapter.Fill(dataSet);

            // A bin can span several rows, one for each of its service infos, so rows are grouped
            // by bin id through the dictionary.
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var id = row.GetInt("id");
                // Only the first row of a bin creates the object; later rows add service infos
                // only. For example, bin 5 with service infos A and B returns two rows: the first
                // creates bin 5 and adds A, the second just adds B.
                if (!data.ContainsKey(id))
                {
                    CollectionVat item = FillObject(row, connection);
                    data.Add(id, item);
                }

                // A DBNull bsi_id means the LEFT JOIN found no service info for this bin, so
                // nothing is attached.
                if (!DBNull.Value.Equals(row["bsi_id"]))
                {
                    BinServiceInfo fillBinServiceInfoObject = FillBinServiceInfoObject(row, connection);
                    // Freshly loaded service infos must not count as changed, because Save marks a
                    // bin dirty whenever any of its service infos IsDirty.
                    fillBinServiceInfoObject.MarkAsNotDirty();
                    cl.Add(fillBinServiceInfoObject);
                    data[id].ServiceInfos.Add(fillBinServiceInfoObject);
                }

            }

            // Service infos go into the cache here, before the bins that hold them are cached at
            // the end of the method.
            facade.AddToCache(cl);

            using (var command = connection.CreateCommand())
            {
                // Movements arrive newest first, so the set keeps only the first row per bin,
                // which is its latest movement. In MySQL, NULL dates sort last in descending
                // order, so a bin's undated movements never come before a dated one.
                HashSet<int> binIdsWithMovementsHashSet = new HashSet<int>();
                command.CommandText = "SELECT * FROM bin_movement ORDER BY movement_date DESC";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int currentBinId = reader.GetInt("bin_id");
                        // The id is added to the set even when the bin is not among the loaded
                        // bins, for example a deleted bin; such rows are just skipped.
                        if (binIdsWithMovementsHashSet.Add(currentBinId) && data.TryGetValue(currentBinId, out var bin))
                        {
                            if(reader["movement_date"] != DBNull.Value)
                            {
                                bin.LastMovement = reader.GetValidDateOrMinValue("movement_date");
                            }
                        }
                    }
                }

                // Both lookups group all rows by BinId, so each bin's entries can be found in the
                // loop below without running a query per bin.
                var binDumpLocations = ((PrisatraDatabaseFacade)facade).GetAll<BinDumpLocation>().ToLookup((BinDumpLocation binDumpLocation) => binDumpLocation.BinId);
                // Blocklist entries that have a Deleted date are left out. This matches Save,
                // which removes entries by setting that date rather than deleting rows.
                var binBlocklistEntryLocations = ((PrisatraDatabaseFacade)facade).GetAll<BinBlocklistEntry>().Where((BinBlocklistEntry binBlocklistEntry) => !binBlocklistEntry.Deleted.HasValue).ToLookup((BinBlocklistEntry binBlocklistEntry) => binBlocklistEntry.BinId);

                // Holds the customer assignment valid today, where a NULL valid_until means
                // open-ended. If several assignments are valid for one bin, the last row read
                // overwrites the earlier ones.
                Dictionary<int, (string, string)> customerNameAndReferenceNumberCache = new Dictionary<int, (string, string)>();
                command.CommandText = $@"SELECT a.bin_id, b.name, b.reference_number
                                        FROM bin_customer a
                                        LEFT JOIN customer b on a.customer_id = b.id and b.deleted_at IS NULL
                                        WHERE a.valid_from <= CURDATE() AND (a.valid_until >= CURDATE() OR a.valid_until IS NULL)";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int currentBinId = reader.GetInt("bin_id");
                        string customerName = reader.GetString("name");
                        string customerReferenceNumber = reader.GetString("reference_number");
                        customerNameAndReferenceNumberCache[currentBinId] = (customerName, customerReferenceNumber);
                    }
                }

                // Attaches dump locations, blocklist entries and customer data only to bins that
                // have matching entries; other bins keep whatever their lists and fields already
                // hold.
                foreach (var currentBinId in data.Keys)
                {
                    if (binDumpLocations.Contains(currentBinId))
                    {
                        data[currentBinId].DumpLocations.AddRange(binDumpLocations[currentBinId].ToList());
                    }

                    if (binBlocklistEntryLocations.Contains(currentBinId))
                    {
                        data[currentBinId].BinBlocklistEntries.AddRange(binBlocklistEntryLocations[currentBinId].ToList());
                    }

                    if (customerNameAndReferenceNumberCache.TryGetValue(currentBinId, out var customerNameAndReferenceNumber))
                    {
                        data[currentBinId].CustomerName = customerNameAndReferenceNumber.Item1;
                        data[currentBinId].CustomerReferenceNumber = customerNameAndReferenceNumber.Item2;
                    }
                }
            }

            // The cache gets its own copy of the values list, and the caller gets another new list
            // built from the same bin objects.
            facade.AddToCache((data.Values.ToList()));
            sw.Stop();
            Log4NetExtensions.GetLogger<BinBroker>(this).InfoFormat("BinBroker.GetAll took {0} ms", sw.ElapsedMilliseconds.ToString());
            return new List<CollectionVat>(data.Values);
        }

        /// <summary>
        /// Maps the bin columns of a joined row onto a new CollectionVat. Fraction, type and
        /// service are loaded through the facade on the same connection. Nullable columns are
        /// checked for DBNull before they are read, so missing values leave the properties at their
        /// defaults.
        /// </summary>
        protected override CollectionVat FillObject(DataRow row, IDbConnection connection)
        {
            CollectionVat item = new CollectionVat()
            {
                AlternativeWeight = row.GetDouble("alternative_weight"),
                Chipnumber = row.GetString("chipnumber"),
                ChipnumberAlternative = row.GetString("chipnumber_alternative"),
                CollectionTime = row.GetDouble("collectiontime"),
                ConstructionType = (BinConstructionType)row.GetInt("construction_type"),
                Created = row.GetValidDateOrNow("created"),
                Description = row.GetString("description"),
                ExternalId = row.GetString("external_id"),
                FillLevel = row.GetDouble("fill_level"),
                Group = row.GetString("groupname"),
                Id = row.GetInt("id"),
                InvoiceType = row.GetString("invoice_type"),
                IsInactive = row.GetInt("is_inactive") == 1,
                IsDeleted = row.GetBool("is_deleted"),
                LastChange = row.GetValidDateOrNow("last_change"),
                Material = (BinConstructionMaterial)row.GetInt("material"),
                Name = row.GetString("name"),
                Ownernumber = row.GetString("owner_number"),
                Ownername = row.GetString("owner_name"),
                ServiceTime = row.GetDouble("servicetime"),
                AlternativeServiceTime = row.GetDouble("alternative_servicetime"),
                Volume = row.GetInt("volume"),
                Weight = row.GetDouble("weight"),
            };

            // The direct (int) cast unboxes the value, so it works only when the column arrives as
            // a boxed Int32; any other integer type throws InvalidCastException.
            if (!row["fraction_id"].Equals(DBNull.Value))
            {
                item.Fraction = facade.Get<Fraction>(connection, (int)row["fraction_id"]);
            }

            if (!row["type_id"].Equals(DBNull.Value))
            {
                item.Type = facade.Get<BinType>(connection, (int)row["type_id"]);
            }

            if (!row["service_id"].Equals(DBNull.Value))
            {
                item.Service = facade.Get<CollectionService>(connection, (int)row["service_id"]);
            }

            if (!row["sensor_id"].Equals(DBNull.Value))
            {
                item.SensorId = row.GetString("sensor_id");
            }

            if (!DBNull.Value.Equals(row["deleted"]))
            {
                item.Deleted = row.GetValidDateOrNow("deleted");
            }

            if (!row["activation_date"].Equals(DBNull.Value))
            {
                item.ActivationDate = row.GetValidDateOrMinValue("activation_date");
            }

            // Snapshots brauchen wir für die Oberfläche nicht, nur für den Ankommen/abfahren Workflow. Dort müssen sie neu geladen werden.
            item.Snapshots.Clear();

            return item;
        }

        /// <summary>
        /// Builds a service info from the bsi_ aliased columns of the same joined row; GetAll calls
        /// it only when bsi_id is not NULL. Id, bin id, name, collections per year and service type
        /// are read directly, while each optional column is set only when it is not DBNull.
        /// </summary>
        protected BinServiceInfo FillBinServiceInfoObject(DataRow row, IDbConnection connection)
        {
            BinServiceInfo serviceInfo = new BinServiceInfo();
            serviceInfo.Id = row.GetInt("bsi_id");
            serviceInfo.LastChange = row.GetValidDateOrMinValue("bsi_last_change");
            serviceInfo.BinId = StringExtensions.ToInt(row.GetInt("bsi_bin_id").ToStringIfNotNull());
            serviceInfo.Name = row.GetString("bsi_name");
            serviceInfo.CollectionsPerYear = row.GetInt("bsi_collections_per_year");
            serviceInfo.ServiceType = (BinServiceType)row.GetInt("bsi_service_type");

            if (!DBNull.Value.Equals(row["bsi_description"]))
            {
                serviceInfo.Description = row.GetString("bsi_description");
            }
            if (!DBNull.Value.Equals(row["bsi_sequence"]))
            {
                serviceInfo.Sequence = row.GetInt("bsi_sequence");
            }
            if (!DBNull.Value.Equals(row["bsi_weekday"]))
            {
                // The stored number is cast straight to DayOfWeek, where 0 is Sunday and 6 is
                // Saturday.
                serviceInfo.Weekday = (DayOfWeek)row.GetInt("bsi_weekday");
            }
            if (!DBNull.Value.Equals(row["bsi_valid_from"]))
            {
                serviceInfo.ValidFrom = row.GetValidDateOrMinValue("bsi_valid_from");
            }
            if (!DBNull.Value.Equals(row["bsi_valid_until"]))
            {
                serviceInfo.ValidUntil = row.GetValidDateOrMinValue("bsi_valid_until");
            }
            if (!DBNull.Value.Equals(row["bsi_season_start"]))
            {
                serviceInfo.SeasonStart = new Date(row.GetInt("bsi_season_start"));
            }
            if (!DBNull.Value.Equals(row["bsi_season_end"]))
            {
                serviceInfo.SeasonEnd = new Date(row.GetInt("bsi_season_end"));
            }
            if (!DBNull.Value.Equals(row["bsi_external_id"]))
            {
                serviceInfo.ExternalId = row["bsi_external_id"].ToStringIfNotNull();
            }
            if (!DBNull.Value.Equals(row["bsi_divergent_start"]))
            {
                serviceInfo.DivergentStart = row.GetValidDateOrNow("bsi_divergent_start");
            }
            if (!row["bsi_tariff_id"].Equals(DBNull.Value))
            {
                // The tariff is loaded through the facade with the same connection, just as
                // FillObject does for a bin's references.
                serviceInfo.Tariff = facade.Get<CollectionTariff>(connection, (int)row["bsi_tariff_id"]);
            }
            return serviceInfo;
        }

        /// <summary>
        /// Writes a single bin only when the bin or one of its components is dirty, wrapping it in
        /// a one-item list for the batch Update.
        /// </summary>
        protected void Update(IDbConnection connection, CollectionVat item)
        {
            if (item.IsDirty || item.HasDirtyComponents)
            {
                Update(connection, new List<CollectionVat>() { item });
            }
        }

        public override void Save(IDbConnection connection, IReadOnlyCollection<CollectionVat> items)
        {
            // A change limited to a service info also marks its bin dirty, so the bin is treated
            // as changed when base.Save runs.
            items.Where(i => i.ServiceInfos.Any(x => x.IsDirty)).ToList().ForEach(i => i.SetDirty());
            // The bins are saved before any child records, so the Ids copied into service infos
            // and blocklist entries further down are whatever the base save left on each bin.
            base.Save(connection, items);
            // Per bin, only the snapshot with the latest ValidFrom is saved. It is saved when it
            // is the only snapshot, or when the first snapshot's OldFraction differs from the last
            // one's NewFraction. For example, fraction A to B and then back to A gives A equal to
            // A, so nothing is saved because the changes cancel out.
            facade.Save(connection, items.SelectMany(i =>
            {
                var firstSnapshot = i.Snapshots.OrderBy(s => s.ValidFrom).FirstOrDefault();
                var lastSnapshot = i.Snapshots.OrderBy(s => s.ValidFrom).LastOrDefault();
                if (firstSnapshot != null && lastSnapshot != null)
                {
                    if (i.Snapshots.Count == 1 || firstSnapshot.OldFraction != lastSnapshot.NewFraction)
                    {
                        return new List<BinSnapshot> { lastSnapshot };
                    }
                }
                return new List<BinSnapshot>();
            }).ToList());
            // Snapshots and movements are cleared once written, so a later Save of the same
            // objects does not write them again.
            items.ToList().ForEach(i => i.Snapshots.Clear());
            facade.Save(connection, items.SelectMany(i => i.Movements).ToList());
            items.ToList().ForEach(i => i.Movements.Clear());

            items.ToList().ForEach(i =>
            {
                // Copies each bin's Id into its service infos, so that service infos added to a
                // new bin point at the right bin row.
                i.ServiceInfos.ToList().ForEach(bsi => bsi.BinId = i.Id);
            });

            facade.Save(connection, items.SelectMany(x => x.ServiceInfos).ToList());
            // Service infos with Id -1 are left out of the delete, and the deleted list is emptied
            // afterwards whether or not any row was removed.
            facade.Delete(connection, items.SelectMany(x => x.DeletedServiceInfos).Where(x => x.Id != -1).ToList());
            items.ToList().ForEach(i => i.ClearDeletedServiceInfos());

            facade.Save(connection, items.SelectMany(x => x.DumpLocations).ToList());
            // Only removed dump locations that have an Id are deleted through the facade; the
            // others are simply dropped when the list is cleared.
            facade.Delete(connection, items.SelectMany(x => x.DeletedDumpLocations).Where(x => x.HasId).ToList());
            items.ToList().ForEach(i => i.DeletedDumpLocations.Clear());

            items.ToList().ForEach(bin =>
            {
                bin.BinBlocklistEntries.ToList().ForEach(entry =>
                {
                    entry.BinId = bin.Id;
                });
            });

            facade.Save(connection, items.SelectMany(b => b.BinBlocklistEntries).ToList());


            // Removed blocklist entries are saved with a Deleted timestamp instead of being
            // deleted as rows, and all entries in one call share the same timestamp. GetAll then
            // leaves them out because their Deleted date has a value.
            var deletionTime = DateTime.Now;
            var entriesToDelete = items.SelectMany(x => x.DeletedBinBlocklistEntries).Where(x => x.HasId).ToList();
            entriesToDelete.ForEach(entry =>
            {
                entry.Deleted = deletionTime;
            });
            facade.Save(connection, entriesToDelete);
            // The removed-entry lists are cleared so that the same entries are not stamped and
            // saved again on the next Save.
            items.ToList().ForEach(i => i.DeletedBinBlocklistEntries.Clear());
        }
    }
}
