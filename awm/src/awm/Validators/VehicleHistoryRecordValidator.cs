/*
 * Validates history records with ValidateName off. A record needs a vehicle that already has an
 * id, and a tour, when present, must have one too.
 */
using zalnetec.awm.Vehicles;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
  public class VehicleHistoryRecordValidator: LayerObjectValidator<zalnetec.awm.Vehicles.VehicleHistoryRecord> {
    public VehicleHistoryRecordValidator() : base() {
      this.ValidateName = false;
    }
    protected override void ValidateSpecific(VehicleHistoryRecord item) {
      if (item.Vehicle == null)
        throw new ValidationException("Der Fahrzeug-History-Eintrag benötigt ein Fahrzeug");

      // Runs after the null check, so HasId is never read on a missing vehicle.
      if (!item.Vehicle.HasId)
        throw new ValidationException("Der Fahrzeug-History-Eintrag benötigt ein bereits gespeichertes Fahrzeug");

      // A record without a tour is valid.
      if (item.Tour != null)
        if (!item.Tour.HasId)
          throw new ValidationException("Der Fahrzeug-History-Eintrag benötigt eine bereits gespeicherte Tour");
    }
  }
}
