/*
 * Names two worker pool kinds; WorkIntensive is the zero default.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum WorkerPoolType
    {
        WorkIntensive,
        WaitIntensive,
    }
}
