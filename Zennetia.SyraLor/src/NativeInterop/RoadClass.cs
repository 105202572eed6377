/*
 * Road categories numbered from Motorway 0 through Other 10, so an unset RoadClass field reads as
 * Motorway.
 */
namespace NativeInterop
{
    internal enum RoadClass
    {
        
        Motorway = 0,
        
        Trunk = 1,
        
        Primary = 2,
        
        Secondary = 3,
        
        Tertiary = 4,
        
        Residential = 5,
        
        Service = 6,
        
        Track = 7,
        
        Path = 8,
        
        Ferry = 9,
        
        Other = 10,
    }
}
