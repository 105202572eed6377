namespace Zalnetec.Library.Database.MySql
{
    public enum Engine
    {
        InnoDB
    }
}
