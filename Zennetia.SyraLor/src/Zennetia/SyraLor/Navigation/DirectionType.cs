/*
 * Fourteen direction kinds numbered 0 to 13, ranging from turns and freeway exits to ferries,
 * destination and departure.
 */
namespace Zennetia.SyraLor.Navigation
{
  public enum DirectionType
  {
    None = 0,
    Turn = 1,
    Bear = 2,
    Sharp = 3,
    RbExit = 4,
    FwExit = 5,
    FwEnter = 6,
    FwChange = 7,
    GetInLane = 8,
    TakeFerry = 9,
    DisembarkFerry = 10,
    UTurn = 11,
    Destination = 12,
    Departure = 13
  }
}
