namespace Zennetia.SyraLor
{
    
    
    /// <summary>
    ///<para>Contains the matching levels that can be returned from 
    ///<see cref="M:Zennetia.SyraLor.Street.GeoCode(Zennetia.SyraLor.SearchCriteria)" />
    ///</para>
    ///</summary>
    public enum GeoCodeMatch
    {
        
        /// <summary>
        ///Specifies that the match found was on (Specific) street.
        ///</summary>
        MATCH_STREET = 0,
        
        /// <summary>
        ///Specifies that the match found was on (General) city.
        ///</summary>
        MATCH_CITY = 1,
        
        /// <summary>
        ///Specifies that the match found was on (Specific) state and city.
        ///</summary>
        MATCH_STATE = 2,
        
        /// <summary>
        ///Specifies that the match found was on (General) state.
        ///</summary>
        MATCH_STATE_ALONE = 3,
        
        /// <summary>
        ///Specifies that the match found was on (Specific) zip code.
        ///</summary>
        MATCH_ZIP = 4,
        
        /// <summary>
        ///Specifies that the match found was on (General) suburb.
        ///</summary>
        MATCH_SUBURB = 5,
        
        /// <summary>
        ///Specifies that the match found was on (Specific) region, suggesting the presence of more than one region in a particular country.
        ///</summary>
        MATCH_REGION = 6,
        
        /// <summary>
        ///Specifies that the match found was on a (Specific) postcode, exactly as it is written on the mail. The software carries out no normalization for these postcodes, hence it is neccessary to match the input postcode exactly as it is written.
        ///</summary>
        MATCH_FULL_POSTCODE = 7,
        
        /// <summary>
        ///Specifies that the match found was on (specific) point address.
        ///</summary>
        MATCH_POINT_ADDRESS = 8,
    }
}
