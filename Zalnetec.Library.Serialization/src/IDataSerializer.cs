using System.Data;

namespace Zalnetec.Library.Serialization
{
	/// <summary>
	/// Writes a DataTable to a file. headerIncluded tells whether the table already holds its
	/// header as a row; when it does not, the serializer writes the column names itself.
	/// </summary>
	public interface IDataSerializer
	{
		void Write(DataTable table, string filename, bool headerIncluded = false, string sheetName = "");
	}
}
