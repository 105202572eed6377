/*
 * Defines two JSON deserialization stages, Quick (0) and Full (1).
 */
namespace Zennetia.SyraLor.Internal
{
    public enum JSONDeserializeStage
    {
        Quick,

        Full
    }
}
