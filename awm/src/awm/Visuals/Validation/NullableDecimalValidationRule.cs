using Zalnetec.Library.Extensions;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace zalnetec.awm.Visuals.Validation
{
    /// <summary>
    /// Validierungsregel, welche NULL-able Dezimalwerte erlaubt
    /// </summary>
    public class NullableDecimalValidationRule : ValidationRule
    {
        public decimal Minimum { get; set; } = decimal.MinValue;
        public decimal Maximum { get; set; } = decimal.MaxValue;
        /// <summary>
        /// decimal.Round accepts only 0 to 28 places, so values outside that range make the
        /// rounding check below throw.
        /// </summary>
        public int DecimalPlaces { get; set; } = 28;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null here and is therefore accepted as empty.
            var text = value as string;

            // Erlaube null/leer als gültigen Wert
            if (string.IsNullOrWhiteSpace(text))
                return ValidationResult.ValidResult;

            try
            {
                // Konvertiere den Text in eine Dezimalzahl
                var number = (decimal)text.ToDouble();

                // Prüfe den Wertebereich
                if (number < Minimum || number > Maximum)
                {
                    return new ValidationResult(false,
                        $"Der Wert muss zwischen {Minimum} und {Maximum} liegen.");
                }

                // Prüfe die Anzahl der Nachkommastellen
                if (decimal.Round(number, DecimalPlaces) != number)
                {
                    return new ValidationResult(false,
                        $"Es sind maximal {DecimalPlaces} Nachkommastellen erlaubt.");
                }

                return ValidationResult.ValidResult;
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Bitte geben Sie eine Dezimalzahl ein.");
            }
            catch (OverflowException)
            {
                return new ValidationResult(false, "Die eingegebene Zahl ist zu groß.");
            }
        }
    }
}
