/*
 * Pairs street and city codes with their names and converts them to an AddressInformation with
 * only street name, city name and zipcode set; the codes are not carried over.
 */
using Zalnetec.Library.Data;

namespace zalnetec.awm.Geographic.Addresses
{
    public class StreetCityCode : IdObject
    {
        public string StreetCode { get; set; }
        public string StreetName { get; set; }
        public string Zipcode { get; set; }
        
        public string CityCode { get; set; }
        public string CityName { get; set; }

        public AddressInformation ToAddressInformation()
        {
            return new AddressInformation()
            {
                Street = StreetName,
                City = CityName,
                Zipcode= Zipcode
            };
        }
    }
}
