/*
 * Exposes one shared, lazily created address formatter and the default XML layout configuration.
 * The Default getter builds a DispatchingFormatter once under a lock and returns that same
 * instance to every later caller. The dispatcher keeps one structured, one street and one one-line
 * formatter for its whole life. Each per-address call is routed by the interface the address
 * implements. Calls that take no address (country names, labels, component order, unit strings)
 * always go to the structured formatter.
 */
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// Formats addresses for display. Default picks the formatter that fits the kind of address
    /// (structured, street or one line).
    /// </summary>
    public static class AddressFormatter
    {
        /// <summary>
        /// Private lock object, so no code outside this class can take the same lock and block or
        /// deadlock the lazy creation in Default.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Stays null until Default is first read. After that it holds the one
        /// DispatchingFormatter, and nothing shown here replaces it.
        /// </summary>
        private static IAddressFormatter defaultFormatter;

        /// <summary>
        /// The formatter used for all kinds of addresses.
        /// </summary>
        public static IAddressFormatter Default
        {
            get
            {
                // Keeps the null check and the assignment together, so two threads reading Default
                // at the same time cannot each build their own DispatchingFormatter and get
                // different instances. The lock is taken on every read, even after the instance
                // exists.
                lock (syncRoot)
                {
                    // On the first read the field is null, so a dispatcher is created and stored.
                    // Every later read finds it set and returns that same object.
                    if (defaultFormatter == null)
                        defaultFormatter = new DispatchingFormatter();
                    return defaultFormatter;
                }
            }
        }

        /// <summary>
        /// The address layouts the formatters load when no other configuration is given. Format
        /// groups hold one layout per format type and address kind ("," separates the parts of a
        /// line, "|" the lines); countries name the group and the unit names they use.
        /// </summary>
        internal const string DefaultConfiguration =
@"<AddressFormats>
  <FormatGroups>
    <FormatGroup name=""simple"">
      <Format type=""text-line-structured"">
        <ShortLine>Units, Number Name</ShortLine>
        <ShortLineWithCity>Units, Number Name, City</ShortLineWithCity>
        <LongLine>Building, Units, Number Name, Suburb, City, State PostCode</LongLine>
        <LongLineWithCountry>Building, Units, Number Name, Suburb, City, State PostCode, Country</LongLineWithCountry>
        <Lines>Building|Units|Number Name|Suburb|City, State PostCode</Lines>
        <LinesWithCountry>Building|Units|Number Name|Suburb|City, State PostCode|Country</LinesWithCountry>
      </Format>
      <Format type=""text-line-street"">
        <ShortLine>StreetAddress</ShortLine>
        <ShortLineWithCity>StreetAddress, City</ShortLineWithCity>
        <LongLine>StreetAddress, City, State PostCode</LongLine>
        <LongLineWithCountry>StreetAddress, City, State PostCode, Country</LongLineWithCountry>
        <Lines>StreetAddress|City, State PostCode</Lines>
        <LinesWithCountry>StreetAddress|City, State PostCode|Country</LinesWithCountry>
      </Format>
      <Format type=""text-line-single"">
        <ShortLine>FullAddress</ShortLine>
        <ShortLineWithCity>FullAddress</ShortLineWithCity>
        <LongLine>FullAddress</LongLine>
        <LongLineWithCountry>FullAddress, Country</LongLineWithCountry>
        <Lines>FullAddress</Lines>
        <LinesWithCountry>FullAddress|Country</LinesWithCountry>
      </Format>
    </FormatGroup>
    <FormatGroup name=""european"">
      <Format type=""text-line-structured"">
        <ShortLine>Name Number, Units</ShortLine>
        <ShortLineWithCity>Name Number, Units, City</ShortLineWithCity>
        <LongLine>Building, Name Number, Units, PostCode City, Suburb</LongLine>
        <LongLineWithCountry>Building, Name Number, Units, PostCode City, Suburb, Country</LongLineWithCountry>
        <Lines>Building|Name Number|Units|PostCode City|Suburb</Lines>
        <LinesWithCountry>Building|Name Number|Units|PostCode City|Suburb|Country</LinesWithCountry>
      </Format>
      <Format type=""text-line-street"">
        <ShortLine>StreetAddress</ShortLine>
        <ShortLineWithCity>StreetAddress, City</ShortLineWithCity>
        <LongLine>StreetAddress, PostCode City</LongLine>
        <LongLineWithCountry>StreetAddress, PostCode City, Country</LongLineWithCountry>
        <Lines>StreetAddress|PostCode City</Lines>
        <LinesWithCountry>StreetAddress|PostCode City|Country</LinesWithCountry>
      </Format>
      <Format type=""text-line-single"">
        <ShortLine>FullAddress</ShortLine>
        <ShortLineWithCity>FullAddress</ShortLineWithCity>
        <LongLine>FullAddress</LongLine>
        <LongLineWithCountry>FullAddress, Country</LongLineWithCountry>
        <Lines>FullAddress</Lines>
        <LinesWithCountry>FullAddress|Country</LinesWithCountry>
      </Format>
    </FormatGroup>
  </FormatGroups>
  <UnitNameGroups>
    <UnitNameGroup name=""en"">
      <Apartment>Apt</Apartment>
      <Building>Bldg</Building>
      <Floor>Floor</Floor>
      <Suite>Suite</Suite>
      <Unit>Unit</Unit>
    </UnitNameGroup>
    <UnitNameGroup name=""de"">
      <Apartment>Top</Apartment>
      <Building>Stiege</Building>
      <Floor>Stock</Floor>
      <Suite>Suite</Suite>
      <Unit>Tür</Unit>
    </UnitNameGroup>
  </UnitNameGroups>
  <Countries>
    <Country code=""en-US"" name=""USA"" format-group=""simple"" unit-name-group=""en"" />
    <Country code=""de-AT"" name=""Austria"" format-group=""european"" unit-name-group=""de"" />
    <Country code=""de-DE"" name=""Germany"" format-group=""european"" unit-name-group=""de"" />
    <Country code=""de-CH"" name=""Switzerland"" format-group=""european"" unit-name-group=""de"" />
    <Country code=""it-IT"" name=""Italy"" format-group=""european"" unit-name-group=""en"" />
    <Country code=""fr-FR"" name=""France"" format-group=""european"" unit-name-group=""en"" />
  </Countries>
</AddressFormats>";

        /// <summary>
        /// Sends each address to the formatter of its kind.
        /// </summary>
        private class DispatchingFormatter : IAddressFormatter
        {
            /// <summary>
            /// These three are created together with the dispatcher. Because Default creates only
            /// one dispatcher, every caller of Default shares these same formatter instances.
            /// </summary>
            private readonly StructuredAddressFormatter structured = new StructuredAddressFormatter();
            private readonly StreetAddressFormatter street = new StreetAddressFormatter();
            private readonly OneLineAddressFormatter oneLine = new OneLineAddressFormatter();

            /// <summary>
            /// The order of the checks decides mixed cases: an address that implements both
            /// IOneLineAddressData and IStreetAddressData goes to the one-line formatter. Anything
            /// matching neither interface goes to the structured formatter, and so does a null
            /// address, because an "is" test on null is false.
            /// </summary>
            private IAddressFormatter For(IAddressData address)
            {
                if (address is IOneLineAddressData)
                    return oneLine;
                if (address is IStreetAddressData)
                    return street;
                return structured;
            }

            /// <summary>
            /// Each per-address method first picks a formatter with For, then passes the same
            /// address and culture name on unchanged. Its result is whatever the chosen formatter
            /// returns for that form.
            /// </summary>
            public string GetLongLineForm(IAddressData address, string cultureName)
            {
                return For(address).GetLongLineForm(address, cultureName);
            }

            public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
            {
                return For(address).GetLongLineFormWithCountry(address, cultureName);
            }

            public string GetShortLineForm(IAddressData address, string cultureName)
            {
                return For(address).GetShortLineForm(address, cultureName);
            }

            public string GetShortLineFormWithCity(IAddressData address, string cultureName)
            {
                return For(address).GetShortLineFormWithCity(address, cultureName);
            }

            /// <summary>
            /// Returns the chosen formatter's sequence as is. Whether it is evaluated lazily
            /// depends on that formatter.
            /// </summary>
            public IEnumerable<string> GetLines(IAddressData address, string cultureName)
            {
                return For(address).GetLines(address, cultureName);
            }

            public IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
            {
                return For(address).GetLinesWithCountry(address, cultureName);
            }

            /// <summary>
            /// The country string does not depend on the kind of address, so the structured
            /// formatter answers it for every caller.
            /// </summary>
            public string GetCountryString(Country country, string cultureName)
            {
                return structured.GetCountryString(country, cultureName);
            }

            /// <summary>
            /// Label names also come from the structured formatter. They therefore describe the
            /// structured components even when a caller formats street or one-line addresses.
            /// </summary>
            public IDictionary<string, string> GetLabelNames(string cultureName)
            {
                return structured.GetLabelNames(cultureName);
            }

            /// <summary>
            /// The component order comes only from the structured formatter. It is never taken from
            /// the street or one-line formatters.
            /// </summary>
            public IEnumerable<string> GetOrderedComponents(string cultureName)
            {
                return structured.GetOrderedComponents(cultureName);
            }

            /// <summary>
            /// Unit text is built from AddressUnit values, which only the structured form places on
            /// its own; street and one-line layouts carry units inside their text.
            /// </summary>
            public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
            {
                return structured.GetLocalizedUnitString(units, cultureName);
            }

            /// <summary>
            /// Same as the overload above, but keyed by a Country value instead of a culture name.
            /// Both overloads go to the structured formatter.
            /// </summary>
            public string GetLocalizedUnitString(AddressUnit[] units, Country country)
            {
                return structured.GetLocalizedUnitString(units, country);
            }
        }
    }
}
