/*
 * Contract that pairs an Initialize call with a matching Release call.
 */
namespace NativeInterop
{
    internal interface ILifecycle
    {
        void Initialize();
        
        void Release();
    }
}
