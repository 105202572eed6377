using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Serialization
{
	/// <summary>
	/// Writes and reads DataTables as delimited text, one line per row. Values are written as they
	/// are (no quoting), and read back by splitting at the delimiter.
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
				writer.WriteLine(String.Join(delimiter, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
				foreach (DataRow row in table.Rows)
					writer.WriteLine(String.Join(delimiter, row.ItemArray.Select(v => v.ToString())));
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

			var first = lines[0].Split(delimiter);
			foreach (var name in first)
				table.Columns.Add(headerIncluded ? name : null);

			foreach (var line in lines.Skip(headerIncluded ? 1 : 0))
				table.Rows.Add(line.Split(delimiter));
			return table;
		}
	}
}
