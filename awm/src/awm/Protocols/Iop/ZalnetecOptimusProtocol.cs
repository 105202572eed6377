/*
 * Reads and writes a flat tag-value text format in which each entry looks like Tag=value; and is
 * found by the name of a ZalnetecOptimusProtocolTag. Write produces one entry, and Get splits the
 * whole string on both separators and returns the token that follows the matching tag name. The
 * typed getters build on Get to resolve a runtime type, a solver enum value and database
 * connection settings.
 */
using System;
using zalnetec.awm.Optimizations;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Protocols.Iop
{
    public class ZalnetecOptimusProtocol
    {

        /// <summary>
        /// Splitting on both characters turns "Type=A;Name=B;" into the tokens Type, A, Name, B and
        /// a trailing empty token, so a value sits right after its tag as long as it contains
        /// neither character.
        /// </summary>
        private static char[] delimiters = new char[] {';', '='};

        public Type GetOptimizationType(string serialization)
        {
            // A missing tag makes Get return null, and Type.GetType then throws
            // ArgumentNullException; a name that cannot be resolved yields null instead.
            return Type.GetType(Get(serialization, ZalnetecOptimusProtocolTag.Type));
        }

        public SolverName GetSolverName(string serialization)
        {
            // Enum.Parse is case-sensitive here and throws on an unknown or missing name.
            return (SolverName) Enum.Parse(typeof(SolverName), Get(serialization, ZalnetecOptimusProtocolTag.SolverName));
        }

        public DatabaseAccessConfiguration GetDatabaseAccess(string serialization)
        {
            return new DatabaseAccessConfiguration()
            {
                DatabaseHostname = Get(serialization, ZalnetecOptimusProtocolTag.DatabaseHostname),
                DatabaseUsername = Get(serialization, ZalnetecOptimusProtocolTag.DatabaseUsername),
                DatabasePassword = Get(serialization, ZalnetecOptimusProtocolTag.DatabasePassword),
                DatabaseName = Get(serialization, ZalnetecOptimusProtocolTag.DatabaseName)
            };
        }
        
        public string Get(string serialization, ZalnetecOptimusProtocolTag tag)
        {
            var parts = serialization.Split(delimiters);
            for(int i = 0; i < parts.Length; i++)
            {
                if (parts[i] == tag.ToString())
                {
                    return parts[i + 1];
                }
            }
            return null;
        }

        public string Write(ZalnetecOptimusProtocolTag tag, object value)
        {
            // For example, Write(SolverName, x) gives "SolverName=x;", and joining several results
            // forms the string that Get reads.
            return $"{tag.ToString()}={value.ToString()};";
        }
    }
}
