/*
 * Character sets a MySQL table or column can use; the names match MySQL's own.
 */
namespace Zalnetec.Library.Database.MySql
{
    public enum Charset
    {
        latin1,
        utf8
    }
}
