namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Display driver interface: the display commands of one adapter, each sent as a driver
    /// escape.
    /// </summary>
    public abstract class DemDriverDI : DemDriverBase
    {
        /// <summary>
        /// Gets the display driver interface of this system.
        /// </summary>
        public static DemDriverDI Create()
        {
            return new DemDriverLHDI();
        }

        /// <summary>
        /// Reads customized mode modeIndex of display displayIndex into mode.
        /// </summary>
        /// <returns>0 on success, otherwise the driver's error or -1</returns>
        internal abstract int DIGetDisplayCustomizedMode(int adapterIndex, string displayName, int displayIndex, int modeIndex, ref Gdi32APIDI.DISPLAYCUSTOMIZEDMODE mode);
    }
}
