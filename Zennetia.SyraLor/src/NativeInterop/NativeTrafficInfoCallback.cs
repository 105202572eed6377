using System;

namespace NativeInterop
{
    /// <summary>
    /// Receives a pointer to traffic link infos and their count; it is tagged with the TypeName
    /// TrafficInfoFunc.
    /// </summary>
    [TypeName("TrafficInfoFunc")]
    internal delegate void NativeTrafficInfoCallback(IntPtr linkInfos, int numLinkInfos);
}
