using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Serialization
{
	/// <summary>
	/// Writes and reads DataTables as delimited text, one line per row. A value holding the
	/// delimiter or a quote is written in quotes (inner quotes doubled) and read back unquoted.
	/// </summary>
	public class DataTableCsvSerializer
	{
		/// <summary>
		/// The first line holds the column names. The file is written in UTF-8 with byte order mark.
		/// </summary>
		public void Write(DataTable table, string filename, string delimiter)
		{
			using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
			{
				writer.WriteLine(String.Join(delimiter, table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, delimiter))));
				foreach (DataRow row in table.Rows)
					writer.WriteLine(String.Join(delimiter, row.ItemArray.Select(v => Quote(v.ToString(), delimiter))));
			}
		}

		/// <summary>
		/// With headerIncluded, the first line gives the column names; otherwise the columns are
		/// numbered (Column1, Column2, ...) after the first line's fields. Empty lines are skipped.
		/// The encoding comes from the byte order mark, else the system's default.
		/// </summary>
		public DataTable Read(string filename, char delimiter, bool headerIncluded)
		{
			var table = new DataTable(Path.GetFileNameWithoutExtension(filename));
			var lines = File.ReadAllLines(filename, Encoding.Default).Where(l => l.Length > 0).ToList();
			if (lines.Count == 0)
				return table;

			var first = Split(lines[0], delimiter);
			foreach (var name in first)
				table.Columns.Add(headerIncluded ? name : null);

			foreach (var line in lines.Skip(headerIncluded ? 1 : 0))
				table.Rows.Add(Split(line, delimiter));
			return table;
		}

		private static string Quote(string cell, string delimiter)
		{
			return cell.Contains(delimiter) || cell.Contains("\"") ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell;
		}

		private static string[] Split(string line, char delimiter)
		{
			var cells = new List<string>();
			var cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
					cell.Append(line[++i]);
				else if (line[i] == '"' && (quoted || cell.Length == 0))
					quoted = !quoted;
				else if (line[i] == delimiter && !quoted)
				{
					cells.Add(cell.ToString());
					cell.Clear();
				}
				else
					cell.Append(line[i]);
			}
			cells.Add(cell.ToString());
			return cells.ToArray();
		}
	}
}
