/*
 * Chooses the reverse geocoding source; NotSpecified is the zero default.
 */
namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
    public enum FacadeReverseGeoCodingSource
    {
        NotSpecified,
        Here,
        Google
    }
}
