/*
 * Sound player with an unsigned 16-bit volume and synchronous playback of a named file.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Navigation
{
    [Unobfuscated]
    internal interface ISoundPlayer
    {
        [Unobfuscated]
        UInt16 Volume { get; set; }

        [Unobfuscated]
        void PlaySync(string filename);
    }
}
