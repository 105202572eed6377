namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// When a notification is raised.
  /// </summary>
  public enum NotifyType
  {
    /// <summary>
    /// Sets when a notification is raised relative to its event.
    /// </summary>
    BeforeTurn = 0,
    AfterTurn = 1,
    RepeatEventEvery = 2
  }
}
