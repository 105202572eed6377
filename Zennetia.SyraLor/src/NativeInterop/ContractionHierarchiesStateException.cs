/*
 * Signals an invalid contraction hierarchies state. It carries a list of CHParameters that code in
 * this assembly can attach after the exception is constructed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace NativeInterop
{
    internal class ContractionHierarchiesStateException : InvalidOperationException
    {
        internal ContractionHierarchiesStateException(string message)
            : base(message)
        {
        }

        protected ContractionHierarchiesStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Stays null unless it is assigned after construction.
        /// </summary>
        public List<CHParameters> AvailableCHs { get; internal set; }
    }
}
