/*
 * Signals that a data query hit a limit; the caller supplies the message, and only this assembly
 * can construct it.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    public class DataQueryLimitReachedException : Exception
    {
        internal DataQueryLimitReachedException(string message)
            : base(message)
        {
        }

        protected DataQueryLimitReachedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
