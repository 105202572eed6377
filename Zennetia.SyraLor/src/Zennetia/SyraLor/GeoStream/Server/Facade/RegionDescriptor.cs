/*
 * Names region kinds; Unknown comes last, so the zero default is City.
 */
namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
    public enum RegionDescriptor
    {
        City,
        County,
        State,
        Neighborhood,
        Unknown
    }
}
