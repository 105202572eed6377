namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// Defines the how displaying an address on a screen as a formatted address should be constructed
  /// </summary>
  public enum DisplayNameMode
  {
    /// <summary>
    /// FullName shows the whole address and PrimaryName shows only the main name.
    /// </summary>
    FullName,
    PrimaryName
  }
}
