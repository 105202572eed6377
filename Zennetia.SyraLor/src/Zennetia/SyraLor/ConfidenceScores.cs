namespace Zennetia.SyraLor
{
    /// <summary>
    ///When geocoding or reverse-geocoding within a country which uses a DrillDownGeocoder,
    ///a ConfidenceFactor is returned to represent the overall quality and confidence of the
    ///geocoder's choice. It is composed of a ConfidenceScore for each of the specific elements,
    ///which in turn are all either a FuzzyScore or an ExactScore.
    ///
    ///ConfidenceScores may be compared using the less than, greater than and equality operators.
    ///A higher level of confidence indicates that it is more likely to be the correct address.
    ///</summary>
    /// <userDoc>OnlyInMpt</userDoc>
    [Zennetia.SyraLor.Internal.JSONSerializable()]
    public struct ConfidenceScores
    {
        
        /// <summary>
        ///The ConfidenceLevel of the number element. 
        ///Refers to the street number assigned to the house as found on the premises.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Number;
        
        /// <summary>
        ///The ConfidenceLevel of the prefix type element. 
        ///Refers to an Avenue, Drive, Road, etc. associated with the street.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float TypeBefore;
        
        /// <summary>
        ///The ConfidenceLevel of the prefix element. 
        ///Refers to directional information that appears before a street name, such 
        ///as West, North-East, etc.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Prefix;
        
        /// <summary>
        ///The ConfidenceLevel of the name element. 
        ///Refers to the name of a street, highway or road that is used to identify a street.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Name;
        
        /// <summary>
        ///The ConfidenceLevel of the suffix element. 
        ///Refers to directional information that appears after a street name, such 
        ///as West, North-East, etc.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Suffix;
        
        /// <summary>
        ///The ConfidenceLevel of the suffix type element. 
        ///Refers to an Avenue, Drive, Road, etc. that is associated with the street.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float TypeAfter;
        
        /// <summary>
        ///The ConfidenceLevel of the city element. 
        ///Refers to the city in which the street resides.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float City;
        
        /// <summary>
        ///The ConfidenceLevel of the region element. 
        ///Refers to the state in which the city resides. In the country USA the abbrevation 
        ///for states are normalally used for the confidence.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Region;
        
        /// <summary>
        ///The ConfidenceLevel of the postcode element. 
        ///Refers to the zip code / postal code required for addressing items in the mail.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Postcode;
        
        /// <summary>
        ///The ConfidenceLevel of the subregion element. 
        ///Refers to locations that exist within regions that are not administrative zones.
        ///</summary>
        [Zennetia.SyraLor.Internal.Serialize()]
        public float Subregion;
    }
}
