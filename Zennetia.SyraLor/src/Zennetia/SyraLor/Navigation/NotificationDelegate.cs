namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// Handles a notification about a navigation event.
  /// </summary>
  public delegate void NotificationDelegate(object sender, NavigationEvent desc);
}
