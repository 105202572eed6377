/*
 * Drops the id_tour column from collectionpoint, the column whose values DatabaseUpdate121 copies
 * into collectionpoint_tour. Dropping it before that copy would leave nothing to read the tour
 * assignments from.
 */
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate122 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate122() : base(122)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // ------------------------------------------------------------------- //
            //  Remove ID_TOUR from collectionpoint
            // ------------------------------------------------------------------- //
            OnMessageAnnounced("Entferne Spalte ID_TOUR aus Tabelle COLLECTIONPOINT");
            MySqlSchema.DropColumn(connection, "collectionpoint", "id_tour");
        }
    }
}
