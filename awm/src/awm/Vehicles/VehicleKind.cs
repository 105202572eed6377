/*
 * Vehicle kinds numbered 0 to 9 in order. Pressfahrzeug is 0 and so the default.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Vehicles
{
    public enum VehicleKind
    {
        Pressfahrzeug = 0,
        
        Absetzer = 1,
        
        Abroller = 2,
        
        MiniContainer = 3,
        
        Trommelfahrzeug = 4,
        
        Hakenfahrzeug = 5,
        
        Planenfahrzeug = 6,
        
        Doppelkammerfahrzeug =7,

        Kranfahrzeug = 8,

        Ladebordwand =9,
    }
}
