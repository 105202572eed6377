/*
 * Contract for stopping a running task, either through Cancel or through RequestReturn.
 */
namespace NativeInterop
{
    internal interface ITaskController
    {
        void Cancel();
        
        void RequestReturn();
    }
}
