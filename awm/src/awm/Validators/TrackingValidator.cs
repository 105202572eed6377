/*
 * Rejects trackings whose Recorded year is 1970 or earlier.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Validators {
  public class TrackingValidator : LayerObjectValidator<Tracking> {

    protected override void ValidateSpecific(Tracking tracking) {

      // The test is <=, so any date in 1970 fails and 1971 is the first accepted year.
      if (tracking.Recorded.Year <= 1970) {
        throw new ValidationException("Das Datum der Aufzeichnung ist zu alt, es sind nur Daten nach 1970 zulässig", "Recorded");
      }
    }
  }
}
