using System;
using MySql.Data.Types;

namespace Zalnetec.Library.Database.MySql
{
    /// <summary>
    /// Rounds DateTime values down to MySQL's whole-second precision.
    /// </summary>
    public static class MySqlDateTimeExtensions
    {
        /// <summary>
        /// Wandelt den Datumswert in einen MySqlDateTime Datenbankwert, wobei Milisekunden entfernt werden (auf die Datenbank können Milisekunden nicht gespeichert werden) 
        /// </summary>
        public static DateTime ToDatabaseDateTime(this DateTime dateTime)
        {
            // Drops the milliseconds so a stored value compares equal to the original; the Kind is
            // not kept and becomes Unspecified.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, 0);
        }
        /// <summary>
        /// Wandelt den Datumswert in einen MySqlDateTime Datenbankwert, wobei Milisekunden entfernt werden (auf die Datenbank können Milisekunden nicht gespeichert werden) 
        /// </summary>
        public static DateTime? ToDatabaseDateTime(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
                return dateTime.Value.ToDatabaseDateTime();
            else
                return null;
        }
    }
}
