using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.Traffic;
using Zennetia.SyraLor.GeoStream.Authentication;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Exception for errors in the fetching of data from GStreamer
	/// </summary>
	[Serializable]
	class ImageryCacheAuthenticationException : ExternalImageryImageryCacheFetchException
	{
		public ImageryCacheAuthenticationException(string message) : base(message) { }

		public override string Message
		{
			get
			{
				// The message text is prefixed so authentication failures stand apart from other
				// fetch errors.
				return "Image Cache authentication failed: " + base.Message;
			}
		}
	}

	/// <summary>
	/// A Layer that fetches its tiles directly from an external imagery source.
	/// </summary>
	public abstract class TiledLayer : ExternalLayer
	{
		/// <summary>
		/// Holds the raw configured value until InitializeExtended parses it into RetinaUrl.
		/// </summary>
		private string _retinaUrlString;

		private const int DEFAULT_TILE_SIZE = 256;

		private int _tileSize;

		private Uri _retinaUrl;

		protected TiledLayer()
		{
			TileSize = DEFAULT_TILE_SIZE;
		}

		[XmlAttribute]
		public int TileSize
		{
			get
			{
				return _tileSize;
			}
			set
			{
				_tileSize = value;
			}
		}

		/// <summary>
		/// This is the Retina Url that is exposed via xml serialization
		/// </summary>
		[XmlAttribute("RetinaUrl")]
		public string RetinaUrlString
		{
			get
			{
				// Once parsed, the normalized Uri text is returned instead of the configured
				// string, so serialising the layer back can differ from the input.
				return RetinaUrl != null ? RetinaUrl.ToString() : _retinaUrlString;
			}
			set
			{
				_retinaUrlString = value;
			}
		}

		/// <summary>
		/// This is the Uri to the Retina Style Url
		/// </summary>
		[XmlIgnore]
		internal Uri RetinaUrl
		{
			get
			{
				return _retinaUrl;
			}
			set
			{
				_retinaUrl = value;
			}
		}

		internal abstract TileImagePartRequest GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams);

		protected override void InitializeExtended()
		{
			// RetinaUrl is optional; when configured, throws if it is not a valid absolute URI, since
			// the Uri constructor rejects relative strings.
			RetinaUrl = _retinaUrlString != null ? new Uri(_retinaUrlString) : null;
		}

		/// <summary>
		/// Tiled layers allow up to six concurrent connections for each task.
		/// </summary>
		internal override int MaxConnectionsPerTask => 6;
	}

	/// <summary>
	/// This is a XYZLayer this is a common quasi standard that isnt technically a standard
	/// Unlike the WMTS, or WMS it doesnt need a "Capabilities" to be fetched before its
	/// getImage() url can be requested
	/// </summary>
	[Internal.JSONSerializable]
	[XmlRoot("XYZLayer")]
	public class XyzLayer : TiledLayer
	{

		[XmlAttribute]
		public override string Type
		{
			get
			{
				return @"XYZ";
			}
		}

		internal override TileImagePartRequest GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
		{
			return new XyzImagePartRequest(tileIndex, zoom, stitcherParams, this);
		}
	}

	/// <summary>
	/// This is exposed via xml, and allows us to get a particular url in
	/// as as a gmap "satellite" or "hybrid" layer
	/// </summary>
	/// <remarks>
	/// An example of the syralor.xml configuration of this layer:
	/// <code>
	/// <WMTSLayer Name="Imagery" Url="http://wmts.example/wmts/" DLayers="" DScales="156543.0339,78271.51695,39135.758475,19567.8792375,9783.93961875,4891.969809375,2445.9849046875,1222.99245234375,611.496226171875,305.7481130859375,152.87405654296876,76.43702827148438,38.21851413574219,19.109257067871095,9.554628533935548,4.777314266967774,2.388657133483887" CacheExpiration="30">
	///   <MapTypes>
	///     <MapType Type="Satellite" />
	///     <MapType Type="Night" />
	///   </MapTypes>
	///	</WMTSLayer>
	/// </code>
	/// </remarks>
	[Internal.JSONSerializable]
	[XmlRoot("WMTSLayer")]
	public class WmtsLayer : TiledLayer
	{

		[XmlAttribute]
		public override string Type
		{
			get
			{
				return @"WMTS";
			}
		}

		internal override TileImagePartRequest GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
		{
			return new WmtsImagePartRequest(tileIndex, zoom, stitcherParams, this);
		}
	}
}
