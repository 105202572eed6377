using System;
using System.Xml.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A layer fetched from a WMS server by GetMap requests in the configured spatial reference
	/// system, split into requests of at most MaxTileSize pixels a side.
	/// </summary>
	[Internal.JSONSerializable]
	[XmlRoot("WMSLayer")]
	public class WmsLayer : ExternalLayer
	{
		private const int DEFAULT_MAX_TILE_SIZE = 2048;

		public WmsLayer()
		{
			MaxTileSize = DEFAULT_MAX_TILE_SIZE;
			SRS = SRS.EPSG3857;
		}

		[XmlAttribute]
		public override string Type
		{
			get { return @"WMS"; }
		}

		[XmlAttribute]
		public int MaxTileSize { get; set; }

		[XmlAttribute]
		public SRS SRS { get; set; }

		protected override void InitializeExtended()
		{
			if (MaxTileSize <= 0)
				throw new ArgumentException(string.Format("WMS layer {0} needs a positive MaxTileSize", Name));
		}
	}
}
