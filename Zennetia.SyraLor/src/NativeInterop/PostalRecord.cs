/*
 * Postal code entry with its suburb, its region and an integer Rank.
 */
namespace NativeInterop
{
    internal struct PostalRecord
    {
        
        public string Code;
        
        public string Suburb;
        
        public string Region;
        
        public int Rank;
    }
}
