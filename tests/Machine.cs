using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// The tests share one process environment: the machine file that DEM_MACHINE names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRETIA.ACE.DEM.Graphics.Tests
{
    /// <summary>
    /// Writes a machine description for the display host stand-in and points it there.
    /// </summary>
    internal static class Machine
    {
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetEnv(string name, string value, int overwrite);

        /// <summary>
        /// Makes text the machine of the calls that follow; returns the file's path.
        /// </summary>
        internal static string Use(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "dem-machine-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            UsePath(path);
            return path;
        }

        /// <summary>
        /// Makes text the machine and gives its adapter list, refreshed as a caller does.
        /// </summary>
        internal static OSAdapterInfo Refreshed(string text)
        {
            Use(text);
            OSAdapterInfo adapters = new OSAdapterInfo();
            adapters.RefreshAdapterInfo(true);
            return adapters;
        }

        /// <summary>
        /// Points the stand-in at path, which need not exist.
        /// </summary>
        internal static void UsePath(string path)
        {
            // Environment.SetEnvironmentVariable does not reach the native getenv.
            SetEnv("DEM_MACHINE", path, 1);
        }

        /// <summary>
        /// One adapter block; extra holds further "key = value" lines.
        /// </summary>
        internal static string Adapter(string display, string vendor, int bus, int device, bool present, bool active, bool primary, string extra = "")
        {
            return "adapter\n" +
                   "display = " + display + "\n" +
                   "name = Adapter on " + display + "\n" +
                   "pnp = PCI\\VEN_" + vendor + "&DEV_9441&SUBSYS_00000000&REV_00\n" +
                   "udid = UDID-" + display + "\n" +
                   "bus = " + bus + "\ndevice = " + device + "\nfunction = 0\n" +
                   "present = " + (present ? 1 : 0) + "\nexist = 1\n" +
                   "active = " + (active ? 1 : 0) + "\nprimary = " + (primary ? 1 : 0) + "\n" +
                   extra;
        }
    }
}
