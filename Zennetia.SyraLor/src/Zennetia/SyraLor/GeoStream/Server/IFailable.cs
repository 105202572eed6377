/*
 * Lets a caller mark an object as failed, with an optional numeric error code.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IFailable
    {
        void Fail(string message);
        void Fail(string message, int errorCode);
    }
}
