/*
 * Replaces three 64-bit branch bitmask columns on tour, vehicle, device and weighing_event with
 * link tables that hold one row per entity and branch. Execute first creates each link table with
 * its unique key and foreign keys, then calls one copy method per entity type in turn. Each copy
 * method reads the existing branch ids and decodes every row's bitmasks through GetBranchIds. It
 * drops ids that have no matching branch row, then inserts the pairs in batched multi-row INSERT
 * statements inside one transaction per table. The source columns are left in place by this
 * update.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x;

public class DatabaseUpdate238 : DatabaseUpdate
{
	public DatabaseUpdate238() : base(238)
	{
	}

	protected override void Execute(IDbConnection connection)
	{
		// Each link table gets an id column plus two Int32 columns, with id as the primary key.
		// The same three-column pattern is repeated below for vehicle, device and weighing_event.
		OnMessageAnnounced("Erstelle Tabelle TOUR_BRANCH");
		List<ColumnSchema> columns = new List<ColumnSchema> {
			new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
			new ColumnSchema("tour_id", MySqlDbType.Int32, true, false, null),
			new ColumnSchema("branch_id", MySqlDbType.Int32, true, false, null)
		};
		MySqlSchema.CreateTable((MySqlConnection)connection, "tour_branch", columns, "id");
		OnMessageAnnounced("Füge Unique Key zur Tabelle TOUR_BRANCH hinzu");
		// The unique key on (branch_id, tour_id) makes a second insert of the same pair fail.
		// GetBranchIds never returns the same id twice for one row, so the copy below does not hit
		// it.
		MySqlSchema.AddUnique((MySqlConnection)connection, "tour_branch", new List<string> { "branch_id", "tour_id" }, "IX_UQ_tour_id_branch_id");
		OnMessageAnnounced("Füge Foreign Keys zur Tabelle TOUR_BRANCH hinzu");
		// These foreign keys require the referenced branch and tour rows to exist. That is why the
		// copy methods filter branch ids against the branch table before inserting.
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour_branch", "branch_id", "branch", "id", "FK_tour_branch_branch_id");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour_branch", "tour_id", "tour", "id", "FK_tour_branch_tour_id");
		OnMessageAnnounced("Erstelle Tabelle VEHICLE_BRANCH");
		columns = new List<ColumnSchema> {
			new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
			new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, null),
			new ColumnSchema("branch_id", MySqlDbType.Int32, true, false, null)
		};
		MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle_branch", columns, "id");
		OnMessageAnnounced("Füge Unique Key zur Tabelle VEHICLE_BRANCH hinzu");
		MySqlSchema.AddUnique((MySqlConnection)connection, "vehicle_branch", new List<string> { "branch_id", "vehicle_id" }, "IX_UQ_vehicle_id_branch_id");
		OnMessageAnnounced("Füge Foreign Keys zur Tabelle VEHICLE_BRANCH hinzu");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_branch", "branch_id", "branch", "id", "FK_vehicle_branch_branch_id");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_branch", "vehicle_id", "vehicle", "id", "FK_vehicle_branch_vehicle_id");
		OnMessageAnnounced("Erstelle Tabelle DEVICE_BRANCH");
		columns = new List<ColumnSchema> {
			new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
			new ColumnSchema("device_id", MySqlDbType.Int32, true, false, null),
			new ColumnSchema("branch_id", MySqlDbType.Int32, true, false, null)
		};
		MySqlSchema.CreateTable((MySqlConnection)connection, "device_branch", columns, "id");
		OnMessageAnnounced("Füge Unique Key zur Tabelle DEVICE_BRANCH hinzu");
		MySqlSchema.AddUnique((MySqlConnection)connection, "device_branch", new List<string> { "branch_id", "device_id" }, "IX_UQ_device_id_branch_id");
		OnMessageAnnounced("Füge Foreign Keys zur Tabelle DEVICE_BRANCH hinzu");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "device_branch", "branch_id", "branch", "id", "FK_device_branch_branch_id");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "device_branch", "device_id", "device", "id", "FK_device_branch_device_id");
		OnMessageAnnounced("Erstelle Tabelle WEIGHING_EVENT_BRANCH");
		columns = new List<ColumnSchema> {
			new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
			new ColumnSchema("weighing_event_id", MySqlDbType.Int32, true, false, null),
			new ColumnSchema("branch_id", MySqlDbType.Int32, true, false, null)
		};
		MySqlSchema.CreateTable((MySqlConnection)connection, "weighing_event_branch", columns, "id");
		OnMessageAnnounced("Füge Unique Key zur Tabelle WEIGHING_EVENT_BRANCH hinzu");
		MySqlSchema.AddUnique((MySqlConnection)connection, "weighing_event_branch", new List<string> { "branch_id", "weighing_event_id" }, "IX_UQ_weighing_event_id_branch_id");
		OnMessageAnnounced("Füge Foreign Keys zur Tabelle WEIGHING_EVENT_BRANCH hinzu");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event_branch", "branch_id", "branch", "id", "FK_weighing_event_branch_branch_id");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event_branch", "weighing_event_id", "weighing_event", "id", "FK_weighing_event_branch_weighing_event_id");

		// The copies run only after all four tables and their keys exist. Each copy commits its
		// own transaction, so a failure in a later call leaves the earlier link tables filled.
		UpdateTourBranches(connection);
		UpdateVehicleBranches(connection);
		UpdateDeviceBranches(connection);
		UpdateWeighingEventBranches(connection);
	}

	/// <summary>
	/// Copies tour branch bitmasks into tour_branch. One command object is reused for both reads
	/// and the inserts. Each reader is disposed before the next command runs, because the
	/// connection cannot run a new command while a reader is open on it.
	/// </summary>
	private void UpdateTourBranches(IDbConnection connection)
	{
		OnMessageAnnounced("Tour Branches werden in die neue Tabelle verschoben");
		using (IDbCommand command = connection.CreateCommand())
		{
			Dictionary<int, IEnumerable<int>> toursWithBranches = new();
			command.CommandText = "SELECT id FROM branch;";
			// Holds every branch id in the table. List.Contains scans this list once for each
			// decoded id in the filter below.
			List<int> existingBranchIds = new();
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					existingBranchIds.Add(id);
				}
			}
			command.CommandText = "SELECT id, branches_1, branches_2, branches_3 FROM tour;";
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					// These casts unbox, so each branches column must come back as a non-null
					// ulong value. Any other type, or DBNull, throws InvalidCastException and ends
					// the update.
					ulong branchId1 = (ulong)reader["branches_1"];
					ulong branchId2 = (ulong)reader["branches_2"];
					ulong branchId3 = (ulong)reader["branches_3"];
					List<int> branchIds = GetBranchIds(branchId1, branchId2, branchId3);
					// Tours with no bit set are skipped. A tour whose bits point only at missing
					// branches is still added, with an empty list that produces no inserts.
					// Dictionary.Add throws if the same tour id is read twice.
					if (branchIds.Any())
					{
						branchIds = branchIds.Where(i => existingBranchIds.Contains(i)).ToList();
						toursWithBranches.Add(id, branchIds);
					}
				}
			}
			// If no tour has any bit set, no transaction is opened and nothing is inserted.
			if (toursWithBranches.Any())
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					try
					{
						int count = 0;
						StringBuilder insertBuilder = new("INSERT INTO tour_branch (tour_id, branch_id) VALUES ");
						foreach (int tourId in toursWithBranches.Keys)
						{
							foreach (int branchId in toursWithBranches[tourId])
							{
								// The check runs before appending, so a statement is flushed once
								// it already holds 501 tuples. After 501 appends count is 501; the
								// 502nd pair triggers the flush, starts a new statement and
								// becomes its first tuple.
								if (count > 500)
								{
									insertBuilder.RemoveLast();
									command.CommandText = insertBuilder.ToString();
									command.ExecuteNonQuery();
									insertBuilder = new("INSERT INTO tour_branch (tour_id, branch_id) VALUES ");
									count = 0;
								}
								// Both values are ints, one read from the database and one decoded
								// from the bitmask, and they are formatted straight into the SQL
								// text. Each tuple is followed by a comma, and RemoveLast is
								// called on the builder before every statement runs.
								insertBuilder.AppendFormat("({0}, {1}),", tourId, branchId);
								count++;
							}
						}
						// Sends the remaining tuples, at most 501. When count is 0, the builder
						// holds only the INSERT prefix and is not executed.
						if (count > 0)
						{
							insertBuilder.RemoveLast();
							command.CommandText = insertBuilder.ToString();
							command.ExecuteNonQuery();
						}
						transaction.Commit();
					}
					catch
					{
						// On any failure the inserts for this table are rolled back and the
						// exception is rethrown. The update then stops rather than leaving
						// tour_branch partly filled.
						transaction.Rollback();
						throw;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same steps as UpdateTourBranches, reading vehicle and writing vehicle_branch, with the same
	/// 501-tuple batches and one transaction.
	/// </summary>
	private void UpdateVehicleBranches(IDbConnection connection)
	{
		OnMessageAnnounced("Vehicle Branches werden in die neue Tabelle verschoben");
		using (IDbCommand command = connection.CreateCommand())
		{
			Dictionary<int, IEnumerable<int>> vehiclesWithBranches = new();
			command.CommandText = "SELECT id FROM branch;";
			List<int> existingBranchIds = new();
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					existingBranchIds.Add(id);
				}
			}
			command.CommandText = "SELECT id, branches_1, branches_2, branches_3 FROM vehicle;";
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					ulong branchId1 = (ulong)reader["branches_1"];
					ulong branchId2 = (ulong)reader["branches_2"];
					ulong branchId3 = (ulong)reader["branches_3"];
					List<int> branchIds = GetBranchIds(branchId1, branchId2, branchId3);
					if (branchIds.Any())
					{
						branchIds = branchIds.Where(i => existingBranchIds.Contains(i)).ToList();
						vehiclesWithBranches.Add(id, branchIds);
					}
				}
			}
			if (vehiclesWithBranches.Any())
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					try
					{
						int count = 0;
						StringBuilder insertBuilder = new("INSERT INTO vehicle_branch (vehicle_id, branch_id) VALUES ");
						foreach (int vehicleId in vehiclesWithBranches.Keys)
						{
							foreach (int branchId in vehiclesWithBranches[vehicleId])
							{
								if (count > 500)
								{
									insertBuilder.RemoveLast();
									command.CommandText = insertBuilder.ToString();
									command.ExecuteNonQuery();
									insertBuilder = new("INSERT INTO vehicle_branch (vehicle_id, branch_id) VALUES ");
									count = 0;
								}
								insertBuilder.AppendFormat("({0}, {1}),", vehicleId, branchId);
								count++;
							}
						}
						if (count > 0)
						{
							insertBuilder.RemoveLast();
							command.CommandText = insertBuilder.ToString();
							command.ExecuteNonQuery();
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
	}

	/// <summary>
	/// Same steps as UpdateTourBranches, for device and device_branch. The loop variable tourId
	/// holds each device id.
	/// </summary>
	private void UpdateDeviceBranches(IDbConnection connection)
	{
		OnMessageAnnounced("Device Branches werden in die neue Tabelle verschoben");
		using (IDbCommand command = connection.CreateCommand())
		{
			Dictionary<int, IEnumerable<int>> devicesWithBranches = new();
			command.CommandText = "SELECT id FROM branch;";
			List<int> existingBranchIds = new();
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					existingBranchIds.Add(id);
				}
			}
			command.CommandText = "SELECT id, branches_1, branches_2, branches_3 FROM device;";
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					ulong branchId1 = (ulong)reader["branches_1"];
					ulong branchId2 = (ulong)reader["branches_2"];
					ulong branchId3 = (ulong)reader["branches_3"];
					List<int> branchIds = GetBranchIds(branchId1, branchId2, branchId3);
					if (branchIds.Any())
					{
						branchIds = branchIds.Where(i => existingBranchIds.Contains(i)).ToList();
						devicesWithBranches.Add(id, branchIds);
					}
				}
			}
			if (devicesWithBranches.Any())
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					try
					{
						int count = 0;
						StringBuilder insertBuilder = new("INSERT INTO device_branch (device_id, branch_id) VALUES ");
						foreach (int tourId in devicesWithBranches.Keys)
						{
							foreach (int branchId in devicesWithBranches[tourId])
							{
								if (count > 500)
								{
									insertBuilder.RemoveLast();
									command.CommandText = insertBuilder.ToString();
									command.ExecuteNonQuery();
									insertBuilder = new("INSERT INTO device_branch (device_id, branch_id) VALUES ");
									count = 0;
								}
								insertBuilder.AppendFormat("({0}, {1}),", tourId, branchId);
								count++;
							}
						}
						if (count > 0)
						{
							insertBuilder.RemoveLast();
							command.CommandText = insertBuilder.ToString();
							command.ExecuteNonQuery();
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
	}

	/// <summary>
	/// Same steps as UpdateTourBranches, for weighing_event and weighing_event_branch. The loop
	/// variable tourId holds each weighing event id.
	/// </summary>
	private void UpdateWeighingEventBranches(IDbConnection connection)
	{
		OnMessageAnnounced("WeighingEvent Branches werden in die neue Tabelle verschoben");
		using (IDbCommand command = connection.CreateCommand())
		{
			Dictionary<int, IEnumerable<int>> weighingEventsWithBranches = new();
			command.CommandText = "SELECT id FROM branch;";
			List<int> existingBranchIds = new();
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					existingBranchIds.Add(id);
				}
			}
			command.CommandText = "SELECT id, branches_1, branches_2, branches_3 FROM weighing_event;";
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = (int)reader["id"];
					ulong branchId1 = (ulong)reader["branches_1"];
					ulong branchId2 = (ulong)reader["branches_2"];
					ulong branchId3 = (ulong)reader["branches_3"];
					List<int> branchIds = GetBranchIds(branchId1, branchId2, branchId3);
					if (branchIds.Any())
					{
						branchIds = branchIds.Where(i => existingBranchIds.Contains(i)).ToList();
						weighingEventsWithBranches.Add(id, branchIds);
					}
				}
			}
			if (weighingEventsWithBranches.Any())
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					try
					{
						int count = 0;
						StringBuilder insertBuilder = new("INSERT INTO weighing_event_branch (weighing_event_id, branch_id) VALUES ");
						foreach (int tourId in weighingEventsWithBranches.Keys)
						{
							foreach (int branchId in weighingEventsWithBranches[tourId])
							{
								if (count > 500)
								{
									insertBuilder.RemoveLast();
									command.CommandText = insertBuilder.ToString();
									command.ExecuteNonQuery();
									insertBuilder = new("INSERT INTO weighing_event_branch (weighing_event_id, branch_id) VALUES ");
									count = 0;
								}
								insertBuilder.AppendFormat("({0}, {1}),", tourId, branchId);
								count++;
							}
						}
						if (count > 0)
						{
							insertBuilder.RemoveLast();
							command.CommandText = insertBuilder.ToString();
							command.ExecuteNonQuery();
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
	}

	/// <summary>
	/// Decodes three 64-bit masks into branch ids. Bit i of branches1 gives id i, bit i of
	/// branches2 gives i + 64, and bit i of branches3 gives i + 128. Ids therefore range from 0 to
	/// 191 and come out ascending, without duplicates. For example, branches1 = 5 (bits 0 and 2)
	/// and branches2 = 1 give [0, 2, 64]. Masks that are all zero give an empty list.
	/// </summary>
	public List<int> GetBranchIds(ulong branches1, ulong branches2, ulong branches3)
	{
		List<int> ids = new();
		for (int i = 0; i < 64; i++)
		{
			// 1UL keeps the shift in 64-bit unsigned arithmetic, so i = 63 selects the top bit
			// instead of wrapping as a 32-bit int shift would.
			ulong bitPosition = 1UL << i;
			if ((branches1 & bitPosition) == bitPosition)
			{
				ids.Add(i);
			}
		}
		for (int i = 0; i < 64; i++)
		{
			ulong bitPosition = 1UL << i;
			if ((branches2 & bitPosition) == bitPosition)
			{
				ids.Add(i + 64);
			}
		}
		for (int i = 0; i < 64; i++)
		{
			ulong bitPosition = 1UL << i;
			if ((branches3 & bitPosition) == bitPosition)
			{
				ids.Add(i + 128);
			}
		}
		return ids;
	}
}
