/*
 * Delegate that creates a LazyString from a phrase and an arbitrary object.
 */
using Zennetia.SyraLor.Navigation;

namespace NativeInterop
{
    internal delegate LazyString LazyStringFactory(string phrase, object obj);
}
