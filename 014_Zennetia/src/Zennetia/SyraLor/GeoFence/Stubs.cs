using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.GeoFence
{
}
