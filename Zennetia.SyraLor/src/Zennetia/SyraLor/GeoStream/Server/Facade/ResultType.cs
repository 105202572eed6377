/*
 * Classifies a geocoding result; Unknown is the zero default.
 */
namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
    public enum ResultType
    {
        Unknown,
        StreetWithNumber,
        StreetWithoutNumber,
        Region
    }
}
