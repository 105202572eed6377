/*
 * Driving side is encoded by sign: Left is -1, Right is 1 and Unknown is 0.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Navigation
{
    [MakeNativeEnum("drivingside.h", "DrivingSide", "DrivingSide")]
    public enum DrivingSide
    {
        Unknown = 0,
        Left = -1,    
        Right = 1
    }
}
