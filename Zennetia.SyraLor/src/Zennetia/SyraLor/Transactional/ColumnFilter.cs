using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zennetia.SyraLor.Database;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// A condition on one column of a table for <see cref="Index.Query"/>: it is written into the
    /// query's WHERE clause, with its values bound as parameters, and may check each record read.
    /// </summary>
    public abstract class ColumnFilter
    {
        protected readonly string m_column;

        protected ColumnFilter(string column)
        {
            m_column = column;
        }

        /// <summary>
        /// The field the filter is on, as the table names it.
        /// </summary>
        internal string ColumnKey
        {
            get { return m_column.ToLower(); }
        }

        /// <summary>
        /// Set by the query before ToQueryString, so the parameter names of filters in one query
        /// differ.
        /// </summary>
        internal string ParameterPrefix = "f_";

        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The condition as SQL; <paramref name="prefix"/> qualifies the column names and
        /// <paramref name="relativeType"/> is the type of the filtered field.
        /// </summary>
        internal abstract string ToQueryString(string prefix, DataType relativeType);

        /// <summary>
        /// Checks a record read by the query; false drops it.
        /// </summary>
        internal virtual bool ValidateColumnType(Record record)
        {
            return true;
        }

        /// <summary>
        /// Registers a value and returns the parameter (with its @) to put in the SQL.
        /// </summary>
        protected string Parameter(object value)
        {
            var name = ParameterPrefix + parameters.Count;
            parameters.Add(new KeyValuePair<string, object>(name, value));
            return "@" + name;
        }

        internal virtual void BindParameters(PreparedStatement statement)
        {
            foreach (var parameter in parameters)
            {
                object value = parameter.Value;
                if (value == null)
                    statement.BindNull(parameter.Key);
                else if (value is string)
                    statement.Bind(parameter.Key, (string)value);
                else if (value is DateTime)
                    statement.Bind(parameter.Key, (DateTime)value);
                else if (value is double || value is float || value is decimal)
                    statement.Bind(parameter.Key, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                else
                    statement.Bind(parameter.Key, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            parameters.Clear();
        }

        protected string Column(string prefix)
        {
            return prefix + ColumnKey;
        }
    }

    /// <summary>
    /// The column equals a value.
    /// </summary>
    public class EqualFilter : ColumnFilter
    {
        private readonly object value;

        public EqualFilter(string column, object value)
            : base(column)
        {
            this.value = value;
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            return Column(prefix) + " = " + Parameter(value);
        }
    }

    /// <summary>
    /// The text column contains a value (case-insensitive). The pattern, when given, is the value
    /// as <see cref="StringUtil.ToSqlLikeFilter"/> makes it: lower case with '*' and '?' as
    /// wildcards.
    /// </summary>
    public class ContainsFilter : ColumnFilter
    {
        private readonly string pattern;

        public ContainsFilter(string column, string value)
            : this(column, value, StringUtil.ToSqlLikeFilter(value ?? string.Empty))
        {
        }

        public ContainsFilter(string column, string value, string pattern)
            : base(column)
        {
            // The pattern is bound as a parameter, so the quote doubling meant for literals is
            // undone.
            this.pattern = (pattern ?? string.Empty).Replace("''", "'");
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            return "lower(" + Column(prefix) + ") GLOB " + Parameter("*" + pattern + "*");
        }
    }

    /// <summary>
    /// The column lies between two values, both included.
    /// </summary>
    public class RangeFilter : ColumnFilter
    {
        private readonly object min;
        private readonly object max;

        public RangeFilter(string column, object min, object max)
            : base(column)
        {
            this.min = min;
            this.max = max;
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            return "(" + Column(prefix) + " BETWEEN " + Parameter(min) + " AND " + Parameter(max) + ")";
        }
    }

    /// <summary>
    /// The column equals one of the values.
    /// </summary>
    public class ListFilter<T> : ColumnFilter
    {
        private readonly List<T> values;

        public ListFilter(string column, IEnumerable<T> values)
            : base(column)
        {
            this.values = new List<T>(values);
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            if (values.Count == 0)
                return "0";
            var sb = new StringBuilder(Column(prefix)).Append(" IN (");
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(Parameter(values[i]));
            }
            return sb.Append(")").ToString();
        }
    }

    /// <summary>
    /// Either of two filters holds.
    /// </summary>
    public class OrFilter : ColumnFilter
    {
        private readonly ColumnFilter first;
        private readonly ColumnFilter second;

        public OrFilter(string column, ColumnFilter first, ColumnFilter second)
            : base(column)
        {
            this.first = first;
            this.second = second;
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            first.ParameterPrefix = ParameterPrefix + "a";
            second.ParameterPrefix = ParameterPrefix + "b";
            return "(" + first.ToQueryString(prefix, relativeType) + " OR " + second.ToQueryString(prefix, relativeType) + ")";
        }

        internal override bool ValidateColumnType(Record record)
        {
            return first.ValidateColumnType(record) || second.ValidateColumnType(record);
        }

        internal override void BindParameters(PreparedStatement statement)
        {
            first.BindParameters(statement);
            second.BindParameters(statement);
        }
    }

    /// <summary>
    /// The geometry column (a LatLon or a Polygon) intersects a box.
    /// </summary>
    public class IntersectFilter : ColumnFilter
    {
        private readonly BoundingBox box;

        public IntersectFilter(string column, BoundingBox box)
            : base(column)
        {
            this.box = box;
        }

        internal override string ToQueryString(string prefix, DataType relativeType)
        {
            var r = box.Rectangle;
            var c = Column(prefix);
            if (relativeType == DataType.Polygon)
                return string.Format(CultureInfo.InvariantCulture, "({0}_minx <= {1} AND {0}_maxx >= {2} AND {0}_miny <= {3} AND {0}_maxy >= {4})",
                    c, Parameter((long)r.x2), Parameter((long)r.x1), Parameter((long)r.y2), Parameter((long)r.y1));
            return string.Format(CultureInfo.InvariantCulture, "({0}_x BETWEEN {1} AND {2} AND {0}_y BETWEEN {3} AND {4})",
                c, Parameter((long)r.x1), Parameter((long)r.x2), Parameter((long)r.y1), Parameter((long)r.y2));
        }
    }
}
