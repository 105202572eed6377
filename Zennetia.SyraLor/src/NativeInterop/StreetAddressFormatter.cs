/*
 * Formats street address data with the shared AddressFormatterBase machinery, reading its format
 * groups and countries from the "text-line-street" section of the configuration. GetAddressValue
 * turns the street address, city, state, post code, country and location of an IStreetAddressData
 * into text, and null strings become empty. Unlike the one-line formatter, GetLines and
 * GetLinesWithCountry return the formatted lines as they are, without splitting at commas. Each
 * constructor runs Initialize before loading.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;

namespace NativeInterop
{
    internal class StreetAddressFormatter : AddressFormatterBase
    {
        /// <summary>
        /// Uses AddressFormatter.DefaultConfiguration as the configuration path.
        /// </summary>
        public StreetAddressFormatter() : this(AddressFormatter.DefaultConfiguration) {}

        public StreetAddressFormatter(string configFilePath)
        {
            Initialize();
            LoadFromXml(configFilePath);
        }

        public StreetAddressFormatter(XmlDocument doc)
        {
            Initialize();
            LoadAddressFormats(doc);
        }

        protected override void LoadDefinitions()
        {
            // A field added here also needs a case in GetAddressValue, where any unmatched field
            // throws ArgumentException.
            FormatFields = new List<AddressField>
                             {
                                 AddressField.PostCode,
                                 AddressField.Region,
                                 AddressField.State,
                                 AddressField.City,
                                 AddressField.StreetAddress,
                                 AddressField.Country,
                                 AddressField.Location
                             };
        }

        /// <summary>
        /// cultureName is ignored, and each of the six labels maps to itself.
        /// </summary>
        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            return new Dictionary<string, string>
                       {
                           {"StreetAddress", "StreetAddress"},
                           {"City", "City"},
                           {"State", "State"},
                           {"PostCode", "PostCode"},
                           {"Location", "Location"},
                           {"Country", "Country"}
                       };
        }

        /// <summary>
        /// A null address, or any address that is not an IStreetAddressData, throws
        /// ArgumentException.
        /// </summary>
        private IStreetAddressData GetStreetAddressData(IAddressData address)
        {
            if (address is IStreetAddressData)
                return (IStreetAddressData) address;
            throw new ArgumentException("StreetAddressFormatter requires an IStreetAddressData object.");
        }

        protected override string GetAddressValue(IAddressData address, AddressField field)
        {
            var streetData = GetStreetAddressData(address);

            switch (field)
            {
                case AddressField.StreetAddress:
                    // Null string properties are returned as empty strings.
                    return streetData.StreetAddress ?? string.Empty;
                case AddressField.State:
                    return streetData.State ?? string.Empty;
                case AddressField.PostCode:
                    return streetData.PostCode ?? string.Empty;
                case AddressField.Location:
                    return streetData.Location.ToString();
                case AddressField.City:
                    return streetData.City ?? string.Empty;
                case AddressField.Country:
                    // Country.Unknown yields an empty string, while other countries go through
                    // CountryToString.
                    return streetData.Country == Country.Unknown ? string.Empty : CountryToString.ToString(streetData.Country);
                default:
                    throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field));
            }
        }

        protected override void LoadFormatGroups(XmlDocument doc)
        {
            // Selects the "text-line-street" section for format groups, and LoadCountries uses the
            // same key.
            LoadFormatGroups(doc, "text-line-street");
        }

        protected override void LoadCountries(XmlDocument doc)
        {
            LoadCountries(doc, "text-line-street");
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            // The two line methods differ only in the AddressFormatType they pass, Lines or
            // LinesWithCountry.
            return FormatAddressLines(address, cultureName, AddressFormatType.Lines);
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            return FormatAddressLines(address, cultureName, AddressFormatType.LinesWithCountry);
        }
    }
}
