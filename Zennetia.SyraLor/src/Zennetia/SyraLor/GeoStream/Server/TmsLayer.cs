/*
 * Describes a TMS tiled layer, serialized to XML as a TMSLayer element with a Type attribute of
 * "TMS", whose tile requests are TmsImagePartRequest objects built for this layer.
 */
using System.Xml.Serialization;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[XmlRoot("TMSLayer")]
	[JSONSerializable]
	public class TmsLayer : TiledLayer
	{
		public TmsLayer()
		{
		}

		[XmlAttribute]
		public override string Type => "TMS";

		internal override TileImagePartRequest GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
		{
			return new TmsImagePartRequest(tileIndex, zoom, stitcherParams, this);
		}
	}
}
