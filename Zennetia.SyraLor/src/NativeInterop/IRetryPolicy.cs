/*
 * Retry contract with a read-only attempt limit, a settable retry count and Reset.
 */
namespace NativeInterop
{
    internal interface IRetryPolicy
    {
        void Reset();
        
        int MaxAttempts {
            get;
        }
        
        int RetryCount {
            get;
            set;
        }
    }
}
