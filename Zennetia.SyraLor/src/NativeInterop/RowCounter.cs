/*
 * Holds an integer value paired with a generation count that starts at one.
 */
namespace NativeInterop
{
    internal class RowCounter
    {
        public int Value;
        public int Generation;

        public RowCounter(int value)
        {
            Value = value;
            Generation = 1;
        }
    }
}
