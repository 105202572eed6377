/*
 * Maps a Tracking and its waypoints onto plain property classes and writes them as indented JSON
 * to a file. Enum values are stored as ints, log entries are reduced to their message text, and
 * optional references fall back to 0 or null. TrackingJsonExportXUI creates one serializer and
 * calls Write once per tracking.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace zalnetec.awm.Transport.Trackings.Export
{
	public class TrackingJsonSerializer
	{
		/// <summary>
		/// Flat shape of one tracking as written to JSON; enum-typed values of Tracking are stored
		/// as their int values.
		/// </summary>
		public class TrackingJsonObject
		{
			public int Id { get; set; }
			public string Name { get; set; }
			public DateTime Recorded { get; set; }
			public int VehicleId { get; set; }
			public int TourId { get; set; }
			public string VehicleName { get; set; }
			public string TourName { get; set; }
			public string Description { get; set; }
			public bool BenchmarkAccepted { get; set; }
			public int BenchmarkState { get; set; }
			public int DumpZone { get; set; }
			public int EditState { get; set; }
			public int IsExported { get; set; }
			public DateTime LastChange { get; set; }
			
			/// <summary>
			/// Holds only the Message text of each tracking log entry, and is an empty list when
			/// the tracking has no log.
			/// </summary>
			public List<string> Log { get; set; }
			public double MinimumConnectionLength { get; set; }
			public int NrOfLoaders { get; set; }
			public List<TrackingWaypointJsonObject> Waypoints { get; set; }
		}

		public class TrackingWaypointJsonObject
		{
			/// <summary>
			/// Mirrors one waypoint; Type holds the numeric enum value and TypeName holds its name,
			/// so the JSON can be read without the enum definition.
			/// </summary>
			public int Sequence { get; set; }
			public DateTime Time { get; set; }
			public int Type { get; set; }
			public string TypeName { get; set; }
			public string Log { get; set; }
			public string Comment { get; set; }
			public int IdDriverNotification { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
		}

		/// <summary>
		/// Overwrites any existing file. A null Tour or Vehicle leaves the matching id at 0 and the
		/// name at null, and a null IdDriverNotification is written as 0.
		/// </summary>
		public void Write(string filename, Tracking tracking)
		{
			TrackingJsonObject serialized = new TrackingJsonObject();
			serialized.BenchmarkAccepted = tracking.BenchmarkAccepted;
			serialized.BenchmarkState = (int)tracking.BenchmarkState;
			serialized.Description = tracking.Description;
			serialized.Id = tracking.Id;
			serialized.Name = tracking.Name;
			serialized.Recorded = tracking.Recorded;
			serialized.DumpZone = tracking.DumpZone;
			serialized.EditState = (int)tracking.EditState;
			serialized.Id = tracking.Id;
			serialized.IsExported = tracking.IsExported;
			serialized.LastChange = tracking.LastChange;
			serialized.Log = new List<string>();
			if (tracking.Log != null)
			{
				foreach (var item in tracking.Log)
				{
					serialized.Log.Add(item.Message);
				}
			}
			serialized.MinimumConnectionLength = tracking.MinimumConnectionLength;
			serialized.Name = tracking.Name;
			serialized.NrOfLoaders = (int)tracking.NrOfLoaders;
			serialized.Recorded = tracking.Recorded;
			if (tracking.Tour != null)
			{
				serialized.TourId = tracking.Tour.Id;
				serialized.TourName = tracking.Tour.Name;
			}
			if (tracking.Vehicle != null)
			{
				serialized.VehicleId = tracking.Vehicle.Id;
				serialized.VehicleName = tracking.Vehicle.Name;
			}
			serialized.Waypoints = new List<TrackingWaypointJsonObject>();
			// Waypoints are written in the order the tracking enumerates them, with Sequence
			// copied alongside.
			foreach (var waypoint in tracking)
			{
				TrackingWaypointJsonObject serializedWaypoint = new TrackingWaypointJsonObject();
				serializedWaypoint.Comment = waypoint.Comment;
				serializedWaypoint.IdDriverNotification = waypoint.IdDriverNotification ?? 0;
				serializedWaypoint.Latitude = waypoint.Latitude;
				serializedWaypoint.Longitude = waypoint.Longitude;
				serializedWaypoint.Sequence = waypoint.Sequence;
				serializedWaypoint.Time = waypoint.Time;
				serializedWaypoint.Type = (int)waypoint.Type;
				serializedWaypoint.TypeName = waypoint.Type.ToString();
				serialized.Waypoints.Add(serializedWaypoint);
			}
			
			string content = JsonConvert.SerializeObject(serialized, Formatting.Indented);
			// StreamWriter with Encoding.UTF8 writes a byte order mark at the start, and WriteLine
			// adds a trailing line break after the JSON.
			using (System.IO.StreamWriter w = new System.IO.StreamWriter(filename, false, Encoding.UTF8))
			{
				w.WriteLine(content);
			}
		}
	}
}
