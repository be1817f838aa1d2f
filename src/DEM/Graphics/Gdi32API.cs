namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Records of the display (DI) driver escapes.
    /// </summary>
    internal class Gdi32APIDI
    {
        /// <summary>
        /// Header of every DI escape; ulIndex names the display.
        /// </summary>
        internal struct CWDDECMD
        {
            internal uint ulSize;
            internal uint ulEscape32;
            internal uint ulIndex;
        }

        /// <summary>
        /// Asks for one customized mode of the display in cmd.ulIndex.
        /// </summary>
        internal struct CWDDECMD_DISPLAYCUSTOMIZEDMODE
        {
            internal CWDDECMD cmd;
            internal uint ulModeIndex;
        }

        /// <summary>
        /// One customized mode; ulModeListVacancy tells how many more modes the list can take.
        /// </summary>
        internal struct DISPLAYCUSTOMIZEDMODE
        {
            internal uint ulSize;
            internal uint ulFlags;
            internal uint ulBaseModeHeight;
            internal uint ulBaseModeWidth;
            internal uint ulModeHeight;
            internal uint ulModeWidth;
            internal uint ulRefreshRate;
            internal uint ulModeListVacancy;
        }
    }

    /// <summary>
    /// Records of the power management (PM) driver escapes.
    /// </summary>
    internal class Gdi32APIPM
    {
        internal struct CWDDECMD
        {
        }
    }

    /// <summary>
    /// Records of the video (VA) driver escapes.
    /// </summary>
    internal class Gdi32APIVA
    {
        internal struct CWDDECMD
        {
        }
    }
}
