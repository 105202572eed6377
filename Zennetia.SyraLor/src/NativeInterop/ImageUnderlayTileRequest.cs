using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// A request for a map tile in a style drawn over an image underlay; it is served like a map
	/// tile, but cached and rendered apart from those.
	/// </summary>
	internal class ImageUnderlayTileRequest : GBMapTileRequest
	{
		private readonly string underlayStyle;

		internal ImageUnderlayTileRequest(ITile tileInformation, TileParams streamParams, ILogger log, MapStyle styleParams, string underlayStyle)
			: base(tileInformation, streamParams, log, styleParams)
		{
			this.underlayStyle = underlayStyle;
		}

		protected override string BaseFolder
		{
			get { return "ImageUnderlay/" + underlayStyle; }
		}

		public override TileRequestType TileRequestType
		{
			get { return TileRequestType.ImageUnderlay; }
		}
	}
}
