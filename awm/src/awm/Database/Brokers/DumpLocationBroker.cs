/*
 * Maps dump locations to rows of dump_location and keeps their accepted-fraction mappings in
 * dump_location_fractions in step with them. GetParameters turns a location into named parameters
 * for the columns listed in the constructor, and FillObject turns one row back into a location,
 * loading its type through the facade on the same connection. GetAll reads locations and mappings
 * in one joined query and groups consecutive rows by location id. Inserts and updates write the
 * location row through the base broker first, then write the mappings. New mappings get ids
 * counting up from MAX(id)+1, while updates compare stored mapping ids with in-memory ones to
 * choose between delete, update and insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using zalnetec.awm.Database.Management;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    internal class DumpLocationBroker : PrisatraBroker<DumpLocation>
    {

        public DumpLocationBroker(PrisatraDatabaseFacade facade) : base(facade, "dump_location", false, true)
        {
            // Each name here matches a parameter created in GetParameters and a column read in
            // FillObject, so the three lists must stay in step when a column is added.
            TableColumns = new string[] {
                "name",
                "street",
                "housenumber",
                "zipcode",
                "city",
                "country",
                "region",
                "duration",
                "contact",
                "opening_hours",
                "is_self_service",
                "has_parking_lot",
                "code",
                "id_type",
                "latitude",
                "longitude",
                "released",
                "staff_requirement_group",
                "ignore_for_staff_planning",
                "std_gln",
                "external_id",
                "community_id",
                "waste_contractor_id",
                PrisatraColumn.MIN_TOURS,
                PrisatraColumn.MAX_TOURS,
"state"
            };

        }

        /// <summary>
        /// Absent nullable or reference values are sent as DBNull instead of being left out, so
        /// every column in TableColumns receives exactly one parameter.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(DumpLocation item)
        {
            var result = new List<IDbDataParameter>();
            result.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            result.Add(MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street));
            result.Add(MySqlQueryHelper.CreateParam("housenumber", MySqlDbType.VarChar, item.Address.Housenumber));
            result.Add(MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City));
            result.Add(MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode));
            result.Add(MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, (Int32)item.Address.Country));
            // Duration is stored as its tick count in 100 ns units, so 30 minutes becomes
            // 18,000,000,000, and FillObject rebuilds it with new TimeSpan(ticks).
            result.Add(MySqlQueryHelper.CreateParam("duration", MySqlDbType.Int64, item.Duration.Ticks));
            result.Add(MySqlQueryHelper.CreateParam("opening_hours", MySqlDbType.VarChar, item.OpeningHours));
            result.Add(MySqlQueryHelper.CreateParam("contact", MySqlDbType.VarChar, item.Contact));
            // The UnknownBoolean values are written as their integer values, and FillObject casts
            // the stored integer back to the enum.
            result.Add(MySqlQueryHelper.CreateParam("has_parking_lot", MySqlDbType.Int16, (int)item.HasParkingLot));
            result.Add(MySqlQueryHelper.CreateParam("is_self_service", MySqlDbType.Int16, (int)item.IsSelfService));
            result.Add(MySqlQueryHelper.CreateParam("code", MySqlDbType.VarChar, item.Code));
            // Position is split into two columns that FillObject joins back into one LatLon.
            result.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            result.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            // released holds IsReleased converted with ToInt, and FillObject treats only a stored
            // 1 as released.
            result.Add(MySqlQueryHelper.CreateParam("released", MySqlDbType.Int32, item.IsReleased.ToInt()));
            result.Add(MySqlQueryHelper.CreateParam("staff_requirement_group", MySqlDbType.VarChar, item.StaffRequirementGroup));
            result.Add(MySqlQueryHelper.CreateParam("ignore_for_staff_planning", MySqlDbType.Int32, item.IgnoreForStaffPlanning));
            result.Add(MySqlQueryHelper.CreateParam("std_gln", MySqlDbType.VarChar, item.LocationGln));
            result.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));
            result.Add(MySqlQueryHelper.CreateParam("state", MySqlDbType.VarChar, item.Address.State));
            // MinTours and MaxTours go out as unsigned 32-bit values, or NULL when unset, and
            // FillObject assigns them only when the column is not NULL.
            if (item.MinTours.HasValue) result.Add(MySqlQueryHelper.CreateParam(PrisatraColumn.MIN_TOURS, MySqlDbType.UInt32, item.MinTours));
            else result.Add(MySqlQueryHelper.CreateParam(PrisatraColumn.MIN_TOURS, MySqlDbType.UInt32, DBNull.Value));

            if (item.MaxTours.HasValue) result.Add(MySqlQueryHelper.CreateParam(PrisatraColumn.MAX_TOURS, MySqlDbType.UInt32, item.MaxTours));
            else result.Add(MySqlQueryHelper.CreateParam(PrisatraColumn.MAX_TOURS, MySqlDbType.UInt32, DBNull.Value));

            // The region's coordinates are written as XML text into a LongBlob. FillObject decodes
            // those bytes as UTF-8 and deserializes them as a List of LatLon, so both sides must
            // keep that format.
            if (item.Region != null)
                result.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.LongBlob, Zalnetec.Library.Xml.XmlService.Write(item.Region.GetCoordinates())));
            else
                result.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.LongBlob, DBNull.Value));
            // Only the type's Id is stored, and FillObject reloads the full type through the
            // facade.
            if (item.Type != null)
                result.Add(MySqlQueryHelper.CreateParam("id_type", MySqlDbType.Int32, item.Type.Id));
            else
                result.Add(MySqlQueryHelper.CreateParam("id_type", MySqlDbType.Int32, DBNull.Value));
            if (item.CommunityId.HasValue)
                result.Add(MySqlQueryHelper.CreateParam("community_id", MySqlDbType.Int32, item.CommunityId));
            else
                result.Add(MySqlQueryHelper.CreateParam("community_id", MySqlDbType.Int32, DBNull.Value));
            if (item.WasteContractorId.HasValue)
                result.Add(MySqlQueryHelper.CreateParam("waste_contractor_id", MySqlDbType.Int32, item.WasteContractorId));
            else
                result.Add(MySqlQueryHelper.CreateParam("waste_contractor_id", MySqlDbType.Int32, DBNull.Value));

            return result;
        }

        /// <summary>
        /// Builds one location from a row, and columns that are NULL and checked below leave the
        /// object's value as constructed. Rows from GetAll carry extra joined columns, which this
        /// method does not read.
        /// </summary>
        protected override DumpLocation FillObject(DataRow row, IDbConnection connection)
        {
            // id is unboxed directly with an Int32 cast, so the column must hold a non-NULL value
            // of exactly that type.
            var dumpLocation = new DumpLocation
            {
                Id = (Int32)row["id"],
                Name = row.GetString("name"),
                Position = new Zennetia.SyraLor.LatLon(row.GetDouble("latitude"), row.GetDouble("longitude")),

            };
            // Each optional text column is copied only when it is not NULL.
            if (!row["street"].Equals(DBNull.Value))
                dumpLocation.Address.Street = (string)row["street"];
            if (!row["housenumber"].Equals(DBNull.Value))
                dumpLocation.Address.Housenumber = (string)row["housenumber"];
            if (!row["zipcode"].Equals(DBNull.Value))
                dumpLocation.Address.Zipcode = (string)row["zipcode"];
            if (!row["city"].Equals(DBNull.Value))
                dumpLocation.Address.City = (string)row["city"];
            if (!row["std_gln"].Equals(DBNull.Value))
                dumpLocation.LocationGln = (string)row["std_gln"];
            if (!row["external_id"].Equals(DBNull.Value))
                dumpLocation.ExternalId = (string)row["external_id"];
            if (!row["state"].Equals(DBNull.Value))
                dumpLocation.Address.State = row.GetString("state");

            if (!row[PrisatraColumn.MIN_TOURS].Equals(DBNull.Value))
                dumpLocation.MinTours = row.GetInt(PrisatraColumn.MIN_TOURS);

            if (!row[PrisatraColumn.MAX_TOURS].Equals(DBNull.Value))
                dumpLocation.MaxTours = row.GetInt(PrisatraColumn.MAX_TOURS);

            // Except for id_type, these columns are read without a NULL check, so every row must hold a value in them.
            dumpLocation.Address.Country = (Zennetia.SyraLor.Country)row.GetInt("country");
            dumpLocation.Duration = new TimeSpan(row.GetLong("duration"));
            dumpLocation.Contact = row.GetString("contact");
            dumpLocation.OpeningHours = row.GetString("opening_hours");
            dumpLocation.IsSelfService = (Zalnetec.Library.UnknownBoolean)row.GetInt("is_self_service");
            dumpLocation.HasParkingLot = (Zalnetec.Library.UnknownBoolean)row.GetInt("has_parking_lot");
            dumpLocation.Code = row.GetString("code");
            // id_type is the one column in this group checked for NULL, so a location without a
            // type id keeps no Type.
            if (!row["id_type"].Equals(DBNull.Value))
                dumpLocation.Type = facade.Get<DumpLocationType>(connection, row.GetInt("id_type"));
            // Any stored value other than 1, such as 0 or 2, reads as not released, and the same
            // rule holds for ignore_for_staff_planning below.
            dumpLocation.IsReleased = row.GetInt("released") == 1;
            dumpLocation.StaffRequirementGroup = row.GetString("staff_requirement_group");
            dumpLocation.IgnoreForStaffPlanning = (row.GetInt("ignore_for_staff_planning") == 1);
            // The rebuilt region takes the location's name together with the stored coordinate
            // list, and a NULL region leaves Region unset.
            if (!row["region"].Equals(DBNull.Value))
            {
                var region = new GeographicRegion();
                region.Name = dumpLocation.Name;
                region.Add((List<Zennetia.SyraLor.LatLon>)Zalnetec.Library.Xml.XmlService.Read(typeof(List<Zennetia.SyraLor.LatLon>),
                        System.Text.Encoding.UTF8.GetString((byte[])row["region"])));
                dumpLocation.Region = region;
            }
            if (!row["community_id"].Equals(DBNull.Value))
                dumpLocation.CommunityId = row.GetInt("community_id");
            if (!row["waste_contractor_id"].Equals(DBNull.Value))
                dumpLocation.WasteContractorId = row.GetInt("waste_contractor_id");

            return dumpLocation;
        }



        /// <summary>
        /// Reads every location with its fraction mappings in one LEFT JOIN. This yields one row
        /// per mapping, and one row with NULL fraction columns for a location without mappings.
        /// </summary>
        public override List<DumpLocation> GetAll(IDbConnection connection)
        {
            var result = new List<DumpLocation>();
            DataSet dataSet = null;
            // ORDER BY locations.id keeps all rows of one location next to each other, which the
            // grouping loop below depends on. Without it a location could be built more than once.
            var mysqlAdapter = new MySqlDataAdapter("SELECT locations.*, fractions.id as idLocationFractionMapping, fractions.id_fraction as idFrac, fractions.dump_amount as dumpAmount FROM dump_location as locations LEFT JOIN dump_location_fractions fractions ON fractions.id_dumplocation = locations.id ORDER BY locations.id;",
                connection as MySqlConnection);
            dataSet = new DataSet("dumplocations");
            mysqlAdapter.Fill(dataSet);

            var table = dataSet.Tables[0];
            DumpLocation current = null;
            foreach (DataRow row in table.Rows)
            {
                Int32 id = row.GetInt("id");
                // A new location is built only when the id changes. For location 5 with mappings
                // to fractions 2 and 3, the first row builds location 5 and adds fraction 2, and
                // the second row only adds fraction 3.
                if (current == null || current.Id != id)
                {
                    current = FillObject(row, connection);
                    result.Add(current);
                }
                // This check skips the single row of a location that has no mappings.
                if (!DBNull.Value.Equals(row["idFrac"]))
                {
                    var mapping = new FractionOnDumpLocation
                    {
                        Id = row.GetInt("idLocationFractionMapping"),
                        Fraction = facade.Get<Waste.Fraction>(connection, row.GetInt("idFrac")),
                        AcceptedAmount = (DumpAmount)row.GetInt("dumpAmount"),
                        
                    };
                    current.Fractions.Add(mapping);
                    // Loaded mappings are marked clean after being added, so UpdateDumpLocations
                    // later rewrites only those changed since loading.
                    mapping.MarkAsNotDirty();
                }

            }
            return result;
        }

        /// <summary>
        /// Writes the location row through the base broker, then brings its stored fraction
        /// mappings in line with item.Fractions.
        /// </summary>
        protected void Update(IDbConnection connection, DumpLocation item)
        {
            base.Update(connection, new List<DumpLocation> { item });
            UpdateDumpLocations(connection, new List<DumpLocation> { item });
        }

        /// <summary>
        /// Wraps the item in a list so that a single-item insert also saves its fraction mappings
        /// through the override below.
        /// </summary>
        protected void Insert(IDbConnection connection, DumpLocation item)
        {
            Insert(connection, new List<DumpLocation> { item });
        }

        /// <summary>
        /// Writes the location rows first, then inserts every mapping of every item as new. Each
        /// mapping's location id comes from mapping.Location.Id, not from the loop item.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<DumpLocation> items)
        {
            base.Insert(connection, items);
            var newFractionMappings = new List<FractionOnDumpLocation>();
            foreach (var item in items)
                newFractionMappings.AddRange(item.Fractions);
            SaveNewFractionOnLocationMappings(connection, newFractionMappings);
        }

        /// <summary>
        /// Compares the stored mappings of the given locations with their in-memory Fractions.
        /// Stored ids missing in memory are deleted, known ids that are dirty are updated, and
        /// mappings without an id are inserted. For stored ids 10, 11 and 12 and in-memory mappings
        /// 10 (dirty), 12 (clean) and one without an id, row 11 is deleted, row 10 is updated and
        /// the new mapping is inserted.
        /// </summary>
        private void UpdateDumpLocations(IDbConnection connection, IReadOnlyCollection<DumpLocation> items)
        {

            //we just remove all deleted FractionMappings from the Db
            var deletedMapppings = new List<int>();
            //new Mappings
            var newFractionMappings = new List<FractionOnDumpLocation>();
            var fractionMappingsToUpdate = new List<FractionOnDumpLocation>();
            using (IDbCommand command = connection.CreateCommand())
            {
                // Get ALL
                command.CommandText = string.Format("SELECT * FROM {0} WHERE {1} IN ({2}) ORDER BY {3}",
                    command.Table("dump_location_fractions"),
                    command.Column("id_dumplocation"),
                    String.Join(",", items.Select(x => x.Id)),
                    command.Column("id_dumplocation"));

                var dataset = new DataSet();
                command.CreateDataAdapter().Fill(dataset);

                // Maps each location id to the ids of its mapping rows currently stored in the
                // table.
                var allNewItems = new Dictionary<int, List<int>>();
                List<int> currentMappings = null;
                int currentLocationId = -1;
                foreach (DataRow row in dataset.Tables[0].Rows)
                {
                    // A new list starts whenever the location id changes, which relies on the
                    // ORDER BY above. With unsorted rows a repeated id would make Dictionary.Add
                    // throw.
                    if (row.GetInt("id_dumplocation") != currentLocationId)
                    {
                        currentLocationId = row.GetInt("id_dumplocation");
                        currentMappings = new List<int>();
                        allNewItems.Add(currentLocationId, currentMappings);

                    }
                    currentMappings.Add(row.GetInt("id"));
                }

                foreach (var item in items)
                {
                    if (allNewItems.ContainsKey(item.Id))
                    {
                        // This list is the same object as allNewItems[item.Id], so each id removed
                        // below stops being a delete candidate. The ids left after the loop have
                        // no in-memory counterpart.
                        var currentFractionMappings = allNewItems[item.Id];
                        foreach (var mapping in item.Fractions)
                        {
                            if (!mapping.HasId)
                                newFractionMappings.Add(mapping);
                            else
                            {
                                // A mapping whose id is not among the stored ids for this location
                                // is neither updated nor inserted.
                                if (allNewItems[item.Id].Contains(mapping.Id))
                                {
                                    currentFractionMappings.Remove(mapping.Id);
                                    if (mapping.IsDirty)
                                    {
                                        fractionMappingsToUpdate.Add(mapping);
                                    }
                                }
                            }
                        }

                        if (currentFractionMappings.Count > 0)
                            deletedMapppings.AddRange(currentFractionMappings);
                    }
                    else
                    {
                        // When a location has no stored mapping rows, all its mappings are
                        // inserted as new, including any that already carry an id.
                        newFractionMappings.AddRange(item.Fractions);
                    }
                }
            }
            // All stale mapping rows are removed in one DELETE with an IN list of their ids.
            if (deletedMapppings.Count > 0)
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("DELETE FROM {0} WHERE {1} IN ({2});",
                        command.Table("dump_location_fractions"),
                        command.Column("id"),
                        String.Join(",", deletedMapppings));
                    command.ExecuteNonQuery();
                }
            }
            if (fractionMappingsToUpdate.Count > 0)
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    // One command with three reused parameters serves all updates, and only the
                    // parameter values change per mapping.
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ?{1}, {2} = ?{2} WHERE {3} = ?{3};",
                        command.Table("dump_location_fractions"),
                        command.Column("id_fraction"),
                        command.Column("dump_amount"),
                        command.Column("id"));
                    MySqlParameter id_fraction = MySqlQueryHelper.CreateParam("id_fraction", MySqlDbType.Int32);
                    MySqlParameter dump_amount = MySqlQueryHelper.CreateParam("dump_amount", MySqlDbType.Int32);
                    MySqlParameter id = MySqlQueryHelper.CreateParam("id", MySqlDbType.Int32);
                    command.Parameters.Add(id_fraction);
                    command.Parameters.Add(dump_amount);
                    command.Parameters.Add(id);

                    foreach (var mapping in fractionMappingsToUpdate)
                    {
                        id_fraction.Value = mapping.Fraction.Id;
                        // GetAll reads dump_amount back by casting its integer to DumpAmount.
                        dump_amount.Value = mapping.AcceptedAmount;
                        id.Value = mapping.Id;
                        command.ExecuteNonQuery();
                    }
                }
            }
            // New mappings are inserted last, after the deletes and updates.
            SaveNewFractionOnLocationMappings(connection, newFractionMappings);
        }

        /// <summary>
        /// Inserts the given mappings with ids it allocates itself and writes each id back to its
        /// mapping. An empty list runs no query.
        /// </summary>
        private void SaveNewFractionOnLocationMappings(IDbConnection connection, List<FractionOnDumpLocation> items)
        {
            if (items.Count > 0)
            {
                // Ids start at 1 for an empty table, where MAX returns NULL. Otherwise they
                // continue after the highest stored id, so with a maximum of 41 two new mappings
                // get 42 and 43.
                var id = 1;
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT MAX({0}) FROM {1}",
                        "id",
                        "dump_location_fractions");

                    var result = command.ExecuteScalar();
                    if (result != null && !DBNull.Value.Equals(result))
                    {
                        id = Convert.ToInt32(result) + 1;
                    }

                    command.CommandText = string.Format("INSERT INTO {0}({1}, {2}, {3}, {4}) VALUES(?{1}, ?{2}, ?{3}, ?{4});",
                        command.Table("dump_location_fractions"),
                        command.Column("id"),
                        command.Column("id_dumplocation"),
                        command.Column("id_fraction"),
                        command.Column("dump_amount"));
                    MySqlParameter idParam = MySqlQueryHelper.CreateParam("id", MySqlDbType.Int32);
                    MySqlParameter id_dumplocationParam = MySqlQueryHelper.CreateParam("id_dumplocation", MySqlDbType.Int32);
                    MySqlParameter id_fractionParam = MySqlQueryHelper.CreateParam("id_fraction", MySqlDbType.Int32);
                    MySqlParameter dump_amountParam = MySqlQueryHelper.CreateParam("dump_amount", MySqlDbType.Int32);
                    command.Parameters.Add(idParam);
                    command.Parameters.Add(id_dumplocationParam);
                    command.Parameters.Add(id_fractionParam);
                    command.Parameters.Add(dump_amountParam);

                    foreach (var mapping in items)
                    {
                        idParam.Value = id;
                        id_dumplocationParam.Value = mapping.Location.Id;
                        id_fractionParam.Value = mapping.Fraction.Id;
                        dump_amountParam.Value = mapping.AcceptedAmount;
                        command.ExecuteNonQuery();
                        // The id is assigned only after its row is written, so a failing insert
                        // leaves that mapping without the new id.
                        mapping.Id = id;
                        id++;
                    }
                }
            }
        }
    }
}
