/*
 * Levels from None 0 to High 3, so comparing two values compares the levels in that order.
 */
namespace Zennetia.SyraLor
{
    
    
    public enum ConfidenceLevel
    {
        
        None = 0,
        
        Low = 1,
        
        Medium = 2,
        
        High = 3,
    }
}
