namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// The filter mode applied to redundant points.
  /// </summary>
  public enum FilterMode
  {
    /// <summary>
    /// No filtering occurs
    /// </summary>
    None,
    /// <summary>
    /// Mildly filter any points which are redundant
    /// </summary>
    Mild,
    /// <summary>
    /// Aggressively filter any points which are redundant
    /// </summary>
    Aggressive
  }
}
