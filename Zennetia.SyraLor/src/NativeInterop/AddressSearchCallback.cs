/*
 * Delegate that hands back search results only through out parameters, and each of them must be
 * assigned before the target returns.
 */
namespace NativeInterop
{
    internal delegate void AddressSearchCallback(out Zennetia.SyraLor.Internal.gb_geocode_addr[] addresses, out Zennetia.SyraLor.Internal.StreetAddressMatch[] sam, out Zennetia.SyraLor.Internal.IGeoCoder coder, out int[] searchArray, out Zennetia.SyraLor.Country cntry);
}
