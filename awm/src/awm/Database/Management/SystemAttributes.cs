using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Management
{
    /// <summary>
    /// Key names for the interface database connection settings; the strings are lookup keys, not
    /// the values themselves, so renaming one breaks every stored setting that uses it.
    /// </summary>
    public class SystemAttributes
    {
        /// <summary>
        /// Maps to server name of interface database
        /// </summary>
        public static readonly string KIM_SERVER = "kim_server";
        /// <summary>
        /// Maps to port of interface database
        /// </summary>
        public static readonly string KIM_PORT = "kim_port";
        /// <summary>
        /// Maps to database name of interface database
        /// </summary>
        public static readonly string KIM_DATABASE = "kim_database";
        /// <summary>
        /// Maps to username of interface database
        /// </summary>
        public static readonly string KIM_USERNAME = "kim_username";
        /// <summary>
        /// Maps to password of interface database
        /// </summary>
        public static readonly string KIM_PASSWORD = "kim_password";
    }
}
