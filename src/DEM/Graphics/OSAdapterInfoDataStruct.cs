namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// One adapter as OSAdapterInfo keeps it. Value type: list entries are copied out, changed and
    /// written back.
    /// </summary>
    internal struct OSAdapterInfoDataStruct
    {
        internal string DispDeviceName;
        internal string PNPDeviceID;
        internal string DeviceIDPath;
        internal string DeviceIDPathExt;
        internal string UDID;
        internal string AdapterName;
        internal int[] AssociatedAllAdapters;
        internal int DriverIndex;
        internal int DEMAdapterIndex;
        internal int OSVideoControllerIndex;
        internal bool Present;
        internal bool Exist;
        internal int DriverVersion;
    }

    /// <summary>
    /// The PnP side of one adapter: its ids and its bus location.
    /// </summary>
    internal struct PNPVideoCLSDataStruct
    {
        internal string UDID;
        internal int BusNo;
        internal int DriverNo;
        internal int FunctionNo;
        internal string PnpString;
        internal string ClsGUID;
        internal string VideoGUID;
        internal bool Active;
        internal string AdapterName;
    }
}
