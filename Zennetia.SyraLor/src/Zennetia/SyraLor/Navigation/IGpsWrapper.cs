namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// Defines an IGps class which is a wrapper around another IGps instance, delegating the core
  /// functionality to that instance.  It allows for easier custom handling in a application 
  /// specific way. 
  /// </summary>
  public interface IGpsWrapper:IGps
  {
    /// <summary>
    /// The wrapped instance that does the actual work; calls are passed on to it.
    /// </summary>
    IGps InnerGps { get; }

  }
}
