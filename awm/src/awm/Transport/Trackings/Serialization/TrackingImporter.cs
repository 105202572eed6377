using System;
using System.IO;
using zalnetec.awm.Configuration;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.IO;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings.Serialization {
  /// <summary>
  /// Importer für Trackings
  /// </summary>
  public class TrackingImporter {

    /// <summary>
    /// Tracking importieren
    /// </summary>
    /// <param name="serializer">Der zu verwendende Serializer</param>
    /// <param name="filename">Der Dateiname</param>
    /// <returns>Ein Tracking</returns>
    public Tracking Import(ITrackingSerializer serializer, string filename) {
      // Fills in defaults that the file may not provide. After this, Name and Recorded are set
      // whenever the tracking has at least one waypoint.
      Tracking newTracking = serializer.Read(filename);

      // Name der Tour
      if (string.IsNullOrEmpty(newTracking.Name)) {
        // Without a name in the file, the file name without its extension is used, e.g.
        // "C:\t\Tour12.csv" gives "Tour12".
        newTracking.Name = Path.GetFileNameWithoutExtension(filename);
      }

      // Zeitspanne der Tour
      if (newTracking.Recorded.Equals(DateTime.MinValue) && newTracking.Count > 0) {
        // Recorded stays MinValue for an empty tracking.
        newTracking.Recorded = newTracking[0].Time;
      }

      // Waypoint durations are computed after the defaults are applied, using the configured
      // search radius.
      TrackingHelper.CalculateWaypointDurations(newTracking, PrisatraLibraryConfiguration.Instance.Analysis.SearchRadiusForWaypointDurationCalculation);

      return newTracking;
    }

  }

}
