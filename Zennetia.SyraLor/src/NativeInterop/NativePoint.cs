/*
 * Two 32-bit integer coordinates, X then Y, eight bytes in all.
 */
namespace NativeInterop
{
    internal struct NativePoint
    {
        public int X;
        public int Y;
    }
}
