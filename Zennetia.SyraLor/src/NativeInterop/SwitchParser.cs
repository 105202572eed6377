/*
 * Maps a text setting to one of four switch states, accepting on/true and off/false in any letter
 * case.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using Zennetia.SyraLor;
using System.Web;

namespace NativeInterop
{
    internal class SwitchParser
    {
        internal enum SwitchState
        {
            Unspecified = 0,
            On = 1,
            Off = 2,
            Invalid = 3
        }
        #region Cache Settings Utility
        /// <summary>
        /// Compares after ToLower with the current culture: "TRUE" gives On, "Off" gives Off, "yes"
        /// gives Invalid, and null or empty gives Unspecified.
        /// </summary>
        internal static SwitchState Parse(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                return SwitchState.Unspecified;
            }
            if (setting.ToLower().Equals("on") || setting.ToLower().Equals("true"))
            {
                return SwitchState.On;
            }
            if (setting.ToLower().Equals("off") || setting.ToLower().Equals("false"))
            {
                return SwitchState.Off;
            }
            return SwitchState.Invalid;
        }
        #endregion
    }

}
