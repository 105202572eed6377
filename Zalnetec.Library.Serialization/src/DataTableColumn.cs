using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Serialization.ValueConverters;

namespace Zalnetec.Library.Serialization
{
	/// <summary>
	/// Maps an object property to a table column. The first column name is the header written on
	/// export; all names are accepted on import.
	/// </summary>
	public class DataTableColumn
	{
		public DataTableColumn(SerializationValueConverter converter, object defaultValue, string property, params string[] columnNames)
		{
			Converter = converter;
			DefaultValue = defaultValue;
			Property = property;
			ColumnNames = columnNames.ToList();
		}

		public SerializationValueConverter Converter { get; set; }
		public object DefaultValue { get; set; }
		public string Property { get; set; }
		public List<string> ColumnNames { get; set; }

		/// <summary>
		/// Reads the property named by Property from the given object.
		/// </summary>
		public object GetValue(object obj)
		{
			return obj.GetType().GetProperty(Property).GetValue(obj);
		}
	}
}
