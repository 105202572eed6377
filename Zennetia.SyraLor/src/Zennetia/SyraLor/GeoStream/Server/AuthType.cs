/*
 * Lists two authentication types, with Default as the zero value.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum AuthType
    {
        Default, Baron
    }
}
