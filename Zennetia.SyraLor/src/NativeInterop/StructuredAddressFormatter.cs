/*
 * Formats structured address data with the shared AddressFormatterBase machinery and the
 * "text-line-structured" section of the configuration. In this data the street number, street
 * names, unit, building, suburb, city, county, state and post code are held as separate
 * properties. GetAddressValue maps each format field to one property of an IStructuredAddressData
 * and turns null into an empty string. The line methods return the formatted lines unchanged. The
 * constructors taking a document and a path both run Initialize before loading.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;

namespace NativeInterop
{
    /// <summary>
    /// Address formatter for structured address data
    /// </summary>
    internal class StructuredAddressFormatter : AddressFormatterBase
    {
        /// <summary>
        /// Uses AddressFormatter.DefaultConfiguration as the configuration path.
        /// </summary>
        public StructuredAddressFormatter() : this(AddressFormatter.DefaultConfiguration){}

        public StructuredAddressFormatter(XmlDocument doc)
        {
            Initialize();
            LoadAddressFormats(doc);
        }

        public StructuredAddressFormatter(string configFilePath)
        {
            Initialize();
            LoadFromXml(configFilePath);
        }
        
        protected override void LoadDefinitions()
        {
            // A field added here also needs a case in GetAddressValue, where any field without one
            // throws ArgumentException.
            FormatFields = new List<AddressField>
                             {
                                 AddressField.PostCode,
                                 AddressField.State,
                                 AddressField.Region,
                                 AddressField.County,
                                 AddressField.City,
                                 AddressField.Suburb,
                                 AddressField.Building,
                                 AddressField.Name,
                                 AddressField.Number,
                                 AddressField.Units,
                                 AddressField.Unit,
                                 AddressField.Country,
                                 AddressField.Location
                             };
        }

        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            // cultureName is ignored, and each label maps to itself. These keys, such as
            // StreetNumber and StreetNames, differ from the AddressField names used in
            // FormatFields, such as Number and Name.
            return new Dictionary<string, string>
                       {
                           {"Building", "Building"},
                           {"Units", "Units"},
                           {"Unit", "Unit"},
                           {"StreetNumber", "StreetNumber"},
                           {"MinStreetNumber", "MinStreetNumber"},
                           {"MaxStreetNumber", "MaxStreetNumber"},
                           {"StreetNames", "StreetNames"},
                           {"Subregions", "Subregions"},
                           {"City", "City"},
                           {"Regions", "Regions"},
                           {"PostCode", "PostCode"},
                           {"County", "County"},
                           {"State", "State"},
                           {"Suburb", "Suburb"}
                       };
        }

        private IStructuredAddressData GetStructuredAddressData(IAddressData address)
        {
            // A null address, or any address that is not an IStructuredAddressData, throws
            // ArgumentException.
            if (address is IStructuredAddressData) return address as IStructuredAddressData;

            throw new ArgumentException("StructuredAddressFormatter requires an IStructuredAddressData object.");
        }
        
        protected override string GetAddressValue(IAddressData address, AddressField field)
        {
            var structuredData = GetStructuredAddressData(address);
  
            switch (field)
            {
                // The Number field reads StreetNumber, and null becomes empty.
                case AddressField.Number:
                    return structuredData.StreetNumber ?? string.Empty;
                case AddressField.Name:
                    // Only the first street name is used. StreetNames of ["Main St", "High St"]
                    // gives "Main St", while a null or empty array gives an empty string.
                    if (structuredData.StreetNames == null || structuredData.StreetNames.Length == 0)
                        return string.Empty;
                    return structuredData.StreetNames[0];
                case AddressField.State:
                    return structuredData.State ?? string.Empty;
                case AddressField.PostCode:
                    return structuredData.PostCode ?? string.Empty;
                case AddressField.Location:
                    return structuredData.Location.ToString();
                case AddressField.City:
                    return structuredData.City ?? string.Empty;
                case AddressField.Country:
                    // Country.Unknown yields an empty string, while other countries go through
                    // CountryToString.
                    return structuredData.Country == Country.Unknown ? string.Empty : CountryToString.ToString(structuredData.Country);
                case AddressField.County:
                    return structuredData.County ?? string.Empty;
                case AddressField.Unit:
                    return structuredData.Unit ?? string.Empty;
                case AddressField.Building:
                    return structuredData.Building ?? string.Empty;
                case AddressField.Suburb:
                    // Unit, Building and Suburb follow the same rule, with a null property read as
                    // an empty string.
                    return structuredData.Suburb ?? string.Empty;
                default:
                    throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field as object));
            }
        }
        
        protected override void LoadFormatGroups(XmlDocument doc)
        {
            // Selects this formatter's "text-line-structured" section for format groups, and
            // LoadCountries uses the same key.
            LoadFormatGroups(doc, "text-line-structured");
        }

        protected override void LoadCountries(XmlDocument doc)
        {
            LoadCountries(doc, "text-line-structured");
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            // The two line methods differ only in the AddressFormatType passed.
            return FormatAddressLines(address, cultureName, AddressFormatType.Lines);
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            return FormatAddressLines(address, cultureName, AddressFormatType.LinesWithCountry);
        }
    }
}
