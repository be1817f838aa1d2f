namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// user32 display enumeration.
    /// </summary>
    internal static class User32API
    {
        /// <summary>
        /// The device is part of the desktop.
        /// </summary>
        internal const int DISPLAY_DEVICE_ACTIVE = 0x00000001;

        /// <summary>
        /// The desktop's primary display is on this device.
        /// </summary>
        internal const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x00000004;

        /// <summary>
        /// Win32 DISPLAY_DEVICE; cb must hold the marshalled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DISPLAY_DEVICE
        {
            internal int cb;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            internal string DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string DeviceString;

            internal int StateFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string DeviceID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string DeviceKey;
        }

        /// <summary>
        /// Fills dd with display device devNum of device (null for the adapters); false past the
        /// last one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool EnumDisplayDevices(string device, int devNum, ref DISPLAY_DEVICE dd, int flags);
    }
}
