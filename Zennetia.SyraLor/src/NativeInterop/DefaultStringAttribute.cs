using System;

namespace NativeInterop
{
	/// <summary>
	/// Specifies the default a parameter value
	/// </summary>
    [AttributeUsage(AttributeTargets.All)]
    class DefaultStringAttribute : System.Attribute
    {
        public string DefaultValue;

        /// <summary>
        /// The default is kept as text whatever the parameter's type, and may be null.
        /// </summary>
        public DefaultStringAttribute(string DefaultValue)
        {
            this.DefaultValue = DefaultValue;
        }
    }
}
