/*
 * Requires each vehicle to have a Euroclass and a Plate, naming the vehicle in the error message.
 */
using zalnetec.awm.Vehicles;
using Zalnetec.Library;
using System;

namespace zalnetec.awm.Validators {
  public class VehicleValidator : LayerObjectValidator<Vehicle> {
    protected override void ValidateSpecific(Vehicle item) {
      if (item.Euroclass == null)
        throw new ValidationException(String.Format("Das Fahrzeug '{0}' benötigt eine Euroklasse", item.Name), nameof(item.Euroclass));

      // Only null or empty counts as missing, so a plate made of spaces passes.
      if (String.IsNullOrEmpty(item.Plate))
        throw new ValidationException(String.Format("Das Fahrzeug '{0}' benötigt ein amtliches Kennzeichen", item.Name), nameof(item.Plate));
    }
  }
}
