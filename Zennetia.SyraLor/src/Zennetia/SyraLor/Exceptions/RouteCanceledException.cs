/*
 * Signals a canceled route computation with a fixed message; the internal constructor means only
 * this assembly raises it.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    public class RouteCanceledException : Exception
    {
        internal RouteCanceledException()
            : base("Route computation was canceled")
        {
        }

        protected RouteCanceledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
