using System;

namespace Zennetia.SyraLor.Internal
{
	/// <summary>
	/// Attribute used by the obfuscator to decide what not to rename.
	/// </summary>
	[Unobfuscated]
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Enum|AttributeTargets.Constructor|AttributeTargets.Method|AttributeTargets.Property|AttributeTargets.Field|AttributeTargets.Event|AttributeTargets.Interface|AttributeTargets.Delegate)]
	internal class UnobfuscatedAttribute : Attribute
	{
		public UnobfuscatedAttribute(){}
	}

	/// <summary>
	/// Attribute to control how an enum gets converted into a native enum
	/// </summary>
	[Unobfuscated]
	[AttributeUsage(AttributeTargets.Enum)]
	internal class MakeNativeEnum : Attribute
	{
		public readonly string HeaderName;
		public readonly string EnumName;
		public readonly string PrefixName;

		/// <summary>
		/// The constructor for the MakeNativeEnum attribute
		/// </summary>
		/// <param name="headerName">The name of the header file this enum should be written to</param>
		/// <param name="enumName">The name to give the new enum</param>
		/// <param name="prefixName">A prefix that is prepended to the names of each of the constants. For example GBError.OutOfMemory should have GB_ as the prefix so that the constant is serialized into C as GB_OutOfMemory.</param>
		public MakeNativeEnum( string headerName, string enumName, string prefixName )
		{
			this.HeaderName = headerName;
			this.EnumName = enumName;
			this.PrefixName = prefixName;
		}

		/// <summary>
		/// Without a prefix argument, PrefixName stays null, so the constants keep their bare
		/// names. Code reading PrefixName must handle null as well as an empty string.
		/// </summary>
		public MakeNativeEnum( string headerName, string enumName )
		{
			this.HeaderName = headerName;
			this.EnumName = enumName;
		}
	}
}
