/*
 * Sort orders: Unsorted is 0 and the default, then Ascending is 1 and Descending is 2.
 */
namespace NativeInterop
{
    internal enum SortOrderKind
    {
        Unsorted = 0,
        Ascending = 1,
        Descending = 2,
    }
}
