/*
 * Event-style handler that takes a sender and a FetchRequest argument.
 */
namespace NativeInterop
{
    internal delegate void StatusChangedHandler(object sender, FetchRequest e);
}
