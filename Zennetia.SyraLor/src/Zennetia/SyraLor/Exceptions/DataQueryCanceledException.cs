/*
 * Signals a canceled data query with a fixed message; only this assembly can create it, and the
 * protected constructor handles deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    public class DataQueryCanceledException : Exception
    {
        internal DataQueryCanceledException()
            : base("DataQuery was canceled")
        {
        }

        protected DataQueryCanceledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
