using System.Xml.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A layer drawn on the server by a GeoStreamRenderer: Renderer names the renderer type, Params
	/// are its "key=value;key=value" settings.
	/// </summary>
	[XmlRoot("RendererLayer")]
	public class RendererLayer
	{
		public RendererLayer()
		{
			Opacity = 100;
		}

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Renderer { get; set; }

		[XmlAttribute]
		public string Params { get; set; }

		[XmlAttribute]
		public int Opacity { get; set; }

		[XmlAttribute]
		public int ExpiryMinutes { get; set; }
	}
}
