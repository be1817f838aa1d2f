/*
 * Declares the driver control operations as abstract methods; each names an adapter by index and
 * display name, and some also take a BDFDataStruct bus location with a useBDF flag. Create is the
 * only factory here and always returns a DemDriverXPCI. Tracing works in two steps: EnableTracing
 * makes the TraceSource on first use, then passes the flag to DoEnableTracing. UpdateIndexField is
 * the one concrete helper: it turns a bus location into an adapter index by reading a newly
 * refreshed OSAdapterInfo on each call.
 */
namespace PRIRETIA.ACE.DEM.Graphics
{
    using System.Diagnostics;

    /// <summary>
    /// Driver control: the private driver commands of one display, each sent as a driver escape.
    /// Methods return 0 on success, the driver status on a failed escape, and -1 when no device
    /// context could be made.
    /// </summary>
    public abstract class DemDriverCI : DemDriverBase
    {
        /// <summary>
        /// Size of the shared registry value buffer.
        /// </summary>
        internal const int MaxBufferSize = 512;

        /// <summary>
        /// Size of the shared registry name buffer.
        /// </summary>
        internal const int MaxRegistryNameLength = 256;

        /// <summary>
        /// Name of the trace source that EnableTracing makes.
        /// </summary>
        internal string TraceSourceName;

        /// <summary>
        /// Null until the first EnableTracing(true); disabling never clears it, so a later enable
        /// reuses the same source, and changes to TraceSourceName after that have no effect.
        /// </summary>
        internal TraceSource traceSource;

        /// <summary>
        /// Gets the driver control of this system.
        /// </summary>
        public static DemDriverCI Create()
        {
            // Each call returns a new instance, which is why Program and the tests give every
            // settings object its own driver control.
            return new DemDriverXPCI();
        }

        /// <summary>
        /// Switches tracing of the driver calls on or off.
        /// </summary>
        internal void EnableTracing(bool enable)
        {
            // The source is built before DoEnableTracing runs, so an override sees a non-null
            // traceSource when enable is true; when enable is false it may still be null if
            // tracing was never turned on.
            if (enable && (this.traceSource == null))
            {
                this.traceSource = new TraceSource(this.TraceSourceName);
            }

            this.DoEnableTracing(enable);
        }

        /// <summary>
        /// Overrides receive both true and false; calling this directly skips the creation of
        /// traceSource.
        /// </summary>
        internal abstract void DoEnableTracing(bool enable);

        /// <summary>
        /// Writes the index of the adapter at the given bus, device and function into index.
        /// </summary>
        /// <returns>0, or -1 when no adapter is at that location</returns>
        internal int UpdateIndexField(string displayName, BDFDataStruct BDF, ref uint index)
        {
            // A new list is built and refreshed on every call, so the lookup reflects the adapters
            // present now, at the cost of a full refresh each time.
            OSAdapterInfo adapterInfo = new OSAdapterInfo();
            adapterInfo.RefreshAdapterInfo(false);
            int adapterIndex = adapterInfo.GetAdapterIndexFromBDF(BDF);
            // On a miss index is left untouched, so the caller's earlier value survives a -1
            // result.
            if (adapterIndex < 0)
            {
                return -1;
            }

            // A non-negative list position always fits in uint, so the cast keeps the value
            // unchanged.
            index = (uint)adapterIndex;
            return 0;
        }

        /// <summary>
        /// Query methods take their Gdi32APICI record by ref so the reply can come back in it; the
        /// int result follows the status rule in the class summary.
        /// </summary>
        internal abstract int CIGetChipSetID(int adapterIndex, string displayName, ref Gdi32APICI.CICHIPSETID chipSetID);

        internal abstract int CIGetAsicID(int adapterIndex, string displayName, ref Gdi32APICI.CIASICID asicID);

        internal abstract int CIGetAsicIDExt(int adapterIndex, string displayName, ref Gdi32APICI.CIASICID_EXT asicIDExt);

        /// <summary>
        /// driverPathOption, subKey and registryKey together select the value; the string accessors
        /// come in pairs, one aimed only by adapterIndex and displayName and one that also takes a
        /// BDFDataStruct, with no useBDF flag.
        /// </summary>
        internal abstract int CIGetRegistryStringValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, ref string registryValue);

