/*
 * Reshapes bulky_waste_order and two related tables. Two columns are renamed, bulky_waste_tour
 * loses its state column, and three columns are added, one of them with a foreign key to bin_type.
 * The steps must keep their order because preferred_date_fixedness is placed AFTER preferred_date,
 * which exists only once planned_date has been renamed.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
	public sealed class DatabaseUpdate308 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate308() : base(308) { }

		#endregion

		#region Öffentlich

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("'bulky_waste_order.planned_date' zu 'preferred_date' umbenennen");
			MySqlSchema.Rename(connection, "bulky_waste_order", "planned_date", "preferred_date", MySqlDbType.DateTime, true, false, null);

			this.OnMessageAnnounced("Die Spalte 'bulky_waste_tour.state' wird gelöscht");
			// The values held in bulky_waste_tour.state are discarded with the column.
			MySqlSchema.DropColumn(connection, "bulky_waste_tour", "state");

			this.OnMessageAnnounced("Neue Spalte 'bulky_waste_order.last_change_by' hinzufügen");
			// invoice_status must already exist on bulky_waste_order for this AFTER clause to
			// resolve.
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "last_change_by", MySqlDbType.VarChar, false, false, false, false, null, "AFTER invoice_status");

			this.OnMessageAnnounced("'bulky_waste_order.useraccount' zu 'bulky_waste_order.created_by' umbenennen");
			MySqlSchema.Rename(connection, "bulky_waste_order", "useraccount", "created_by", MySqlDbType.VarChar, false, false, null);

			this.OnMessageAnnounced("Neue Spalte 'bulky_waste_order.preferred_date_fixedness' hinzufügen");
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "preferred_date_fixedness", MySqlDbType.Int32, false, false, true, false, "0", "AFTER preferred_date");

			this.OnMessageAnnounced("Neue Spalte 'bin_change_management.bin_type' hinzufügen");
			MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "bin_type_id", MySqlDbType.Int32, false, false, false, false, null, "AFTER bin_id");
			// One of delete and update on a bin_type carries over to bin_change_management rows,
			// and the other sets bin_type_id to NULL, which the column, created as optional, can
			// hold.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "bin_type_id", "bin_type", "id", "FK_bin_change_management_bin_type_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
		}

		#endregion

		#endregion

	}
}
