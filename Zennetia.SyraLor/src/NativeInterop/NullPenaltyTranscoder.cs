/*
 * Applies no traffic adjustment: any moment and code give a penalty factor of 1, and the reported
 * type is None.
 */
using System;

using Zennetia.SyraLor.Internal.Routing;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace NativeInterop
{
    internal class NullPenaltyTranscoder : IPenaltyTranscoder
    {
        public float GetPenaltyFactor(DateTime moment, uint code)
        {
            return 1;
        }

        public PenaltyTranscoderType GetTranscoderType()
        {
            return PenaltyTranscoderType.None;
        }
    }
}
