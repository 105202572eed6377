using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using NativeInterop;
using Zennetia.SyraLor.Database;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// An index of a table: a B-tree over ordinary columns (Type Stopped) or a spatial R-tree
    /// (Type Running). <see cref="Query"/> returns the records of the table that pass every
    /// filter.
    /// </summary>
    public class Index
    {
        private static readonly Regex BTreeSql = new Regex(@"^\s*CREATE\s+INDEX\s+(?<name>\w+)\s+ON\s+(?<table>\w+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex RTreeSql = new Regex(@"^\s*CREATE\s+VIRTUAL\s+TABLE\s+(?<name>\w+)\s+USING\s+rtree\s*\(\s*(?<table>\w+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly TransactionalRepository repository;

        internal Index(TransactionalRepository repository, string name, string sql)
        {
            this.repository = repository;
            Name = name;
            var match = RTreeSql.Match(sql ?? string.Empty);
            if (match.Success)
            {
                Type = ServiceStateKind.Running;
            }
            else
            {
                match = BTreeSql.Match(sql ?? string.Empty);
                Type = ServiceStateKind.Stopped;
            }
            TableName = match.Success ? match.Groups["table"].Value : string.Empty;

            Table table;
            if (TableName.StartsWith("gbtx_", StringComparison.Ordinal)
                && repository.Tables.TryGetTable(TableName.Substring(5), out table))
                table.AddIndex(name, this);
        }

        /// <summary>
        /// The index's name in the database (with its gbtxi_ prefix).
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The database name of the indexed table (with its gbtx_ prefix).
        /// </summary>
        internal string TableName { get; private set; }

        internal ServiceStateKind Type { get; private set; }

        /// <summary>
        /// The records of the indexed table that pass every filter. Must be read inside a
        /// transaction.
        /// </summary>
        public IEnumerable<Record> Query(params ColumnFilter[] filters)
        {
            if (!repository.InTransaction)
                throw new Exceptions.OperationOutsideTransactionException();

            var table = repository.Tables[TableName.Substring(5)];
            int fieldIndex = 1;
            var columns = table.BuildColumns(ref fieldIndex, "");

            var query = new StringBuilder("SELECT id");
            foreach (var column in columns)
                foreach (var sqlColumn in column.SqlColumnNames)
                    query.AppendFormat(CultureInfo.InvariantCulture, ", {0}", sqlColumn);
            query.AppendFormat(CultureInfo.InvariantCulture, " FROM {0}", table.Name);

            string separator = " WHERE ";
            int parameter = 0;
            foreach (var filter in filters)
            {
                if (filter == null)
                    continue;
                DataType type;
                table.Fields.TryGetValue(filter.ColumnKey, out type);
                filter.ParameterPrefix = "f" + (parameter++) + "_";
                query.Append(separator);
                query.Append(filter.ToQueryString(string.Empty, type));
                separator = " AND ";
            }

            using (PreparedStatement statement = repository.Connection.Prepare(query.ToString()))
            {
                foreach (var filter in filters)
                    if (filter != null)
                        filter.BindParameters(statement);

                while (statement.Read())
                {
                    var record = table.ReadRecord(statement, columns);
                    bool keep = true;
                    foreach (var filter in filters)
                        if (filter != null && !filter.ValidateColumnType(record))
                            keep = false;
                    if (keep)
                        yield return record;
                }
            }
        }
    }

    /// <summary>
    /// A column an index is built on.
    /// </summary>
    public class IndexColumn
    {
        public IndexColumn(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }

        /// <summary>
        /// The R-tree dimensions (a minimum and a maximum column each) for a column of the given
        /// type, each preceded by a comma.
        /// </summary>
        internal virtual string ConvertForRTreeCreation(DataType dataType)
        {
            var c = ColumnName.ToLower();
            switch (dataType)
            {
                case DataType.Polygon:
                    return string.Format(CultureInfo.InvariantCulture, ", {0}_minx, {0}_maxx, {0}_miny, {0}_maxy", c);
                case DataType.LatLon:
                    return string.Format(CultureInfo.InvariantCulture, ", {0}_x, {0}_x, {0}_y, {0}_y", c);
                default:
                    return string.Format(CultureInfo.InvariantCulture, ", {0}, {0}", c);
            }
        }
    }

    /// <summary>
    /// An R-tree dimension given by two columns, a minimum and a maximum.
    /// </summary>
    public class RangedIndexColumn : IndexColumn
    {
        public RangedIndexColumn(string minColumn, string maxColumn)
            : base(minColumn)
        {
            MaxColumnName = maxColumn;
        }

        public string MaxColumnName { get; private set; }

        internal override string ConvertForRTreeCreation(DataType dataType)
        {
            return string.Format(CultureInfo.InvariantCulture, ", {0}, {1}", ColumnName.ToLower(), MaxColumnName.ToLower());
        }
    }

    /// <summary>
    /// The indexes of a repository or table, by name without the gbtxi_ prefix.
    /// </summary>
    public class IndexCollection
    {
        private const string Prefix = "gbtxi_";
        private readonly Dictionary<string, Index> indexes;

        internal IndexCollection(Dictionary<string, Index> indexes)
        {
            this.indexes = indexes;
        }

        public List<string> Names
        {
            get
            {
                var names = new List<string>();
                foreach (var name in indexes.Keys)
                    names.Add(name.StartsWith(Prefix, StringComparison.Ordinal) ? name.Substring(Prefix.Length) : name);
                return names;
            }
        }

        public Index this[string name]
        {
            get
            {
                Index index;
                if (!TryGetIndex(name, out index))
                    throw new KeyNotFoundException("No index named " + name);
                return index;
            }
        }

        public bool TryGetIndex(string name, out Index index)
        {
            return indexes.TryGetValue(Prefix + name.ToLower(), out index) || indexes.TryGetValue(name, out index);
        }
    }
}
