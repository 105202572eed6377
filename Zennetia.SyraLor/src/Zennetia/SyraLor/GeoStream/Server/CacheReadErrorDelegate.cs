/*
 * Declares a callback with no arguments, so handlers receive no error details.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public delegate void CacheReadErrorDelegate();
}
