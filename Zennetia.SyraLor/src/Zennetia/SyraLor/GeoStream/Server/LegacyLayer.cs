using System.Xml.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A layer of the older layers.config form, fetched like a WMS layer from its Url.
	/// </summary>
	[Internal.JSONSerializable]
	[XmlRoot("Layer")]
	public class LegacyLayer : WmsLayer
	{
		[XmlAttribute]
		public override string Type
		{
			get { return @"Legacy"; }
		}
	}
}
