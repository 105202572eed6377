/*
 * Renames the location and facility id columns of weighing_event to hand_over_location_id and
 * hand_over_facility_id. It then adds take_over_location_id and take_over_facility_id and links
 * them to dump_location.id and facility.id with foreign keys. The columns are added before the
 * keys because each key names its column.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
	public class DatabaseUpdate227 : DatabaseUpdate
	{


		public DatabaseUpdate227()
			: base(227) { }


		protected override void Execute(IDbConnection connection)
		{
 			this.OnMessageAnnounced("Bennene in Tabelle WEIGHING_EVENT Spalten DUMP_LOCATION_ID und FACILITY_ID in HAND_OVER_LOCATION_ID bzw. HAND_OVER_FACILITY_ID um");
			// Both renames redeclare the column as Int32 with "NULL" as the last argument; from
			// here on, queries must use hand_over_location_id and hand_over_facility_id because
			// the old names no longer exist.
			MySqlSchema.Rename(connection, "weighing_event", "dump_location_id", "hand_over_location_id", MySqlDbType.Int32, false, false, "NULL");
			MySqlSchema.Rename(connection, "weighing_event", "facility_id", "hand_over_facility_id", MySqlDbType.Int32, false, false, "NULL");

			this.OnMessageAnnounced("Füge Spalten TAKE_OVER_LOCATION_ID und TAKE_OVER_FACILITY_ID hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "take_over_location_id", MySqlDbType.Int32, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "take_over_facility_id", MySqlDbType.Int32, false, false, false, false);

			this.OnMessageAnnounced("Füge Foreign Keys zur Tabelle WEIGHING_EVENT hinzu ");
			// Only the new take_over columns get foreign keys in this update, named after the
			// pattern FK_<table>_<column> and using the library's default actions.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "take_over_location_id", "dump_location", "id", "FK_weighing_event_take_over_location_id");
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "take_over_facility_id", "facility", "id", "FK_weighing_event_take_over_facility_id");
		}
	}
}
