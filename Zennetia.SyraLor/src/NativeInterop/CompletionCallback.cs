/*
 * Parameterless void delegate, so a completion signal carries no result or error.
 */
namespace NativeInterop
{
    internal delegate void CompletionCallback();
}
