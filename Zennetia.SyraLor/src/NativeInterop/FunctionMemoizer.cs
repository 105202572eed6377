/*
 * Turns a one-argument function into a delegate that computes each distinct argument once, keeping
 * results in a dictionary that the returned delegate captures and reuses on every call.
 */
namespace NativeInterop
{
    using System.Collections.Generic;
    using Zennetia.SyraLor.Util;

    internal static class FunctionMemoizer
    {
        #region Memoize

        public static Function<TRes, TArg> Memoize<TRes, TArg>(Function<TRes, TArg> function)
        {
            return Memoize(function, new Dictionary<TArg, TRes>());
        }

        public static Function<TRes, TArg> Memoize<TRes, TArg>(Function<TRes, TArg> function, IDictionary<TArg, TRes> dictionary)
        {
            return delegate(TArg arg)
            {
                TRes res;

                // A stored result is reused even when it is null or default, and keys match by the
                // dictionary's own comparer.
                if (!dictionary.TryGetValue(arg, out res))
                {
                    res = function(arg);
                    dictionary[arg] = res;
                }

                return res;
            };
        }

        #endregion
    }
}
