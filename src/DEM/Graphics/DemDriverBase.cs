namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base of the driver classes: opens and closes the device context that driver escapes are
    /// sent on.
    /// </summary>
    public abstract class DemDriverBase
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateDC(string driver, string device, string output, IntPtr initData);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hDC);

        /// <summary>
        /// Creates a device context for the display, e.g. "\\.\DISPLAY1".
        /// </summary>
        /// <returns>the device context, or IntPtr.Zero when there is none</returns>
        internal IntPtr CreateHDC(string displayName)
        {
            return CreateDC(displayName, null, null, IntPtr.Zero);
        }

        /// <summary>
        /// Releases a device context made by CreateHDC.
        /// </summary>
        internal void DeleteHDC(IntPtr hDC)
        {
            DeleteDC(hDC);
        }
    }
}
