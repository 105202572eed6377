/*
 * Holds a distance in km together with a travel time, checks both for usable values, and prints
 * them as km plus hours or minutes.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System;

namespace zalnetec.awm.Transport {
  public class DistanceAndDuration : IdObject {
    public DistanceAndDuration() {
      Distance = 0;
      Duration = TimeSpan.Zero;
    }

    public DistanceAndDuration(double distance, TimeSpan duration) {
      Distance = distance;
      Duration = duration;
    }

    /// <summary>
    /// Gets or sets the distance in km
    /// </summary>
    public double Distance { get; set; }

    /// <summary>
    /// Gets or sets the duration
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Validation of DistanceAndDuration
    /// </summary>
    public void Validate() {
      if (double.IsInfinity(Distance) || double.IsNaN(Distance))
        throw new ValidationException("Die Distanz ist ungültig", nameof(Distance));

      // A zero duration is invalid, so an object from the parameterless constructor fails Validate
      // until Duration is set.
      if (Duration == TimeSpan.Zero || Duration == TimeSpan.MinValue || Duration == TimeSpan.MaxValue)
        throw new ValidationException("Die Dauer ist ungültig", nameof(Duration));
    }

    public override string ToString() {
      // Above one hour TotalHours is printed, so 90 minutes gives 1.5 h; otherwise the Minutes
      // component is printed, so 45 minutes gives 45 min.
      return $"{Distance.ToInvariantString()} km {(Duration.TotalHours > 1 ? $"{Duration.TotalHours.ToInvariantString()} h" : $"{Duration.Minutes} min")}";
    }
  }
}
