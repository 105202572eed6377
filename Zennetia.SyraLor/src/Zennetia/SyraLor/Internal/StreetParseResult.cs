/*
 * Holds the result of parsing a street: the address text that follows the street and the matches
 * found.
 */
namespace Zennetia.SyraLor.Internal
{
    [Unobfuscated]
    internal class StreetParseResult
    {      
        public StreetParseResult() { }

        public string AddressPartFollowingStreet { get; set; }
        public StreetAddressMatch[] StreetAddressMatches { get; set; }
    }

}
