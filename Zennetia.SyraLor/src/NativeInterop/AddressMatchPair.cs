namespace NativeInterop
{
    /// <summary>
    ///Wraps both addr structs and response code in one wee bundle
    ///</summary>
    internal struct AddressMatchPair
    {
        
        /// <summary>
        /// Holds the match result alongside the address it was made for.
        /// </summary>
        public Zennetia.SyraLor.Internal.StreetAddressMatch Match;
        
        public Zennetia.SyraLor.Internal.gb_geocode_addr Address;
    }
}
