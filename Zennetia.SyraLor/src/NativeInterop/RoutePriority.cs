/*
 * Route priorities rising from None at 0 through Low and Normal to High at 3.
 */
namespace NativeInterop
{
    internal enum RoutePriority
    {
        None = 0,
        Low = 1,
        Normal = 2,
        High = 3,
    }
}
