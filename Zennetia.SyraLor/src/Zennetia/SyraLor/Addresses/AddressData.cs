using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// An address in a country.
    /// </summary>
    public interface IAddressData : IJSONSerializable
    {
        /// <summary>
        /// The country the address is in.
        /// </summary>
        Country Country { get; }
        /// <summary>
        /// The location of the address.
        /// </summary>
        LatLon Location { get; }
        /// <summary>
        /// Gets the value of a field of the address.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns>The value of the field.</returns>
        T Get<T>(string fieldName);
        /// <summary>
        /// The names of the fields of the address.
        /// </summary>
        IEnumerable<string> Fields { get; }
    }

    /// <summary>
    /// Represents an address that was parsed from one or more lines of text. Examples
    /// include driver notes, event descriptions, etc.
    /// </summary>
    public interface IOneLineAddressData : IAddressData, IJSONSerializable
    {
        /// <summary>
        /// The address as a single piece of raw text.
        /// </summary>
        string FullAddress { get; }
    }

    /// <summary>
    /// Represents a street address
    /// </summary>
    public interface IStreetAddressData : IAddressData, IJSONSerializable
    {
        /// <summary>
        /// The street address (street number, street name).
        /// </summary>
        string StreetAddress { get; }
        /// <summary>
        /// The city name
        /// </summary>
        string City { get; }
        /// <summary>
        /// The state name
        /// </summary>
        string State { get; }
        /// <summary>
        /// The postal code
        /// </summary>
        string PostCode { get; }
    }

    /// <summary>
    /// Represents a structured address that is made up of defined components.
    /// </summary>
    public interface IStructuredAddressData : IAddressData, IJSONSerializable
    {
        /// <summary>
        /// The building that the address is located in.
        /// </summary>
        string Building { get; }
        /// <summary>
        /// The unit or apartment that the address is located in (if applicable).
        /// </summary>
        [Obsolete("Unit is deprecated. Use Units instead.")]
        string Unit { get; }
        /// <summary>
        /// The units that the address is located in, with their relative type information.
        /// </summary>
        AddressUnit[] Units { get; }
        /// <summary>
        /// The units in a form seen by someone in the location of the address, it may be more or less verbose than <see cref="Units"/>.
        /// </summary>
        string LocalizedUnits { get; }
        /// <summary>
        /// The building number of this address.
        /// </summary>
        string StreetNumber { get; }
        /// <summary>
        /// The start of a range of the street number address (interpreted by some back ends).
        /// </summary>
        string MinStreetNumber { get; }
        /// <summary>
        /// The end of a range of the street number address (interpreted by some back ends).
        /// </summary>
        string MaxStreetNumber { get; }
        /// <summary>
        /// The names of the street.
        /// </summary>
        string[] StreetNames { get; }
        /// <summary>
        /// All subregions of the address.
        /// </summary>
        string[] Subregions { get; }
        /// <summary>
        /// The city the address is in, this is the logical (postal) view, not the legal boundary.
        /// </summary>
        string City { get; }
        /// <summary>
        /// All regions of the address (this is used to cover countries that use multiple names for a region).
        /// </summary>
        string[] Regions { get; }
        /// <summary>
        /// The postal/zip code the address is in, this is the logical (postal) view, not the legal boundary.
        /// </summary>
        string PostCode { get; }
        /// <summary>
        /// The county the address is in, this is the logical (postal) view, not the legal boundary.
        /// </summary>
        string County { get; }
        /// <summary>
        /// The state the address is in, this is the logical (postal) view, not the legal boundary.
        /// </summary>
        string State { get; }
        /// <summary>
        /// The suburb the address is in, this is the logical (postal) view, not the legal boundary.
        /// </summary>
        string Suburb { get; }
        /// <summary>
        /// Gets the other culture variant of this address.
        /// </summary>
        /// <param name="cultureName">The desired culture (if available).</param>
        /// <returns>The address in the desired culture.</returns>
        IStructuredAddressData GetOtherCulture(string cultureName);
    }

    /// <summary>
    /// The result of a geocode request.
    /// </summary>
    public interface IGeocodeResult
    {
        /// <summary>
        /// The address that was searched for.
        /// </summary>
        IAddressData RawAddress { get; }
        /// <summary>
        /// The address that was found.
        /// </summary>
        IStructuredAddressData FoundAddress { get; }
    }

    /// <summary>
    /// Defines a certain type of unit.
    /// </summary>
    public enum UnitType
    {
        /// <exclude/>
        Apartment,
        /// <exclude/>
        Building,
        /// <exclude/>
        Floor,
        /// <exclude/>
        Suite,
        /// <exclude/>
        Unit
    }
}
