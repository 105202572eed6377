/*
 * Wraps int.TryParse, returning false instead of throwing on invalid text.
 */
namespace NativeInterop
{
    internal static class IntParser
    {
        public static bool TryParseInt(string s, out int result)
        {
            return int.TryParse(s, out result);
        }
    }
}
