using Zalnetec.Library.Data;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Zalnetec.Library.Database.MySql
{
    /// <summary>
    /// Deletes every row of a table whose id is not in the keep list, optionally narrowed by
    /// equality conditions.
    /// </summary>
    public static class OrphanHelper
    {
        /// <summary>
        /// Löscht Verwaisungen in der übergebenen Tabelle unter Ausschluss der verwaisungsfreien IDs
        /// </summary>
        /// <param name="connection">Die aktuelle Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle auf das die Löschung ausgeführt werden soll</param>
        /// <param name="nonOrphans">Die Liste der Objekte die nicht als Verwaisung angeschaut werden sollen (Es wird nur auf Id getestet)</param>
        /// <param name="additionalWhereColumns">[OPTIONAL] Weitere Columns-Wheres die AND-verknüpft werden</param>
        /// <param name="additionalWhereValues">[OPTIONAL] Weitere Werte mit denen die Wheres überprüft werden sollen</param>
        public static int DeleteOrphans(IDbConnection connection, string table, IEnumerable<IdObject> nonOrphans, string[] additionalWhereColumns, int[] additionalWhereValues)
        {
            List<int> nonOrphansIds = new List<int>();
            foreach (IdObject nonOrphan in nonOrphans)
            {
                // Objects without an Id are skipped, since they have no row to keep.
                if (nonOrphan.HasId)
                    nonOrphansIds.Add(nonOrphan.Id);
            }

            return DeleteOrphans(connection, table, nonOrphansIds.ToArray(), additionalWhereColumns, additionalWhereValues);
        }

        /// <summary>
        /// Löscht Verwaisungen in der übergebenen Tabelle unter Ausschluss der verwaisungsfreien IDs
        /// </summary>
        /// <param name="connection">Die aktuelle Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle auf das die Löschung ausgeführt werden soll</param>
        /// <param name="nonOrphansIDs">Die Liste der Ids die nicht als Verwaisung angeschaut werden sollen (Es wird nur auf Id getestet)</param>
        /// <param name="additionalWhereColumns">[OPTIONAL] Weitere Columns-Wheres die AND-verknüpft werden</param>
        /// <param name="additionalWhereValues">[OPTIONAL] Weitere Werte mit denen die Wheres überprüft werden sollen</param>
        public static int DeleteOrphans(IDbConnection connection, string table, int[] nonOrphansIDs, string[] additionalWhereColumns, int[] additionalWhereValues)
        {
            bool whereSet = false;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DELETE FROM {0}", table);
            // With no kept ids the NOT IN clause is left out, and every row matching the extra
            // conditions is deleted (the whole table if there are none). Example: ids {3,7},
            // columns {"type"}, values {2} gives "DELETE FROM t WHERE id NOT IN (3,7) AND type =
            // 2".
            if (nonOrphansIDs.Length != 0)
            {
                sb.AppendFormat(" WHERE {0} NOT IN ({1})", "id", string.Join(",", nonOrphansIDs));
                whereSet = true;
            }

            // Columns and values are paired by index, so values needs at least as many entries as
            // columns. Neither array may be null.
            for (int i = 0; i < additionalWhereColumns.Length; i++)
            {
                if (whereSet)
                {
                    sb.Append(" AND ");
                }
                else
                {
                    sb.Append(" WHERE ");
                    whereSet = true;
                }

                sb.AppendFormat("{0} = {1}", additionalWhereColumns[i], additionalWhereValues[i]);
            }


            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sb.ToString();

            // Returns the number of deleted rows.
            return cmd.ExecuteNonQuery();
        }
    }
}
