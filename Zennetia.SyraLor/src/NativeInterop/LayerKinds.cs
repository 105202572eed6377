using System;
using System.Collections.Generic;

namespace NativeInterop {
internal static class LayerKinds
{

    /// <summary>
    /// Holds every value Parse can return except None.
    /// </summary>
    public static List<TurnType> All = new List<TurnType> {
        TurnType.SlightLeft, 
        TurnType.SlightRight, 
        TurnType.Left, 
        TurnType.Right, 
        TurnType.SharpLeft, 
        TurnType.SharpRight
    };

    /// <summary>
    /// Only the text before the first '-' picks the value. Null, empty or a string with no '-',
    /// such as "water" alone, gives TurnType.None.
    /// </summary>
    public static TurnType Parse(string desc) {
        if (string.IsNullOrEmpty(desc)) return TurnType.None;
        string[] split = desc.Split(new[] { '-' } );
        if (split.Length < 2  ) return TurnType.None;

        switch (split[0]) {
          case "landuse":
              return TurnType.SlightLeft;
          case "water":
              return TurnType.SlightRight;
          case "border":
              return TurnType.Left;
          case "streets":
              return TurnType.Right;
          case "buildings":
              return TurnType.SharpLeft;
          case "labels":
              return TurnType.SharpRight;
          default:
              return TurnType.None;
        }
    }

}
}
