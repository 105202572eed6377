/*
 * Validates locations with base-class checks only; the location-specific step adds nothing.
 */
namespace zalnetec.awm.Validators {
  public class LocationValidator: LayerObjectValidator<awm.Geographic.Locations.Location> {
    protected override void ValidateSpecific(Geographic.Locations.Location item) { }
  }
}
