namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// The address a geocode was asked for and the address it found.
    /// </summary>
    public class GeocodeResult : IGeocodeResult
    {
        public GeocodeResult(IAddressData rawAddress, IStructuredAddressData foundAddress)
        {
            RawAddress = rawAddress;
            FoundAddress = foundAddress;
        }

        public IAddressData RawAddress { get; private set; }

        public IStructuredAddressData FoundAddress { get; private set; }
    }
}
