using System.Collections.Generic;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// A row of a <see cref="Table"/>: its id (null until it is inserted) and a value for each
    /// field. Values set through the indexer are checked and converted to the field's type.
    /// </summary>
    public class Record
    {
        private readonly Table table;
        private readonly Dictionary<string, object> values;

        internal Record(Table table, Dictionary<string, object> values)
            : this(table, values, null)
        {
        }

        internal Record(Table table, Dictionary<string, object> values, long? id)
        {
            this.table = table;
            this.values = values;
            Id = id;
        }

        public long? Id { get; internal set; }

        public Table Table
        {
            get { return table; }
        }

        public object this[string column]
        {
            get
            {
                object value;
                return values.TryGetValue(column.ToLower(), out value) ? value : null;
            }
            set
            {
                var key = column.ToLower();
                table.CoerceValue(key, ref value);
                values[key] = value;
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var pair in values)
                parts.Add(pair.Key + "=" + pair.Value);
            return "Record " + Id + " (" + string.Join(", ", parts.ToArray()) + ")";
        }
    }
}
