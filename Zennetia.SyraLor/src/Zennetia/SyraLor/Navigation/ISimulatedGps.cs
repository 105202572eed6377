using System.Collections.Generic;
namespace Zennetia.SyraLor.Navigation
{
  /// <summary>
  /// Defines a general API for Simulated GPS objects.
  /// </summary>
  public interface ISimulatedGps:IGps
  {
    /// <summary>
    /// Starts simulating movement along the given points; EndNavigation stops it.
    /// </summary>
    void BeginNavigation(IEnumerable<LatLon> path);
    void EndNavigation();
  }
}
