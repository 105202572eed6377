namespace Zennetia.SyraLor
{
	/// <summary>
	/// Named map zooms. A zoom is the map width in fiftieths of a degree of longitude.
	/// </summary>
	public static class ZoomLevel
	{
		/// <summary>
		/// The zoom at which the map shows the whole width of the world (360 degrees).
		/// </summary>
		public const double World = 18000.0;
	}
}
