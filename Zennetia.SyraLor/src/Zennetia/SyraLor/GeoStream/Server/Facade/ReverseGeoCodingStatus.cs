/*
 * Reports a lookup outcome; Ok is zero, so an unset status reads as success.
 */
namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
    public enum ReverseGeoCodingStatus
    {
        Ok,
        ZeroResults,
        Error
    }
}
