/*
 * Writes a tracking as a KML document. The document holds the tracking's name, two icon styles,
 * and one LineString through all waypoints. It also holds one point placemark for each right-side
 * or both-sides collection point, and each placemark points to the matching style by its id.
 */
using Zalnetec.Library.Extensions;
using System.IO;
using System.Text;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public class KmlSerializer
    {
		public void Write(Tracking tracking, string filename)
		{
			// An existing file is overwritten, because append is false.
			using (var sw = new StreamWriter(filename, false))
			{
				sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				sw.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
				sw.WriteLine("<Document>");
				// The tracking name is escaped before it is written into the XML.
				sw.WriteLine(string.Format("<name>{0}</name>\r\n", System.Security.SecurityElement.Escape(tracking.Name)));

				// The style ids written here must match the styleUrl values used below,
				// "#bothsidescollectionpoint" and "#rightsidecollectionpoint".
				sw.WriteLine(GetBothSidesCollectionPointIconStyle());
				sw.WriteLine(GetRightSideCollectionPointIconStyle());

				sw.WriteLine("<Placemark>");
				sw.WriteLine("<LineString>");
				sw.WriteLine("<coordinates>");

				// KML coordinates are written as longitude first, then latitude, with altitude
				// fixed at 0.
				foreach (var point in tracking)
					sw.WriteLine(string.Format("{0},{1},0", point.Position.Lon.ToInvariantString(), point.Position.Lat.ToInvariantString()));

				sw.WriteLine("</coordinates>");
				sw.WriteLine("</LineString>");
				sw.WriteLine("</Placemark>");

				foreach (var point in tracking)
				{
					// Only RECHTSSEITIG and BEIDSEITIG waypoints get their own placemark; every
					// other type appears only in the line.
					switch (point.Type)
					{
						case PointBaseType.RECHTSSEITIG:
							sw.WriteLine(string.Format("<Placemark><styleUrl>#rightsidecollectionpoint</styleUrl><Point><coordinates>{0},{1},0</coordinates></Point></Placemark>", point.Position.Lon.ToInvariantString(), point.Position.Lat.ToInvariantString()));
							break;
						case PointBaseType.BEIDSEITIG:
							sw.WriteLine(string.Format("<Placemark><styleUrl>#bothsidescollectionpoint</styleUrl><Point><coordinates>{0},{1},0</coordinates></Point></Placemark>", point.Position.Lon.ToInvariantString(), point.Position.Lat.ToInvariantString()));
							break;
					}
				}

				sw.WriteLine("</Document>");
				sw.WriteLine("</kml>");
			}
		}

		static string GetBothSidesCollectionPointIconStyle()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<Style id=\"bothsidescollectionpoint\">");
			sb.AppendLine("<IconStyle>");
			sb.AppendLine("<color>#ff00ff00</color>");
			sb.AppendLine("<colorMode>normal</colorMode>");
			sb.AppendLine("<scale>1</scale>");
			sb.AppendLine("</IconStyle>");
			sb.AppendLine("</Style>");
			return sb.ToString();
		}

		static string GetRightSideCollectionPointIconStyle()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<Style id=\"rightsidecollectionpoint\">");
			sb.AppendLine("<IconStyle>");
			sb.AppendLine("<colorMode>normal</colorMode>");
			sb.AppendLine("<color>#ffff0000</color>");
			sb.AppendLine("<scale>1</scale>");
			sb.AppendLine("</IconStyle>");
			sb.AppendLine("</Style>");
			return sb.ToString();
		}
    }
}
