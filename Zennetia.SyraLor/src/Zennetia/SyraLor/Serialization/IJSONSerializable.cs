namespace Zennetia.SyraLor.Serialization
{
	/// <summary>
	/// Interface for allowing a class to be serialized into JSON format
	/// </summary>
	public interface IJSONSerializable
	{
		/// <summary>
		/// Returns the name of the class as read from JSON
		/// </summary>
		string JSONName { get; }

		/// <summary>
		/// Serializes the object into a JSONObejct
		/// </summary>
		JSONObject ToJSON();

		/// <summary>
		/// Deserializes the incoming jsonobject
		/// </summary>
		void FromJSON( JSONObject source );
	}
}
