/*
 * Qualifies a direction: no qualifier, at traffic lights, or at the end of the street.
 */
namespace Zennetia.SyraLor.Navigation
{
  public enum DirectionQualifier
  {
    None = 0,
    TrafficLights = 1,
    EndOfStreet = 2
  }
}
