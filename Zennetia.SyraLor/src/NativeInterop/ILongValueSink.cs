/*
 * Contract with a single method that accepts one 64-bit integer value.
 */
namespace NativeInterop
{
    internal interface ILongValueSink
    {
        void Accept(long value);
    }
}
