/*
 * Carries one call's result or error together with its id. The Exception constructor copies the
 * message, source, stack trace, type name and inner exception into a ServerExceptionInfo, keeps
 * the exception itself, and leaves result null. The private parameterless constructor leaves all
 * fields at their defaults.
 */
namespace Zennetia.SyraLor.GeoStream
{
    using System;
    using NativeInterop;
    using Zennetia.SyraLor.Internal;

    [Unobfuscated, JSONSerializable, IncludeAllMembers(AllMembers=true)]
    public class JSONResponse
    {
        [Serialize]
        public readonly object result;
        [Serialize("error"), OptionalMember]
        public readonly ServerExceptionInfo errorInfo;
        [Serialize]
        public readonly int id;
        internal bool WasCancelled;
        internal bool DidTimeOut;
        internal bool DidReturnEarly;

        public JSONResponse(object result, int id)
        {
            this.result = result;
            this.id = id;
        }

        private JSONResponse()
        {
        }

        public JSONResponse(Exception error, int id)
        {
            this.errorInfo = new ServerExceptionInfo();
            this.errorInfo.Message = error.Message;
            this.errorInfo.Source = error.Source;
            // The local stack trace is stored as the remote one, and it is null if the exception
            // was never thrown.
            this.errorInfo.RemoteStackTrace = error.StackTrace;
            this.errorInfo.OriginalExceptionType = error.GetType().Name;
            this.errorInfo.InnerException = error.InnerException;
            this.errorInfo.m_OriginalException = error;
            this.id = id;
        }
    }
}
