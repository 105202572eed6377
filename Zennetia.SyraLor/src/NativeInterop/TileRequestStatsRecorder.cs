namespace NativeInterop
{
	/// <summary>
	/// The recorder shared by the tile requests the server makes itself while seeding the cache.
	/// </summary>
	internal class TileRequestStatsRecorder : RasterTileStatsRecorder
	{
		internal static readonly TileRequestStatsRecorder Instance = new TileRequestStatsRecorder();

		private TileRequestStatsRecorder()
		{
		}
	}
}
