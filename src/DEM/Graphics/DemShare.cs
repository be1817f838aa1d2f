namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;

    /// <summary>
    /// Facts about the running system that the driver classes share.
    /// </summary>
    internal class DemShare
    {
        /// <summary>
        /// True when both the OS and this process are 64-bit.
        /// </summary>
        internal bool GetIsOSandApplication64()
        {
            return Environment.Is64BitOperatingSystem && Environment.Is64BitProcess;
        }
    }

    /// <summary>
    /// Win32 results as the driver calls return them.
    /// </summary>
    internal class Win32Constants
    {
        internal enum Win32ER
        {
            ERROR_NOT_READY = -21
        }
    }
}
