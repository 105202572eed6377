/*
 * Collects waypoint comments as TrackingComment objects and exports them to an Excel sheet. Get
 * loads every waypoint with a non-empty comment from the database for a day range and an optional
 * fraction, sorted by date, tour and time. Generate builds a single comment from an in-memory
 * waypoint. Both set the Google Maps link from the position and leave the address empty.
 * ExportXlsx can first fill addresses through ReverseGeocode, then writes one row per comment and
 * reports messages and progress through the inherited Verbose events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using zalnetec.awm.Database;
using zalnetec.awm.Gis;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Serialization;
using System.Text;
using Zalnetec.Library.Database;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Transport.Trackings.Serialization {
  public class TrackingCommentExporter : Zalnetec.Library.Controllers.Verbose {

    // Die Ressourcen
    ResourceManager resources;

    public TrackingCommentExporter(ResourceManager resources) : base(false) {
      this.resources = resources;
    }

    /// <summary>
    /// When reverseGeocode is set, addresses are resolved for every comment before the table is
    /// built. Without it, the address column holds whatever Address was already set, which is an
    /// empty AddressInformation for comments loaded by Get or built by Generate.
    /// </summary>
    public void ExportXlsx(string filename, IReadOnlyCollection<TrackingComment> comments, bool reverseGeocode) {
      // Geocoding replaces Address on the caller's comment objects, so the change stays after the
      // export. A comment whose lookup fails keeps the address it had.
      if (reverseGeocode) {
        foreach (TrackingComment tc in comments) {
          ReverseGeocode(tc);
        }
      }
      OnMessageAnnounced("Datei wird exportiert");

      var dt = new DataTable();
      dt.Columns.Add("Datum");
      dt.Columns.Add("Fahrzeug");
      dt.Columns.Add("Tour");
      dt.Columns.Add("Uhrzeit");
      dt.Columns.Add("Kommentar");
      dt.Columns.Add("Adresse");
      dt.Columns.Add("Google Maps Link");

      // Rows follow the enumeration order of comments; Get already returns them sorted.
      foreach (TrackingComment tc in comments) {
        var row = dt.NewRow();

        row["Datum"] = tc.TrackingDate.ToString("dd.MM.yyyy");
        row["Fahrzeug"] = tc.VehicleName;
        row["Tour"] = tc.TourName;
        row["Uhrzeit"] = tc.WaypointTime.ToString("HH:mm:ss");
        row["Kommentar"] = tc.Comment;
        // Address must not be null here; Get and Generate both set an empty AddressInformation.
        row["Adresse"] = tc.Address.FullAddress;
        row["Google Maps Link"] = tc.GoogleMapsLink;

        dt.Rows.Add(row);
      }

      IDataSerializer serializer = new DataTableExcelSerializer();
      serializer.Write(dt, filename, headerIncluded: false, sheetName: "Kommentare");

      OnMessageAnnounced("Datei wurde exportiert");
      // Progress is set to 100 only after the file has been written.
      OnProgressChanged(100);
    }

    /// <summary>
    /// The day filter compares only the date part of tracking.recorded with an inclusive BETWEEN on
    /// yyyy-MM-dd strings, so the time parts of filterFrom and filterUntil are ignored. With from
    /// and until on the same day, that whole day is returned.
    /// </summary>
    public IEnumerable<TrackingComment> Get(Fraction filterFraction, DateTime filterFrom, DateTime filterUntil) {
      List<TrackingComment> res = new List<TrackingComment>();
      using (var con = ((PrisatraDatabaseFacade) resources.Database).GetConnection()) {
        using (var cmd = con.CreateCommand()) {

          cmd.CommandText = string.Format(
              @"SELECT 
                                w.latitude AS waypointLatitude,
                                w.longitude AS waypointLongitude, 
                                w.id AS waypointId,
                                w.time AS waypointTime,
                                w.comment AS waypointComment, 
                                w.id_tracking AS trackingId,
                                v.id AS vehicleId,
                                v.name AS vehicleName,
                                t0.id AS tourId,
                                t0.name AS tourName,
                                t.recorded AS trackingRecorded from waypoint w 
                INNER JOIN tracking t ON t.id = w.id_tracking
                INNER JOIN vehicle v ON t.id_vehicle = v.id
                INNER JOIN tour t0 ON t0.id = t.id_tour
                where w.comment IS NOT NULL and w.comment != '' AND
                (date(t.recorded) BETWEEN '{0}' AND '{1}'
                 )", filterFrom.ToString("yyyy-MM-dd"), filterUntil.ToString("yyyy-MM-dd"));

          if (filterFraction != null)
          {
            // A tour matches if the fraction is its first or its second fraction.
            cmd.CommandText += " AND (t0.id_first_fraction = " + filterFraction.Id + " OR t0.id_second_fraction = " + filterFraction.Id + ")";
          }
		  
          var adapter = cmd.CreateDataAdapter();
          var ds = new DataSet();
          adapter.Fill(ds);
          for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {
            var row = ds.Tables[0].Rows[i];
            TrackingComment tc = new TrackingComment();
            tc.Comment = row.GetString("waypointComment");
            tc.Position = new LatLon(row.GetDouble("waypointLatitude"), row.GetDouble("waypointLongitude"));
            tc.TourId = row.GetInt("tourId");
            tc.TourName = row.GetString("tourName");
            // Dates that cannot be read become DateTime.MinValue, so such comments sort first.
            tc.TrackingDate = row.GetValidDateOrMinValue("trackingRecorded");
            tc.TrackingId = row.GetInt("trackingId");
            tc.VehicleId = row.GetInt("vehicleId");
            tc.VehicleName = row.GetString("vehicleName");
            tc.WaypointTime = row.GetValidDateOrMinValue("waypointTime");
            tc.WaypointId = row.GetInt("waypointId");
            // GenerateGoogleMapsLink reads Position, so Position has to be assigned before this
            // call.
            tc.GenerateGoogleMapsLink();
            tc.Address = new AddressInformation();
            res.Add(tc);

            // Progress is reported once per loaded row, relative to the total number of rows.
            OnProgressChanged(i, ds.Tables[0].Rows.Count, true);
          }
        }
      }
      // Sorting is by tracking date, then tour id, then waypoint time; the result is a lazily
      // ordered view over the filled list.
      return res.OrderBy(tc => tc.TrackingDate).ThenBy(tc => tc.TourId).ThenBy(tc => tc.WaypointTime);
    }


    /// <summary>
    /// Builds a comment from an in-memory waypoint. The waypoint must have a Tracking with a Tour
    /// and a Vehicle. The address is empty, as for comments loaded by Get.
    /// </summary>
    public TrackingComment Generate(TrackingWaypoint wp) {
      var tc = new TrackingComment();
      tc.Comment = wp.Comment;
      tc.Position = wp.Position;
      tc.TourId = wp.Tracking.Tour.Id;
      tc.TourName = wp.Tracking.Tour.Name;
      tc.VehicleId = wp.Tracking.Vehicle.Id;
      tc.VehicleName = wp.Tracking.Vehicle.Name;
      tc.TrackingId = wp.Tracking.Id;
      tc.WaypointId = wp.Id;
      tc.WaypointTime = wp.Time;
      tc.TrackingDate = wp.Tracking.Recorded;
      // As in Get, the link is built only after Position is set.
      tc.GenerateGoogleMapsLink();
      tc.Address = new AddressInformation();
      return tc;
    }

    /// <summary>
    /// A new geocoding service is created on each call and only accepts matches within 100 metres.
    /// Any exception is swallowed, and Address keeps its previous value.
    /// </summary>
    public void ReverseGeocode(TrackingComment tc) {
      try {
        ZalnetecGeoCodingService service = new ZalnetecGeoCodingService(maxDistanceInMetersForReverseGeocoding: 100);
        tc.Address = service.ReverseGeoCode(tc.Position);
      }
      catch (Exception) {
        // nothing to do, the comment can still be exported, just the address will be missing
      }
    }

  }

  /// <summary>
  /// Plain data holder for one comment row, filled by Get or Generate and read by ExportXlsx.
  /// </summary>
  public class TrackingComment {
    public int TrackingId {
      get; set;
    }

    public int VehicleId {
      get; set;
    }

    public DateTime TrackingDate {
      get; set;
    }

    public DateTime WaypointTime {
      get; set;
    }

    public LatLon Position {
      get; set;
    }

    public AddressInformation Address {
      get; set;
    }

    public string VehicleName {
      get; set;
    }

    public string TourName {
      get; set;
    }

    public int TourId {
      get; set;
    }

    public string Comment {
      get; set;
    }

    public string GoogleMapsLink {
      get; set;
    }

    public void GenerateGoogleMapsLink() {
      // Coordinates are formatted with the invariant culture so that a decimal point separates the
      // digits. A comma already separates latitude from longitude in the query.
      GoogleMapsLink = string.Format("https://www.google.at/maps?q=loc:{0},{1}", Position.Lat.ToInvariantString(), Position.Lon.ToInvariantString());
    }

    public int WaypointId {
      get; set;
    }



  }
}
