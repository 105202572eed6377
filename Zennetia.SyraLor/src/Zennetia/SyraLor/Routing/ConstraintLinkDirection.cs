using System;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// The direction of a link a constraint applies to.
    /// </summary>
    [Flags]
    public enum ConstraintLinkDirection
    {
        /// <summary>
        /// Both is the two direction bits combined.
        /// </summary>
        ToReference = 1,
        FromReference = 2,
        Both = ToReference | FromReference
    }
}
