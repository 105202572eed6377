using MySql.Data.MySqlClient;

namespace Zalnetec.Library.Database.MySql
{

    /// <summary>
    /// Informationen zu einer Spalte in der Datenbank
    /// </summary>
    public class ColumnSchema
    {
        /// <summary>
        /// Parameterless constructor leaves every property at its default.
        /// </summary>
        public ColumnSchema()
        { }

        public ColumnSchema(string name, MySqlDbType datatype, bool notnull, bool autoincrement, bool unsigned, object typeDefaultValue = null)
        {
            this.Name = name;
            this.DataType = datatype;
            this.NotNull = notnull;
            this.AutoIncrement = autoincrement;
            this.DefaultValue = typeDefaultValue;
            this.Unsigned = unsigned;
        }
        /// <summary>
        /// Same as the full constructor with Unsigned set to false; a key column is NOT NULL.
        /// </summary>
        public ColumnSchema(string name, MySqlDbType datatype, bool isKeyColumn, bool autoIncrement = false, object defaultValue = null)
        {
            this.Name = name;
            this.DataType = datatype;
            this.NotNull = isKeyColumn;
            this.AutoIncrement = autoIncrement;
            this.DefaultValue = defaultValue;
            this.Unsigned = false;
        }

        /// <summary>
        /// A nullable, non-auto-increment column with a default value.
        /// </summary>
        public ColumnSchema(string name, MySqlDbType datatype, object defaultValue)
        {
            this.Name = name;
            this.DataType = datatype;
            this.NotNull = false;
            this.AutoIncrement = false;
            this.DefaultValue = defaultValue;
            this.Unsigned = false;
        }

        /// <summary>
        /// A nullable column with no default and no modifiers.
        /// </summary>
        public ColumnSchema(string name, MySqlDbType datatype)
        {
            this.Name = name;
            this.DataType = datatype;
            this.NotNull = false;
            this.AutoIncrement = false;
            this.DefaultValue = null;
            this.Unsigned = false;
        }

        /// <summary>
        /// Name der Spalte in der Datenbank
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Datentyp der Spalte
        /// </summary>
        public MySqlDbType DataType { get; set; }

        /// <summary>
        /// Gibt an, ob der Datenbankwert auf NOT NULL gesetzt werden soll
        /// </summary>
        public bool NotNull { get; set; }

        /// <summary>
        /// Gibt an, ob die Spalte auf UNSIGNED gesetzt werden soll (nur bei numerischen Datentypen)
        /// </summary>
        public bool Unsigned { get; set; }

        /// <summary>
        /// Gibt an, ob bei Neuanlagen ein Autoincrement verwendet wird
        /// </summary>
        public bool AutoIncrement { get; set; }

        /// <summary>
        /// Gibt einen Standardwert für neue Datensätze an
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Builds one column line for CREATE TABLE, for example `id` INT UNSIGNED NOT NULL
        /// AUTO_INCREMENT, including the trailing comma, so the caller must strip the final one.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendFormat("`{0}`", Name);
            builder.AppendFormat(" {0}", MySqlSchema.ConvertToSqlType(DataType));
            if (Unsigned)
                builder.Append(" UNSIGNED");
            if (NotNull)
                builder.Append(" NOT NULL");
            // Defaults are appended unquoted, so string defaults must already carry their quotes;
            // an empty string counts as no default.
            if (DefaultValue != null && !string.IsNullOrEmpty(DefaultValue.ToString()))
            {
                builder.Append(" DEFAULT " + DefaultValue.ToString());
            }
            if (AutoIncrement)
                builder.Append(" AUTO_INCREMENT");
            builder.Append(",");
            return builder.ToString();
        }

    }

}
