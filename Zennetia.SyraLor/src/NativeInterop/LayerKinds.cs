using System;
using System.Collections.Generic;

namespace NativeInterop {
internal static class LayerKinds
{

    /// <summary>
    /// Holds every value Parse can return except None.
    /// </summary>
    public static List<LayerKind> All = new List<LayerKind> {
        LayerKind.Landuse, 
        LayerKind.Water, 
        LayerKind.Border, 
        LayerKind.Streets, 
        LayerKind.Buildings, 
        LayerKind.Labels
    };

    /// <summary>
    /// Only the text before the first '-' picks the value. Null, empty or a string with no '-',
    /// such as "water" alone, gives LayerKind.None.
    /// </summary>
    public static LayerKind Parse(string desc) {
        if (string.IsNullOrEmpty(desc)) return LayerKind.None;
        string[] split = desc.Split(new[] { '-' } );
        if (split.Length < 2  ) return LayerKind.None;

        switch (split[0]) {
          case "landuse":
              return LayerKind.Landuse;
          case "water":
              return LayerKind.Water;
          case "border":
              return LayerKind.Border;
          case "streets":
              return LayerKind.Streets;
          case "buildings":
              return LayerKind.Buildings;
          case "labels":
              return LayerKind.Labels;
          default:
              return LayerKind.None;
        }
    }

}
}
