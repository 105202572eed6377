/*
 * Generic delegate that builds a TResult from three arguments, with the result type listed first,
 * unlike Func.
 */
namespace NativeInterop
{
    internal delegate TResult Factory<TResult, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
