namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Display driver interface that sends its escapes through the ADL driver channel.
    /// </summary>
    internal sealed class DemDriverLHDI : DemDriverDI
    {
        private const uint EscapeGetDisplayCustomizedMode = 0x200001;

        /// <summary>
        /// Performs the driver escape calls; created once per instance in the constructor.
        /// </summary>
        private DEMToADLCall EscapeCall;

        internal DemDriverLHDI()
            : base()
        {
            EscapeCall = new DEMToADLCall();
        }

        internal override int DIGetDisplayCustomizedMode(int adapterIndex, string displayName, int displayIndex, int modeIndex, ref Gdi32APIDI.DISPLAYCUSTOMIZEDMODE mode)
        {
            int result = -1;
            Gdi32APIDI.CWDDECMD_DISPLAYCUSTOMIZEDMODE inputCommand = new Gdi32APIDI.CWDDECMD_DISPLAYCUSTOMIZEDMODE();

            // The header's index names the display; its size and escape code are set by the call.
            inputCommand.cmd.ulIndex = (uint)displayIndex;
            inputCommand.ulModeIndex = (uint)modeIndex;

            mode = (Gdi32APIDI.DISPLAYCUSTOMIZEDMODE)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeGetDisplayCustomizedMode, inputCommand, mode, ref result);

            return result;
        }
    }
}
