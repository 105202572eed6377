namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// An interface to provide summary information about a server layer
	/// </summary>
	public interface IServerLayer
	{
		/// <summary> The name of this layer, used as an identifier in URLs. Server layers
		/// must have unique names.
		/// </summary>
		string Name { get; }

		/// <summary> The TTL of tiles generated from this layer, in minutes. Tile clients
		/// are instructed to not request tiles from this layer within the TTL,
		/// i.e. if they have a copy less than ExpiryMinutes old.
		/// </summary>
		int ExpiryMinutes { get; }

		/// <summary>Descriptional text</summary>
		string Description { get; }

		/// <summary>Copyright text that is delivered on to the client</summary>
		string Tag { get; }

		/// <summary>Copyright text that is shown to the end user</summary>
		string Copyright { get; }

		/// <summary>String specifying the desired rendering mode</summary>
		string RenderMode { get; }

		/// <summary>Whether the layer has a legend</summary>
		bool HasLegend { get; }
	}
}
