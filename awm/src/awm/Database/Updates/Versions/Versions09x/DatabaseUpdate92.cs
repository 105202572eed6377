/*
 * Adds an imei column to vehicle and a sequence column to mission_stop. It then fills sequence
 * with a 0-based position inside each mission list and finally changes the column with
 * MySqlSchema.Modify. The fill first reads all mission list ids. For each list it then reads the
 * stop ids and updates each stop one at a time, reusing a single command object throughout.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate92 : DatabaseUpdate
    {
        public DatabaseUpdate92() : base(92)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle IMEI Spalte in der Tabelle VEHICLE");
            // Both new columns in this step pass null as the trailing argument, not the "0" used
            // elsewhere.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "imei", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null);

            OnMessageAnnounced("Erstelle SEQUENCE Spalte in der Tabelle MISSION_STOP");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "sequence", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);

            // Ids are buffered in lists so that each reader is closed before the same connection
            // runs the next command, because MySQL Connector/NET allows only one open reader per
            // connection.
            List<int> missionListIds = new List<int>();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM mission_list";

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        missionListIds.Add(reader.GetInt32(0));
                    }
                }

                for (int i = 0; i < missionListIds.Count; i++)
                {
                    List<int> missionStopIds = new List<int>();

                    command.CommandText = string.Format("SELECT id FROM mission_stop WHERE id_mission_list = {0}", missionListIds[i]);

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            missionStopIds.Add(reader.GetInt32(0));
                        }
                    }

                    OnMessageAnnounced(string.Format("Aktualisiere die Spalte SEQUENCE für die MISSION_LIST {0}", missionListIds[i]));

                    // Positions follow the order in which the SELECT returned the rows, which has
                    // no ORDER BY; for example, stops 40, 41 and 45 of list 7 get 0, 1 and 2. A
                    // list with no stops issues no updates.
                    for (int j = 0; j < missionStopIds.Count; j++)
                    {
                        command.CommandText = string.Format("UPDATE mission_stop SET sequence = {0} WHERE id_mission_list = {1} AND id = {2}", j, missionListIds[i], missionStopIds[j]);
                        command.ExecuteNonQuery();
                    }
                }
            }

            OnMessageAnnounced("Markiere die Spalte SEQUENCE als NOT NULLABLE");
            // This runs only after the fill, so every stop that belongs to a listed mission
            // already holds a value; stops whose id_mission_list matches no mission_list id were
            // never updated.
            MySqlSchema.Modify(connection, "mission_stop", "sequence", MySql.Data.MySqlClient.MySqlDbType.Int32, true, "-1");
        }
    }
}
