using System;
using System.Collections.Generic;
using System.Linq;
using global::Zalnetec.Library.Data;
using global::Zalnetec.Library.Extensions;
using global::Zalnetec.Library.Logging;
using Zennetia.SyraLor;
using Zalnetec.Library;

namespace zalnetec.awm.Geographic.Addresses
{
    /// <summary>
    /// An address as a common text representation.
    /// </summary>
    [FriendlyName("Die", "Adressdaten", "Die", "Adressdaten")]
    public class AddressInformation : StateObject
    {
        private string street = "";
        private string housenumber = "";
        private string topnumber = "";
        private string zipcode = "";
        private string city = "";
        private string district = string.Empty;
        private Country country;
        private string countryCode = string.Empty;
        private string state = string.Empty;

        // On copy-constructor that guarantees property changed notification.
        public AddressInformation()
        {
        }

        /// <summary>
        /// Copies through the setters so every field raises PropertyChanged; CountryCode follows
        /// from Country.
        /// </summary>
        public AddressInformation(AddressInformation info)
        {
            this.City = info.City;
            this.Country = info.country;
            this.Housenumber = info.Housenumber;
            this.Street = info.Street;
            this.Zipcode = info.Zipcode;

            this.Topnumber = info.Topnumber;
            this.District = info.District;
            this.State = info.State;
        }

        /// <summary>
        /// Contains a dictionary of the short country codes vs the enum type.
        /// </summary>
        static Dictionary<Country, string> CountryEnumIsoCodeMapping = new Dictionary<Country, string>()
        {
            { Country.Unknown, string.Empty },
            { Country.Austria, "AT" },
            { Country.Germany, "DE" },
            { Country.Switzerland, "CH" },
            { Country.Liechtenstein, "LI" },
            { Country.Italy, "IT" },            
        };


        /// <summary>
        /// An instance with no values, ie not specified at all.
        /// </summary>
        public static readonly AddressInformation Empty;
        /// <summary>
        /// Empty is one shared, mutable instance; its setters can still change it for every user.
        /// </summary>
        static AddressInformation()
        {
            Empty = new AddressInformation();
            Empty.City = string.Empty;
            Empty.Country = Country.Unknown;
            Empty.Housenumber = string.Empty;
            Empty.Street = string.Empty;
            Empty.Zipcode = string.Empty;

            Empty.Topnumber = string.Empty;
            Empty.District = string.Empty;
            Empty.State = string.Empty;
        }

        /// <summary>
        /// Removes whitespaces from the start and end of all values.
        /// </summary>
        public void Trim()
        {
            // Only fields that need trimming are assigned, so untouched fields don't become dirty
            // or raise events.
            if (Street.HasStartingEndingWhitespaces())
            {
                Street = Street.Trim();
            }

            if (Housenumber.HasStartingEndingWhitespaces())
            {
                Housenumber = Housenumber.Trim();
            }

            if (Zipcode.HasStartingEndingWhitespaces())
            {
                Zipcode = Zipcode.Trim();
            }

            if (City.HasStartingEndingWhitespaces())
            {
                City = City.Trim();
            }

            if (Topnumber.HasStartingEndingWhitespaces())
            {
                Topnumber = Topnumber.Trim();
            }

            if (District.HasStartingEndingWhitespaces())
            {
                District = District.Trim();
            }

            if (State.HasStartingEndingWhitespaces())
            {
                State = State.Trim();
            }
        }

        /// <summary>
        /// Street
        /// </summary>
        public string Street
        {
            get
            {
                return street;
            }
            set
            {
                street = value;
                SetDirty();
                OnPropertyChanged("Street");
            }
        }

        /// <summary>
        /// House number
        /// </summary>
        public string Housenumber
        {
            get
            {
                return housenumber;
            }
            set
            {
                housenumber = value;
                SetDirty();
                OnPropertyChanged("Housenumber");
            }
        }

        /// <summary>
        /// Get only the numeric part (without subnumber) that is in the housenumber.
        /// </summary>
        public int HousenumberWithoutSubnumber
        {
            get
            {
                // Reads leading digits only: "12a" gives 12, "a12" gives 0, and an empty
                // housenumber gives 0.
                string leadingDigits = "";
                foreach (char c in housenumber)
                {
                    if (char.IsDigit(c))
                    {
                        leadingDigits += c;
                    }
                    else
                    {
                        break;
                    }
                }

                return leadingDigits.ToInt(0);
            }
        }

        /// <summary>
        /// Get the subnumber part of the housenumber, starting at its first letter.
        /// </summary>
        public string HousenumberSubnumber
        {
            get
            {
                string subnumber = "";
                for (int i = 0; i < housenumber.Length; i++)
                {
                    // Takes everything from the first letter on: "12a" gives "a", "12 b-3" gives
                    // "b-3".
                    if (char.IsLetter(housenumber[i]))
                    {
                        subnumber += housenumber.Substring(i, housenumber.Length - i);
                        break;
                    }
                }

                return subnumber;
            }
        }

