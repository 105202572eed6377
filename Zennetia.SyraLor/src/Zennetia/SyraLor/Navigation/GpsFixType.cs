namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// This is a GPS Fix Type.
  /// </summary>
  public enum GpsFixType
  {
    /// <summary>
    /// There is no Fix.
    /// </summary>
    FixNone,
    /// <summary>
    /// A two-dimensional fix.
    /// </summary>
    FixType2d,
    /// <summary>
    /// A three-dimensional fix.
    /// </summary>
    FixType3d
  }
}
