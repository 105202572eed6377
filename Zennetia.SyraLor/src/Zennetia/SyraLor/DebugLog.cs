using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The native engine's debug log: the sets of messages to log (a DebugLogSet mask, from the
    /// "logset" value of the registry key SOFTWARE\Zennetia\SyraLor) and the callback through which
    /// the engine's messages reach <see cref="Log"/>.
    /// </summary>
    internal static class DebugLog
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DebugLogCallback(DebugLogSet set, IntPtr message);

        // Kept referenced for as long as the engine may call it.
        private static DebugLogCallback callback;

        internal static DebugLogSet LogSet { get; private set; }

        /// <summary>
        /// Reads the log set from the registry (current user first, then machine) and, when one
        /// is set, routes the engine's messages to <see cref="Log.Debug"/>.
        /// </summary>
        internal static void SetLogSetFromRegistry()
        {
            var set = ReadLogSet(Registry.CurrentUser) ?? ReadLogSet(Registry.LocalMachine);
            if (set == null)
                return;
            LogSet = set.Value;
            callback = Write;
            NativeMethods2.SetDebugLogCallback(callback);
        }

        private static DebugLogSet? ReadLogSet(RegistryKey root)
        {
            try
            {
                using (var key = root.OpenSubKey(@"SOFTWARE\Zennetia\SyraLor"))
                {
                    var value = key == null ? null : key.GetValue("logset");
                    if (value == null)
                        return null;
                    return (DebugLogSet)Convert.ToInt32(value);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Write(DebugLogSet set, IntPtr message)
        {
            if ((set & LogSet) == 0)
                return;
            Log.Debug("[{0}] {1}", set, message == IntPtr.Zero ? string.Empty : StringUtil.FromNativeUtf8(message));
        }
    }
}
