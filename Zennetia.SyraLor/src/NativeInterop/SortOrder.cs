/*
 * Two sort orders; Ascending is 0 and so is the default.
 */
namespace NativeInterop
{
    internal enum SortOrder
    {
        
        Ascending = 0,
        
        Descending = 1,
    }
}
