/*
 * Exports one CSV line per tracking in a time range, with date, tour, vehicle, distance, driving
 * time, weight, stop count and dump count, and returns the number of lines. A first query loads
 * the trackings with edit_state other than 3, optionally only for one first fraction. It sums the
 * net weight of weighing events that match the tracking's vehicle, tour, day and first fraction.
 * Two more queries on the same connection count waypoints of type 33 or 34 as stops and type 7 as
 * dumps, limited to the loaded tracking ids. The results are merged through a dictionary keyed by
 * tracking id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Zalnetec.Library.Database;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Transport.Trackings.Serialization {
  /// <summary>
  /// Eine Klasse, die die Tracks für die KPIs exportiert
  /// </summary>
  public class TrackingOverviewExporter {

    /// <summary>
    /// One output line, collected in a dictionary keyed by tracking id so that later queries can
    /// add their counts.
    /// </summary>
    public class TrackingExportItem {

      public int Id {
        get; set;
      }

      public string Vehicle {
        get; set;
      }

      public string Tour {
        get; set;
      }

      public DateTime Date {
        get; set;
      }

      public double Distance {
        get; set;
      }

      public double Duration {
        get; set;
      }

      public double Weight {
        get; set;
      }

      public string Fraction {
        get; set;
      }

      public int NrOfStops {
        get; set;
      }

      public int NrOfDumps {
        get; set;
      }
    }

    /// <param name="from">Von-Datum</param>
    /// <param name="to">Bis-Datum</param>
    public int Export(ResourceManager rm, Fraction filterFraction, DateTime from, DateTime to, string filename) {

      // NOT (recorded > to OR recorded < from) keeps trackings with from <= recorded <= to, full
      // timestamps included. For example, 00:00:00 to 23:59:59 of one day covers exactly that day.
      string commandText = string.Format(@"SELECT 
                                track.id AS trackingId,
                                DATE(track.recorded) AS Datum, 
                                t.name as Tour,
                                v.name as Fahrzeug,
                                f.name as Fraktion,
                                ROUND(track.length, 2) as Distanz,
                                track.duration as Fahrzeit,
                                SUM(we.weight_net) as Gewicht
                                FROM tracking track
                                LEFT JOIN tour t ON t.id = track.id_tour
                                LEFT JOIN vehicle v ON v.id = track.id_vehicle
                                LEFT JOIN fraction f ON t.id_first_fraction = f.id
                                LEFT JOIN weighing_event we ON we.vehicle_id = track.id_vehicle AND we.tour_id = track.id_tour AND date(we.time) = date(track.recorded) AND t.id_first_fraction = we.fraction_id
                                WHERE NOT ( track.recorded > '" + to.ToString("yyyy-MM-dd HH:mm:ss") + "' OR track.recorded < '" + from.ToString("yyyy-MM-dd HH:mm:ss") + "') AND track.edit_state != 3");

      if (filterFraction != null) {
        commandText += " AND t.id_first_fraction = " + filterFraction.Id;
      }

      commandText += " GROUP BY trackingId";   // because of probable multiple weighing events
      commandText += " ORDER BY Datum ASC";

      DataSet ds = null;
      Dictionary<int, TrackingExportItem> tracks = new Dictionary<int, TrackingExportItem>();

      // Die Daten laden
      using (IDbConnection con = rm.Database.GetConnection()) {
        // The adapter needs a MySqlConnection; with any other connection type, the cast yields
        // null.
        MySqlDataAdapter adapter = new MySqlDataAdapter(commandText, con as MySqlConnection);
        ds = new DataSet("overview");
        adapter.Fill(ds);

        foreach (DataRow row in ds.Tables[0].Rows) {
          TrackingExportItem exportItem = new TrackingExportItem();
          exportItem.Date = (row["Datum"] != DBNull.Value ? Convert.ToDateTime(row["Datum"]) : DateTime.MinValue);
          exportItem.Distance = (double)row["Distanz"];
          // Fahrzeit is stored in ticks and converted to hours; 36,000,000,000 ticks are 1.0 hour.
          exportItem.Duration = new TimeSpan((long)row["Fahrzeit"]).TotalHours;
          exportItem.Fraction = row.GetString("Fraktion");
          exportItem.Tour = row.GetString("Tour");
          exportItem.Vehicle = row.GetString("Fahrzeug");
          // A tracking without a matching weighing event gets a NULL sum, which becomes 0.
          exportItem.Weight = (row["Gewicht"] != DBNull.Value ? (double)row["Gewicht"] : 0);
          exportItem.Id = (int)row["trackingId"];

          // Add throws on a repeated key; grouping by trackingId gives one row per tracking.
          tracks.Add(exportItem.Id, exportItem);
        }

        // Returning here keeps the queries below from running with an empty id list, which would
        // produce IN (), and MySQL rejects that.
        if (!tracks.Any()) {
          return 0;
        }

        // Die Sammelstellen einer jeden Tour ermitteln
        using (var cmd = con.CreateCommand()) {
          // The filter on w.type in WHERE drops trackings without such waypoints, so they return
          // no row and keep NrOfStops at 0.
          cmd.CommandText = string.Format(@"SELECT 
                                                t.id as trackingId,
                                                COUNT(*) AS stops
                                                FROM tracking t 
                                                LEFT JOIN waypoint w ON w.id_tracking = t.id
                                                WHERE t.id IN ({0}) AND t.edit_state != 3 AND w.type IN (33,34) GROUP BY t.id", string.Join(",",  tracks.Keys));

          using (var reader = cmd.ExecuteReader()) {
            while (reader.Read()) {
              int trackingId = (int) reader["trackingId"];
              // MySQL returns COUNT(*) as a 64-bit value, so it is unboxed as long before being
              // narrowed to int.
              int stops = (int) (long) reader["stops"];

              // Every returned id is one of the dictionary keys, because the query is limited to
              // them.
              tracks[trackingId].NrOfStops = stops;
            }
          }
        }

        // Die Entleerungen pro Tour ermitteln
        using (var cmd = con.CreateCommand()) {
          cmd.CommandText = string.Format(@"SELECT 
                                                t.id as trackingId,
                                                COUNT(*) AS dumps
                                                FROM tracking t 
                                                LEFT JOIN waypoint w ON w.id_tracking = t.id
                                                WHERE t.id IN ({0}) AND t.edit_state != 3 AND w.type = 7 GROUP BY t.id", string.Join(",", tracks.Keys));

          using (var reader = cmd.ExecuteReader()) {
            while (reader.Read()) {
              int trackingId = (int)reader["trackingId"];
              int dumps = (int)(long)reader["dumps"];

              // Trackings without a type 7 waypoint get no row here and keep NrOfDumps at 0.
              tracks[trackingId].NrOfDumps = dumps;
            }
          }
        }
      }

      // The file is overwritten, not appended to, and written in the system's default code page.
      using (var stream = new StreamWriter(filename, false, System.Text.Encoding.Default)) {
        stream.WriteLine("Datum;Tour;Fahrzeug;Strecke (km);Fahrzeit (h);Gewicht (kg);Sammelstellen;Entleerungen");
        // The lines are sorted by date again, because the dictionary does not guarantee the
        // query's order.
        foreach (var track in tracks.Values.OrderBy(t => t.Date).ToList()) {
          stream.WriteLine(string.Join(";",
            track.Date.ToString("dd.MM.yyyy"),
            track.Tour,
            track.Vehicle,
            track.Distance.ToGermanString(2),
            track.Duration.ToGermanString(1),
            track.Weight.ToGermanString(1),
            track.NrOfStops.ToString(),
            track.NrOfDumps.ToString()
            ));
        }
      }

      return tracks.Count;
    }
  }
}
