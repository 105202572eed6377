namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// An interface to provide summary information about the GeoStream Server
	/// </summary>
	public interface IServer
	{
		/// <summary> A hostname or other name of this server, for the sake of distinguishing
		/// metrics collected from different servers.
		/// </summary>
		string Hostname { get; }

		/// <summary> A server-specific unique identifier.
		/// </summary>
		string UniqueIdentifier { get; }
		
		/// <summary>
		/// A (new) string identifying the region the server is from
		/// </summary>
		string Region { get; }
	}
}
