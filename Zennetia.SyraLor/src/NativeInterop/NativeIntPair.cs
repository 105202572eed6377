/*
 * Two private ints, first then second, in declaration order.
 */
namespace NativeInterop
{
    internal struct NativeIntPair
    {
        private int first;
        private int second;
    }
}
