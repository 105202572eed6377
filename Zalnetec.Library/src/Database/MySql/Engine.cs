namespace Zalnetec.Library.Database.MySql
{
    public enum Engine
    {
        InnoDB,
        /// <summary>
        /// No ENGINE clause: the server's default engine
        /// </summary>
        Default,
        // The spellings the schema updates name (MySQL takes engine names in any case)
        INNODB,
        InnoDb,
        innodb,
        MyISAM
    }
}
