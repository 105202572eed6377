/*
 * Dead-end U-turn policy for CostModelDataUTurn. Implied is 0, so a zeroed struct defaults to it.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [MakeNativeEnum("routing/strategy/DeadendUTurnBehavior_gen.h", "DeadendUTurnBehavior", "DeadendUTurnBehavior")]
    internal enum DeadendUTurnBehavior
    {
        Implied = 0,
        Allowed = 1,
        Forbidden = 2
    }
}
