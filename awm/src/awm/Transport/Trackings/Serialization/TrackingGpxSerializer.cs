/*
 * Reads a GPX file into a tracking. The name and description come from the first name and desc
 * elements in the document, and the name falls back to the file name. Each trkpt element becomes a
 * waypoint with its position, time and elevation. The recording date is the date of the first
 * waypoint.
 */
using System;
using System.Xml;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System.Globalization;
using System.IO;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public class TrackingGpxSerializer
    {
		public Tracking Read(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

			var trk = new Tracking();
            // GetElementsByTagName searches the whole document, so a name inside metadata is found
            // before a name inside the track.
            trk.Name = doc.GetElementsByTagName("name")[0]?.InnerText;

            if (string.IsNullOrEmpty(trk.Name))
                trk.Name = Path.GetFileNameWithoutExtension(filename).ToValidFilename("");

			trk.Description = doc.GetElementsByTagName("desc")[0]?.InnerText;
			var trackPointNodes = doc.GetElementsByTagName("trkpt");

			foreach (XmlNode trackPointNode in trackPointNodes)
			{
				var point = new TrackingWaypoint();
				point.Position = new LatLon(trackPointNode.Attributes["lat"].Value.ToDouble(), trackPointNode.Attributes["lon"].Value.ToDouble());

				foreach (XmlNode item in trackPointNode.ChildNodes)
				{
					if (item.Name == "time")
						point.Time = DateTime.Parse(item.InnerText, CultureInfo.InvariantCulture);
                    else if(item.Name == "ele")
                        point.Altitude = item.InnerText.ToDouble(0d);
				}

				// A track point without a time element gets the current time.
				if (point.Time == DateTime.MinValue)
					point.Time = DateTime.Now;

				trk.Add(point);
			}

			// Needs at least one track point, because it takes the date of the first waypoint.
			trk.Recorded = trk.First().Time.Date;

			return trk;
		}
    }
}
