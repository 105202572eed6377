/*
 * Defines the base for converters that turn text cells into typed values and back, plus
 * SerializationColumn, which names the cell position and target property being read. Subclasses
 * supply ConversionImplementation, ToStringImplementation and DefaultValue. Convert(string[],
 * SerializationColumn) adds empty-cell and error handling governed by ThrowOnFail and
 * DefaultOnEmpty, both true by default. StringConverter passes text through unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class SerializationColumn : IComparable<SerializationColumn>
	{
		public SerializationColumn()
		{
			Name = "";
			Property = "";
		}
		public SerializationColumn(int columnIndex)
		{
			Index = columnIndex;
			Name = "";
			Property = "";
		}
		public SerializationColumn(int columnIndex, string propertyName, string columnName)
		{
			Index = columnIndex;
			Property = propertyName;
			Name = columnName;
		}

		public int Index { get; set; }
		public string Property { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Orders columns by Index alone, so sorting a column list puts them in cell order
		/// regardless of Name or Property.
		/// </summary>
		public int CompareTo(SerializationColumn other)
		{
			return Index.CompareTo(other.Index);
		}
	}


	public abstract class SerializationValueConverter
	{
		public abstract object DefaultValue { get; }

		public SerializationValueConverter()
		{
			ThrowOnFail = true;
			DefaultOnEmpty = true;
		}

		public bool ThrowOnFail { get; set; }
		public bool DefaultOnEmpty { get; set; }

		protected abstract object ConversionImplementation(string text);

		protected bool IsEmpty(string text)
		{
			return String.IsNullOrEmpty(text) || String.IsNullOrWhiteSpace(text);
		}

		/// <summary>
		/// Converts any object through its ToString, without the empty check or error wrapping of
		/// the overload below; a null tag throws NullReferenceException.
		/// </summary>
		public object Convert(object tag)
		{
			return ConversionImplementation(tag.ToString());
		}

		/// <summary>
		/// Konvertiert den Spalteninhalt in den entsprechenden .NET Typ umd gibt ihn zurück.
		/// </summary>
		/// <returns></returns>
		public object Convert(string[] tags, SerializationColumn column)
		{
			// An empty or whitespace-only cell returns DefaultValue when DefaultOnEmpty is set;
			// otherwise the subclass converts it. Any exception is rethrown as a
			// SerializationException naming the column when ThrowOnFail is set, or swallowed so
			// that DefaultValue is returned.
			if (tags.Length < column.Index) throw new SerializationException(String.Format("Fehler beim Lesen der Spalte {0} '{1}'. Es sind nicht genügend Spalten vorhanden.", column.Index, column.Name));
			var returnValue = DefaultValue;
			try
			{
				if (IsEmpty(tags[column.Index]) && DefaultOnEmpty)
					return DefaultValue;
				returnValue = ConversionImplementation(tags[column.Index]);
			}
			catch (Exception ex)
			{
				if (ThrowOnFail) throw new SerializationException(String.Format("Fehler beim Lesen der Spalte {0} '{1}'.\r\n{2}", column.Index, column.Name, ex.Message), ex);
			}
			return returnValue;
		}

		protected abstract string ToStringImplementation(object obj);

		public string ToString(object obj)
		{
			return ToStringImplementation(obj);
		}

	}
	public class StringConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			return text;
		}

		public override object DefaultValue
		{
			get { return string.Empty; }
		}

		protected override string ToStringImplementation(object obj)
		{
			return Extensions.StringExtensions.ToStringIfNotNull((string)obj);
		}
	}

}
