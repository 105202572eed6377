namespace Zalnetec.Library.Database
{
    public enum ForeignKeyAction
    {
        CASCADE,
        NO_ACTION,
        SET_NULL,
        RESTRICT
    }
}
