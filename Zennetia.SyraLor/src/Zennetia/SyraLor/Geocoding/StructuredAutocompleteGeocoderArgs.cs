using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// A structure used to specify all the exact options for 
    /// an autocomplete geocoding search.
    /// </summary>
    [JSONSerializable]
    public class StructuredAutocompleteGeocoderArgs : AutocompleteGeocoderBaseArgs
    {
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredAutocompleteGeocoderArgs" /> class.
        /// </summary>
        public StructuredAutocompleteGeocoderArgs()
        {
            // Starts with an empty array rather than null, so Country reads as Unknown and a
            // single-country assignment can replace it.
            Countries = new Country[0];
            LocationHint = LatLon.Empty;
            // TimeSpan.Zero asks for the default timeout rather than an immediate one.
            Timeout = TimeSpan.Zero;
            // Five results unless the caller sets ResultsLimit.
            ResultsLimit = DefaultResultsLimit;
            ExcludedResultTypes = AutocompleteGeocoder.ExcludedResults.None;
            SearchDepth = DefaultSearchDepth;
            AllowedMatches = DefaultAllowedMatches;
        }

        #endregion Constructors

        #region Properties (6)

        /// <summary>
        /// The search term in the miles/unit field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string Units { get; set; }

        /// <summary>
        /// The search term in the street/suite no. field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string StreetNumber { get; set; }
        
        /// <summary>
        /// The search term in the cross street field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string CrossStreet { get; set; }
        
        /// <summary>
        /// The search term in the street name field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string StreetName { get; set; }

        /// <summary>
        /// The search terms in the city/suburb/locality field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string[] Subregions { get; set; }

        /// <summary>
        /// The search terms in the state/province/territory field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string[] Regions { get; set; }

        /// <summary>
        /// The search term in the postcode field.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string Postcode { get; set; }

        #endregion Properties

        #region Methods (1)

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Only fields holding text are listed, so a blank form prints as "[]".
            var parts = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(Units))
                parts.Add("Units: " + Units);
            if (!string.IsNullOrEmpty(StreetNumber))
                parts.Add("Street Number: " + StreetNumber);
            if (!string.IsNullOrEmpty(CrossStreet))
                parts.Add("Cross Street: " + CrossStreet);
            if (!string.IsNullOrEmpty(StreetName))
                parts.Add("Street Name: " + StreetName);
            // Regions is joined with spaces; Subregions is not printed at all.
            if (Regions != null && Regions.Length != 0)
                parts.Add("Regions: " + string.Join(" ", Regions));
            if (!string.IsNullOrEmpty(Postcode))
                parts.Add("Postcode: " + Postcode);

            // With StreetName "Main" and Postcode "3000" the result is "[Street Name: Main,
            // Postcode: 3000]".
            return "[" + string.Join(", ", parts.ToArray()) + "]";
        }

        #endregion Methods
    }
}
