/*
 * Rebuilds a street from serialized data: Deserialize reads the bounding box, flags, links and
 * points, and BoundingBox returns the stored box.
 */
namespace Zennetia.SyraLor
{
	[Zennetia.SyraLor.Internal.JSONSerializable]
	[Zennetia.SyraLor.Internal.Unobfuscated]
	internal class RemoteStreet : Street
	{
		[Zennetia.SyraLor.Internal.Serialize(SerializeAs = "m_BoundingBox")]
		private Rectangle _boundingBox;

		public RemoteStreet()
		{
		}

		public void Deserialize(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			_boundingBox = (Rectangle)info.GetValue("BoundingBox", typeof(Rectangle));
			Flags = info.GetInt32("Flags");
			object[] links = (object[])info.GetValue("links", typeof(object[]));
			_links = new StreetLink[links.Length];
			for (int i = 0; i < links.Length; i++)
			{
				_links[i] = (StreetLink)links[i];
			}
			// Names come from the first link, so at least one link is required, or indexing
			// throws.
			Names = _links[0].Names;
			object[] points = (object[])info.GetValue("Points", typeof(object[]));
			Points = new LatLon[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				Points[i] = (LatLon)points[i];
			}
		}

		public override Rectangle BoundingBox
		{
			get
			{
				return _boundingBox;
			}
		}
	}
}
