using System;

namespace NativeInterop
{
	/// <summary>
	/// Attribute naming the files and the enum name used when an enum is exported
	/// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    class EnumFileNamesAttribute : System.Attribute
    {
		public readonly string JSFileName;
		public readonly string EnumName;
		public readonly string FileName;

		/// <summary>
		/// The fields are readonly, so the three names are fixed once the attribute is built; none
		/// are checked.
		/// </summary>
		public EnumFileNamesAttribute( string jSFileName, string enumName, string fileName )
		{
			JSFileName = jSFileName;
			EnumName = enumName;
			FileName = fileName;
		}
	}
}
