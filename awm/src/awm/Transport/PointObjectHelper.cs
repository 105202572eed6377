using zalnetec.awm.Gis;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport
{
  /// <summary>
  /// Interpolates position and, when both ends have one, altitude between two point objects.
  /// </summary>
  public static class PointObjectHelper {
    /// <summary>
    /// Interpoliert ein Punktobjekt zwischen zwei Punktobjekten
    /// </summary>
    /// <param name="from">Der Startpunkt (0.0)</param>
    /// <param name="to">Der Endpunkt (1.0)</param>
    /// <param name="factor">Der Interpolationsfaktor</param>
    /// <param name="point">Der zu interpolierende Punkt</param>
    /// <returns>Einen Punkt zwischen from und to (abhängig von factor)</returns>
    public static TOutput Interpolate<TInput, TOutput>(TInput from, TInput to, double factor, TOutput point)
        where TInput : PointObject
        where TOutput : PointObject {

      // factor 0 gives from, 1 gives to; e.g. 0.25 lies a quarter of the way toward to.
      point.Position = MathUtil.Interpolate(from.Position, to.Position, factor);

      // When either altitude is missing, point keeps whatever altitude it already had.
      if (from.Altitude.HasValue && to.Altitude.HasValue)
        point.Altitude = (from.Altitude * (1 - factor)) + (to.Altitude * factor);

      return point;
    }
  }
}
