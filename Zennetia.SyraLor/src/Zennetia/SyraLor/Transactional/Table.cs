/*
 * Maps a table of typed fields onto a SQL table reached through the repository connection. The
 * constructor parses a schema string into a field-to-type map, and AddField extends that map. Each
 * change to the map rebuilds the prepared INSERT and UPDATE statements that Insert and Update bind
 * by parameter name. Geometry fields span several SQL columns: a LatLon becomes name_x and name_y,
 * and a Polygon becomes its own column plus four bounding-box columns. The column classes record
 * which result-set positions each field occupies when a row is read back. Record reads, writes,
 * aggregates and deletes throw outside a transaction, while AddField and CreateIndex do not check
 * for one.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using NativeInterop;
using Zennetia.SyraLor.Database;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Util;

#endregion

namespace Zennetia.SyraLor.Transactional
{
    using Polygon = Zennetia.SyraLor.Geometry.Polygon;

    public class Table : IDisposable
    {
        private const string POSTFIX_X = "_x";
        private const string POSTFIX_Y = "_y";
        private const string POSTFIX_MIN_X = "_minx";
        private const string POSTFIX_MAX_X = "_maxx";
        private const string POSTFIX_MIN_Y = "_miny";
        private const string POSTFIX_MAX_Y = "_maxy";
        /// <summary>
        /// Number of bounding-box columns (_minx, _maxx, _miny, _maxy) that follow a polygon column
        /// in the schema; the constructor skips that many captures.
        /// </summary>
        private const int POLY_FIELD_ADDITION = 4;
        /// <summary>
        /// Number of extra columns that follow a LatLon's _x column in the schema (its _y column);
        /// the constructor skips that many captures.
        /// </summary>
        private const int LATLON_FIELD_ADDITION = 1;

        /// <summary>
        /// Maps one logical field to the SQL column names it occupies in a SELECT list, and reads
        /// the field's value back from the current row of a statement.
        /// </summary>
        internal interface IColumn
        {
            string FieldName { get; }
            DataType FieldType { get; }
            string[] SqlColumnNames { get; }
            object ReadValue(PreparedStatement statement);
        }

        internal abstract class ColumnBase : IColumn
        {
            /// <summary>
            /// Zero-based position of this field's first column in the SELECT result; position 0 is
            /// taken by id in the queries built here.
            /// </summary>
            protected int ordinal;
            /// <summary>
            /// Prepended to every SQL column name this column reports; the callers shown here pass
            /// an empty string.
            /// </summary>
            protected string prefix;
            protected string fieldName;
            protected DataType dataType;

            public abstract object ReadValue(PreparedStatement statement);

            public ColumnBase(int columnIndex, string prefix, string columnName, DataType dataType)
            {
                this.ordinal = columnIndex;
                this.prefix = prefix;
                this.fieldName = columnName;
                this.dataType = dataType;
            }

            public string FieldName { get { return fieldName; } }
            public virtual DataType FieldType { get { return dataType; } }
            /// <summary>
            /// Most field types occupy exactly one SQL column with the same name as the field.
            /// </summary>
            public virtual string[] SqlColumnNames { get { return new [] {prefix + fieldName}; } }
        }

        internal class StringColumn : ColumnBase
        {
            public StringColumn(int columnIndex, string prefix, string columnName) : base(columnIndex, prefix, columnName, DataType.String) { }

            public override object ReadValue(PreparedStatement statement)
            {
                return statement.ReadText(ordinal);
            }
        }

        internal class TimeColumn : ColumnBase
        {
            public TimeColumn(int columnIndex, string prefix, string columnName) : base(columnIndex, prefix, columnName, DataType.Time) { }

            public override object ReadValue(PreparedStatement statement)
            {
                return statement.ReadDateTime(ordinal);
            }
        }

        internal class IntegerColumn : ColumnBase
        {
            public IntegerColumn(int columnIndex, string prefix, string columnName) : base(columnIndex, prefix, columnName, DataType.Integer) { }

            public override object ReadValue(PreparedStatement statement)
            {
                return statement.ReadInt64(ordinal);
            }
        }

        internal class PolygonColumn : ColumnBase
        {
            public PolygonColumn(int columnIndex, string prefix, string columnName) : base(columnIndex, prefix, columnName, DataType.Polygon) { }

            public override object ReadValue(PreparedStatement statement)
            {
                return statement.ReadPolygon(ordinal);
            }
        }

        internal class LatLonColumn : ColumnBase
        {
            public LatLonColumn(int columnIndex, string prefix, string columnName) : base(columnIndex, prefix, columnName, DataType.LatLon) { }
            /// <summary>
            /// A LatLon field has no column of its own and is selected as two columns, so
            /// BuildColumns advances the ordinal by 2 for it.
            /// </summary>
            public override string[] SqlColumnNames { get { return new[] { string.Format("{0}{1}" + POSTFIX_X, prefix, fieldName), string.Format("{0}{1}" + POSTFIX_Y, prefix, fieldName) }; } }

            public override object ReadValue(PreparedStatement statement)
            {
                // Reads the two consecutive ordinals that match the _x, _y order from
                // SqlColumnNames and narrows each stored Int64 back to uint.
                return LatLon.FromXY((uint)statement.ReadInt64(ordinal), (uint)statement.ReadInt64(ordinal + 1));
            }
        }

        private string _tableName;
        /// <summary>
        /// Fields in the table
        /// </summary>
        private Dictionary<string, DataType> _fields;

        /// <summary>
        /// Indexes on the table
        /// Empty if no indexes
        /// </summary>
        private Dictionary<string, Index> _indexes;

        TransactionalRepository _repository;

        /// <summary>
        /// Rebuilt by SetInsertStatement and SetUpdateStatement whenever the field set changes, and
        /// disposed by Dispose.
        /// </summary>
        private PreparedStatement _insertStatement;
        private PreparedStatement _updateStatement;

        internal Table(TransactionalRepository repository, string tableName, string schema)
        {
            _tableName = tableName;
            _repository = repository;

            // Each column in the schema adds one capture to the "name" group and one to the "type"
            // group, so Captures[i] of both groups describe the same column in declaration order.
            Match schemaMatch = SchemaRegex.Match(schema);

            if(!schemaMatch.Success)
            {
                throw new InvalidSchemaException("Malformed table schema. A correct table schema is of the form: \"(id INTEGER PRIMARY KEY, x INTEGER, y INTEGER)\".");
            }

            _indexes = new Dictionary<string, Index>();
            _fields = new Dictionary<string, DataType>();
            // Example: "(id INTEGER PRIMARY KEY, area Polygon, area_minx Polygon, area_maxx
            // Polygon, area_miny Polygon, area_maxy Polygon, pos_x LatLon, pos_y LatLon)". Capture
            // 0 yields field "area", and i jumps by 4 plus the loop's 1 to capture 5. That capture
            // is "pos_x", stored as "pos", and i jumps to 7, which ends the loop.
            for(int i = 0; i < schemaMatch.Groups["name"].Captures.Count; i++)
            {
                DataType fieldDataType = StringToDataType(schemaMatch.Groups["type"].Captures[i].Value);
                string fieldName = schemaMatch.Groups["name"].Captures[i].Value.ToLower();
                // A LatLon field is recognised by its _x column; the suffix is stripped so the
                // field is keyed by its logical name.
                if (fieldDataType == DataType.LatLon)
                {
                    if (!fieldName.EndsWith(POSTFIX_X))
                    {
                        throw new InvalidSchemaException(string.Format("Malformed table schema.  Names of columns of type LatLon must end in _x. See column {0}", fieldName));
                    }

                    fieldName = fieldName.Substring(0, fieldName.Length - POSTFIX_X.Length);
                }
                _fields[fieldName] = fieldDataType;

                if(fieldDataType == DataType.Polygon)
                {
                    i += POLY_FIELD_ADDITION;
                }
                else if (fieldDataType == DataType.LatLon)
                {
                    i += LATLON_FIELD_ADDITION;
                }
            }

            // The statements can only be prepared after _fields is complete, because their column
            // and parameter lists come from it.
            SetInsertStatement();
            SetUpdateStatement();
        }
        
        /// <summary>
        /// Maps the SQL spelling TEXT to String and parses any other name case-insensitively
        /// against DataType; Enum.Parse throws ArgumentException for names that are not members.
        /// </summary>
        private static DataType StringToDataType(string type)
        {
            if(string.Equals(type, "TEXT", StringComparison.InvariantCultureIgnoreCase))
            {
                return DataType.String;
            }

            return (DataType)Enum.Parse(typeof(DataType), type, true);
        }

        /// <summary>
        /// Accepts a parenthesised list that must begin with "id INTEGER PRIMARY KEY", followed by
        /// zero or more ", name type" pairs of letters, digits and underscores, in any letter case.
        /// </summary>
        private static Regex SchemaRegex = new Regex(@"\(id INTEGER PRIMARY KEY(\s*,\s*(?<column>(?<name>[a-z0-9_]+)\s+(?<type>[a-z0-9_]+)))*\)", RegexOptions.Compiled|RegexOptions.IgnoreCase|RegexOptions.CultureInvariant);

        internal string Name { get { return _tableName; } }
        
        public Dictionary<string, DataType> Fields { get { return _fields; } }
        public IndexCollection Indexes { get { return new IndexCollection(_indexes); } }

        /// <summary>
        /// Validates the name, picks the index kind from the column types, executes the generated
        /// SQL, bumps the repository's schema version and registers the new index under the
        /// "gbtxi_" prefixed name. The SQL text is kept on the Index object.
        /// </summary>
        public Index CreateIndex(string idxname, params IndexColumn[] indexColumn)
        {
            // The name is passed by ref, so whatever form ValidateName leaves it in is used in
            // both the SQL and the registered name.
            TransactionalRepository.ValidateName(ref idxname);
            
            string create = "";
            switch(VerifyIndex(indexColumn))
            {
                // Stopped selects an ordinary CREATE INDEX, and Running selects an rtree virtual
                // table; VerifyIndex returns only these two values.
                case ServiceStateKind.Stopped:
                    create = CreateDBIndex(idxname, indexColumn);
                    break;
                case ServiceStateKind.Running:
                    create = CreateRTreeIndex(idxname, indexColumn);
                    break;
            }
            _repository.Connection.Execute(create);
            _repository.IncrementSchemaVersion();
            Index idx = new Index(_repository, "gbtxi_" + idxname, create);
            
            _repository.RegisterIndex("gbtxi_" + idxname, idx);

            return idx;
        }

        internal void AddIndex(string indexName, Index index)
        {
            _indexes.Add(indexName, index);
        }

        /// <summary>
        /// The first column decides the index kind, and every column is then checked against it.
        /// For example, (area Polygon, age Integer) gives Running and passes, while (age, area)
        /// gives Stopped and throws at area because geometry is rejected there.
        /// </summary>
        private ServiceStateKind VerifyIndex(IndexColumn[] indexColumn)
        {
            if (indexColumn.Length < 1)
            {
                throw new ArgumentException("An index requires at least one column");
            }

            ServiceStateKind tbltype;

            DataType dtype;
            // A RangedIndexColumn forces Running before its field is looked up; the loop below
            // still requires its column name to exist.
            if (indexColumn[0] is RangedIndexColumn)
            {
                tbltype = ServiceStateKind.Running;
            }
            else if (!_fields.TryGetValue(indexColumn[0].ColumnName.ToLower(), out dtype))
            {
                throw new TableColumnNameException("Column does not exist: " + indexColumn[0].ColumnName);
            }
            else if (dtype == DataType.Polygon)
            {
                tbltype = ServiceStateKind.Running;
            }
            else if (dtype == DataType.LatLon)
            {
                tbltype = ServiceStateKind.Running;
            }
            else
            {
                tbltype = ServiceStateKind.Stopped;
            }

            // Every column, the first one included, must name an existing field. Names are
            // lower-cased before lookup to match the keys in _fields.
            for (int i = 0; i < indexColumn.Length; i++)
            {
                if (!_fields.TryGetValue(indexColumn[i].ColumnName.ToLower(), out dtype))
                {
                    throw new TableColumnNameException("Column does not exist: " + indexColumn[i].ColumnName);
                }
                if (tbltype == ServiceStateKind.Running)
                {
                    if (dtype == DataType.String)
                    {
                        throw new TableColumnNameException("Spatial indices do not support indexing on strings.");
                    }
                }
                else if (tbltype == ServiceStateKind.Stopped)
                {
                    if (IsGeometryType(dtype))
                    {
                        throw new TableColumnNameException("B-Tree indices do not support indexing on geometry.");
                    }
                }
            }

            return tbltype;
        }

        internal static bool IsGeometryType(DataType dataType)
        {
            return dataType == DataType.LatLon || dataType == DataType.Polygon;
        }

        internal static bool IsOrdinalType(DataType dataType)
        {
            return dataType == DataType.String || dataType == DataType.Time || dataType == DataType.Integer;
        }

        /// <summary>
        /// Builds "CREATE VIRTUAL TABLE gbtxi_&lt;index&gt; USING rtree(&lt;table&gt;, id" and
        /// appends, for each column, the fragment that column produces for its field's DataType,
        /// then closes the parenthesis.
        /// </summary>
        private string CreateRTreeIndex(string indexname, IndexColumn[] indexColumn)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "CREATE VIRTUAL TABLE gbtxi_{0} USING rtree({1}, id", indexname, _tableName);
            for (int i = 0; i < indexColumn.Length; i++)
            {
                sb.Append(indexColumn[i].ConvertForRTreeCreation(_fields[indexColumn[i].ColumnName.ToLower()]));
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Example: index "byname" on columns name and age of table people gives "CREATE INDEX
        /// gbtxi_byname ON people(name,age)". The prefix starts as "(" and becomes "," after the
        /// first column.
        /// </summary>
        private string CreateDBIndex(string indexname, IndexColumn[] indexColumn)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "CREATE INDEX gbtxi_{0} ON {1}", indexname, _tableName);

            string prefix = "(";
            string ret;
            for (int i = 0; i < indexColumn.Length; i++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", prefix, indexColumn[i].ColumnName);
                prefix = ",";
            }

            sb.Append(")");
            ret = sb.ToString();

            return ret;
        }

        /// <summary>
        /// Integer and Text get their SQL spellings; every other type is written by its enum name,
        /// so a LatLon column is declared with type LatLon, matching what the constructor expects
        /// to parse back.
        /// </summary>
        private string DataTypeToColumnDataType(DataType dataType)
        {
            switch(dataType)
            {
                case DataType.Integer:
                    return "INTEGER";
                case DataType.Text:
                    return "TEXT";
                default:
                    return dataType.ToString();
            }
        }

        /// <summary>
        /// Adds the SQL columns for a new field, records the field, and rebuilds both prepared
        /// statements so later inserts and updates include it. The name is lower-cased and must not
        /// already exist.
        /// </summary>
        public void AddField(string colname, DataType dataType)
        {
			ValidateColumnName(ref colname, false);
			string columnType = DataTypeToColumnDataType(dataType);
            // A LatLon has no base column, so only its _x and _y columns are added below; a
            // Polygon gets its base column here and four bounding-box columns below.
            if(IsStorageType(dataType))
			    _repository.Connection.Execute(string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", _tableName, colname, columnType));
			
            foreach(string name in ExtraColumns(colname, dataType))
            {
                _repository.Connection.Execute(string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", _tableName, name, columnType));
            }
            
            // Text is stored in the field map as String, the type the column classes and parameter
            // binding handle.
            if(dataType == DataType.Text)
            {
                dataType = DataType.String;
            }

            _fields[colname] = dataType;

			SetInsertStatement();
            SetUpdateStatement();
        }

        /// <summary>
        /// Lists the SQL columns a field needs besides, or for LatLon instead of, its own. Their
        /// names are the field name plus a suffix, e.g. "pos" gives pos_x and pos_y.
        /// </summary>
        private string[] ExtraColumns(string columnName, DataType dataType)
        {
            switch(dataType)
            {
                case DataType.Polygon:
                    return new [] {columnName + POSTFIX_MIN_X, columnName + POSTFIX_MAX_X, columnName + POSTFIX_MIN_Y, columnName + POSTFIX_MAX_Y};
                case DataType.LatLon:
                    return new [] {columnName + POSTFIX_X, columnName + POSTFIX_Y};
                default: return new string[0];
            }
        }

        private void SetInsertStatement()
        {
            if(_insertStatement != null)
            {
                _insertStatement.Dispose();
            }

            // With no fields, no INSERT statement is prepared.
            if(_fields.Count == 0)
            {
                return;
            }

            StringBuilder queryText = new StringBuilder();
            queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "INSERT INTO {0}", _tableName);
            string prefix = "(";
            foreach(string name in _fields.Keys)
            {
                if(IsStorageType(_fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", prefix, name);
                    prefix = ",";
                }

                foreach(string extra in ExtraColumns(name, _fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", prefix, extra);
                    prefix = ",";
                }
            }

            queryText.Append(") VALUES ");
            prefix = "(";
            // The VALUES list walks _fields in the same order with the same rules, so each
            // parameter lines up with its column.
            foreach(string name in _fields.Keys)
            {
                if(IsStorageType(_fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}@{1}", prefix, name);
                    prefix = ",";
                }

                foreach(string extra in ExtraColumns(name, _fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}@{1}", prefix, extra);
                    prefix = ",";
                }
            }

            queryText.Append(")");

            _insertStatement = _repository.Connection.Prepare(queryText.ToString());
        }

        private void SetUpdateStatement()
        {
            if(_updateStatement != null)
            {
                _updateStatement.Dispose();
            }

            if(_fields.Count == 0)
            {
                return;
            }

            StringBuilder queryText = new StringBuilder();
            queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "UPDATE {0}", _tableName);
            queryText.Append(" SET ");
            string prefix = "";
            foreach(string name in _fields.Keys)
            {
                if(IsStorageType(_fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}=@{2}", prefix, name, name);
                    prefix = ",";
                }

                foreach(string extra in ExtraColumns(name, _fields[name]))
                {
                    queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}=@{2}", prefix, extra, extra);
                    prefix = ",";
                }
            }
            queryText.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " WHERE {0}=@{1}", "id", "id");

            _updateStatement = _repository.Connection.Prepare(queryText.ToString());
        }

        /// <summary>
        /// Only LatLon lacks a column of its own; every other type, Polygon included, has a column
        /// named after the field.
        /// </summary>
        private bool IsStorageType(DataType dataType)
        {
            if(dataType == DataType.LatLon) return false;
            return true;
        }

        /// <summary>
        /// Returns an unsaved record (no Id) with every field set to the per-type default from
        /// DefaultValue.
        /// </summary>
        public Record CreateRecord()
        {
            Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            foreach(KeyValuePair<string, DataType> kvp in _fields)
            {
                defaultValues[kvp.Key] = DefaultValue(kvp.Value);
            }

            return new Record(this, defaultValues);
        }

        /// <summary>
        /// Defaults are "" for text, DateTime.MinValue for Time, 0 for Integer, null for Polygon
        /// and LatLon.Empty for LatLon; any other type throws.
        /// </summary>
        private object DefaultValue(DataType dataType)
        {
            switch(dataType)
            {
                case DataType.String:
                case DataType.Text:
                    return "";
                case DataType.Time:
                    return DateTime.MinValue;
                case DataType.Integer:
                    return 0;
                case DataType.Polygon:
                    return null;
                case DataType.LatLon:
                    return LatLon.Empty;
                default:
                    throw new UnexpectedArgumentException("Invalid datatype: " + dataType.ToString());
            }
        }

        /// <summary>
        /// Because this is an iterator, neither the transaction check nor the query runs until
        /// enumeration starts. The statement is disposed when enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<Record> QueryAll()
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            StringBuilder query = new StringBuilder();
            query.Append("SELECT id");
            // Starts at 1 because id occupies ordinal 0 of the SELECT list.
            int fieldIndex = 1;

            // The same column list defines both the SELECT order and each column's read ordinal,
            // which keeps ReadRecord aligned with the query.
            List<IColumn> columns = BuildColumns(ref fieldIndex, "");

            foreach(IColumn column in columns)
            {
                foreach(string indexableColumn in column.SqlColumnNames)
                {
                    query.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, ", {0}", indexableColumn);
                }
            }

            query.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " FROM {0}", _tableName);

            string queryText = query.ToString();

            using(PreparedStatement statement = _repository.Connection.Prepare(queryText))
            {
                while(statement.Read())
                {
                    yield return ReadRecord(statement, columns);
                }
            }
        }

        /// <summary>
        /// Runs the same SELECT as QueryAll filtered on rowId, and returns null when no row
        /// matches.
        /// </summary>
        internal Record FindRecordByRowId(int rowId)
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            StringBuilder query = new StringBuilder();
            query.Append("SELECT id");
            int fieldIndex = 1;

            List<IColumn> columns = BuildColumns(ref fieldIndex, "");

            foreach(IColumn column in columns)
            {
                foreach(string indexableColumn in column.SqlColumnNames)
                {
                    query.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, ", {0}", indexableColumn);
                }
            }

            query.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " FROM {0}", _tableName);
            query.AppendFormat(CultureInfo.InvariantCulture.NumberFormat, " WHERE rowId = {0}", rowId);
            
            string queryText = query.ToString();

            Record ret = null;

            using(PreparedStatement statement = _repository.Connection.Prepare(queryText))
            {
                if(statement.Read())
                {
                    ret = ReadRecord(statement, columns);
                }
            }

            return ret;
        }

        internal object Min(string column)
        {
            return Aggregate(column, "MIN");
        }

        internal object Max(string column)
        {
            return Aggregate(column, "MAX");
        }

        /// <summary>
        /// Runs a single-column aggregate, such as MIN or MAX, over a field and returns it
        /// converted like a normal read of that field, or null if no row comes back.
        /// </summary>
        internal object Aggregate(string column, string function)
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            // Ordinal 0 is used because the aggregate query selects only the aggregate value.
            IColumn c = CreateColumn(0, "", column);
            // Only single-column String, Time and Integer fields are accepted, so LatLon and
            // Polygon are rejected.
            if (!IsOrdinalType(c.FieldType) || c.SqlColumnNames.Length != 1)
            {
                throw new ArgumentException(function + " is only available for fields of type Integer, String, and Time");
            }

            string queryText = string.Format("SELECT {0}({1}) from {2}", function, c.SqlColumnNames[0], _tableName);

            object ret = null;

            using(PreparedStatement statement = _repository.Connection.Prepare(queryText))
            {
                if(statement.Read())
                {
                    ret = c.ReadValue(statement);
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads id from ordinal 0, then lets each column read its own ordinals. The list must come
        /// from BuildColumns with an offset matching the SELECT that produced the row.
        /// </summary>
        internal Record ReadRecord(PreparedStatement statement, List<IColumn> columns)
        {
            long id = (long)statement.ReadInt64(0);
            Dictionary<string, object> fields = new Dictionary<string, object>();

            foreach(IColumn column in columns)
            {
                fields[column.FieldName] = column.ReadValue(statement);
            }

            return new Record(this, fields, id);
        }

        /// <summary>
        /// Creates one column per field in _fields order, giving each the current offset and
        /// advancing it by that column's SQL column count. Example starting at 1 with name String,
        /// pos LatLon and age Integer: name is at 1, pos at 2 and 3, age at 4, and offset ends at
        /// 5.
        /// </summary>
        internal List<IColumn> BuildColumns(ref int offset, string prefix)
        {
            List<IColumn> columns = new List<IColumn>();
            foreach(KeyValuePair<string, DataType> kvp in Fields)
            {
                IColumn column = CreateTypedColumn(offset, prefix, kvp.Key, kvp.Value);
                columns.Add(column);
                offset += column.SqlColumnNames.Length;
            }
            return columns;
        }

        /// <summary>
        /// Looks the name up exactly as given, with no lower-casing, and throws ArgumentException
        /// if it is not a field.
        /// </summary>
        internal IColumn CreateColumn(int offset, string prefix, string column)
        {
            DataType type;
            if (!Fields.TryGetValue(column, out type))
            {
                throw new ArgumentException("No such field");
            }
            return CreateTypedColumn(offset, prefix, column, type);
        }

        internal IColumn CreateTypedColumn(int offset, string prefix, string column, DataType type)
        {
            switch(type)
            {
                case DataType.String:
                    return new StringColumn(offset, prefix, column);
                case DataType.Time:
                    return new TimeColumn(offset, prefix, column);
                case DataType.Integer:
                    return new IntegerColumn(offset, prefix, column);
                case DataType.Polygon:
                    return new PolygonColumn(offset, prefix, column);
                case DataType.LatLon:
                    return new LatLonColumn(offset, prefix, column);
                default:
                    throw new ArgumentException("Unhandled DataType");
            }
        }

        /// <summary>
        /// Inserts a new record into the table. The Record Id will be set to the Id of the new row.
        /// </summary>
        public void Insert(Record record)
        {
            // Binds every field and executes the INSERT; the new row's id is then read from the
            // connection, so nothing may insert on this connection in between.
            SetSQLParameters(record, _insertStatement);

            long RecordId = 0;
            _repository.Connection.GetLastInsertRowId(ref RecordId);

            record.Id = RecordId;
        }

        public void Update(Record record)
        {
            if (record.Id.HasValue == false)
                throw new InvalidOperationException("Record needs to be inserted before it can be updated");

            // id is bound before the field values because SetSQLParameters binds only field
            // parameters and then runs the statement.
            _updateStatement.Bind("id", record.Id.Value);
            SetSQLParameters(record, _updateStatement);
        }

        /// <summary>
        /// Binds each field's value to the statement's parameters, writing extra geometry columns
        /// where needed, then executes the statement.
        /// </summary>
        private void SetSQLParameters(Record record, PreparedStatement preparedStat)
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            foreach(KeyValuePair<string, DataType> kvp in _fields)
            {
                // Handle null fields.
                if (record[kvp.Key] == null)
                {
                    // A null value binds NULL to the field's own parameter and to every extra
                    // column, so a null polygon also clears its bounding-box columns.
                    preparedStat.BindNull(kvp.Key);
                    foreach(string extra in ExtraColumns(kvp.Key, kvp.Value))
                    {
                        preparedStat.BindNull(extra);
                    }
                    continue;
                }

                // Insert the data type correctly
                DataType dataType = kvp.Value;
                switch(dataType)
                {
                    case DataType.String:
                        preparedStat.Bind(kvp.Key, (string)record[kvp.Key]);
                        break;
                    case DataType.Time:
                        preparedStat.Bind(kvp.Key, (DateTime)record[kvp.Key]);
                        break;
                    case DataType.Integer:
                        preparedStat.Bind(kvp.Key, (long)record[kvp.Key]);
                        break;
                    case DataType.Polygon:
                        Polygon poly = (Polygon)record[kvp.Key];
                        BoundingBox bb = poly.BoundingBox;
                        // Besides the serialised polygon, its bounding box is stored as x1, x2, y1
                        // and y2 into _minx, _maxx, _miny and _maxy.
                        preparedStat.Bind(kvp.Key, _insertStatement.WritePolygon(poly));
                        preparedStat.Bind(kvp.Key + POSTFIX_MIN_X, (long)bb.Rectangle.x1);
                        preparedStat.Bind(kvp.Key + POSTFIX_MAX_X, (long)bb.Rectangle.x2);
                        preparedStat.Bind(kvp.Key + POSTFIX_MIN_Y, (long)bb.Rectangle.y1);
                        preparedStat.Bind(kvp.Key + POSTFIX_MAX_Y, (long)bb.Rectangle.y2);
                        break;
                    case DataType.LatLon:
                        // A LatLon binds only its two coordinate columns, each widened to long.
                        preparedStat.Bind(kvp.Key + POSTFIX_X, (long)((LatLon)record[kvp.Key])._x);
                        preparedStat.Bind(kvp.Key + POSTFIX_Y, (long)((LatLon)record[kvp.Key])._y);
                        break;
                }
            }

            preparedStat.Run();
        }

        /// <summary>
        /// Deletes all records in a table.
        /// </summary>
        public void DeleteAll()
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            _repository.Connection.Execute("DELETE FROM " + _tableName);
        }

        /// <summary>
        /// Records should have Id's
        /// If two records have the same ID, it will be treated as 1
        /// </summary>
        public void Delete(params Record[] records)
        {
            if(!_repository.InTransaction)
            {
                throw new OperationOutsideTransactionException();
            }

            if(records != null && records.Length == 0)
            {
                return;
            }

            // Each record becomes a condition such as ID='5', and the conditions are joined with
            // OR into one DELETE. A record without an Id throws before any SQL runs, so nothing is
            // deleted in that case.
            string[] ids = ArrayUtils.ConvertAll(records, delegate(Record record) {
                if(record.Id.HasValue)
                {
                    return string.Format("ID='{0}'", record.Id);
                }
                throw new InvalidOperationException("Record needs an Id to be deletable.");
            });

            string where = string.Join(" OR ", ids);

            _repository.Connection.Execute(string.Format("DELETE FROM {0} WHERE {1}", _tableName, where));
        }

        /// <summary>
        /// Copies the sequence into an array and uses the params overload, so it follows the same
        /// rules, including the early return on an empty input.
        /// </summary>
        public void Delete(IEnumerable<Record> records)
        {
            Delete(new List<Record>(records).ToArray());
        }


		/// <summary>
		/// Lower-cases the name in place. When exists is true the column must already be present,
		/// and when false it must be absent; the name must also match the repository's name
		/// pattern.
		/// </summary>
		internal void ValidateColumnName(ref string colName, bool exists)
		{
			colName = colName.ToLower();
			
			if(_fields.ContainsKey(colName) != exists)
			{
				throw new TableColumnNameException(exists ? "Could not find column with this name" : "Column with this name already exists");
			}
			
			bool isValid = TransactionalRepository.NameValidator.Match(colName).Success;

			if(!isValid)
			{
				throw new TableColumnNameException("Column name must consist entirely of alpha numeric characters, and underscores");
			}
		}
		
		public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Table()
        {
            Dispose(false);
        }
        
        bool disposed = false;
        
        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The prepared statements are released
        /// only on explicit disposal, not from the finalizer, following the standard dispose
        /// pattern.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposed)
            {
                return;
            }

            disposed = true;

            if(disposing)
            {
                if (_insertStatement != null) _insertStatement.Dispose();
                if (_updateStatement != null) _updateStatement.Dispose();
            }
        }

        /// <summary>
        /// Checks and normalises a value for the column's type before it is stored. Text becomes a
        /// string, with null turned into "". Integral values are widened to long, e.g. an int 5
        /// becomes 5L, which SetSQLParameters later unboxes as long.
        /// </summary>
        internal void CoerceValue(string column, ref object val)
        {
            DataType dt;
            if(!_fields.TryGetValue(column, out dt))
                throw new TableColumnNameException("Unknown column: " + column);

            switch(dt)
            {
                case DataType.String:
                case DataType.Text:
                    val = (val ?? "").ToString();
                    break;
                case DataType.Time:
                    if(!(val is DateTime)) throw new UnexpectedArgumentException("Time fields must be populated with DateTime objects");
                    break;
                case DataType.Integer:
                    if(!(val is int) && !(val is uint) && !(val is long) && !(val is ulong) && !(val is short) && !(val is ushort) && !(val is byte))
                        throw new UnexpectedArgumentException("Integer fields must be populated with integral values");
                    // Convert.ToInt64 throws OverflowException for a ulong above Int64.MaxValue.
                    val = Convert.ToInt64(val);
                    break;
                case DataType.Polygon:
                    if(!(val is Polygon)) throw new UnexpectedArgumentException("Polygon fields must be populated with Polygon objects");
                    Polygon p = (Polygon)val;
                    // The outer ring and every inner ring must each have at least 3 points,
                    // otherwise the value is rejected.
                    if(p.OuterRing.Points.Length < 3) throw new UnexpectedArgumentException("Polygon must have at least 3 points");
                    foreach(Polygon.Ring r in p.InnerRings)
                        if(r.Points.Length < 3) throw new UnexpectedArgumentException("Polygon must have at least 3 points");
                    break;
                case DataType.LatLon:
                    if(!(val is LatLon)) throw new UnexpectedArgumentException("LatLon fields must be populated with LatLon objects");
                    break;
                default:
                    throw new UnexpectedArgumentException("Invalid data type");
            }
        }
    }
}
