/*
 * Maps a moment and a uint code to a float penalty factor, and reports its type.
 */
using System;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    public interface IPenaltyTranscoder
    {
        float GetPenaltyFactor(DateTime moment, uint code);

        PenaltyTranscoderType GetTranscoderType();
    }
}
