using System;

namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// How a simulated GPS advances.
  /// </summary>
  [Flags]
  public enum SimulationMode
  {
    /// <summary>
    /// Manual is 0, which means no flags are set.
    /// </summary>
    Manual = 0,
    TickAutomatically = 1,
    FollowNavigation = 2,
    /// <summary>
    /// Automatic combines both flags.
    /// </summary>
    Automatic = TickAutomatically | FollowNavigation
  }
}
