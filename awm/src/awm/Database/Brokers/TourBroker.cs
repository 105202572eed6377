/*
 * Maps Tour objects to and from rows of the tour table in MySQL. The constructor sets the column
 * list and turns on transactions for saving and deleting. GetParameters turns a Tour into one
 * named parameter per column, and FillObject rebuilds a Tour from a row, loading fraction,
 * vehicle, location and dump references through the facade on the same connection. GetAll lets the
 * base class load the rows and then links successor tours in a second pass over the loaded list.
 * Delete sets is_deleted instead of removing rows, GetTourSequences reads a tour's current
 * collection point links, and TerminateOrphanTourSequences closes open links whose tour is in no
 * cluster or whose collection point is deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using zalnetec.awm.Extensions;
using zalnetec.awm.Extensions.Database;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// The Broker for Entity <c>Tour</c>
    /// </summary>
    public class TourBroker : PrisatraBroker<Tour>
    {
        #region Constructor

        public TourBroker(PrisatraDatabaseFacade facade) : base(facade, "tour", false, true)
        {
            // Both flags are set before any other setup, so every save and delete issued through
            // this broker asks for a transaction.
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // Reads every row and every column, including rows already marked with is_deleted = 1;
            // nothing here filters them out.
            SelectAllCommand.CommandText = "SELECT * FROM tour";
			// Each name in this list has a parameter of exactly the same name in GetParameters.
			// Adding a column therefore means adding it here, adding a parameter there, and
			// reading it in FillObject, or the round trip loses the value.
			TableColumns = new[] { "name", "description", "region", "id_first_fraction", 
                                "id_second_fraction", "rhythm", "weekday", "first_fraction_small_vat_volume", 
                                "first_fraction_large_vat_volume", "second_fraction_small_vat_volume", "second_fraction_large_vat_volume", 
                                "avg_speed_approach", "avg_speed_collection", "avg_speed_no_collection", "avg_speed_connection",
                                "avg_speed_dump_driving", "avg_speed_dump", "avg_speed_return", "trips_per_year",
                                "loaders", "id_vehicle", "vehicle_groupname_default", "total_performance",
				                // Alle Strecken/Zeiten
								"distance_approach", "distance_collection", "distance_connection", "distance_dump_driving", "distance_dump", "distance_return",
								"duration_approach", "duration_collection", "duration_connection", "duration_dump_driving", "duration_dump", "duration_return",
				                "id_begin", "id_end", "id_dump", "released", 
                                "price_per_ton", "start_date", "zone", "groupname", "is_archived", "tour_ref", 
                                "sequence", "use_in_holiday_week", "external_id", "staff_requirement_group", "is_deleted",
                                "type",
                                "wastecalendar_additional_shorttext", "wastecalendar_additional_text",
                                "successor_tour_id", "begin_time", "end_time", "external_name",
                                "external_number", "region_number", "hand_over_std_gln", 
                                "id_waste_contractor" };
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Liefert die Datenbankparameter für dieses Tour-Objekt
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(Tour item)
        {
            // Builds one parameter per entry of TableColumns. Referenced objects are written as
            // their Id, and missing references or empty optional strings are written as DBNull.
            var parameters = new List<IDbDataParameter>();

            // A missing fraction becomes DBNull, so the foreign key column is NULL. FillObject
            // then leaves FirstFraction unset for that row, so "no fraction" survives a save and
            // reload.
            if (item.FirstFraction != null)
				parameters.Add(DatabaseExtensions.Param("id_first_fraction").CreateParam(MySqlDbType.Int32, item.FirstFraction.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_first_fraction").CreateParam(MySqlDbType.Int32, DBNull.Value));

            if (item.SecondFraction != null)
				parameters.Add(DatabaseExtensions.Param("id_second_fraction").CreateParam(MySqlDbType.Int32, item.SecondFraction.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_second_fraction").CreateParam(MySqlDbType.Int32,DBNull.Value));

			// The default vehicle, the begin and end locations and the dump follow the same
			// pattern: the Id if the reference is set, NULL otherwise.
			if (item.DefaultVehicle != null)
				parameters.Add(DatabaseExtensions.Param("id_vehicle").CreateParam(MySqlDbType.Int32, item.DefaultVehicle.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_vehicle").CreateParam(MySqlDbType.Int32, DBNull.Value));

            if (item.Begin != null)
				parameters.Add(DatabaseExtensions.Param("id_begin").CreateParam(MySqlDbType.Int32, item.Begin.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_begin").CreateParam(MySqlDbType.Int32, DBNull.Value));

            if (item.End != null)
				parameters.Add(DatabaseExtensions.Param("id_end").CreateParam(MySqlDbType.Int32, item.End.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_end").CreateParam(MySqlDbType.Int32, DBNull.Value));

            if (item.Dump != null)
				parameters.Add(DatabaseExtensions.Param("id_dump").CreateParam(MySqlDbType.Int32, item.Dump.Id));
			else
				parameters.Add(DatabaseExtensions.Param("id_dump").CreateParam(MySqlDbType.Int32, DBNull.Value));

			// Stores the DayOfWeek number, for example Sunday = 0, Monday = 1 and Saturday = 6.
			// FillObject casts the integer straight back.
			parameters.Add(DatabaseExtensions.Param("weekday").CreateParam(MySqlDbType.Int32, (int)item.Weekday));
			parameters.Add(DatabaseExtensions.Param("description").CreateParam(MySqlDbType.Text, item.Description));
			parameters.Add(DatabaseExtensions.Param("rhythm").CreateParam(MySqlDbType.VarChar, item.Rhythms));
			parameters.Add(DatabaseExtensions.Param("name").CreateParam(MySqlDbType.VarChar, item.Name));
			parameters.Add(DatabaseExtensions.Param("region").CreateParam(MySqlDbType.VarChar, item.Region));
			parameters.Add(DatabaseExtensions.Param("first_fraction_small_vat_volume").CreateParam(MySqlDbType.Int32, item.FirstFractionSmallVatVolume));
			parameters.Add(DatabaseExtensions.Param("first_fraction_large_vat_volume").CreateParam(MySqlDbType.Int32, item.FirstFractionLargeVatVolume));
			parameters.Add(DatabaseExtensions.Param("second_fraction_small_vat_volume").CreateParam(MySqlDbType.Int32, item.SecondFractionSmallVatVolume));
			parameters.Add(DatabaseExtensions.Param("second_fraction_large_vat_volume").CreateParam(MySqlDbType.Int32, item.SecondFractionLargeVatVolume));
			parameters.Add(DatabaseExtensions.Param("avg_speed_approach").CreateParam(MySqlDbType.Double, item.AvgSpeedApproach));
			parameters.Add(DatabaseExtensions.Param("avg_speed_connection").CreateParam(MySqlDbType.Double, item.AvgSpeedConnection));
			parameters.Add(DatabaseExtensions.Param("avg_speed_no_collection").CreateParam(MySqlDbType.Double, item.AvgSpeedNoCollection));
			parameters.Add(DatabaseExtensions.Param("avg_speed_collection").CreateParam(MySqlDbType.Double, item.AvgSpeedCollection));
			parameters.Add(DatabaseExtensions.Param("avg_speed_dump_driving").CreateParam(MySqlDbType.Double, item.AvgSpeedDumpDriving));
			parameters.Add(DatabaseExtensions.Param("avg_speed_dump").CreateParam(MySqlDbType.Double, item.AvgSpeedDump));
			parameters.Add(DatabaseExtensions.Param("avg_speed_return").CreateParam(MySqlDbType.Double, item.AvgSpeedReturn));
			parameters.Add(DatabaseExtensions.Param("trips_per_year").CreateParam(MySqlDbType.Int32, item.TripsPerYear));
			parameters.Add(DatabaseExtensions.Param("loaders").CreateParam(MySqlDbType.Int32, item.Loaders));
			parameters.Add(DatabaseExtensions.Param("start_date").CreateParam(MySqlDbType.DateTime, item.StartDate));
			// This parameter is built directly as a MySqlParameter with DbType.String and
			// IsNullable set, rather than through CreateParam like its neighbours.
			parameters.Add(new MySqlParameter
			{
				ParameterName = "vehicle_groupname_default",
                DbType = DbType.String,
                Value = item.DefaultVehicleGroup,
                IsNullable = true
			});
			parameters.Add(DatabaseExtensions.Param("total_performance").CreateParam(MySqlDbType.Double, item.TotalPerformance));
			// item.Distances and item.Durations are dereferenced without a null check, so both
			// sub-objects must exist on every Tour that is saved.
			parameters.Add(DatabaseExtensions.Param("distance_approach").CreateParam(MySqlDbType.Double, item.Distances.Approach));
			parameters.Add(DatabaseExtensions.Param("distance_collection").CreateParam(MySqlDbType.Double, item.Distances.Collection));
			parameters.Add(DatabaseExtensions.Param("distance_connection").CreateParam(MySqlDbType.Double, item.Distances.Connection));
			parameters.Add(DatabaseExtensions.Param("distance_dump_driving").CreateParam(MySqlDbType.Double, item.Distances.DumpDriving));
			parameters.Add(DatabaseExtensions.Param("distance_dump").CreateParam(MySqlDbType.Double, item.Distances.Dump));
			parameters.Add(DatabaseExtensions.Param("distance_return").CreateParam(MySqlDbType.Double, item.Distances.Return));
			parameters.Add(DatabaseExtensions.Param("duration_approach").CreateParam(MySqlDbType.Double, item.Durations.Approach));
			parameters.Add(DatabaseExtensions.Param("duration_collection").CreateParam(MySqlDbType.Double, item.Durations.Collection));
			parameters.Add(DatabaseExtensions.Param("duration_connection").CreateParam(MySqlDbType.Double, item.Durations.Connection));
			parameters.Add(DatabaseExtensions.Param("duration_dump_driving").CreateParam(MySqlDbType.Double, item.Durations.DumpDriving));
			parameters.Add(DatabaseExtensions.Param("duration_dump").CreateParam(MySqlDbType.Double, item.Durations.Dump));
			parameters.Add(DatabaseExtensions.Param("duration_return").CreateParam(MySqlDbType.Double, item.Durations.Return));
			// IsReleased goes through ToInt. FillObject turns it back into a bool by comparing the
			// stored value with 1.
			parameters.Add(DatabaseExtensions.Param("released").CreateParam(MySqlDbType.Int32, item.IsReleased.ToInt()));
			parameters.Add(DatabaseExtensions.Param("price_per_ton").CreateParam(MySqlDbType.Double, item.PricePerTon));
			parameters.Add(DatabaseExtensions.Param("zone").CreateParam(MySqlDbType.Text, item.Zone));
			parameters.Add(DatabaseExtensions.Param("groupname").CreateParam(MySqlDbType.Text, item.Group));
			parameters.Add(DatabaseExtensions.Param("sequence").CreateParam(MySqlDbType.Int32, item.Sequence));
			parameters.Add(DatabaseExtensions.Param("external_id").CreateParam(MySqlDbType.VarChar, item.ExternalId));
			// IsArchived is passed as the property value itself, and FillObject reads it back with
			// GetBool instead of comparing with 1.
			parameters.Add(DatabaseExtensions.Param("is_archived").CreateParam(MySqlDbType.Int32, item.IsArchived));
			parameters.Add(DatabaseExtensions.Param("tour_ref").CreateParam(MySqlDbType.VarChar, item.TourRef));
			// UseInHolidayWeek and IsDeleted are read back in FillObject by comparing with 1, the
			// same way as released.
			parameters.Add("use_in_holiday_week".CreateParam(MySqlDbType.Int32, item.UseInHolidayWeek.ToInt()));
			parameters.Add("staff_requirement_group".CreateParam(MySqlDbType.VarChar, item.StaffRequirementGroup));
			parameters.Add("is_deleted".CreateParam(MySqlDbType.Int32, item.IsDeleted));
			parameters.Add("type".CreateParam(MySqlDbType.Int32, (int)item.Type));

			// Only the successor's Id is written. FillObject does not read successor_tour_id;
			// GetAll resolves it after all tours are loaded.
			if (item.SuccessorTour != null)
				parameters.Add("successor_tour_id".CreateParam(MySqlDbType.Int32, item.SuccessorTour.Id));
			else
				parameters.Add("successor_tour_id".CreateParam(MySqlDbType.Int32, DBNull.Value));

            // Stored as whole minutes since midnight. 06:30 becomes 390. The int cast truncates,
            // so 06:30:45 (TotalMinutes 390.75) is also stored as 390. FillObject turns 390 back
            // into 06:30.
            if (item.BeginTime.HasValue)
                parameters.Add("begin_time".CreateParam(MySqlDbType.Int32, (int)item.BeginTime.Value.TotalMinutes));
            else
                parameters.Add("begin_time".CreateParam(MySqlDbType.Int32, DBNull.Value));

            if (item.EndTime.HasValue)
                parameters.Add("end_time".CreateParam(MySqlDbType.Int32, (int)item.EndTime.Value.TotalMinutes));
            else
                parameters.Add("end_time".CreateParam(MySqlDbType.Int32, DBNull.Value));

            // An empty string is stored as NULL just like null. On reload FillObject does not
            // assign the property, so it keeps whatever value a new Tour gives it. The other
            // optional text columns below behave the same way.
            if (string.IsNullOrEmpty(item.WasteCalendarAdditionalText))
                parameters.Add("wastecalendar_additional_text".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("wastecalendar_additional_text".CreateParam(
                    MySqlDbType.VarChar, item.WasteCalendarAdditionalText));

            if (string.IsNullOrEmpty(item.WasteCalendarAdditionalShorttext))
                parameters.Add("wastecalendar_additional_shorttext".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("wastecalendar_additional_shorttext".CreateParam(
                    MySqlDbType.VarChar, item.WasteCalendarAdditionalShorttext));

            if (string.IsNullOrEmpty(item.ExternalName))
                parameters.Add("external_name".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("external_name".CreateParam(
                    MySqlDbType.VarChar, item.ExternalName));

            if (string.IsNullOrEmpty(item.ExternalNumber))
                parameters.Add("external_number".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("external_number".CreateParam(
                    MySqlDbType.VarChar, item.ExternalNumber));

            if (string.IsNullOrEmpty(item.RegionNumber))
                parameters.Add("region_number".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("region_number".CreateParam(
                    MySqlDbType.VarChar, item.RegionNumber));

            if (string.IsNullOrEmpty(item.HandOverStdGln))
                parameters.Add("hand_over_std_gln".CreateParam(
                    MySqlDbType.VarChar, DBNull.Value));
            else
                parameters.Add("hand_over_std_gln".CreateParam(
                    MySqlDbType.VarChar, item.HandOverStdGln));

            // The contractor is kept as a nullable Id, not as a loaded object, so no lookup is
            // needed in either direction.
            if (item.WasteContractorId.HasValue)
                parameters.Add("id_waste_contractor".CreateParam(
                    MySqlDbType.Int32, item.WasteContractorId.Value));
            else
                parameters.Add("id_waste_contractor".CreateParam(
                    MySqlDbType.Int32, DBNull.Value));

            return parameters;
        }

        /// <summary>
        /// Loads all tours through the base class, then fills in SuccessorTour from a second query
        /// on the same connection, so successors point to instances from the same list.
        /// </summary>
        public override List<Tour> GetAll(IDbConnection connection)
        {
            // For performance reasons we fill the SuccessorTour references after we got all tours
            var tours = base.GetAll(connection);

            // The second query runs only after base.GetAll has returned, so every tour it links is
            // already in the list.
            using (var cmd = connection.CreateCommand())
            {
                // Only rows that actually have a successor are read, so tours without one keep a
                // null SuccessorTour.
                cmd.CommandText = "SELECT id, successor_tour_id FROM tour WHERE successor_tour_id IS NOT NULL";
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var tourId = rdr.GetInt("id");
                        var successorId = rdr.GetInt("successor_tour_id");
                        // Both lookups scan the loaded list. The cost grows with the number of
                        // tours times the number of successor links; for example, 1,000 tours with
                        // 300 links need up to 600,000 comparisons.
                        var tour = tours.FirstOrDefault(x => x.Id == tourId);
                        var successor = tours.FirstOrDefault(x => x.Id == successorId);
                        // If either Id is not among the tours the base class returned, the link is
                        // skipped without an error.
                        if (tour != null && successor != null)
                            tour.SuccessorTour = successor;
                    }
                }
            }

            return tours;
        }

        /// <summary>
        /// Rebuilds one Tour from a row. Optional columns are checked for DBNull before use. Each
        /// non-null reference column triggers its own facade.Get call on the same connection, so
        /// one row can cause up to six lookups.
        /// </summary>
        protected override Tour FillObject(DataRow row, IDbConnection connection)
        {
            Tour item = new Tour();

            // Unboxing with (int) requires the id column to come back as a non-null Int32. Any
            // other type throws InvalidCastException.
            item.Id = (int)row["id"];

            // Both fraction columns are also unboxed directly and must be Int32. The reference
            // columns further down use GetInt instead.
            if (!row["id_first_fraction"].Equals(DBNull.Value))
				item.FirstFraction = facade.Get<Fraction>(connection, (int) row["id_first_fraction"]);

			if (!row["id_second_fraction"].Equals(DBNull.Value))
				item.SecondFraction = facade.Get<Fraction>(connection, (int)row["id_second_fraction"]);

			if (!row["id_vehicle"].Equals(DBNull.Value))
				item.DefaultVehicle = facade.Get<Vehicles.Vehicle>(connection, (int)row["id_vehicle"]);

			if (!row["vehicle_groupname_default"].Equals(DBNull.Value))
				item.DefaultVehicleGroup = row.GetString("vehicle_groupname_default");

			if (!row["id_dump"].Equals(DBNull.Value))
				item.Dump = facade.Get<DumpLocation>(connection, row.GetInt("id_dump"));

			if (!row["id_begin"].Equals(DBNull.Value))
				item.Begin = facade.Get<Vehicles.VehicleLocation>(connection, row.GetInt("id_begin"));

			if (!row["id_end"].Equals(DBNull.Value))
				item.End = facade.Get<Vehicles.VehicleLocation>(connection, row.GetInt("id_end"));

			if (!row["zone"].Equals(DBNull.Value))
				item.Zone = row.GetString("zone");

			if (!row["groupname"].Equals(DBNull.Value))
				item.Group = row.GetString("groupname");

            if (!row["tour_ref"].Equals(DBNull.Value))
                item.TourRef = row.GetString("tour_ref");

            if (!row["wastecalendar_additional_shorttext"].Equals(DBNull.Value))
                item.WasteCalendarAdditionalShorttext = row.GetString("wastecalendar_additional_shorttext");

            if (!row["wastecalendar_additional_text"].Equals(DBNull.Value))
                item.WasteCalendarAdditionalText = row.GetString("wastecalendar_additional_text");

            // Turns stored minutes back into a time of day, for example 390 into 06:30. This
            // reverses the truncating conversion in GetParameters.
            if (!row["begin_time"].Equals(DBNull.Value))
                item.BeginTime = TimeSpan.FromMinutes(row.GetInt("begin_time"));

            if (!row["end_time"].Equals(DBNull.Value))
                item.EndTime = TimeSpan.FromMinutes(row.GetInt("end_time"));

            if (!row["external_name"].Equals(DBNull.Value))
                item.ExternalName = row.GetString("external_name");

            if (!row["external_number"].Equals(DBNull.Value))
                item.ExternalNumber = row.GetString("external_number");

            if (!row["region_number"].Equals(DBNull.Value))
                item.RegionNumber = row.GetString("region_number");

            if (!row["hand_over_std_gln"].Equals(DBNull.Value))
                item.HandOverStdGln = row.GetString("hand_over_std_gln");

            if (!row["id_waste_contractor"].Equals(DBNull.Value))
                item.WasteContractorId = row.GetInt("id_waste_contractor");

            // The columns from here on are read without DBNull checks. What a NULL turns into is
            // decided by the row helper methods that are called.
            item.Region = row.GetString("region");
            item.Description = row.GetString("description");
			item.Name = row.GetString("name");
			item.Rhythms = row.GetString("rhythm");
			// released, use_in_holiday_week and is_deleted count as true only when the stored
			// value is exactly 1, so a stored 2 reads as false. is_archived goes through GetBool
			// instead.
			item.IsArchived = row.GetBool("is_archived");
			// The int is cast to DayOfWeek without a range check, so a stored 7 becomes a
			// DayOfWeek value that has no name.
			item.Weekday = (DayOfWeek)row.GetInt("weekday");
			item.FirstFractionSmallVatVolume = row.GetInt("first_fraction_small_vat_volume");
			item.FirstFractionLargeVatVolume = row.GetInt("first_fraction_large_vat_volume");
			item.SecondFractionSmallVatVolume = row.GetInt("second_fraction_small_vat_volume");
			item.SecondFractionLargeVatVolume = row.GetInt("second_fraction_large_vat_volume");
			item.AvgSpeedApproach = row.GetDouble("avg_speed_approach");
			item.AvgSpeedNoCollection = row.GetDouble("avg_speed_no_collection");
			item.AvgSpeedConnection = row.GetDouble("avg_speed_connection");
			item.AvgSpeedCollection = row.GetDouble("avg_speed_collection");
			item.AvgSpeedDumpDriving = row.GetDouble("avg_speed_dump_driving");
			item.AvgSpeedDump = row.GetDouble("avg_speed_dump");
			item.AvgSpeedReturn = row.GetDouble("avg_speed_return");
			item.TripsPerYear = row.GetInt("trips_per_year");
			// Loaders, and Type further down, are also plain enum casts of the stored integer,
			// mirroring the (int) casts in GetParameters.
			item.Loaders = (Simulations.Crews.Loaders)row.GetInt("loaders");
			item.StartDate = row.GetValidDateOrMinValue("start_date");
            // Assigns DefaultVehicleGroup a second time from the same column, this time without a
            // DBNull check. The value that remains is whatever GetString returns for this column.
            item.DefaultVehicleGroup = row.GetString("vehicle_groupname_default");
            item.ExternalId = row.GetString("external_id");
            item.TotalPerformance = row.GetDouble("total_performance");
			item.Distances.Approach = row.GetDouble("distance_approach");
			item.Distances.Collection = row.GetDouble("distance_collection");
			item.Distances.Connection = row.GetDouble("distance_connection");
			item.Distances.DumpDriving = row.GetDouble("distance_dump_driving");
			item.Distances.Dump = row.GetDouble("distance_dump");
			item.Distances.Return = row.GetDouble("distance_return");
			item.Durations.Approach = row.GetDouble("duration_approach");
			item.Durations.Collection = row.GetDouble("duration_collection");
			item.Durations.Connection = row.GetDouble("duration_connection");
			item.Durations.DumpDriving = row.GetDouble("duration_dump_driving");
			item.Durations.Dump = row.GetDouble("duration_dump");
			item.Durations.Return = row.GetDouble("duration_return");
			item.IsReleased = row.GetInt("released") == 1;
			item.PricePerTon = row.GetDouble("price_per_ton");
			item.Sequence = row.GetInt("sequence");
			item.UseInHolidayWeek = row.GetInt("use_in_holiday_week") == 1;
			item.StaffRequirementGroup = row.GetString("staff_requirement_group");
			item.IsDeleted = row.GetInt("is_deleted") == 1;
			item.Type = (TourType)row.GetInt("type");

            return item;
        }

        /// <summary>
        /// performance optimized
        /// </summary>
        public override void Delete(IDbConnection connection, IReadOnlyCollection<int> itemIds)
        {
            // Overrides the base delete so that it only sets is_deleted = 1 for all given ids in
            // one statement. The ids are joined into the IN list, so {3, 7, 12} becomes "IN
            // (3,7,12)".
            using (var dbCmd = connection.CreateCommand())
            {
                // With an empty collection no statement runs at all, which also avoids the invalid
                // SQL that an empty "IN ()" would produce.
                if (itemIds.Count > 0)
                {
                    dbCmd.CommandText = $"UPDATE tour SET is_deleted = 1 WHERE id IN ({string.Join(",", itemIds)})";
                    dbCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Ermittelt die Reihenfolge der Sammelstellen, die eine Tour befährt.
        /// </summary>
        /// <param name="connection">Datenbankverbindung</param>
        /// <param name="tour">Tour.</param>
        /// <returns>Liefert die Reihenfolge der Sammelstellen, die eine Tour befährt.</returns>
        public List<TourSequence> GetTourSequences(IDbConnection connection, Tour tour)
        {
            // Returns one TourSequence per link row of this tour whose collection point is not
            // deleted and whose link has not yet expired at the time of the call.
            List<TourSequence> tourSequences = new List<TourSequence>();

            using (var dbCmd = connection.CreateCommand())
            {
                // Because cp.is_deleted = 0 is in the WHERE clause, link rows without a matching
                // collection point drop out despite the LEFT JOIN. The expiry check compares
                // valid_until with the local current time in "yyyy-MM-dd HH:mm:ss" format, and the
                // tour Id is written straight into the SQL text.
                dbCmd.CommandText = $@"SELECT * FROM collectionpoint_tour AS cpt
LEFT JOIN collectionpoint AS cp ON cp.id = cpt.collectionpoint_id
WHERE cpt.tour_id = {tour.Id}
AND cp.is_deleted = 0
AND (cpt.valid_until IS NULL OR cpt.valid_until >= '{DateTime.Now:yyyy-MM-dd HH:mm:ss}')";
                // The adapter fills a single result table, which the loop reads as Tables[0].
                var dataAdapter = dbCmd.CreateDataAdapter();
                var dataSet = new DataSet();
                dataAdapter.Fill(dataSet);

                foreach (DataRow dataRow in dataSet.Tables[0].Rows)
                {
                    int collectionpointId = (int)dataRow["collectionpoint_id"];
                    int sequence = dataRow.GetInt("sequence");
                    var pickupPosition = new Zennetia.SyraLor.LatLon(
                        dataRow.GetDouble("latitude"),
                        dataRow.GetDouble("longitude")
                        );
                    string pickupInfo = dataRow.GetString("pickup_info");
                    string binInfo = dataRow.GetString("bin_info");
                    string binIds = dataRow.GetString("bin_ids");
                    // valid_from is read with GetValidDateOrNow, while a NULL valid_until is kept
                    // as null and so means the link has no end.
                    DateTime validFrom = dataRow.GetValidDateOrNow("valid_from");
                    DateTime? validUntil = null;
                    if (dataRow["valid_until"] != DBNull.Value)
                        validUntil = dataRow.GetValidDateOrNow("valid_until");
                    bool isInactive = dataRow.GetBool("is_inactive");
                    string selectedIntervals = dataRow.GetString("selected_intervals");

                    // Each row makes one facade.Get call for its collection point, so a tour with
                    // n links does n lookups on this connection.
                    CollectionPoint collectionpoint = facade.Get<CollectionPoint>(connection, collectionpointId);

                    // Every TourSequence points to the Tour instance that was passed in, not to a
                    // newly loaded copy.
                    tourSequences.Add(
                        new TourSequence(collectionpoint)
                        {
                            Tour = tour,
                            Sequence = sequence,
                            PickupPosition = pickupPosition,
                            PickupPointDescription = pickupInfo,
                            BinInfo = binInfo,
                            BinIds = binIds,
                            ValidFrom = validFrom,
                            ValidUntil = validUntil,
                            IsInactive = isInactive,
                            SelectedIntervalsText = selectedIntervals
                        }
                    );
                }
            }

            return tourSequences;
        }
        #endregion Methods

        /// <summary>
        /// Ends open collection point links in two steps. It first handles links whose tour is in
        /// no cluster, using cached collection points where possible and SQL otherwise. It then
        /// ends the open links of deleted collection points in SQL.
        /// </summary>
        public void TerminateOrphanTourSequences(IDbConnection connection)
        {
            // Taken once, so every link ended by one call gets the same valid_until, both in
            // memory and in the database.
            DateTime now = DateTime.Now;

            using (var dbCmd = connection.CreateCommand())
            {
				// Terminate all tour_sequences of tours that are not used any more in any cluster
                dbCmd.CommandText = $@"SELECT * FROM collectionpoint_tour
WHERE tour_id NOT IN (
    SELECT id_tour FROM cluster
) AND valid_until IS NULL"; ;

				var dataAdapter = dbCmd.CreateDataAdapter();
                var dataSet = new DataSet();
                dataAdapter.Fill(dataSet);

                // Collects only the link ids that could not be ended on a cached collection point;
                // only these get an UPDATE in the first step.
                List<int> tourSequenceIdsToTerminate = new List<int>();

                foreach (DataRow dataRow in dataSet.Tables[0].Rows)
                {
                    int tourSequenceId = (int)dataRow["id"];
                    int tourId = (int)dataRow["tour_id"];
                    int collectionpointId = (int)dataRow["collectionpoint_id"];

                    bool terminated = false;
                    // Only the cache is checked. If the collection point is not cached, its link
                    // is ended through SQL instead.
                    CollectionPoint collectionpoint = facade.GetFromCache<CollectionPoint>(
                        collectionpointId
                        );
					if (collectionpoint != null)
					{
						// SingleOrDefault throws InvalidOperationException if the collection point
						// has more than one valid sequence for the same tour. ts.Tour must be
						// non-null for every valid sequence.
						var tourSequence = collectionpoint.ValidTourSequences
							.SingleOrDefault(ts => ts.Tour.Id == tourId);
						if (tourSequence != null)
						{
							// Only the in-memory sequence changes. This method issues no UPDATE
							// for this row.
							tourSequence.ValidUntil = now;
							terminated = true;
						}
					}

					if (!terminated)
                    {
                        tourSequenceIdsToTerminate.Add(tourSequenceId);
                    }
                }

                // Builds one UPDATE per id and sends them as a single batch. Ids 5 and 9 give two
                // statements separated by newlines.
                var sbTerminateTourSequences = new StringBuilder();
                foreach (int id in tourSequenceIdsToTerminate)
                {
                    sbTerminateTourSequences.AppendLine(
                        $"UPDATE collectionpoint_tour SET valid_until = '{now:yyyy-MM-dd HH:mm:ss}' WHERE id = {id};");
                }
                dbCmd.CommandText = sbTerminateTourSequences.ToString();
                // When every link was ended in the cache, or none matched, the text is empty and
                // nothing is sent.
                if (!string.IsNullOrEmpty(dbCmd.CommandText))
                {
					dbCmd.ExecuteNonQuery();
                }

				// Terminate all tour_sequences of collectionpoints that are deleted
				dbCmd.CommandText = $@"UPDATE collectionpoint_tour AS cpt
LEFT JOIN collectionpoint AS cp ON cp.id = cpt.collectionpoint_id
SET cpt.valid_until = '{now:yyyy-MM-dd HH:mm:ss}'
WHERE cp.is_deleted = 1 AND cpt.valid_until IS NULL;";

				// This statement updates the rows in the database directly, whether or not the
				// first batch ran. Cached collection point objects are not changed by it.
				if (!string.IsNullOrEmpty(dbCmd.CommandText))
				{
					dbCmd.ExecuteNonQuery();
				}


			}
		}
    }
}
