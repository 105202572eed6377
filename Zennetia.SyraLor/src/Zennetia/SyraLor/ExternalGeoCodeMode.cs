namespace Zennetia.SyraLor
{
    using System.ComponentModel;
    
    
    /// <summary>
    ///The geocoding mode to use when geocoding. Either external only, external fallback when
    ///no other match or none. 
    ///</summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [System.ComponentModel.BrowsableAttribute(false)]
    public enum ExternalGeoCodeMode
    {
        
        /// <summary>
        ///Geocode using the methods most suited for each country.
        ///</summary>
        DEFAULT,
        
        /// <summary>
        ///Geocode using internal methods, if no match is found
        ///then attempt to geocode using external geocoder.
        ///No error will be thrown if external geocoder is not available.
        ///</summary>
        EXTERNALFALLBACK,
        
        /// <summary>
        ///Only geocode using external geocoder.
        ///This will throw an error if external geocoding
        ///is not available.
        ///</summary>
        EXTERNALONLY,
    }
}
