using MySql.Data.MySqlClient;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Extensions.Database
{
    /// <summary>
    /// Creates query parameters from their placeholder names, e.g. "?name".CreateParam(MySqlDbType.VarChar, value)
    /// </summary>
    public static class ParameterExtensions
    {
        public static MySqlParameter CreateParam(this string name, MySqlDbType type, object value)
        {
            return MySqlQueryHelper.CreateParam(name, type, value);
        }
    }
}
