namespace Zalnetec.Library.Database.MySql
{
    public enum Engine
    {
        InnoDB,
        /// <summary>
        /// No ENGINE clause: the server's default engine
        /// </summary>
        Default
    }
}
