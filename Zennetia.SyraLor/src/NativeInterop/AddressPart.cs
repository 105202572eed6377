/*
 * Holds one address split into its text parts and an int house Number, which is 0 when unset.
 */
namespace NativeInterop
{
    internal struct AddressPart
    {
        
        internal string Street;
        
        internal int Number;
        
        internal string City;
        
        internal string Region;
        
        internal string Postcode;
    }
}
