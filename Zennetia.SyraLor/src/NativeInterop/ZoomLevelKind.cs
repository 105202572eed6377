/*
 * Five zoom levels, Level0 through Level4, each equal to its own number.
 */
namespace NativeInterop
{
    internal enum ZoomLevelKind
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
    }
}
