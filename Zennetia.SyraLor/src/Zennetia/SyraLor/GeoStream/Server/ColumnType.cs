/*
 * Separates string columns from numeric ones; STRING is 0 and NUMBER is 1.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum ColumnType
    {
        STRING,
        NUMBER
    }
}
