namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A tile page that serves requests naming their data sets and a matching dataset hash
	/// without a signed-in user; other requests still authenticate.
	/// </summary>
	public abstract class NoUserTileBase : TileBase
	{
		protected override bool AuthenticationRequired
		{
			get { return false; }
		}
	}
}
