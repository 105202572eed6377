using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Serialization.ValueConverters;

namespace Zalnetec.Library.Serialization
{
	public static class DataTableHelper
	{
		/// <summary>
		/// Returns the first of the given names that is a column of the table (exact, case
		/// sensitive), or null when none is.
		/// </summary>
		public static string GetColumnName(this DataTable table, params string[] names)
		{
			foreach (var name in names)
			{
				foreach (DataColumn column in table.Columns)
				{
					if (column.ColumnName == name)
						return column.ColumnName;
				}
			}
			return null;
		}

		/// <summary>
		/// Converts the cell of the named column. A missing column, an empty cell or a value the
		/// converter cannot read gives the default value.
		/// </summary>
		public static T TryGetValue<T>(this DataTable table, DataRow row, SerializationValueConverter converter, T defaultValue, string columnName)
		{
			if (String.IsNullOrEmpty(columnName) || !table.Columns.Contains(columnName))
				return defaultValue;
			var value = row[columnName];
			if (value == null || value == DBNull.Value || String.IsNullOrWhiteSpace(value.ToString()))
				return defaultValue;
			try
			{
				return (T)converter.Convert(value);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Looks the column up under any of its names and converts the cell with its converter.
		/// </summary>
		public static T TryGetValue<T>(this DataTable table, DataRow row, DataTableColumn column)
		{
			return table.TryGetValue<T>(row, column.Converter, (T)column.DefaultValue, table.GetColumnName(column.ColumnNames.ToArray()));
		}

		/// <summary>
		/// Adds one column per DataTableColumn, named by its first name and typed like its
		/// default value.
		/// </summary>
		public static void CreateColumns(this DataTable table, IEnumerable<DataTableColumn> columns)
		{
			foreach (var column in columns)
			{
				table.Columns.Add(column.ColumnNames.First(), column.DefaultValue != null ? column.DefaultValue.GetType() : typeof(string));
			}
		}

		/// <summary>
		/// Swaps rows and columns. The values of the first column become the column names (after
		/// the first column's own name); every other column becomes a row starting with its name.
		/// </summary>
		public static DataTable Transpose(this DataTable table)
		{
			var result = new DataTable(table.TableName);
			if (table.Columns.Count == 0)
				return result;
			result.Columns.Add(table.Columns[0].ColumnName);
			foreach (DataRow row in table.Rows)
				result.Columns.Add(row[0].ToString());

			for (int i = 1; i < table.Columns.Count; i++)
			{
				var newRow = result.NewRow();
				newRow[0] = table.Columns[i].ColumnName;
				for (int j = 0; j < table.Rows.Count; j++)
					newRow[j + 1] = table.Rows[j][i];
				result.Rows.Add(newRow);
			}
			return result;
		}
	}
}