        internal abstract int CIGetRegistryStringValue(int adapterIndex, string displayName, BDFDataStruct BDF, int driverPathOption, string subKey, string registryKey, ref string registryValue);

        /// <summary>
        /// This DWord getter has no BDF form beside it; its location-aware overload is declared
        /// further down and takes a useBDF flag.
        /// </summary>
        internal abstract int CIGetRegistryDWordValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, ref int registryValue);

        internal abstract int CISetRegistryStringValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, string registryValue);

        internal abstract int CISetRegistryStringValue(int adapterIndex, string displayName, BDFDataStruct BDF, int driverPathOption, string subKey, string registryKey, string registryValue);

        internal abstract int CISetRegistryDWordValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, int registryValue);

        /// <summary>
        /// Unlike the string setter above, this DWord setter takes an explicit useBDF flag next to
        /// the location.
        /// </summary>
        internal abstract int CISetRegistryDWordValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, int registryValue);

        /// <summary>
        /// Binary values carry a registryKeyType and an explicit binaryLength; on the getter both
        /// the array and the length are ref, so an implementation can hand back a different array
        /// together with the length it used.
        /// </summary>
        internal abstract int CIGetRegistryBinaryValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, int registryKeyType, ref byte[] registryValue, ref int binaryLength);

        internal abstract int CISetRegistryBinaryValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, int registryKeyType, byte[] registryValue, int binaryLength);

        internal abstract int CIHideModeChange(int adapterIndex, string displayName, bool hidden);

        internal abstract int CIGetWorkstationFlag(int adapterIndex, string displayName, ref Gdi32APICI.CIWSINFO workstation);

        internal abstract int CIGetDriverCaps(int adapterIndex, string displayName, ref Gdi32APICI.CIDRIVERCAPS driverCaps);

        internal abstract int CIGetTheaterMode(int adapterIndex, string displayName, ref Gdi32APICI.CIOVLTHEATERMODE theaterMode);

        internal abstract int CISetTheaterMode(int adapterIndex, string displayName, Gdi32APICI.CIOVLTHEATERMODE theaterMode);

        internal abstract int CIGetUserSelections(int adapterIndex, string displayName, ref Gdi32APICI.CIUSERSELECTIONS userSelections);

        internal abstract int CISetUserSelections(int adapterIndex, string displayName, Gdi32APICI.CIUSERSELECTIONS userSelections);

        internal abstract int CIGetRotation(int adapterIndex, string displayName, ref Gdi32APICI.CIROTATION rotation);

        /// <summary>
        /// Setting a rotation and validating one share the same arguments, and both report the
        /// supported rotations through the ref CIULONG.
        /// </summary>
        internal abstract int CISetRotation(int adapterIndex, string displayName, Gdi32APICI.CIROTATION rotation, ref Gdi32APICI.CIULONG rotationSupport);

        internal abstract int CIValidationRotation(int adapterIndex, string displayName, Gdi32APICI.CIROTATION rotation, ref Gdi32APICI.CIULONG rotationSupport);

        internal abstract int CIGetMouseTrack(int adapterIndex, string displayName, ref Gdi32APICI.CIMOUSEORIENTATION mouseOrientation);

        internal abstract int CISetMouseTrack(int adapterIndex, string displayName, Gdi32APICI.CIMOUSEORIENTATION mouseOrientation);

        internal abstract int CIGetACEAspect(int adapterIndex, string displayName, ref Gdi32APICI.CIACEASPECT aspect);

        /// <summary>
        /// Takes a location with usingBDF but has no ref output, so the status alone tells the
        /// outcome.
        /// </summary>
        internal abstract int CIRestoreACEDefault(int adapterIndex, string displayName, BDFDataStruct BDF, bool usingBDF);

        internal abstract int CIGetVideoBiosInfo(int adapterIndex, string displayName, ref Gdi32APICI.CIVIDEOBIOSINFO videoBiosInfo);

        internal abstract int CIGetMultiVPU(int adapterIndex, string displayName, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus);

        /// <summary>
        /// slaveBit and enableBit are plain uint values; get, selected-slave and set all return
        /// their state in the same CIMULTIVPUSTATUS type.
        /// </summary>
        internal abstract int CIGetMultiVPUSelectedSlave(int adapterIndex, string displayName, uint slaveBit, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus);

        internal abstract int CISetMultiVPU(int adapterIndex, string displayName, uint enableBit, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus);

        internal abstract int CIGetMultiVPUCaps(int adapterIndex, string displayName, ref Gdi32APICI.CIMULTIVPUCAPS multiVPUCaps);

        /// <summary>
        /// The quad forms add a BDFDataStruct without a useBDF flag and work with
        /// CIMULTIVPUSTATUS2; getting with a combination and setting one share the same argument
        /// list.
        /// </summary>
        internal abstract int CIGetMultiVPUQuadCaps(int adapterIndex, string displayName, BDFDataStruct BDF, ref Gdi32APICI.CIMULTIVPUQUADCAPS multiVPUQuadCaps);

        internal abstract int CIGetMultiVPUQuad(int adapterIndex, string displayName, BDFDataStruct BDF, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus);

        internal abstract int CIGetMultiVPUQuadWithSlaveCombination(int adapterIndex, string displayName, BDFDataStruct BDF, Gdi32APICI.MVPUComb combination, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus);

        internal abstract int CISetMultiVPUQuad(int adapterIndex, string displayName, BDFDataStruct BDF, Gdi32APICI.MVPUComb combination, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus);

        /// <summary>
        /// Support comes back through the ref bool, apart from the status, so a caller checks the
        /// result before trusting the flag.
        /// </summary>
        internal abstract int CIGetCalSupported(int adapterIndex, string displayName, ref bool supported);

        internal abstract int CIGetCalStatus(int adapterIndex, string displayName, ref Gdi32APICI.CICALSTATUS calStatus);

        internal abstract int CISetCalStatus(int adapterIndex, string displayName, bool enable, ref Gdi32APICI.CICALSTATUS calStatus);

        internal abstract int CISetAdapterSpeed(int adapterIndex, string displayName, bool enable);

        internal abstract int CIGetTwodevicesInOneAdapter(int adapterIndex, string displayName, Gdi32APICI.CI2DEVICESIN1ADAPTER deviceKeyData, ref bool isInTheOneAdapter);

        internal abstract int CIGetDumpData(int adapterIndex, string displayName, ref Gdi32APICI.CIDRIVERDUMP dumpData);

        internal abstract int CIGetVeryLargeDesktop(int adapterIndex, string displayName, ref Gdi32APICI.CIVLDMODEGET vldmodeget);

        internal abstract int CISetVeryLargeDesktop(int adapterIndex, string displayName, Gdi32APICI.CIVLDMODESET vldmodeset, ref Gdi32APICI.CIVLDMODEGET vldmodeget);

        /// <summary>
        /// eventOperationType is a raw uint chosen by the caller, and the method returns nothing
        /// besides its status.
        /// </summary>
        internal abstract int CIEventHandleProcess(int adapterIndex, string displayName, Gdi32APICI.CIREGISTEREVENT registerEvent, uint eventOperationType);

        /// <summary>
        /// The overloads from here on repeat earlier queries with a BDFDataStruct and a useBDF
        /// flag, so which overload is chosen depends on passing both extra arguments.
        /// </summary>
        internal abstract int CIGetAsicID(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIASICID asicID);

        internal abstract int CIGetAsicIDExt(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIASICID_EXT asicIDExt);

        internal abstract int CIGetWorkstationFlag(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIWSINFO workstation);

        internal abstract int CIGetUserSelections(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIUSERSELECTIONS userSelections);

        internal abstract int CIGetChipSetID(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CICHIPSETID chipSetID);

        internal abstract int CIGetRegistryDWordValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, ref int registryValue);

        internal abstract int CIGetRegistryBinaryValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, int registryKeyType, ref byte[] registryValue, ref int binaryLength);

        internal abstract int CIGetVideoBiosInfo(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIVIDEOBIOSINFO videoBiosInfo);

        /// <summary>
        /// Returns bool rather than a status code, so neither a driver status nor -1 reaches the
        /// caller from this check.
        /// </summary>
        internal abstract bool CIGetDriveEscapeCallSupported(int adapterIndex, string displayName, uint escapeID);
    }
}
