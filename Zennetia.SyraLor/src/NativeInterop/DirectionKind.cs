/*
 * Three turn directions: Straight is 0 and the default, Left is 1, Right is 2.
 */
namespace NativeInterop
{
    internal enum DirectionKind
    {
        Straight = 0,
        Left = 1,
        Right = 2,
    }
}
