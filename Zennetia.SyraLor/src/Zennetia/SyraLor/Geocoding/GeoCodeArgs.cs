using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// This class represents the base georeferencing args and contains some settings that are standard
    /// across all georeferencing types.
    /// </summary>
    [JSONSerializable]
    public class GeoCodeArgs
    {
        /// <summary>
        /// The country you want Geocoded against
        /// </summary>
        [Serialize]
        public Country Country;
        /// <summary>
        /// The maximum number of results to return
        /// </summary>
        [Serialize]
        public int MaxResults = -1;
        /// <summary>
        /// If SyraLor's internal repositories are used for Geocoding
        /// </summary>
        [Serialize]
        public bool UseInternalGeocoder = true;
        /// <summary>
        /// If the external geo coder (if installed) will be attempted to be used for Geocoding
        /// </summary>
        [Serialize]
        public bool UseExternalGeocoder = true;

        /// <summary>
        /// Performs the georeferencing without a cancellation token.
        /// </summary>
        /// <returns>The geocoded addresses</returns>
        internal GeocodeAddress[] GeoCode()
        {
           // Delegates with a null token, so subclasses only need to override the token overload.
           return GeoCode(null);
        }

        /// <summary>
        /// This member is called by the geocoding functions in this class
        /// to do the actual geocoding. All subclasses must implement this
        /// to be able to use the batch geocoding system.
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        internal virtual GeocodeAddress[] GeoCode(GeocodingCancellation.CancelToken cancelToken)
        {
            // The base class cannot geocode, so only subclasses that override this can be used.
            throw new NotSupportedException("Cannot geocode with a GeoCodeArgs object of this type.");
        }

        /// <summary>
        /// This array should contain a set of all the components that
        /// should be shown in debug logging.
        /// </summary>
        internal virtual string[] ComponentsForLogging
        {
            // The base class logs no components.
            get { return new string[0]; }
        }

        /// <summary>
        /// This string should be a clear and descriptive name for what this type of geocoder is.
        /// Used in debug logging.
        /// </summary>
        internal virtual string GeoCoderName
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// This class defines setings used to perform one-line geocoding
    /// </summary>
    [JSONSerializable]
    public class OneLineGeoCodeArgs : GeoCodeArgs
    {
        /// <summary>
        /// An 'Unstructured' (one-line) address.
        /// </summary>
        [Serialize]
        public string OneLineAddress = string.Empty;

        internal override GeocodeAddress[] GeoCode(GeocodingCancellation.CancelToken cancelToken)
        {
            // Passes this instance, so the static type of the argument picks the GeoCodeOneLine
            // overload.
            return GeoCoder.GeoCodeOneLine(this, cancelToken);
        }

        internal override string[] ComponentsForLogging
        {
            get { return new string[] { OneLineAddress }; }
        }

        internal override string GeoCoderName
        {
            get { return "One line forward geocode"; }
        }
    }

    /// <summary>
    /// This class defines setings used to perform structured geocoding.
    /// </summary>
    [JSONSerializable]
    public class StructuredGeoCodeArgs : GeoCodeArgs
    {
        /// <summary>
        /// Street address - House number and street name
        /// </summary>
        [Serialize]
        public string Address = string.Empty;
        /// <summary>
        /// 'Locality'
        /// </summary>
        [Serialize]
        public string City = string.Empty;
        /// <summary>
        /// A 'large' region - either administrative or ex-official. Examples: "Oklahoma" (US), "Pasiello" (IT), "Western Australia" (AU), "Ontario" (CA)
        /// </summary>
        [Serialize]
        public string Region = string.Empty;
        /// <summary>
        /// The postal code for the address.
        /// </summary>
        [Serialize]
        public string PostalCode = string.Empty;

        internal override GeocodeAddress[] GeoCode(GeocodingCancellation.CancelToken cancelToken)
        {
            // GeoCodeOneLine is called with StructuredGeoCodeArgs. Which overload runs depends on
            // the static type of this argument.
            return GeoCoder.GeoCodeOneLine(this, cancelToken);
        }

        internal override string[] ComponentsForLogging
        {
            get { return new string[] { Address, City, Region, PostalCode }; }
        }

        internal override string GeoCoderName
        {
            get { return "Structured geocode"; }
        }
    }

    /// <summary>
    /// This class defines setings used to perform extended structured geocoding
    /// </summary>
    [JSONSerializable]
    public class ExtendedStructuredGeoCodeArgs : GeoCodeArgs
    {
        /// <summary>
        /// House number.
        /// </summary>
        [Serialize]
        public int Number;
        /// <summary>
        /// The prefix that should be applied to the Street Name to get a full street name.
        /// </summary>
        [Serialize]
        public string Prefix = string.Empty;
        /// <summary>
        /// A street type (e.g. Dr, St, Rd, etc) that should be applied to a Street name.
        /// StreetTypes before the Street Number are typically fine (e::g Rue North, ANA HILL ROAD, etc).
        /// </summary>
        [Serialize]
        public string StreetTypeBefore = string.Empty;
        /// <summary>
        /// The raw name of the street - before any suffixes and prefixes.
        /// </summary>
        [Serialize]
        public string Name = string.Empty;
        /// <summary>
        /// A street type (e.g. Dr, St, Rd, etc) that should be applied to a Street name.
        /// StreeTypes after the street number are less common, but often fine (Australia, Canada?)
        /// </summary>
        [Serialize]
        public string StreetTypeAfter = string.Empty;
        /// <summary>
        /// The suffix that should be applied to the Street ME to get a full street name.
        /// </summary>
        [Serialize]
        public string Suffix = string.Empty;
        /// <summary>
        /// 'Locality'
        /// </summary>
        [Serialize]
        public string City = string.Empty;
        /// <summary>
        /// A 'large' region - either administrative or ex-official. Examples: "Oklahoma" (US), "Pasiello" (IT), "Western Australia" (AU), "Ontario" (CA)
        /// </summary>
        [Serialize]
        public string Region = string.Empty;
        /// <summary>
        /// The postal code for the address.
        /// </summary>
        [Serialize]
        public string PostalCode = string.Empty;

        internal override GeocodeAddress[] GeoCode(GeocodingCancellation.CancelToken cancelToken)
        {
            // GeoCodeOneLine is called with ExtendedStructuredGeoCodeArgs. Which overload runs
            // depends on the static type of this argument.
            return GeoCoder.GeoCodeOneLine(this, cancelToken);
        }

        internal override string[] ComponentsForLogging
        {
            get
            {
                // Number.ToString() is never empty, so a Number of 0 is logged as "0".
                string[] streetAddressComponents = new string[] { Number.ToString(), Prefix, StreetTypeBefore, Name, StreetTypeAfter, Suffix };
                string[] nonEmptyStreetAddressComponents = ArrayUtils.FindAll(streetAddressComponents, delegate(string s) { return !string.IsNullOrEmpty(s); });
                // Non-empty street parts are joined with single spaces. If all street parts are
                // empty, the join gives "" and that entry is dropped on the next line, as are
                // empty City, Region and PostalCode values.
                string[] allAddressComponents = new string[] { string.Join(" ", nonEmptyStreetAddressComponents), City, Region, PostalCode };
                string[] allNonEmptyAddressComponents = ArrayUtils.FindAll(allAddressComponents, delegate(string s) { return !string.IsNullOrEmpty(s); });
                return allNonEmptyAddressComponents;
            }
        }
        internal override string GeoCoderName
        {
            get { return "Extended structured geocode"; }
        }
    }
}
