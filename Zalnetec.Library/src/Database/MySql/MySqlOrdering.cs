/*
 * Sort direction, named like the SQL ASC and DESC keywords.
 */
namespace Zalnetec.Library.Database.MySql
{
    public enum MySqlOrdering
    {
        ASC,
        DESC
    }
}
