namespace Zalnetec.Library.Database.MySql
{
    public enum IndexType
    {
        DEFAULT,
        HASH,
        BTREE,
        RTREE,
        // The forms the schema updates name
        Index = DEFAULT,
        BTree = BTREE
    }
}
