namespace Zalnetec.Library.Database
{
    public enum ForeignKeyAction
    {
        CASCADE,
        NO_ACTION,
        SET_NULL,
        RESTRICT,
        // The forms the schema updates name
        Cascade = CASCADE,
        NoAction = NO_ACTION,
        SetNull = SET_NULL,
        Restrict = RESTRICT,
        /// <summary>
        /// The database's own behaviour (RESTRICT)
        /// </summary>
        Default,
        cascade = CASCADE,
        noAction = NO_ACTION,
        Set_Null = SET_NULL
    }
}
