using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using System.Linq;

namespace zalnetec.awm.Geographic.Addresses
{
    /// <summary>
    /// A class containing the german country names.
    /// </summary>
    public static class CountryNames
    {
        public const string DE_Austria = "Österreich";
        public const string DE_AT = "AT";

        public const string DE_Germany = "Deutschland";
        public const string DE_DE = "DE";

        public const string DE_France = "Frankreich";

        public const string DE_Switzerland = "Schweiz";
        public const string DE_CH = "CH";

        public const string DE_Unknown = "Unbekannt";


        /// <summary>
        /// Names and ISO codes both map to a country, but only full names map back.
        /// </summary>
        private static Dictionary<string, Country> nameToCountry;
        private static Dictionary<Country, string> countryToName;


        /// <summary>
        /// Class constructor.
        /// </summary>
        static CountryNames()
        {
            // Create a lookup table for all main country names
            nameToCountry = new Dictionary<string, Country>();
            countryToName = new Dictionary<Country, string>();

            // Add all default names
            nameToCountry.Add(DE_Austria, Country.Austria);
            nameToCountry.Add(DE_AT, Country.Austria);

            nameToCountry.Add(DE_Germany, Country.Germany);
            nameToCountry.Add(DE_DE, Country.Germany);

            nameToCountry.Add(DE_France, Country.France);

            nameToCountry.Add(DE_Switzerland, Country.Switzerland);
            nameToCountry.Add(DE_CH, Country.Switzerland);

            nameToCountry.Add(DE_Unknown, Country.Unknown);

            countryToName.Add(Country.Austria, DE_Austria);
            countryToName.Add(Country.Germany, DE_Germany);
            countryToName.Add(Country.France, DE_France);
            countryToName.Add(Country.Switzerland, DE_Switzerland);
            countryToName.Add(Country.Unknown, DE_Unknown);
        }

        /// <summary>
        /// Convert a country code to it's German name.
        /// </summary>
        public static string ToString(Country country)
        {
            if (countryToName.ContainsKey(country))
            {
                return countryToName[country];
            }

            // Countries without a German name fall back to the library's own name.
            return CountryToString.ToString(country);
        }

        /// <summary>
        /// Convert the passed country name to the ENUM type.
        /// 
        /// Converts passed "Österreich" oder "AT" zu Country.Austria
        /// 
        /// </summary>
        public static Country ToCountry(string name, Country fallbackValue = Country.Unknown)
        {
            Country result = fallbackValue;

            // Null, empty or blank input gives the fallback; unknown non-empty names throw instead
            // of using it.
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                return fallbackValue;
            }

            if (nameToCountry.ContainsKey(name))
            {
                return nameToCountry[name];
            }
            else if (Enum.TryParse(name, out result))
            {
                return result;
            }

            throw new Exception(string.Format("Der Name {0} konnte nicht übersetzt werden.", name));
        }

        /// <summary>
        /// Gets all names of countries.
        /// </summary>
        public static string[] GetAllNames()
        {
            return nameToCountry.Keys.ToArray();

        }

        /// <summary>
        /// Gets all names of countries
        /// </summary>
        public static Country[] GetAllCountries()
        {
            return countryToName.Keys.ToArray();
        }

    }
}
