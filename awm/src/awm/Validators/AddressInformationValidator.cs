/*
 * Rejects an address that lacks a street, house number, zip code, city or country by throwing a
 * ValidationException with a German message; the checks run in that order, so only the first
 * missing field is reported.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Visuals.Validation;
using Zalnetec.Library;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Validators
{
    public class AddressInformationValidator : IValidator<AddressInformation>
    {
        public void Validate(AddressInformation item)
        {
            // IsNullOrEmpty lets whitespace-only values such as " " pass, so a blank street counts
            // as present.
            if (string.IsNullOrEmpty(item.Street))
                throw new ValidationException("Die Adresse benötigt einen Straßennamen");
            if (string.IsNullOrEmpty(item.Housenumber))
                throw new ValidationException("Die Adresse benötigt eine Hausnummer");
            if (string.IsNullOrEmpty(item.Zipcode))
                throw new ValidationException("Die Adresse benötigt eine Postleitzahl");
            if (string.IsNullOrEmpty(item.City))
                throw new ValidationException("Die Adresse benötigt einen Stadtnamen");
            // Country.Unknown is the SyraLor value for an unset country.
            if (item.Country == Zennetia.SyraLor.Country.Unknown)
                throw new ValidationException("Die Adresse benötigt ein Land");
        }
    }
}
