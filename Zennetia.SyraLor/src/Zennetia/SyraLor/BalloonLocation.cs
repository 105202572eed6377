/*
 * Four compass corners numbered 0 to 3; NorthEast is the default.
 */
namespace Zennetia.SyraLor
{
    public enum BalloonLocation
    {
        
        NorthEast = 0,
        
        NorthWest = 1,
        
        SouthEast = 2,
        
        SouthWest = 3,
    }
}
