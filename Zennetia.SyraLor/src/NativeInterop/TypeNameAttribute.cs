using System;

namespace NativeInterop
{
	/// <summary>
	/// Attribute that forces the use of a specific field type when converting
	/// the structure to native code.
	/// </summary>
    [AttributeUsage(AttributeTargets.All)]
    class TypeNameAttribute : System.Attribute
    {
        public string type;

        /// <summary>
        /// The type name is kept as raw text and is not validated here.
        /// </summary>
        public TypeNameAttribute(string type)
        {
            this.type = type;
        }
    }
}
