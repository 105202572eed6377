/*
 * Skips deleted tours and, when a start date is set, requires its day of week to equal the tour's
 * Weekday.
 */
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library;
using System;

namespace zalnetec.awm.Validators
{
  public class TourValidator : LayerObjectValidator<Tour> {

    protected override void ValidateSpecific(Tour item) {

      // Deleted tours pass without any tour-specific check.
      if (item.IsDeleted)
        return;

      // DateTime.MinValue counts as no start date, so the weekday rule is skipped.
      if (item.StartDate != DateTime.MinValue) {
        if (item.StartDate.DayOfWeek != item.Weekday) {
          throw new ValidationException("Fehler in der Tour '" + item.Name + "'. Der Wochentag des Startdatums der Tour passt nicht mit dem eingestellten Wochentag der Tour überein!");
        }
      }
    }
  }
}
