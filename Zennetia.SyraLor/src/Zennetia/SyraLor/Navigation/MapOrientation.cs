/*
 * The map either points north or follows the vehicle heading. North is 0.
 */
namespace Zennetia.SyraLor.Navigation
{
  public enum MapOrientation
  {
    North,
    VehicleHeading
  }
}
