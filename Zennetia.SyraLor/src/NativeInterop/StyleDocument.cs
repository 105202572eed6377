using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Serialization;

namespace NativeInterop
{
	/// <summary>
	/// A vector style or supplement document as sent to clients: its name and version, written
	/// as JSON under the type's JSONName.
	/// </summary>
	internal abstract class StyleDocument : IJSONSerializable
	{
		protected const string NameKey = "name";
		protected const string VersionKey = "version";

		public string Name { get; set; }

		public VectorStyleVersion Version { get; set; }

		public abstract string JSONName { get; }

		public abstract JSONObject ToJSON();

		public abstract void FromJSON(JSONObject source);
	}
}
