using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// Handles formatting addresses from <see cref="IAddressData"/> objects according to their <see cref="Country"/>.
    /// </summary>
    public interface IAddressFormatter
    {
        /// <summary>
        /// Gets the address string in long line form. ie. 123 Main Street Trenton NJ 08609
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>An address formatted in a single line without the country name.</returns>
        string GetLongLineForm(IAddressData address, string cultureName);
        /// <summary>
        /// Gets the address in long line form with the country name on the end. ie. 123 Main Street Trenton NJ 08609 UNITED STATES OF AMERICA
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>An address formatted in a single line with the full country name.</returns>
        string GetLongLineFormWithCountry(IAddressData address, string cultureName);
        /// <summary>
        /// Gets the address in short line form. ie. 123 Main Street 08609
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>An address formatted in a single line without the country name.</returns>
        string GetShortLineForm(IAddressData address, string cultureName);
        /// <summary>
        /// Gets the address in short line form with the city. ie. 123 Main Street Trenton 08609
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>An address formatted in a single line without the country name.</returns>
        string GetShortLineFormWithCity(IAddressData address, string cultureName);
        /// <summary>
        /// Gets the address as a series of lines, one for every address element. ie. 123 Main Street | Trenton | NJ | 08609.
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>A series of lines, one address element per line.</returns>
        IEnumerable<string> GetLines(IAddressData address, string cultureName);
        /// <summary>
        /// Gets the address as a series of lines, one for every address element with the country name on the end. ie. 123 Main Street | Trenton | NJ | 08609 | UNITED STATES OF AMERICA.
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="cultureName">The culture of the output.</param>
        /// <returns>A series of lines, one address element per line with the country name on the end.</returns>
        IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);
        /// <summary>
        /// Get the name of a <see cref="Country"/> in a specific culture.
        /// </summary>
        /// <param name="country">The enum of the country.</param>
        /// <param name="cultureName">The culture desired.</param>
        /// <returns>The name in the culture.</returns>
        string GetCountryString(Country country, string cultureName);
        /// <summary>
        /// Gets a dictionary of translations of address labels, ie. Post Code to ZIP for Culture='en-US'.
        /// </summary>
        /// <param name="cultureName">The culture desired.</param>
        /// <returns>Dictionary of translations of address labels.</returns>
        IDictionary<string, string> GetLabelNames(string cultureName);
        /// <summary>
        /// Gets the order of the components to be used along side the label names to display an address.
        /// </summary>
        /// <param name="cultureName">The culture desired.</param>
        /// <returns>List of components in order.</returns>
        IEnumerable<string> GetOrderedComponents(string cultureName);

        /// <summary>
        /// Formats a list of raw units.
        /// </summary>
        /// <param name="units">The units to format.</param>
        /// <param name="cultureName">The culture desired.</param>
        /// <returns>The formatted unit string.</returns>
        string GetLocalizedUnitString(AddressUnit[] units, string cultureName);
        /// <summary>
        /// Formats a list of raw units.
        /// </summary>
        /// <param name="units">The units to format.</param>
        /// <param name="country">The country to deduce culture from.</param>
        /// <returns>The formatted unit string.</returns>
        string GetLocalizedUnitString(AddressUnit[] units, Country country);
    }

    /// <summary>
    /// Defines address convention for formatting purposes.
    /// </summary>
    public enum AddressConvention
    {
        /// <summary>
        /// Unknown is last so the two known conventions keep values 0 and 1.
        /// </summary>
        StreetNumFirst,
        StreetNumLast,
        Unknown
    }

    /// <exclude/>
    [Unobfuscated]
    enum AddressField
    {
        /// <summary>
        /// Order gives each field's numeric index; FieldCount relies on every real field coming
        /// before it.
        /// </summary>
        Country,
        PostCode,
        Region,
        State,
        County,
        City,
        Suburb,
        Building,
        Name,
        StreetAddress,
        FullAddress,
        Number,
        Units,
        Unit,
        Location,
        /// <summary>
        /// Equals the number of real fields before it, so it can size arrays indexed by
        /// AddressField; keep it after all real fields.
        /// </summary>
        FieldCount,
        /// <summary>
        /// Sits after FieldCount so it is never counted as a field and cannot collide with a valid
        /// index.
        /// </summary>
        NotSet
    }
}
