/*
 * An address broken into Street, City, Region, Postcode and Suffix text, plus IsPartial,
 * IsAmbiguous, HasUnit and IsValid flags that are all false by default.
 */
namespace NativeInterop
{
    internal struct ParsedAddress
    {
        
        public string Street;
        
        public string City;
        
        public string Region;
        
        public string Postcode;
        
        public bool IsPartial;
        
        public string Suffix;
        
        public bool IsAmbiguous;
        
        public bool HasUnit;
        
        public bool IsValid;
    }
}
