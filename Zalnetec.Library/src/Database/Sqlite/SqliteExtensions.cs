using System.Data.SQLite;

namespace Zalnetec.Library.Database.Sqlite
{
    /// <summary>
    /// Parameter naming helpers for SQLite commands.
    /// </summary>
    public static class SqliteExtensions
    {
        /// <summary>
        /// Gibt die Spalte inklusive einem Doppelpunkt im sql Code zurück.
        /// </summary>      
        public static string Param(this SQLiteParameter parameter, string column)
        {
            // The parameter instance is not used; only the column name is prefixed with ':'.
            return ":" + column;
        }
    }
}
