/*
 * Writes named values into a StringBuilder the caller supplies, rather than returning a string.
 */
namespace NativeInterop
{
    internal interface IQueryFormatter
    {
        void Format(System.Collections.Generic.Dictionary<string, object> values, System.Text.StringBuilder output);
    }
}
