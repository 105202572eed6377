/*
 * Holds the default optimization server port, which OptimizationServerAccess uses as its initial
 * Port.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;

namespace zalnetec.awm.Optimizations
{
    public class OptimizationServerConfiguration
    {

        public const int SERVER_PORT = 9001;

        public OptimizationServerConfiguration()
        {
        }

    }
}
