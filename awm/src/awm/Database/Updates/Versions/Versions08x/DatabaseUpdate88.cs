/*
 * Reworks route-planning columns. It changes collectionpoint.servicetime to Double, adds to
 * mission_list a dump location with its foreign key plus the Int32 columns color and
 * use_servicetime, and adds is_disabled to arc. Each change is announced as a progress message
 * before it runs.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate88 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate88() : base(88)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Neuer Datentyp für Serviceanfahrt
            OnMessageAnnounced("Spalte COLLECTIONPOINT.SERVICETIME wird von int32 auf double umgestellt");
            // Modify changes the column type in place, with default 0; the column keeps its name.
            MySqlSchema.Modify(connection, "collectionpoint", "servicetime", MySqlDbType.Double, false, "0");

            //Neue Spalte Umfahrt
            OnMessageAnnounced("Spalte ID_DUMP wird zur Tabelle MISSION_LIST hinzugefügt");
            // id_dump must exist before the foreign key below can refer to it.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "id_dump", MySqlDbType.Int32);

            //Neuer Fremdschlüssel auf Location
            OnMessageAnnounced("Fremdschlüssel von MISSION_LIST.ID_DUMP auf LOCATION.ID wird hinzugefügt");
            // Like the location keys from update 86, this one passes noAction and then cascade.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_list", "id_dump", "location", "id", "FK_missionlist_dump", ForeignKeyAction.noAction, ForeignKeyAction.cascade);

            //Neue Spalte Farbe der Mission
            OnMessageAnnounced("Spalte COLOR wird zur Tabelle MISSION_LIST hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "color", MySqlDbType.Int32, false, false, false, false, "0");

            //Neue Spalte Serviceanfahrt
            OnMessageAnnounced("Spalte USE_SERVICETIME wird zur Tabelle MISSION_LIST hinzugefügt");
            // use_servicetime and is_disabled below are Int32 columns defaulting to 0, so existing
            // rows start at 0.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "use_servicetime", MySqlDbType.Int32, false, false, false, false, "0");

            //Neue Spalte IsDisabled
            OnMessageAnnounced("Spalte IS_DISABLED wird zur Tabelle ARC hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "is_disabled", MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
