/*
 * Straight is an alias for None (0). JSONSerializeAsInt marks the enum for integer serialization.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Navigation
{
  [JSONSerializeAsInt]
  public enum TurnDirection
  {
    None = 0,
    Left = -1,
    Right = 1,
    Straight = None
  }
}
