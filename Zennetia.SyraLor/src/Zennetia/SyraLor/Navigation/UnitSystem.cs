using System.ComponentModel;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// The units of measurement for distances.
  /// </summary>
  [MakeNativeEnum("UnitSystem_gen.h", "UnitSystem", "UnitSystem")]
  public enum UnitSystem
  {
    /// <summary>
    /// The two imperial values differ only in the distance unit used.
    /// </summary>
    Unknown = 0,
    Metric = 1,
    [Description("Feet")]
    ImperialFeet = 2,
    [Description("Yards")]
    ImperialYards = 3
  }
}
