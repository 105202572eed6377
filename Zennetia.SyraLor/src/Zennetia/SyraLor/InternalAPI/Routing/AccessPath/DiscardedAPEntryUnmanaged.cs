/*
 * Native DiscardedAPEntry layout: a stop index, a path index, an approach flag and a GBError
 * reason, plus a char message array of MessageSize (512) characters.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/DiscardedAPEntry.h", "DiscardedAPEntry", "DiscardedAPEntry")]
    internal struct DiscardedAPEntryUnmanaged
    {
        public int StopIdx;
        public int PathIdx;
        public bool Approach;
        public GBError Reason;

        internal const int MessageSize = 512;

        [CustomNativeArray("char", MessageSize)]
        public IntPtr Message;
    }
}