        /// <summary>
        /// Top number
        /// </summary>
        public string Topnumber
        {
            get
            {
                return topnumber;
            }
            set
            {
                topnumber = value;
                SetDirty();
                OnPropertyChanged("Topnumber");
            }
        }

        /// <summary>
        /// Zip code
        /// </summary>
        public string Zipcode
        {
            get
            {
                return zipcode;
            }
            set
            {
                zipcode = value;
                SetDirty();
                OnPropertyChanged("Zipcode");
            }
        }

        /// <summary>
        /// City
        /// </summary>
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
                SetDirty();
                OnPropertyChanged("City");

            }
        }

        /// <summary>
        /// City district
        /// </summary>
        public string District
        {
            get
            {
                return district;
            }
            set
            {
                district = value;
                SetDirty();
                OnPropertyChanged("District");
            }
        }

        /// <summary>
        /// Country of this address; also updates the ISO country code.
        /// </summary>
        public Country Country
        {
            get
            {
                return country;
            }
            set
            {
                country = value;
                SetDirty();
                OnPropertyChanged("Country");

                // CountryCode is kept in step with Country; countries missing from the mapping get
                // an empty code.
                countryCode = ConvertCountry(value);
                OnPropertyChanged("CountryCode");
            }
        }

        /// <summary>
        /// Country code of this address in ISO "AT", "DE", "CH" format.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return countryCode;
            }
            set
            {
                countryCode = value;
                SetDirty();
                OnPropertyChanged("CountryCode");

                // Unknown codes map to Country.Unknown, so an unmapped code stores the text but
                // sets Country to Unknown.
                country = ConvertCountry(value);
                OnPropertyChanged("Country");
            }
        }

        /// <summary>
        /// State (for US addresses only)
        /// </summary>
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                // SetDirty is called before the assignment so it can compare the old value with
                // the new one.
                SetDirty(state, value);
                state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Returns a description of this address, joining all values in a common string format.
        /// </summary>
        public override string ToString()
        {
            // Invalid addresses render as an empty string, which NameOrAddress and FullAddress
            // pass on.
            if (IsValid())
            {
                string topnumberString = "";
                if (!string.IsNullOrEmpty(topnumber))
                {
                    // No separator is added between housenumber and "TOP", so "12" and "3" give
                    // "12TOP 3".
                    topnumberString = "TOP " + topnumber;
                }

                return Street + " " + Housenumber + topnumberString + ", " + Zipcode + " " + City + ", " + CountryNames.ToString(Country);
            }

            return "";
        }

        /// <summary>
        /// Returns the full address. In an instance of <see cref="AddressInformation"/> this
        /// is a new representation of all properties as a common text string,
        /// in other classes this may have another meaning.
        /// </summary>
        public string FullAddress
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Create an instance of AddressInformation from a SyraLor address.
        /// </summary>
        public static AddressInformation From(Address address)
        {
            AddressInformation addressInfo = new AddressInformation();
            if (address != null)
            {
                addressInfo.City = address.City;
                addressInfo.Street = address.PrimaryName;
                addressInfo.Zipcode = address.PostalCode;
                addressInfo.Country = address.Country;
                // Number is converted to text as is, so an address without a number still gets
                // whatever its ToString gives.
                addressInfo.Housenumber = address.Number.ToString();
            }

            return addressInfo;
        }

        /// <summary>
        /// Searches for the search term in all fields of the address and returns true
        /// if it was found.
        /// </summary>
        public bool Contains(string searchTerm)
        {
            // Comparison is case-insensitive and treats "ß" and "ss" as equal; district and state
            // are not searched.
            string cleanText = searchTerm.ToLower().Replace("ß", "ss");
            return this.city.ToLower().Replace("ß", "ss").Contains(cleanText)
                || this.zipcode.ToLower().Replace("ß", "ss").Contains(cleanText)
                || this.street.ToLower().Replace("ß", "ss").Contains(cleanText)
                || this.Housenumber.ToLower().Replace("ß", "ss").Contains(cleanText)
                || this.Topnumber.ToLower().Replace("ß", "ss").Contains(cleanText)
                || this.country.ToString().Replace("ß", "ss").ToLower().Contains(cleanText);
        }

        /// <summary>
        /// Returns true if this instance has enough information to be considered a valid address.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(this.Street) && !string.IsNullOrEmpty(this.Housenumber) && !string.IsNullOrEmpty(this.Zipcode) && !string.IsNullOrEmpty(this.City);
        }

        /// <summary>
        /// Is USED as KEY in CompactStopState so Equals and GeHashCode methods are overrided.
        /// This calls "GetHashCode" and "Equals" everywhere, they have to be very well performing 
        /// because they are called very often.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality stays reference equality from the base class; each call logs a full stack
            // trace, which is costly on hot paths.
            this.GetLogger().Warn("AddressInformation.Equals was called: " + new System.Diagnostics.StackTrace().ToString());
            return base.Equals(obj);
        }

        /// <summary>
        /// Is USED as KEY in CompactStopState so Equals and GeHashCode methods are overrided.
        /// This calls "GetHashCode" and "Equals" everywhere, they have to be very well performing 
        /// because they are called very often.
        /// </summary>
        public override int GetHashCode()
        {
            this.GetLogger().Warn("AddressInformation.GetHashCode was called: " + new System.Diagnostics.StackTrace().ToString());
            return base.GetHashCode();
        }

        /// <summary>
        /// Creates an instance of the AddressInformation from the address string representation.
        /// </summary>
        public static AddressInformation From(string addressText)
        {
            AddressInformation result = new AddressInformation();
            // The default country is set even when the text can't be parsed, so only Country is
            // filled in.
            result.Country = global::zalnetec.awm.Configuration.PrisatraLibraryConfiguration.Instance.Maps.DefaultCountry;

            string[] parts = addressText.Split(',');
            // Only "street number, zip city" with exactly one comma is parsed; any other shape
            // returns an address with no street or city.
            if (parts.Length == 2)
            {
                // Part 0 = Straße + Hausnummer
                // Part 1 = Zipcode + Stadt
                string streetPart = parts[0];
                string cityPart = parts[1];

                // Parse Hausnummer aus dem StraßePart and set it 
                result.Housenumber = ExtractHouseNumber(streetPart).Trim();

                // Also remove the house number text part from the point text part
                int index = streetPart.IndexOf(result.Housenumber);
                // IndexOf finds the first occurrence, so a number that also appears earlier in the
                // street removes the wrong part.
                result.Street = streetPart.Remove(index, result.Housenumber.Length).Trim();

                result.Zipcode = ExtractZipcode(cityPart).Trim();

                // Also remove the zipcode text part from the point text part
                int zipcodeIndex = cityPart.IndexOf(result.Zipcode);
                // City keeps what follows the zipcode: " 1010 Wien" gives zipcode "1010" and city
                // "Wien".
                result.City = cityPart.Remove(zipcodeIndex, result.Zipcode.Length).Trim();
            }

            return result;
        }


        private static string ExtractZipcode(string cityPart)
        {
            string zipcode = "";
            for (int i = 0; i < cityPart.Length; i++)
            {
                // Leading whitespace and digits are collected until the first other character; the
                // caller trims the result.
                if (Char.IsWhiteSpace(cityPart[i]) || Char.IsDigit(cityPart[i]))
                {
                    zipcode += cityPart[i].ToString();
                }
                else
                {
                    break;
                }
            }
            return zipcode;
        }

        private static string ExtractHouseNumber(string text)
        {
            string[] splits = text.Split(' ');
            return splits[splits.Length - 1];
        }

        /// <summary>
        /// Returns true if this instance of AddressInformation
        /// refers to essentially the same address as the other object.
        /// 
        /// Therefore the street, housenumber, zipcode and city name
        /// need to be the same.
        /// </summary>
        /// <param name="other">Another instace to compare to.</param>
        /// <returns>True if the addresses are essentially a equal; otherwise false.</returns>
        public bool IsSimilarTo(AddressInformation other)
        {
            // Both sides are normalised the same way, so "Straße", "strasse" and "Str." compare
            // equal among themselves.
            string thisStreet = this.Street.ToLower().Trim().Replace("straße", "strasse").Replace("str.", "strasse");
            string thatStreet = other.Street.ToLower().Trim().Replace("straße", "strasse").Replace("str.", "strasse");

            string thisHousenumber = this.Housenumber.ToLower().Trim();
            string thatHousenumber = other.Housenumber.ToLower().Trim();

            string thisZipcode = this.Zipcode.ToLower().Trim();
            string thatZipcode = other.Zipcode.ToLower().Trim();

            string thisCity = this.City.ToLower().Trim();
            string thatCity = other.City.ToLower().Trim();

            return thisStreet.Equals(thatStreet) &&
                thisHousenumber.Equals(thatHousenumber) &&
                thisZipcode.Equals(thatZipcode) &&
                thisCity.Equals(thatCity);
        }

        /// <summary>
        /// Converts the country enum into its ISO country code.
        /// </summary>
        private static string ConvertCountry(Country countryEnum)
        {
            string result;
            if (!CountryEnumIsoCodeMapping.TryGetValue(countryEnum, out result))
            {
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Converts an ISO country code into the enum type.
        /// </summary>
        public static Country ConvertCountry(string countryCode)
        {
            Country result;
            // The reverse map is rebuilt on every call; a null code is treated as empty and maps
            // to Country.Unknown.
            if (!CountryEnumIsoCodeMapping.ToDictionary(x => x.Value, x => x.Key).TryGetValue(countryCode ?? string.Empty, out result))
            {
                return Country.Unknown;
            }

            return result;
        }
    }
}
