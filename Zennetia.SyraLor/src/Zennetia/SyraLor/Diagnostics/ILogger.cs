using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Compiler.Assembler;

namespace Zennetia.SyraLor.Diagnostics
{
    /// <summary>
    /// Defines the type of LogEntry in an incomplete entry.
    /// </summary>
    [Flags]
    public enum LogType
    {
        /// <summary>
        /// Distinct bit values allow masks, for example Warn | Error = 24 to select only those two
        /// levels.
        /// </summary>
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
    }

    /// <summary>
    /// Defines the direction of the log entry.
    /// </summary>
    public enum LogDirection
    {
        /// <summary>
        /// None is 0, so a default-initialized entry has no direction.
        /// </summary>
        None,
        Incoming,
        Outgoing,
    }
}
