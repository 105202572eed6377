/*
 * Names two cancellation behaviours with explicit values 1 and 2, so zero matches neither.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Concurrency
{
    /// <exclude/>
    [Unobfuscated]
    [MakeNativeEnum("cancellationtoken_gen.h", "CancellationType", "CancellationType")]
    enum CancellationType
    {
        CancelAndThrow = 1,
        ReturnAfterCancel = 2,
    }
}
