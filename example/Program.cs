/*
 * Builds one OSAdapterInfo, refreshes it, and hands that same list to both settings objects, each
 * of which gets its own DemDriverDI and DemDriverCI from Create. It first walks the display names
 * to print every adapter it finds, then walks the adapter indexes to query the forced high 3D
 * clock and the customized modes of display 0. The refresh comes first so that every lookup and
 * both settings objects see the filled list.
 */
using System;

namespace PRIRETIA.ACE.DEM.Graphics.Example
{
    /// <summary>
    /// Runs each public job of the library once, as a caller does, and prints what it gets.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            OSAdapterInfo adapters = new OSAdapterInfo();
            adapters.RefreshAdapterInfo(true);
            Radeon3DSettings_0806 radeon3DSettings = new Radeon3DSettings_0806(DemDriverDI.Create(), DemDriverCI.Create(), adapters);
            DeviceCommonSettings_0805 deviceSettings = new DeviceCommonSettings_0805(DemDriverDI.Create(), DemDriverCI.Create(), adapters);

            Console.WriteLine("Adapters: {0}, present: {1}", adapters.GetAdapterCount(), adapters.GetPresentAdapterCount());
            // Display names are numbered from 1, so the loop runs from 1 to MAX_ADAPTER_COUNT
            // inclusive and builds names such as \\.\DISPLAY3; a name with no adapter gives -1 and
            // is skipped.
            for (int number = 1; number <= OSAdapterInfo.MAX_ADAPTER_COUNT; number++)
            {
                string displayName = @"\\.\DISPLAY" + number;
                int index = adapters.GetDEMAdapterIndex(displayName);
                if (index < 0)
                {
                    continue;
                }

                int[] associated;
                adapters.GetAssociatedAdapters(index, out associated);
                Console.WriteLine("  {0} {1}: driver index {2}, PRIRETIA {3}, active {4}, associated [{5}]", index, displayName,
                    adapters.GetDriverIndex(displayName), adapters.IsPRIRETIAAdapter(index), adapters.GetActive(displayName), string.Join(", ", associated));
            }

            Console.WriteLine("Primary adapter: {0}", adapters.GetPrimary());
            // Here the index is the position in the list, from 0 to GetAdapterCount() - 1, not the
            // display number used in the loop above.
            for (int index = 0; index < adapters.GetAdapterCount(); index++)
            {
                Console.WriteLine("Adapter {0}: active adapter {1}", index, adapters.GetActive(index));

                bool enabled = false;
                bool supported = false;
                int result = radeon3DSettings.GetForceHigh3DClockFeatureSupport(index, ref enabled, ref supported);
                Console.WriteLine("  force high 3D clock: result {0}, supported {1}", result, supported);
                // The enable call is made only when the query reports support; its result is
                // printed but not checked.
                if (supported)
                {
                    Console.WriteLine("  enable force high 3D clock: result {0}", radeon3DSettings.SetForceHigh3DClockFeatureEnabled(index, true));
                }

                DisplayCustomizedModeStruct[] modes;
                int vacancy;
                result = deviceSettings.GetDisplayCustomizedMode(index, 0, out modes, out vacancy);
                Console.WriteLine("  customized modes of display 0: result {0}, {1} more allowed", result, vacancy);
                // modes stays null when the query fails with -1, so the loop falls back to an
                // empty array and prints nothing instead of throwing.
                foreach (DisplayCustomizedModeStruct mode in modes ?? new DisplayCustomizedModeStruct[0])
                {
                    Console.WriteLine("    {0}x{1} @ {2} Hz from {3}x{4}, flags {5}", mode.ModeWidth, mode.ModeHeight, mode.RefreshRate,
                        mode.BaseModeWidth, mode.BaseModeHeight, mode.ModeFlag);
                }
            }
        }
    }
}
