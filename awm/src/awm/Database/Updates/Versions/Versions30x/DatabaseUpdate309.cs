/*
 * Moves bulky waste order pictures and signatures into a new order_attachment table, gives the old
 * order tables legacy_ names and renames bulky_waste_order to order. Pictures are copied and their
 * names fixed while the table is still called bulky_waste_order, because both helpers join that
 * name. The signature copy reads from `order` and so must follow the rename. The signature column
 * is dropped last, and only if it exists, after its contents have been copied.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
	public sealed class DatabaseUpdate309 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate309() : base(309) { }

		#endregion

		#region Öffentlich

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Tabelle 'order_attachment' erstellen");
			MySqlSchema.CreateTable((MySqlConnection)connection, "order_attachment", new List<ColumnSchema>()
			{
				new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null),
				new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP"),
				new ColumnSchema("order_id", MySqlDbType.Int32, true, false, false, null),
				new ColumnSchema("original_file_name", MySqlDbType.VarChar, true, false, false, null),
				new ColumnSchema("original_file_size", MySqlDbType.Int32, true, false, true, null),
				new ColumnSchema("mime_type", MySqlDbType.VarChar, true, false, false, null),
				new ColumnSchema("contents", MySqlDbType.LongBlob, true, false, false, null),
			}, new List<string> { "id" }, Engine.Default);

			this.OnMessageAnnounced("ForeignKey zu 'order_attachment' hinzufügen");
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_attachment", "order_id", "bulky_waste_order", "id", "FK_order_attachment_order__id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

			this.OnMessageAnnounced("Daten in neue Tabelle 'order_attachment' kopieren");
			this.MigrateOrderAttachmentData(connection);

			this.OnMessageAnnounced("Dateinamen in 'order_attachment' aktualisieren");
			this.UpdateOriginalFileNames(connection);

			this.OnMessageAnnounced("Tabelle 'bulky_waste_order_item_picture' löschen");
			MySqlSchema.DropTable((MySqlConnection)connection, "bulky_waste_order_item_picture");

			this.OnMessageAnnounced("Tabelle order_action umbenennen");
			MySqlSchema.Rename(connection, "order_action", "legacy_order_action");

			this.OnMessageAnnounced("Tabelle order_dump_location umbenennen");
			MySqlSchema.Rename(connection, "order_dump_location", "legacy_order_dump_location");

			this.OnMessageAnnounced("Tabelle order_item umbenennen");
			MySqlSchema.Rename(connection, "order_item", "legacy_order_item");

			this.OnMessageAnnounced("Tabelle order_optimization_job umbenennen");
			MySqlSchema.Rename(connection, "order_optimization_job", "legacy_order_optimization_job");

			this.OnMessageAnnounced("Tabelle order_time_window umbenennen");
			MySqlSchema.Rename(connection, "order_time_window", "legacy_order_time_window");

			this.OnMessageAnnounced("Tabelle order_vehicle umbenennen");
			MySqlSchema.Rename(connection, "order_vehicle", "legacy_order_vehicle");

			this.OnMessageAnnounced("Tabelle orders umbenennen");
			MySqlSchema.Rename(connection, "orders", "legacy_orders");

			this.OnMessageAnnounced("Tabelle bulky_waste_order umbenennen");
			// The new name is written with backticks because ORDER is a reserved word in MySQL.
			MySqlSchema.Rename(connection, "bulky_waste_order", "`order`");

			this.OnMessageAnnounced("Daten in neue Tabelle 'order_attachment' kopieren");
			this.MigrateOrderSignature(connection);

			this.OnMessageAnnounced("Spalte order.signature löschen");
			if (MySqlSchema.ExistsColumn(connection, "order", "signature"))
			{
				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText =
@"ALTER TABLE `order` DROP COLUMN signature;"
;
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#endregion

		#region Methoden

		#region Private

		/// <summary>
		/// Turns each non-empty signature into one attachment row whose size is the blob's byte
		/// LENGTH and whose name holds the order id and last_change and ends in "Signatur).png".
		/// </summary>
		private void MigrateOrderSignature(IDbConnection connection)
		{
			IDbCommand cmd = connection.CreateCommand();

			cmd.CommandText =
@"INSERT INTO order_attachment (order_id, original_file_name, original_file_size, mime_type, contents)
SELECT o.id, CONCAT(""Sperrmüll-Auftrag "", o.id, "" ("", o.last_change, ""; Signatur).png""), LENGTH(o.signature), ""application/x.zalnetec.order-signature"", o.signature
FROM `order` AS o
WHERE o.signature IS NOT NULL AND o.signature != '';"
;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Copies the pictures in pages of 50 ids, ordered by id, each named as Foto 1;
		/// bulky_waste_order_item_id already holds the order id after DatabaseUpdate307. Pictures
		/// whose id matches no order are dropped by the inner join.
		/// </summary>
		private void MigrateOrderAttachmentData(IDbConnection connection)
		{
			int numberOfItemsPerIteration = 50;

			IDbCommand cmd = connection.CreateCommand();

			cmd.CommandText =
@"SELECT COUNT(*) AS count FROM bulky_waste_order_item_picture;"
;
			long totalCount = 0;
			using (IDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					// COUNT(*) comes back as a 64-bit integer, hence the cast to long.
					totalCount = (long)reader["count"];
				}
			}

			int migratedCount = 0;
			this.OnMessageAnnounced($@"Daten in neue Tabelle 'order_attachment' kopieren ({migratedCount}/{totalCount})");
			// The do-while always runs one page, which inserts nothing on an empty table. With 120
			// pictures the offsets are 0, 50 and 100, and the progress ends at 150/120 because
			// migratedCount grows by the full page size.
			do
			{
				cmd.CommandText =
$@"INSERT INTO order_attachment (order_id, original_file_name, original_file_size, mime_type, contents)
SELECT oip.bulky_waste_order_item_id, CONCAT(""Sperrmüll-Auftrag "", oip.bulky_waste_order_item_id, "" ("", o.last_change, ""; Foto 1).jpg""), LENGTH(oip.image), ""image/jpeg"", oip.image
FROM (
     SELECT id
     FROM bulky_waste_order_item_picture
     ORDER BY id
     LIMIT {numberOfItemsPerIteration} OFFSET {migratedCount}
     ) temp
JOIN bulky_waste_order_item_picture AS oip ON temp.id = oip.id
JOIN bulky_waste_order AS o ON oip.bulky_waste_order_item_id = o.id;"
;
				cmd.ExecuteNonQuery();

				migratedCount += numberOfItemsPerIteration;
				this.OnMessageAnnounced($@"Daten in neue Tabelle 'order_attachment' kopieren ({migratedCount}/{totalCount})");
			}
			while (migratedCount < totalCount);
		}

		/// <summary>
		/// Renumbers the photo names of orders with more than one attachment. Each order's ids come
		/// back as one comma list, the position of an id in its list becomes its photo index, and
		/// ids sharing an index are updated in one statement. Example: order 7 with 10,11,12 and
		/// order 8 with 20,21 give 2 → [11,21] and 3 → [12].
		/// </summary>
		private void UpdateOriginalFileNames(IDbConnection connection)
		{
			IDbCommand cmd = connection.CreateCommand();

			cmd.CommandText =
@"SELECT GROUP_CONCAT(id) AS ids FROM order_attachment
GROUP BY order_id
HAVING COUNT(id) > 1;"
;
			Dictionary<int, List<string>> oaIds = new Dictionary<int, List<string>>();
			using (IDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					string[] ids = ((string)reader["ids"]).Split(',');
					for (int o = 0; o < ids.Length; o++)
					{
						int index = o + 1;
						string id = ids[o];
						if (!oaIds.ContainsKey(index))
						{
							oaIds.Add(index, new List<string>() { id });
						}
						else
						{
							oaIds[index].Add(id);
						}
					}
				}
				// The reader is closed before cmd is reused, since a MySQL connection allows only
				// one open data reader at a time.
				reader.Close();

				foreach (KeyValuePair<int, List<string>> file in oaIds)
				{
					// Index 1 is skipped because the copy already named every picture Foto 1.
					if (file.Key == 1) continue;

					this.OnMessageAnnounced($"Dateinamen in 'order_attachment' aktualisieren (Foto-Index {file.Key})");
					string ids = string.Join(",", file.Value);
					cmd.CommandText =
$@"UPDATE order_attachment AS oa
JOIN bulky_waste_order AS o ON oa.order_id = o.id
SET original_file_name = CONCAT(""Sperrmüll-Auftrag "", order_id, "" ("", o.last_change, ""; Foto "", {file.Key}, "").jpg"")
WHERE oa.id IN ({ids});"
;
					cmd.ExecuteNonQuery();
				}
			}
		}

		#endregion
		#endregion
	}
}
