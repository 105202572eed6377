/*
 * Chooses whether items are sorted by date or by name.
 */
namespace Zalnetec.Library.Database
{
    public enum SortMode
    {
        Date,
        Name
    }
}
