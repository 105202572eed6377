/*
 * Three stages numbered 0 to 2, so an unset BuildStage is Initial.
 */
namespace NativeInterop
{
    internal enum BuildStage
    {
        
        Initial = 0,
        
        Intermediate = 1,
        
        Final = 2,
    }
}
