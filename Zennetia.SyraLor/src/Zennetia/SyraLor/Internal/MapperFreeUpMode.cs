/*
 * Two mapper free-up modes, fixed at 0 and 1 for native use.
 */
namespace Zennetia.SyraLor.Internal
{
    [MakeNativeEnum("mapper_free_up_mode_gen.h", "MapperFreeUpMode", "")]
    internal enum MapperFreeUpMode
    {
        CleanUpVM = 0,
        DontCleanUpVM = 1
    }
}
