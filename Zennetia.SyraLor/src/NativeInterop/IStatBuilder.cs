/*
 * Builds a report string from lists of stat views and stat blocks.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal interface IStatBuilder
    {
        string BuildStatReport(List<StatView> views, List<StatBlock> blocks);
    }
}
