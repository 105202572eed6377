using System;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// The state of the built-in GPS device as the GPS intermediate driver reports it
    /// (GPS_DEVICE): version, size, device state, service state, time of the last data received,
    /// then the driver's prefixes and friendly name (unicode).
    /// </summary>
    internal class DeviceStatusBlock
    {
        /// <summary>Size of the block in bytes.</summary>
        internal const int Size = 4 * 4 + 8 + 2 * (16 + 16 + 64);

        /// <summary>Device state: Found when the device is on.</summary>
        internal readonly ParseStatus ACLineStatus;

        /// <summary>State of the driver's service.</summary>
        internal readonly ParseStatus ServiceState;

        /// <summary>Time the last data was received (FILETIME); grows with each new fix.</summary>
        internal readonly long systemPowerState;

        internal readonly string FriendlyName;

        /// <summary>Reads a block the driver filled in at <paramref name="block"/>.</summary>
        internal DeviceStatusBlock(IntPtr block)
        {
            ACLineStatus = (ParseStatus)Marshal.ReadInt32(block, 8);
            ServiceState = (ParseStatus)Marshal.ReadInt32(block, 12);
            systemPowerState = Marshal.ReadInt64(block, 16);
            FriendlyName = Marshal.PtrToStringUni(new IntPtr(block.ToInt64() + 24 + 2 * (16 + 16)), 64).TrimEnd('\0');
        }
    }
}
