namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Base of the public settings classes: holds the display driver, the driver control and the
    /// adapter list that every settings call goes through.
    /// </summary>
    public abstract class DemBase
    {
        internal DemDriverDI DemDI;
        internal DemDriverCI DemCI;
        internal OSAdapterInfo AdapterInformation;

        protected DemBase(DemDriverDI demDITemp, DemDriverCI demCITemp, OSAdapterInfo adapterInformation)
        {
            this.DemDI = demDITemp;
            this.DemCI = demCITemp;
            this.AdapterInformation = adapterInformation;
        }
    }

    /// <summary>
    /// Display settings of the 0805 interface.
    /// </summary>
    public interface IDEMDeviceCommonSettings_0805
    {
        int GetDisplayCustomizedMode(int demAdapterIndex, int displayIndex, out DisplayCustomizedModeStruct[] customizedMode, out int numOfAllowedCustomModes);
    }

    /// <summary>
    /// 3D settings of the 0806 interface.
    /// </summary>
    public interface IDEMRadeon3DSettings_0806
    {
        int GetForceHigh3DClockFeatureSupport(int demAdapterIndex, ref bool enabled, ref bool supported);

        int SetForceHigh3DClockFeatureEnabled(int demAdapterIndex, bool enable);
    }

    /// <summary>
    /// One customized display mode and the base mode it was made from.
    /// </summary>
    public struct DisplayCustomizedModeStruct
    {
        public uint BaseModeHeight;
        public uint BaseModeWidth;
        public uint ModeHeight;
        public uint ModeWidth;
        public uint RefreshRate;
        public uint ModeFlag;
    }
}
