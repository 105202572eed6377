namespace Zennetia.SyraLor
{
	/// <summary>
	/// The perspectives a map view is drawn in, by their product names.
	/// </summary>
	public static class PerspectiveList
	{
		/// <summary>
		/// The plain top-down view.
		/// </summary>
		public const MapPerspective SYRALOR = MapPerspective.TwoD;
	}
}
