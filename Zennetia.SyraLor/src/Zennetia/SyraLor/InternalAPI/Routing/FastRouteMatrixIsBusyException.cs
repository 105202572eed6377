/*
 * An InvalidOperationException subtype with a fixed busy message, marked serializable; its
 * internal constructor limits creation to this assembly.
 */
namespace Zennetia.SyraLor.InternalAPI.Routing
{
    #region Using Directives

    using System;

    #endregion Using Directives

    [Serializable]
    internal class
        FastRouteMatrixIsBusyException : InvalidOperationException
    {
        #region Constructors

        internal FastRouteMatrixIsBusyException()
            : base("FastRouteMatrix is busy")
        {
        }

        #endregion Constructors
    }
}
