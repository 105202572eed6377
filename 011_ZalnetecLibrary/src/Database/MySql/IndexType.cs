namespace Zalnetec.Library.Database.MySql
{
    public enum IndexType
    {
        DEFAULT,
        HASH,
        BTREE,
        RTREE
    }
}
