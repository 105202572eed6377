/*
 * Holds path service connection settings, which callers can both read and replace.
 */
namespace NativeInterop
{
    internal interface IPathServiceHost
    {
        PathServiceSettings PathServiceConnection { get; set; }
    }
}
