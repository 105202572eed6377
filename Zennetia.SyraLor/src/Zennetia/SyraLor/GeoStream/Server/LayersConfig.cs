using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// The layers of layers.config: one element per layer, named by its kind.
	/// </summary>
	[XmlRoot("Layers")]
	public class LayersConfig : ILayersConfig
	{
		[XmlElement("Layer")]
		public List<LegacyLayer> LegacyLayers { get; set; } = new List<LegacyLayer>();

		[XmlElement("WMSLayer")]
		public List<WmsLayer> WmsLayers { get; set; } = new List<WmsLayer>();

		[XmlElement("WMTSLayer")]
		public List<WmtsLayer> WmtsLayers { get; set; } = new List<WmtsLayer>();

		[XmlElement("XYZLayer")]
		public List<XyzLayer> XyzLayers { get; set; } = new List<XyzLayer>();

		[XmlElement("TMSLayer")]
		public List<TmsLayer> TmsLayers { get; set; } = new List<TmsLayer>();

		[XmlElement("RendererLayer")]
		public List<RendererLayer> RendererLayers { get; set; } = new List<RendererLayer>();

		internal static LayersConfig Load(string path)
		{
			using (var stream = File.OpenRead(path))
			{
				return (LayersConfig)new XmlSerializer(typeof(LayersConfig)).Deserialize(stream);
			}
		}
	}
}
