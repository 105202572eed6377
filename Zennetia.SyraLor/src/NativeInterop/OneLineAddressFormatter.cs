/*
 * Formats one-line address data with the shared AddressFormatterBase machinery, reading its format
 * groups and countries from the "text-line-single" section of the configuration. GetAddressValue
 * turns the full address, country and location of an IOneLineAddressData into text. GetLines and
 * GetLinesWithCountry then break every formatted line at its commas, so each part comes back as a
 * separate trimmed line. Each constructor calls Initialize before loading the configuration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;

namespace NativeInterop
{
    internal class OneLineAddressFormatter : AddressFormatterBase
    {
        /// <summary>
        /// Uses AddressFormatter.DefaultConfiguration as the configuration path.
        /// </summary>
        public OneLineAddressFormatter() : this(AddressFormatter.DefaultConfiguration) {}

        public OneLineAddressFormatter(string configFilePath)
        {
            Initialize();
            LoadFromXml(configFilePath);
        }

        public OneLineAddressFormatter(XmlDocument doc)
        {
            Initialize();
            LoadAddressFormats(doc);
        }

        protected override void LoadDefinitions()
        {
            // Lists exactly the fields GetAddressValue can answer. A field added here also needs a
            // case there, or it falls to the default branch, which throws.
            FormatFields = new List<AddressField>
                             {
                                 AddressField.FullAddress,
                                 AddressField.Country,
                                 AddressField.Location
                             };
        }

        /// <summary>
        /// A null address, or any IAddressData that is not an IOneLineAddressData, fails the is
        /// test and throws ArgumentException.
        /// </summary>
        private static IOneLineAddressData GetOneLineAddressData(IAddressData address)
        {
            if (address is IOneLineAddressData)
                return (IOneLineAddressData) address;
            
            throw new ArgumentException("OneLineAddressFormatter requires an IOneLineAddressData object.");
        }

        protected override string GetAddressValue(IAddressData address, AddressField field)
        {
            var data = GetOneLineAddressData(address);

            switch (field)
            {
                case AddressField.Country:
                    // Country.Unknown renders as an empty string, while any other country goes
                    // through CountryToString.
                    return data.Country == Country.Unknown ? string.Empty : CountryToString.ToString(data.Country);
                case AddressField.FullAddress:
                    // A null full address becomes an empty string.
                    return data.FullAddress ?? string.Empty;
                case AddressField.Location:
                    return data.Location.ToString();
                default:
                    throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field));
            }
        }

        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            // cultureName is ignored, and each label maps to itself for every culture.
            return new Dictionary<string, string>
                       {
                           {"FullAddress", "FullAddress"},
                           {"Country", "Country"},
                           {"Location", "Location"}
                       };
        }

        protected override void LoadFormatGroups(XmlDocument doc)
        {
            // The "text-line-single" key selects this formatter's section of the configuration for
            // format groups, and LoadCountries uses the same key.
            LoadFormatGroups(doc, "text-line-single");
        }

        protected override void LoadCountries(XmlDocument doc)
        {
            LoadCountries(doc, "text-line-single");
        }

        /// <summary>
        /// Example: the lines "12 Main St, Springfield" and "USA" become "12 Main St",
        /// "Springfield" and "USA". An empty line stays as one empty entry.
        /// </summary>
        private static List<string> SplitRetrievedLines(List<string> lines)
        {
            var retval = new List<string>();
            foreach (var line in lines)
            {
                var split = line.Split(',');
                for (int i = 0; i < split.Length; i++)
                    split[i] = split[i].Trim();

                retval.AddRange(split);
            }

            return retval;
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            return SplitRetrievedLines(FormatAddressLines(address, cultureName, AddressFormatType.Lines));
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            // Differs from GetLines only in the AddressFormatType passed before the comma split.
            return SplitRetrievedLines(FormatAddressLines(address, cultureName, AddressFormatType.LinesWithCountry));
        }
    }
}
