/*
 * Checks the forced high 3D clock and the customized mode queries through Radeon3DSettings_0806
 * and DeviceCommonSettings_0805, each built the same way Program builds them over an OSAdapterInfo
 * loaded from a Machine description. One test writes through Machine.Use and reads the file back
 * to see what the setting stored.
 */
using System.IO;
using System.Text;
using Xunit;

namespace PRIRETIA.ACE.DEM.Graphics.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// DISPLAY1 can force a high 3D clock and has two customized modes on display 0;
        /// DISPLAY2 cannot; DISPLAY3 is off but has a mode.
        /// </summary>
        private static readonly string Displays =
            Machine.Adapter(@"\\.\DISPLAY1", "1002", 1, 0, true, true, true,
                "caps = 0x41\nmode = 0 768 1024 60 720 1280 0 5\nmode = 1 480 640 60 480 640 0 9\nmode = 0 900 1440 75 1080 1920 2 4\n") +
            Machine.Adapter(@"\\.\DISPLAY2", "1002", 2, 0, true, true, false, "caps = 0x3F\n") +
            Machine.Adapter(@"\\.\DISPLAY3", "1002", 3, 0, true, false, false, "mode = 0 768 1024 60 768 1024 0 1\n");

        private static Radeon3DSettings_0806 Radeon3DSettings(OSAdapterInfo adapters)
        {
            return new Radeon3DSettings_0806(DemDriverDI.Create(), DemDriverCI.Create(), adapters);
        }

        private static DeviceCommonSettings_0805 DeviceSettings(OSAdapterInfo adapters)
        {
            return new DeviceCommonSettings_0805(DemDriverDI.Create(), DemDriverCI.Create(), adapters);
        }

        [Fact]
        public void ForceHigh3DClockIsSupportedWhenTheDriverCapsSayIt()
        {
            Radeon3DSettings_0806 settings = Radeon3DSettings(Machine.Refreshed(Displays));
            bool enabled = true;
            bool supported = false;

            // enabled starts true and comes back false, so the query overwrites that ref value as
            // well as supported.
            Assert.Equal(0, settings.GetForceHigh3DClockFeatureSupport(0, ref enabled, ref supported));
            Assert.True(supported);
            Assert.False(enabled);

            // DISPLAY2's caps value leaves supported false while the call still returns 0.
            Assert.Equal(0, settings.GetForceHigh3DClockFeatureSupport(1, ref enabled, ref supported));
            Assert.False(supported);
        }

        [Fact]
        public void ForceHigh3DClockSetsTheAdapterSpeed()
        {
            string path = Machine.Use(Displays);
            OSAdapterInfo adapters = new OSAdapterInfo();
            adapters.RefreshAdapterInfo(true);
            Radeon3DSettings_0806 settings = Radeon3DSettings(adapters);

            Assert.Equal(0, settings.SetForceHigh3DClockFeatureEnabled(1, true));
            // Enabling stores speed 1; disabling stores speed 2 and removes the speed 1 line
            // rather than keeping both.
            Assert.Contains("speed = 1\n", File.ReadAllText(path));
            Assert.Equal(0, settings.SetForceHigh3DClockFeatureEnabled(1, false));
            string machine = File.ReadAllText(path);
            Assert.Contains("speed = 2\n", machine);
            Assert.DoesNotContain("speed = 1", machine);

            // Index 7 has no adapter, so the call fails with a nonzero result.
            Assert.NotEqual(0, settings.SetForceHigh3DClockFeatureEnabled(7, true));
        }

        [Fact]
        public void CustomizedModesComeBackInOrder()
        {
            DeviceCommonSettings_0805 settings = DeviceSettings(Machine.Refreshed(Displays));
            DisplayCustomizedModeStruct[] modes;
            int vacancy;

            // Only the two lines for display 0 come back, in file order, and the line for display
            // 1 is left out. As the asserted arrays show, each line's fields are read as display,
            // height, width, refresh, base height, base width and flag.
            Assert.Equal(0, settings.GetDisplayCustomizedMode(0, 0, out modes, out vacancy));
            Assert.Equal(2, modes.Length);
            Assert.Equal(5, vacancy);
            Assert.Equal(new uint[] { 768, 1024, 60, 720, 1280, 0 },
                new[] { modes[0].ModeHeight, modes[0].ModeWidth, modes[0].RefreshRate, modes[0].BaseModeHeight, modes[0].BaseModeWidth, modes[0].ModeFlag });
            Assert.Equal(new uint[] { 900, 1440, 75, 1080, 1920, 2 },
                new[] { modes[1].ModeHeight, modes[1].ModeWidth, modes[1].RefreshRate, modes[1].BaseModeHeight, modes[1].BaseModeWidth, modes[1].ModeFlag });
        }

        [Fact]
        public void NoCustomizedModesGiveMinusOne()
        {
            DeviceCommonSettings_0805 settings = DeviceSettings(Machine.Refreshed(Displays));
            DisplayCustomizedModeStruct[] modes;
            int vacancy;

            // DISPLAY2 has no modes; DISPLAY3 has one but is off, so the driver is not asked.
            Assert.Equal(-1, settings.GetDisplayCustomizedMode(1, 0, out modes, out vacancy));
            Assert.Null(modes);
            Assert.Equal(0, vacancy);
            Assert.Equal(-1, settings.GetDisplayCustomizedMode(2, 0, out modes, out vacancy));
            Assert.Null(modes);
        }

        [Fact]
        public void CustomizedModesStopAtAHundred()
        {
            StringBuilder modeLines = new StringBuilder();
            // The loop makes 105 modes with refresh rates from 60 to 164; only the first 100 come
            // back, so the last one kept is 60 + 99 = 159, and 160 to 164 are dropped.
            for (int i = 0; i < 105; i++)
            {
                modeLines.Append("mode = 0 600 800 ").Append(60 + i).Append(" 600 800 0 3\n");
            }
            DeviceCommonSettings_0805 settings = DeviceSettings(Machine.Refreshed(Machine.Adapter(@"\\.\DISPLAY1", "1002", 1, 0, true, true, true, modeLines.ToString())));
            DisplayCustomizedModeStruct[] modes;
            int vacancy;

            Assert.Equal(0, settings.GetDisplayCustomizedMode(0, 0, out modes, out vacancy));
            Assert.Equal(100, modes.Length);
            Assert.Equal(159u, modes[99].RefreshRate);
        }
    }
}
