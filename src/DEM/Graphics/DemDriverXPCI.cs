using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Driver control implementation that sends every private driver command through one display
    /// escape on a device context made from the display name. The base class supplies the buffer
    /// sizes, the device context helpers and the index lookup used for bus addressing. Methods
    /// return 0 on success, the driver status on a failed escape, and -1 when no device context
    /// could be made.
    /// </summary>
    internal sealed class DemDriverXPCI : DemDriverCI
    {
        /// <summary>
        /// Escape used to ask the driver whether another escape is supported.
        /// </summary>
        private const uint EscapeQuerySupported = 4194305u;

        /// <summary>
        /// Escape used to get and set the CAL status.
        /// </summary>
        private const uint EscapeCalStatus = 4194626u;

        /// <summary>
        /// Global buffer for registry name.
        /// </summary>
        private IntPtr _registryNameGlobal;

        /// <summary>
        /// Global Buffer for getting registry values.
        /// </summary>
        private IntPtr _registryValueGlobal;

        /// <summary>
        /// Lock object for locking CI registry calls only.
        /// </summary>
        private readonly object LockRegistryDriverCall = new object();

        /// <summary>
        /// XP Implementation class Default constructor
        /// </summary>
        internal DemDriverXPCI()
        {
            // Both buffers live for the lifetime of the object and are shared by every registry
            // call. They are freed only in the finalizer.
            this._registryNameGlobal = Marshal.AllocCoTaskMem(MaxRegistryNameLength);
            this._registryValueGlobal = Marshal.AllocCoTaskMem(MaxBufferSize);
            this.TraceSourceName = "CWDDECI";
        }

        /// <summary>
        /// Destructor overridden
        /// </summary>
        ~DemDriverXPCI()
        {
            // Tracing is switched off before the buffers are released.
            this.EnableTracing(false);
            // A buffer may be zero if construction failed part way, so each one is freed only when
            // set.
            if (IntPtr.Zero != this._registryNameGlobal)
            {
                Marshal.FreeCoTaskMem(_registryNameGlobal);
            }
            if (IntPtr.Zero != this._registryValueGlobal)
            {
                Marshal.FreeCoTaskMem(_registryValueGlobal);
            }
        }

        /// <summary>
        /// XP Implementation enable tracing
        /// </summary>
        /// <param name="enable">Enable Status.</param>
        internal override sealed void DoEnableTracing(bool enable)
        {
            // Passing null detaches the trace source from the shared Gdi32APICI tracing.
            Gdi32APICI.ConfigureTracing(enable ? this.traceSource : null);
        }

        /// <summary>
        /// Get ChipSetID
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="chipSetID">Data structure for receiving the ChipSetID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetChipSetID(int adapterIndex, string displayName, ref Gdi32APICI.CICHIPSETID chipSetID)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                // The driver checks ulSize against the command layout, so it must be set from the
                // marshalled size before the escape.
                cmd.ulSize = (uint)Marshal.SizeOf(cmd);
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIPSET;
                int cmdSize = Marshal.SizeOf(cmd);
                int chipSetIDSize = Marshal.SizeOf(chipSetID);
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, chipSetIDSize, ref chipSetID);
                // The device context is released on every path that created one, whatever the
                // escape returned.
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get ASIC ID
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="asicID">Data structure for obtaining ASIC ID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetAsicID(int adapterIndex, string displayName, ref Gdi32APICI.CIASICID asicID)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);
                int asicIDSize = Marshal.SizeOf(asicID);
                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIP;
                // The escape writes the ASIC data straight into the caller's structure, sized by
                // its marshalled layout.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, asicIDSize, ref asicID);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get ASIC ID Extended
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="asicIDExt">Data structure for obtaining extended ASIC ID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetAsicIDExt(int adapterIndex, string displayName, ref Gdi32APICI.CIASICID_EXT asicIDExt)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);
                int asicIDExtSize = Marshal.SizeOf(asicIDExt);
                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIP_EXT;
                // This is the same pattern as CIGetAsicID, with the extended chip escape and
                // structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, asicIDExtSize, ref asicIDExt);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get String Value from registry
        /// </summary>
        /// <param name="adapterIndex">Adapter Index (e.g. The ordering of the Adapter)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the registry value</param>
        /// <param name="registryKey">Registry key associated with this value</param>
        /// <param name="registryValue">Registry string value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryStringValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, ref string registryValue)
        {

            int status = 0;
            // With an empty input string, a 256-byte read buffer is used. Otherwise the buffer is
            // as long as the incoming string, so the caller's string length sets the largest value
            // that can be read. For example, "abc" allows only 3 bytes.
            int binaryLength = (registryValue.Length == 0) ? 256 : registryValue.Length;

            byte[] tempBuffer = new byte[binaryLength];
            // The value is read as REG_BINARY even though it is a string, and the raw bytes are
            // converted below.
            status = this.CIGetRegistryBinaryValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, (int)Gdi32APICI.CI_REGISTRY.REG_BINARY, ref tempBuffer, ref binaryLength);

            if (status == 0)
            {
                // A temporary unmanaged copy lets PtrToStringAnsi read exactly binaryLength bytes,
                // including embedded zeros. It is freed right after.
                IntPtr buffer = Marshal.AllocCoTaskMem(binaryLength);
                Marshal.Copy(tempBuffer, 0, buffer, binaryLength);
                // The bytes are read as ANSI characters, so each UTF-16 character arrives as its
                // low byte followed by a '\0'. For example, the bytes for "Hi" give "H\0i\0".
                registryValue = Marshal.PtrToStringAnsi(buffer, binaryLength);
                Marshal.FreeCoTaskMem(buffer);

                // A value of 0 or 1 byte is kept as read. Longer values have every '\0' removed,
                // which also drops any terminator.
                if (binaryLength > 1) //remove string terminator
                {
                    this.RemoveSlashZeroFromString(ref registryValue);//Get rid of slash zeros.
                }

            }
            else
            {
                //If status == -21, mean the registry key was not there. that's fine.
                registryValue = "";
            }


            return status;
        }

        /// <summary>
        /// Get String Value from registry using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter Index (e.g. The ordering of the Adapter)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the registry value</param>
        /// <param name="registryKey">Registry key associated with this value</param>
        /// <param name="registryValue">Registry string value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryStringValue(int adapterIndex, string displayName, BDFDataStruct BDF, int driverPathOption, string subKey, string registryKey, ref string registryValue)
        {
            // The bus location is not used here, so the value comes from the device named by
            // displayName.
            return this.CIGetRegistryStringValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, ref registryValue);
        }

        /// <summary>
        /// Get DWORD value from registry
        /// </summary>
        /// <param name="adapterIndex">Adapter Index (e.g. The ordering of the Adapter)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the registry value</param>
        /// <param name="registryKey">Registry key associated with this value</param>
        /// <param name="registryValue">Registry DWORD value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryDWordValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, ref int registryValue)
        {
            int status = 0;
            // A DWORD is read into exactly 4 bytes. The driver must not return more than that,
            // because the copy in CIGetRegistryBinaryValue is sized by the driver.
            int binaryLength = 4;
            byte[] binaryValue = new byte[binaryLength];

            // On failure, registryValue is left unchanged and only the status reports the miss.
            status = this.CIGetRegistryBinaryValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, (int)Gdi32APICI.CI_REGISTRY.REG_DWORD, ref binaryValue, ref binaryLength);
            if (status == 0)
            {
                // The bytes are decoded in machine byte order, which matches BitConverter.GetBytes
                // on the write side.
                registryValue = BitConverter.ToInt32(binaryValue, 0);
            }
            return status;
        }

        /// <summary>
        /// Set value of a WCHAR
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify the data type for registry (e.g. PUBLIC/PRIVATE driver path)</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryValue">Registry WCHAR value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CISetRegistryStringValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, string registryValue)
        {
            // An empty string is refused with -1 before any driver call.
            if (registryValue.Length == 0)
            {
                return -1;
            }

            //Add zeros to every alternate character position, I.E if string is "Name", then result string have 'N' + '0',then 'a'+'0', n +'0' and m +'0',
            //this is needed because string registry values in the driver need to be null terminated 'WCHAR' (UBCS)
            this.AddedSlashZeroToString(ref registryValue);

            int status;
            // The byte count equals the widened character count, 2 per original character, because
            // the ANSI conversion maps each char to one byte. No terminating pair is added.
            int binaryLength = registryValue.Length;
            byte[] tempBuffer = new byte[binaryLength];
            IntPtr tempString = new IntPtr();
            // The ANSI conversion keeps the embedded '\0' characters because the copy below uses
            // an explicit length rather than stopping at the first zero. Characters outside the
            // ANSI code page do not survive this conversion.
            tempString = Marshal.StringToCoTaskMemAnsi(registryValue);
            Marshal.Copy(tempString, tempBuffer, 0, binaryLength);
            // The unmanaged ANSI copy is freed once its bytes are in the managed buffer.
            Marshal.FreeCoTaskMem(tempString);

            // Strings are written as REG_SZ, but they are read back as REG_BINARY by
            // CIGetRegistryStringValue.
            status = this.CISetRegistryBinaryValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, (int)Gdi32APICI.CI_REGISTRY.REG_SZ, tempBuffer, binaryLength);

            return status;
        }

        /// <summary>
        /// Set value of a WCHAR using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="driverPathOption">Specify the data type for registry (e.g. PUBLIC/PRIVATE driver path)</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryValue">Registry WCHAR value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CISetRegistryStringValue(int adapterIndex, string displayName, BDFDataStruct BDF, int driverPathOption, string subKey, string registryKey, string registryValue)
        {
            // The bus location is not used here, so the write goes to the device named by
            // displayName.
            return this.CISetRegistryStringValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, registryValue);
        }

        /// <summary>
        /// Add slash zeros to string data that would be passed to driver.
        /// </summary>
        /// <param name="registryValue">The string to be modified.</param>
        private void AddedSlashZeroToString(ref string registryValue)
        {
            // This doubles the length, so a string of n characters yields 2n characters, with each
            // original character followed by '\0'. Characters above 0xFF are kept as is here and
            // are reduced by the later ANSI conversion.
            int strByteSize = registryValue.Length * 2; //2 because of WCHAR/Unicode
            char[] tempByteString = new char[strByteSize];
            int byteIndex = 0;
            for (int charIndex = 0; charIndex < strByteSize / 2; charIndex++)
            {
                tempByteString[byteIndex] = registryValue[charIndex];
                byteIndex++;
                tempByteString[byteIndex] = '\0'; //WCHAR
                byteIndex++;
            }
            registryValue = new string(tempByteString);
        }


        /// <summary>
        /// Set value of a DWORD
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify the data type for registry (e.g. PUBLIC/PRIVATE driver path)</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryValue">Registry DWORD value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CISetRegistryDWordValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, int registryValue)
        {
            int status;
            int binaryLength = 4;
            // BitConverter.GetBytes on an int always gives 4 bytes, which matches binaryLength.
            byte[] tempBuffer = BitConverter.GetBytes(registryValue);
            status = this.CISetRegistryBinaryValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, (int)Gdi32APICI.CI_REGISTRY.REG_DWORD, tempBuffer, binaryLength);

            return status;
        }

        /// <summary>
        /// Set value of a DWORD Using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="driverPathOption">Specify the data type for registry (e.g. PUBLIC/PRIVATE driver path)</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryValue">Registry DWORD value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CISetRegistryDWordValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, int registryValue)
        {
            // Both the bus location and useBDF are ignored, so the write goes to the device named
            // by displayName.
            return this.CISetRegistryDWordValue(adapterIndex, displayName, driverPathOption, subKey, registryKey, registryValue);
        }

        /// <summary>
        /// Get binary value from registry
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryKeyType">Specify registry type key (e.g. REG_SZ, REG_DWORD ... so on)</param>
        /// <param name="registryValue">Registry binary value</param>
        /// <param name="binaryLength">Length of the binary value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryBinaryValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey, int registryKeyType, ref byte[] registryValue, ref int binaryLength)
        {
            int status;
            try
            {
                // This lock serialises all registry get and set calls on this instance, because
                // they share the two unmanaged buffers.
                lock (this.LockRegistryDriverCall)
                {
                    // Both limits are checked with a factor of 2 against MaxBufferSize. A request
                    // that fails either check returns ERROR_NOT_READY without touching the driver.
                    // For example, with a 512-byte buffer, a binaryLength of 256 passes and 257 is
                    // refused.
                    if ((binaryLength * 2 <= DemDriverCI.MaxBufferSize) && ((registryKey.Length * 2) <= DemDriverCI.MaxBufferSize))
                    {
                        IntPtr hDC = CreateHDC(displayName);
                        if (IntPtr.Zero != hDC)
                        {
                            // binaryLength is reset to the capacity of the caller's array. The
                            // size checked above is therefore the caller's value, while the size
                            // sent to the driver is the array length.
                            binaryLength = registryValue.Length;
                            Gdi32APICI.CWDDECMD_CIREGISTRYDATA cmd = new Gdi32APICI.CWDDECMD_CIREGISTRYDATA();

                            int cmdSize = Marshal.SizeOf(cmd);
                            int dataSize = Marshal.SizeOf(cmd.InAndOut);

                            cmd.cmd.ulSize = (uint)cmdSize;
                            cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETREG;

                            cmd.InAndOut.pValueName = this._registryNameGlobal;
                            cmd.InAndOut.pValueName = Marshal.StringToCoTaskMemAnsi(registryKey);

                            // Returned data lands in the shared value buffer, which is reused by
                            // every registry call. The lock above keeps two calls from overwriting
                            // each other's data.
                            cmd.InAndOut.pData = this._registryValueGlobal;
                            cmd.InAndOut.ulSize = (uint)dataSize;
                            cmd.InAndOut.ulDataSize = (uint)binaryLength;
                            cmd.InAndOut.ulType = (uint)registryKeyType;
                            // The same path option is sent both as a number and, in the next
                            // field, as its ASCII digit.
                            cmd.InAndOut.usDevice = (ushort)driverPathOption;
                            // This is the ASCII digit for the path option. For example, option 0
                            // gives 48 ('0') and option 1 gives 49 ('1'). The value only reads as
                            // a single digit for options 0 through 9.
                            cmd.InAndOut.usDeviceAsciiCode = (ushort)(driverPathOption + 48);

                            Gdi32APICI.CIREGISTRYDATA tempRegData = new Gdi32APICI.CIREGISTRYDATA();
                            // The escape writes its result into this copy of the request block
                            // rather than into the command. The copy keeps the shared buffer
                            // pointer so the driver's returned pData and ulDataSize can be read
                            // back.
                            tempRegData = cmd.InAndOut;

                            status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dataSize, ref tempRegData);
                            Marshal.FreeCoTaskMem(cmd.InAndOut.pValueName);

                            if (status == 0)
                            {
                                if (tempRegData.pData != IntPtr.Zero)
                                {
                                    // ulDataSize comes from the driver and is copied into the
                                    // caller's array. The array must be at least that long, or
                                    // Marshal.Copy throws and the catch turns the call into -1.
                                    Marshal.Copy(tempRegData.pData, registryValue, 0, (int)tempRegData.ulDataSize);
                                    // binaryLength becomes the byte count the driver actually
                                    // returned, which may be less than the array length.
                                    binaryLength = (int)tempRegData.ulDataSize;
                                }
                                else
                                {
                                    // A successful escape that returns no data pointer is reported
                                    // as -1, with a length of 0.
                                    status = -1;  //Assume No data.
                                    binaryLength = 0;
                                }
                            }
                            else
                            {
                                //Assuming, if the Return type was REG_SZ and status was not 0. 
                                //Status values that would come are -21 if registry key was not there, or -1050 if registry key itself is empty.
                                //Just don't shout these messages in release mode.
                            }
                            DeleteHDC(hDC);
                        }
                        else
                        {
                            status = -1;
                        }
                    }
                    else
                    {
                        status = (int)Win32Constants.Win32ER.ERROR_NOT_READY;
                    }

                }//end of lock
            }
            catch
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set value of a Binary data
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryKeyType">Specify registry type key (e.g. REG_SZ, REG_DWORD ... so on)</param>
        /// <param name="registryValue">Registry binary value</param>
        /// <param name="binaryLength">Length of the binary value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CISetRegistryBinaryValue(int adapterIndex, string displayName, int driverPathOption, string subKey, string registryKey,
                                                       int registryKeyType, byte[] registryValue, int binaryLength)
        {
            int status;
            // The device context is created before the lock and size checks, so a refused size
            // releases it too.
            IntPtr hDC = CreateHDC(displayName);
            try
            {
                lock (this.LockRegistryDriverCall)
                {
                    // This is the same size rule as the read path. The value bytes are copied into
                    // the shared buffer below, so they must fit within MaxBufferSize.
                    if (((binaryLength * 2) <= DemDriverCI.MaxBufferSize) && ((registryKey.Length * 2) <= DemDriverCI.MaxBufferSize))
                    {
                        if (IntPtr.Zero != hDC)
                        {
                            Gdi32APICI.CWDDECMD_CIREGISTRYDATA cmd = new Gdi32APICI.CWDDECMD_CIREGISTRYDATA();
                            int cmdSize = Marshal.SizeOf(cmd);
                            IntPtr buffer = this._registryValueGlobal;
                            // The caller's bytes are copied into the shared unmanaged buffer while
                            // the lock is held. binaryLength must not exceed the length of
                            // registryValue.
                            Marshal.Copy(registryValue, 0, buffer, binaryLength);
                            int dataSize = Marshal.SizeOf(cmd.InAndOut);

                            cmd.cmd.ulSize = (uint)cmdSize;
                            cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETREG;

                            cmd.InAndOut.pValueName = this._registryNameGlobal;
                            // The escape writes its reply over the block, so the name's copy is
                            // kept here to be freed after it.
                            IntPtr valueName = Marshal.StringToCoTaskMemAnsi(registryKey);
                            cmd.InAndOut.pValueName = valueName;

                            cmd.InAndOut.pData = buffer;
                            cmd.InAndOut.ulSize = (uint)dataSize;
                            cmd.InAndOut.ulDataSize = (uint)binaryLength;
                            cmd.InAndOut.ulType = (uint)registryKeyType;
                            cmd.InAndOut.usDevice = (ushort)driverPathOption;
                            // This is the ASCII digit for the path option, as in the read path.
                            // For example, option 2 gives 50.
                            cmd.InAndOut.usDeviceAsciiCode = (ushort)(driverPathOption + 48);

                            // The request block inside the command also serves as the output
                            // buffer.
                            status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dataSize, ref cmd.InAndOut);
                            Marshal.FreeCoTaskMem(valueName);
                            DeleteHDC(hDC);
                        }
                        else
                        {
                            status = -1;
                        }
                    }
                    else
                    {
                        DeleteHDC(hDC);
                        status = (int)Win32Constants.Win32ER.ERROR_NOT_READY;
                    }

                }//end of lock
            }
            catch
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Change Hiding Mode
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="hidden">Specify the state of the hiding mode (e.g. True = hide, False = unhide)</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIHideModeChange(int adapterIndex, string displayName, bool hidden)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIHIDEMODESET cmd = new Gdi32APICI.CWDDECMD_CIHIDEMODESET();
                int cmdSize = Marshal.SizeOf(cmd);
                // The payload size is both sent in the payload and used as the output size,
                // because the payload also receives the reply.
                int functionSize = Marshal.SizeOf(cmd.InAndOut);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETHIDEMODE;

                cmd.InAndOut.ulSize = (uint)functionSize;
                // hidden selects the Hidden function value and false selects Show.
                if (hidden)
                {
                    cmd.InAndOut.ulFunction = Gdi32APICI.sulFunctionHidden;
                }
                else
                {
                    cmd.InAndOut.ulFunction = Gdi32APICI.sulFunctionShow;
                }
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, functionSize, ref cmd.InAndOut);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Workstation flags
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="workstation">Workstation flag data struct</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetWorkstationFlag(int adapterIndex, string displayName, ref Gdi32APICI.CIWSINFO workstation)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETWSINFO;
                int wsInfoSize = Marshal.SizeOf(workstation);
                // The escape writes the workstation info into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, wsInfoSize, ref workstation);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Driver Capability
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="driverCaps">Driver capability data structure output object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetDriverCaps(int adapterIndex, string displayName, ref Gdi32APICI.CIDRIVERCAPS driverCaps)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_QUERYCAPS;
                int driverCapsSize = Marshal.SizeOf(driverCaps);
                // The escape writes the driver capabilities into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, driverCapsSize, ref driverCaps);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Theater Mode
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="theaterMode">Theater mode data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetTheaterMode(int adapterIndex, string displayName, ref Gdi32APICI.CIOVLTHEATERMODE theaterMode)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETOVLTHMODE;
                int theaterSize = Marshal.SizeOf(theaterMode);
                // The escape writes the theater mode into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, theaterSize, ref theaterMode);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set Theater Mode
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="theaterMode">Theater mode data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetTheaterMode(int adapterIndex, string displayName, Gdi32APICI.CIOVLTHEATERMODE theaterMode)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIOVLTHEATERMODE cmd = new Gdi32APICI.CWDDECMD_CIOVLTHEATERMODE();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETOVLTHMODE;
                // The new theater mode travels inside the command. The driver returns nothing, so
                // the output size is 0 with a placeholder reference.
                cmd.InAndOut = theaterMode;

                IntPtr tempNull = new IntPtr();
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, 0, ref tempNull);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        /// <summary>
        /// Get user selection
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="userSelections">User selection data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetUserSelections(int adapterIndex, string displayName, ref Gdi32APICI.CIUSERSELECTIONS userSelections)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETUSERSELECTIONS;
                int userSelsSize = Marshal.SizeOf(userSelections);
                // The escape writes the user selections into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, userSelsSize, ref userSelections);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set User selection
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="userSelections">User selection data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetUserSelections(int adapterIndex, string displayName, Gdi32APICI.CIUSERSELECTIONS userSelections)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIUSERSELECTIONS cmd = new Gdi32APICI.CWDDECMD_CIUSERSELECTIONS();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETUSERSELECTIONS;

                // The selections travel in the command. A CIULONG with its own size set is passed
                // as the output buffer for the driver's reply, which is not returned to the
                // caller.
                cmd.InAndOut = userSelections;

                Gdi32APICI.CIULONG tempLong = new Gdi32APICI.CIULONG();
                // The size field is set before the call, matching the pattern of the other
                // escapes.
                tempLong.ulSize = (uint)Marshal.SizeOf(tempLong);

                int dataSize = Marshal.SizeOf(tempLong);
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dataSize, ref tempLong);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Rotation Setting
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="rotation">Rotation data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetRotation(int adapterIndex, string displayName, ref Gdi32APICI.CIROTATION rotation)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETROTATION;

                int rotationSize = Marshal.SizeOf(rotation);
                // The escape writes the rotation into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, rotationSize, ref rotation);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set Rotation
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="rotation">Rotation data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetRotation(int adapterIndex, string displayName, Gdi32APICI.CIROTATION rotation, ref Gdi32APICI.CIULONG rotationSupport)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIROTATION cmd = new Gdi32APICI.CWDDECMD_CIROTATION();
                int cmdSize = Marshal.SizeOf(cmd);
                int rotationSupportSize = Marshal.SizeOf(rotationSupport);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETROTATION;

                // The requested rotation travels in the command, and the driver's reply is written
                // to rotationSupport.
                cmd.InAndOut = rotation;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, rotationSupportSize, ref rotationSupport);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Validate Rotation
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="rotation">Rotation data structure object</param>
        /// <param name="rotationSupport">Data structure object for obtaining rotation support data</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIValidationRotation(int adapterIndex, string displayName, Gdi32APICI.CIROTATION rotation, ref Gdi32APICI.CIULONG rotationSupport)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIROTATION cmd = new Gdi32APICI.CWDDECMD_CIROTATION();
                int cmdSize = Marshal.SizeOf(cmd);
                int rotationSupportSize = Marshal.SizeOf(rotationSupport);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_VALIDATIONROTATION;

                // This is the same layout as CISetRotation, but with the validation escape, so the
                // driver reports support without applying the rotation.
                cmd.InAndOut = rotation;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, rotationSupportSize, ref rotationSupport);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Mouse Tracking
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="mouseOrientation">Mouse track data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMouseTrack(int adapterIndex, string displayName, ref Gdi32APICI.CIMOUSEORIENTATION mouseOrientation)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETMOUSEORIENTATION;

                int mouseOrientationSize = Marshal.SizeOf(mouseOrientation);
                // The escape writes the mouse orientation into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, mouseOrientationSize, ref mouseOrientation);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set mouse tracking
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="mouseOrientation">Mouse tracking data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetMouseTrack(int adapterIndex, string displayName, Gdi32APICI.CIMOUSEORIENTATION mouseOrientation)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIMOUSEORIENTATION cmd = new Gdi32APICI.CWDDECMD_CIMOUSEORIENTATION();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETMOUSEORIENTATION;

                // The orientation travels in the command, with no output buffer.
                cmd.InAndOut = mouseOrientation;

                IntPtr tempNull = new IntPtr();
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, 0, ref tempNull);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        /// <summary>
        /// Get Aspect Ratio
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="aspect">Aspect ratio object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetACEAspect(int adapterIndex, string displayName, ref Gdi32APICI.CIACEASPECT aspect)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETDISPLAYASPECT;

                int aspectSize = Marshal.SizeOf(aspect);
                // The escape writes the aspect data into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, aspectSize, ref aspect);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Restore Default Setting
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIRestoreACEDefault(int adapterIndex, string displayName, BDFDataStruct BDF, bool usingBDF)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);
                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_USESAFEMODE;
                IntPtr tempNull = new IntPtr();
                // Without useBDF the command keeps its default index and the escape is sent
                // directly. With useBDF, a failed lookup skips the escape.
                if (usingBDF)
                {
                    // The index lookup status decides whether the escape runs.
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                else
                {
                    status = 0;
                }

                if (status == 0)
                {
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, 0, ref tempNull);
                }

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get Video BIOS Information
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="videoBiosInfo">Video BIOS information data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetVideoBiosInfo(int adapterIndex, string displayName, ref Gdi32APICI.CIVIDEOBIOSINFO videoBiosInfo)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETVIDEOBIOSINFO;
                int videoBiosInfoSize = Marshal.SizeOf(videoBiosInfo);
                // The escape writes the video BIOS data into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, videoBiosInfoSize, ref videoBiosInfo);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get MultiVPU
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="multiVPUStatus">Multi VPU data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPU(int adapterIndex, string displayName, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIMULTIVPU cmd = new Gdi32APICI.CWDDECMD_CIMULTIVPU();

                // ulSize here is the header alone, because the payload carries its own size.
                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_MULTIVPU;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // This uses the get-support function, so no argument is set.
                cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionGetSupport;

                // The input size is the header plus the payload as sent, not Marshal.SizeOf of the
                // whole wrapper. The two differ if the wrapper has trailing fields or padding.
                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                // The output size comes from multiVPUStatus.ulSize, which the caller must set
                // before the call.
                int retStructSize = (int)multiVPUStatus.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref multiVPUStatus);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get MultiVPU selected slave
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="slaveBit">mask to determine group validation mode</param>
        /// <param name="multiVPUStatus">MultiVPU status structure object for returning data to client </param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPUSelectedSlave(int adapterIndex, string displayName, uint slaveBit, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIMULTIVPU cmd = new Gdi32APICI.CWDDECMD_CIMULTIVPU();

                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_MULTIVPU;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // The plain multi-GPU escape is shared, and the function code selects the
                // operation.
                cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionGetSelectedSlave;
                // slaveBit is passed through as the first argument of the get-selected-slave
                // function.
                cmd.InAndOut.ulArg1 = slaveBit;

                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                int retStructSize = (int)multiVPUStatus.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref multiVPUStatus);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Set MultiVPU
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="enableBit">Enable MultiVPU</param>
        /// <param name="multiVPUStatus">Multi VPU data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetMultiVPU(int adapterIndex, string displayName, uint enableBit, ref Gdi32APICI.CIMULTIVPUSTATUS multiVPUStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIMULTIVPU cmd = new Gdi32APICI.CWDDECMD_CIMULTIVPU();

                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_MULTIVPU;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // This is the set operation on the same escape as the get calls.
                cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionSetEnable;
                // enableBit is passed through as the first argument of the set-enable function.
                cmd.InAndOut.ulArg1 = enableBit;

                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                int retStructSize = (int)multiVPUStatus.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref multiVPUStatus);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get MultiVPU Capabilities
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="multiVPUCaps">MultiVPU caps data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPUCaps(int adapterIndex, string displayName, ref Gdi32APICI.CIMULTIVPUCAPS multiVPUCaps)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_MULTIVPUCAPS;
                int multiVPUCapSize = Marshal.SizeOf(multiVPUCaps);
                // The escape writes the multi-GPU capabilities into the caller's structure.
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, multiVPUCapSize, ref multiVPUCaps);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get MultiVPU Quad
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="multiVPUQuadCaps">Quad MultiVPU Caps data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPUQuadCaps(int adapterIndex, string displayName, BDFDataStruct BDF, ref Gdi32APICI.CIMULTIVPUQUADCAPS multiVPUQuadCaps)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_MULTIVPUQUAD_CAPS;
                int multiVPUQuadSize = Marshal.SizeOf(multiVPUQuadCaps);

                // The bus location always selects the device for this query. The escape runs only
                // when the index lookup returns 0.
                status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                if (status == 0)
                {
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, multiVPUQuadSize, ref multiVPUQuadCaps);
                }

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get MultiVPU Quad Status
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="multiVPUStatus">MultiVPU status data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPUQuad(int adapterIndex, string displayName, BDFDataStruct BDF, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus)
        {
            // The empty combination with operation 0 asks only for support data.
            return this.CIGetSetMultiVPUQuad(adapterIndex, displayName, BDF, new Gdi32APICI.MVPUComb(), 0, ref multiVPUStatus);
        }

        /// <summary>
        /// Get MultiVPU with slave information
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="combination">Quad information</param>
        /// <param name="multiVPUStatus">MultiVPU Quad status data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetMultiVPUQuadWithSlaveCombination(int adapterIndex, string displayName, BDFDataStruct BDF, Gdi32APICI.MVPUComb combination, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus)
        {
            // Operation 1 sends the combination so the driver reports data for that slave
            // selection.
            return this.CIGetSetMultiVPUQuad(adapterIndex, displayName, BDF, combination, 1, ref multiVPUStatus);
        }

        /// <summary>
        /// Set MultiVPU Quad
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="combination">Quad Information</param>
        /// <param name="multiVPUStatus">MultiVPU Quad status data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetMultiVPUQuad(int adapterIndex, string displayName, BDFDataStruct BDF, Gdi32APICI.MVPUComb combination, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus)
        {
            // Operation 2 applies the combination.
            return this.CIGetSetMultiVPUQuad(adapterIndex, displayName, BDF, combination, 2, ref multiVPUStatus);
        }

        /// <summary>
        /// Function that is common for CIGetSetMultiVPUQuad
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="combination">Quad information</param>
        /// <param name="operation"> 0-Get, 1-Get data with slave selection, 2-Set</param>
        /// <param name="multiVPUStatus">MultiVPU status data structure object for returning MultiVPUQuad structue</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal int CIGetSetMultiVPUQuad(int adapterIndex, string displayName, BDFDataStruct BDF, Gdi32APICI.MVPUComb combination, int operation, ref Gdi32APICI.CIMULTIVPUSTATUS2 multiVPUStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIMULTIVPUQUAD cmd = new Gdi32APICI.CWDDECMD_CIMULTIVPUQUAD();

                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_MULTIVPUQUAD;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // The operation codes are 0 for get support, 1 for get with slave selection and 2
                // for set enable. Any other value is treated as 0.
                switch (operation)
                {
                    case 0:
                        cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionGetSupport;
                        break;
                    case 1:
                        cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionGetSelectedSlave;
                        break;
                    case 2:
                        cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionSetEnable;
                        break;
                    default:
                        cmd.InAndOut.ulFunction = (uint)Gdi32APICI.MVPUOPTION.mvpuOptionGetSupport;
                        break;
                }

                cmd.InAndOut.Combination = combination;

                // This path sizes the input with the whole wrapper, unlike the plain multi-GPU
                // calls, which add the header and payload sizes.
                int cmdStructSize = Marshal.SizeOf(cmd);
                int retStructSize = (int)multiVPUStatus.ulSize;

                // The index lookup is always done here, because this method has no useBDF switch.
                // A lookup failure skips the escape and returns the lookup status.
                status = this.UpdateIndexField(displayName, BDF, ref cmd.cmd.ulIndex);
                if (status == 0)
                {
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref multiVPUStatus);
                }

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;

        }


        /// <summary>
        /// Get CAL support status
        /// </summary>
        /// <param name="adapterIndex"> adapter index</param>
        /// <param name="displayName"> display name</param>
        /// <param name="supported">CAL API support flag</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetCalSupported(int adapterIndex, string displayName, ref bool supported)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            // supported is cleared first, so every failure path reports false.
            supported = false;

            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CALSUPPORT cmd = new Gdi32APICI.CWDDECMD_CALSUPPORT();
                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = EscapeQuerySupported;

                // The driver is asked whether the CAL status escape is supported, not whether CAL
                // is enabled.
                cmd.ulSupported = EscapeCalStatus;
                // The input size covers only the command header and this one field. The driver
                // writes nothing back, so the output size is 0.
                int cmdStructSize = Marshal.SizeOf(cmd.ulSupported) + (int)cmd.cmd.ulSize;
                IntPtr tempNull = IntPtr.Zero;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, 0, ref tempNull);

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            // The supported flag follows only the escape status. Any nonzero status, including the
            // -1 for a missing device context, leaves it false.
            if (status == 0)
            {
                supported = true;
            }
            return status;
        }

        internal override int CIGetCalStatus(int adapterIndex, string displayName, ref Gdi32APICI.CICALSTATUS calStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);

            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                cmd.ulSize = (uint)Marshal.SizeOf(cmd);
                // This escape both reads and sets CAL status. A header with no payload reads the
                // status.
                cmd.ulEscape32 = EscapeCalStatus;
                int cmdStructSize = (int)cmd.ulSize;
                // The output size is taken from calStatus.ulSize, so the caller must fill that
                // field before calling.
                int retStructSize = (int)calStatus.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref calStatus);

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        internal override int CISetCalStatus(int adapterIndex, string displayName, bool enable, ref Gdi32APICI.CICALSTATUS calStatus)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);

            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CICALSTATUS cmd = new Gdi32APICI.CWDDECMD_CICALSTATUS();
                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                // This is the same escape as the read. The payload with the selected-targets value
                // makes it a set.
                cmd.cmd.ulEscape32 = EscapeCalStatus;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // The top bit is set in both values; the low bit is 1 to enable and 0 to disable.
                cmd.InAndOut.ulNumSelectedTargets = enable ? 0x80000001u : 0x80000000u;

                // The input size is the header plus the payload, each taken from its own ulSize.
                // The layout must keep the payload directly after the header for this sum to match
                // what is sent.
                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                // The output size comes from the caller's ulSize. The caller must set
                // calStatus.ulSize before the call, or the driver is given a zero-length output
                // buffer.
                int retStructSize = (int)calStatus.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref calStatus);

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        /// <summary>
        /// Set adapter speed between PCI and PCIE
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="enable">Selects which adapter speed setting is requested from the driver</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CISetAdapterSpeed(int adapterIndex, string displayName, bool enable)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIADAPTERSPEED cmd = new Gdi32APICI.CWDDECMD_CIADAPTERSPEED();
                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_SETADAPTERSPEED;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                // Both flags are set in ulFlags, and the force flag is mirrored in the bitfield
                // member.
                cmd.InAndOut.ulFlags = (uint)Gdi32APICI.ADAPTER_SPEED_CONTROL.FORCETOSETSPEED | (uint)Gdi32APICI.ADAPTER_SPEED_CONTROL.STORETOUSERMODE;
                cmd.InAndOut.adapterSpeedFlags.ForceToSetSpeed = (uint)Gdi32APICI.ADAPTER_SPEED_CONTROL.FORCETOSETSPEED;
                // true requests speed value 1 and false requests speed value 2.
                cmd.InAndOut.ulAdapterSpeed = enable ? 0x1u : 0x2u;

                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                // No data is returned, so the output size is 0 with a null placeholder.
                int retStructSize = 0;
                IntPtr tempNull = IntPtr.Zero;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref tempNull);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        internal override int CIGetTwodevicesInOneAdapter(int adapterIndex, string displayName, Gdi32APICI.CI2DEVICESIN1ADAPTER deviceKeyData, ref bool isInTheOneAdapter)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                // The result is cleared only when a device context exists. On -1, the caller's
                // value is left as it was.
                isInTheOneAdapter = false;

                Gdi32APICI.CWDDECMD_CI2DEVICESIN1ADAPTER cmd = new Gdi32APICI.CWDDECMD_CI2DEVICESIN1ADAPTER();

                int cmdSize = Marshal.SizeOf(cmd);

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_2DEVICESIN1ADAPTER;

                cmd.InAndOut = deviceKeyData;

                Gdi32APICI.CIULONG resultData = new Gdi32APICI.CIULONG();

                int dataSize = Marshal.SizeOf(resultData);
                resultData.ulSize = (uint)dataSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dataSize, ref resultData);

                if(status == 0)
                {
                    // A driver result of 0 means both devices are in one adapter. Any nonzero
                    // value means they are not. The result is read only when the escape succeeds.
                    isInTheOneAdapter = resultData.ulData == 0;
                }

                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }

            return status;
        }

        /// <summary>
        /// This is a single-header read, and the output size is the marshalled size of the dump
        /// structure.
        /// </summary>
        internal override int CIGetDumpData(int adapterIndex, string displayName, ref Gdi32APICI.CIDRIVERDUMP dumpData)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETDUMP;

                int dumpDataSize = Marshal.SizeOf(dumpData);
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dumpDataSize, ref dumpData);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Function that Removes Slash zeros from a string, converting it from UBCS to ACII.
        /// </summary>
        /// <param name="registryValue">The string to be modified</param>
        private void RemoveSlashZeroFromString(ref string registryValue)
        {
            // Every '\0' in the string is dropped, not only the padding characters. This reverses
            // AddedSlashZeroToString for text that has no embedded nulls.
            StringBuilder builder = new StringBuilder(registryValue.Length);
            for (int i = 0; i < registryValue.Length; i++)
            {

                if (registryValue[i] != '\0')
                {
                    builder.Append(registryValue[i]);
                }
            }
            registryValue = builder.ToString();
        }

        /// <summary>
        /// This is a single-header read of the large desktop state into vldmodeget.
        /// </summary>
        internal override int CIGetVeryLargeDesktop(int adapterIndex, string displayName, ref Gdi32APICI.CIVLDMODEGET vldmodeget)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_VLDGET;

                int vldmodegetSize = Marshal.SizeOf(vldmodeget);
                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, vldmodegetSize, ref vldmodeget);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        internal override int CISetVeryLargeDesktop(int adapterIndex, string displayName, Gdi32APICI.CIVLDMODESET vldmodeset, ref Gdi32APICI.CIVLDMODEGET vldmodeget)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIVLDMODESET cmd = new Gdi32APICI.CWDDECMD_CIVLDMODESET();

                cmd.cmd.ulSize = (uint)Marshal.SizeOf(cmd.cmd);
                cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_CI_VLDSET;

                cmd.InAndOut.ulSize = (uint)Marshal.SizeOf(cmd.InAndOut);
                cmd.InAndOut.ulFlags = vldmodeset.ulFlags;
                cmd.InAndOut.ulVLDMode = vldmodeset.ulVLDMode;

                cmd.InAndOut.ulVLDParticipants = vldmodeset.ulVLDParticipants;
                // The array is always 16 entries long, so its marshalled size stays fixed whatever
                // the participant count.
                cmd.InAndOut.sulVLDParticipants = new uint[16];
                // The participant count is trusted as given. Copying stops at ulVLDParticipants,
                // which must not exceed 16 or the length of the source array, or indexing throws.
                for (int index = 0; index < vldmodeset.ulVLDParticipants; index++)
                {
                    cmd.InAndOut.sulVLDParticipants[index] = vldmodeset.sulVLDParticipants[index];
                }

                int cmdStructSize = (int)(cmd.cmd.ulSize + cmd.InAndOut.ulSize);
                // The output size comes from vldmodeget.ulSize, which the caller must set before
                // the call.
                int retStructSize = (int)vldmodeget.ulSize;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdStructSize, ref cmd, retStructSize, ref vldmodeget);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        internal override int CIEventHandleProcess(int adapterIndex, string displayName, Gdi32APICI.CIREGISTEREVENT registerEvent, uint eventOperationType)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CIREGISTEREVENT cmd = new Gdi32APICI.CWDDECMD_CIREGISTEREVENT();
                int cmdSize = Marshal.SizeOf(cmd);
                int retStructSize = 0;

                cmd.cmd.ulSize = (uint)cmdSize;
                // The caller's value is used directly as the escape code, so one method serves
                // every event operation type.
                cmd.cmd.ulEscape32 = eventOperationType;
                cmd.InAndOut = registerEvent;
                IntPtr tempNull = IntPtr.Zero;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, retStructSize, ref tempNull);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        internal override bool CIGetDriveEscapeCallSupported(int adapterIndex, string displayName, uint escapeID)
        {
            int status;
            IntPtr hDC = CreateHDC(displayName);

            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD_CISUPPORTED cmd = new Gdi32APICI.CWDDECMD_CISUPPORTED();
                int cmdSize = Marshal.SizeOf(cmd);
                int retStructSize = 0;

                cmd.cmd.ulSize = (uint)cmdSize;
                cmd.cmd.ulEscape32 = EscapeQuerySupported;
                // The escape being asked about goes in the payload. The query escape answers only
                // through its status.
                cmd.InAndOut = escapeID;
                IntPtr tempNull = IntPtr.Zero;

                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, retStructSize, ref tempNull);
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            // Only a status of 0 counts as supported, so a missing device context also reads as
            // unsupported.
            return status == 0;

        }

        /// <summary>
        /// Get ASIC ID Using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="asicID">Data structure for obtaining ASIC ID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetAsicID(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIASICID asicID)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);
                int asicIDSize = Marshal.SizeOf(asicID);
                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIP;

                // status starts at 0, so with useBDF false the escape is sent with the default
                // index.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }

                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, asicIDSize, ref asicID);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get ASICID extended using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="asicIDExt">Data structure for obtaining extended ASIC ID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetAsicIDExt(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIASICID_EXT asicIDExt)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);
                int asicIDExtSize = Marshal.SizeOf(asicIDExt);
                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIP_EXT;
                // As in CIGetAsicID with BDF, a lookup failure is returned in place of the escape
                // status.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, asicIDExtSize, ref asicIDExt);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get workstation using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="workstation">Workstation flag data struct</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetWorkstationFlag(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIWSINFO workstation)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETWSINFO;
                int wsInfoSize = Marshal.SizeOf(workstation);
                // As in CIGetAsicID with BDF, a lookup failure is returned in place of the escape
                // status.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, wsInfoSize, ref workstation);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// ATIPRIVESC_GETUSERSELECTIONS using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter Index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="userSelections">User selection data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetUserSelections(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIUSERSELECTIONS userSelections)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETUSERSELECTIONS;
                int userSelsSize = Marshal.SizeOf(userSelections);
                // As in CIGetAsicID with BDF, a lookup failure is returned in place of the escape
                // status.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, userSelsSize, ref userSelections);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get ChipSetID using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="chipSetID">Data structure for receiving the ChipSetID</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetChipSetID(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CICHIPSETID chipSetID)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                cmd.ulSize = (uint)Marshal.SizeOf(cmd);
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETCHIPSET;
                // ulSize is set before the lookup. The lookup changes only the index field, so the
                // size computed below is unchanged.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                int cmdSize = Marshal.SizeOf(cmd);
                int chipSetIDSize = Marshal.SizeOf(chipSetID);
                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, chipSetIDSize, ref chipSetID);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get DWORD value from registry using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter Index (e.g. The ordering of the Adapter)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the registry value</param>
        /// <param name="registryKey">Registry key associated with this value</param>
        /// <param name="registryValue">Registry DWORD value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryDWordValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, ref int registryValue)
        {
            int status = 0;
            int binaryLength = 4;
            byte[] binaryValue = new byte[binaryLength];

            // The bus-aware binary read is used, so useBDF decides whether the index lookup runs.
            // On failure, registryValue is left unchanged.
            status = this.CIGetRegistryBinaryValue(adapterIndex, displayName, BDF, useBDF, driverPathOption, subKey, registryKey, (int)Gdi32APICI.CI_REGISTRY.REG_DWORD, ref binaryValue, ref binaryLength);
            if (status == 0)
            {
                registryValue = BitConverter.ToInt32(binaryValue, 0);
            }
            return status;
        }

        /// <summary>
        /// Get binary value from registry using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index (e.g. the ordering of the Adapater)</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="driverPathOption">Specify PRIVATE/PUBLIC driver path</param>
        /// <param name="subKey">Sub-Key of the Value</param>
        /// <param name="registryKey">Registry key for this value</param>
        /// <param name="registryKeyType">Specify registry type key (e.g. REG_SZ, REG_DWORD ... so on)</param>
        /// <param name="registryValue">Registry binary value</param>
        /// <param name="binaryLength">Length of the binary value</param>
        /// <returns>
        /// HR values:
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// -21 = ERROR_NOT_READY,
        /// -1050 = ERROR_NO_MORE_ITEMS
        /// </returns>
        internal override int CIGetRegistryBinaryValue(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, int driverPathOption, string subKey, string registryKey, int registryKeyType, ref byte[] registryValue, ref int binaryLength)
        {
            int status = 0;
            try
            {
                lock (this.LockRegistryDriverCall)
                {
                    // Out-of-range sizes return ERROR_NOT_READY before the index lookup.
                    if ((binaryLength * 2 <= DemDriverCI.MaxBufferSize) && ((registryKey.Length * 2) <= DemDriverCI.MaxBufferSize))
                    {
                        IntPtr hDC = CreateHDC(displayName);
                        if (IntPtr.Zero != hDC)
                        {
                            binaryLength = registryValue.Length;
                            Gdi32APICI.CWDDECMD_CIREGISTRYDATA cmd = new Gdi32APICI.CWDDECMD_CIREGISTRYDATA();

                            int cmdSize = Marshal.SizeOf(cmd);
                            int dataSize = Marshal.SizeOf(cmd.InAndOut);

                            cmd.cmd.ulSize = (uint)cmdSize;
                            cmd.cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETREG;

                            // The bus-located index goes into the command header. If the lookup
                            // fails, the escape is skipped and the lookup status is returned,
                            // although the device context is still released.
                            if (useBDF)
                            {
                                status = this.UpdateIndexField(displayName, BDF, ref cmd.cmd.ulIndex);
                            }

                            // This method follows the same rules as the non-BDF read. The value
                            // buffer is shared under the same lock, and the driver-reported size
                            // must fit in registryValue.
                            cmd.InAndOut.pValueName = this._registryNameGlobal;
                            cmd.InAndOut.pValueName = Marshal.StringToCoTaskMemAnsi(registryKey);

                            cmd.InAndOut.pData = this._registryValueGlobal;
                            cmd.InAndOut.ulSize = (uint)dataSize;
                            cmd.InAndOut.ulDataSize = (uint)binaryLength;
                            cmd.InAndOut.ulType = (uint)registryKeyType;
                            cmd.InAndOut.usDevice = (ushort)driverPathOption;
                            cmd.InAndOut.usDeviceAsciiCode = (ushort)(driverPathOption + 48);

                            Gdi32APICI.CIREGISTRYDATA tempRegData = new Gdi32APICI.CIREGISTRYDATA();
                            tempRegData = cmd.InAndOut;
                            if (status == 0)
                            {
                                status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, dataSize, ref tempRegData);

                                if (status == 0)
                                {
                                    if (tempRegData.pData != IntPtr.Zero)
                                    {
                                        // The driver-reported size must fit the caller's array, as
                                        // in the non-BDF read.
                                        Marshal.Copy(tempRegData.pData, registryValue, 0, (int)tempRegData.ulDataSize);
                                        binaryLength = (int)tempRegData.ulDataSize;
                                    }
                                    else
                                    {
                                        // A successful escape with no data pointer is reported as
                                        // -1 with length 0.
                                        status = -1;  //Assume No data.
                                        binaryLength = 0;
                                    }
                                }
                                else
                                {
                                    //Assuming, if the Return type was REG_SZ and status was not 0. 
                                    //Status values that would come are -21 if registry key was not there, or -1050 if registry key itself is empty.
                                    //Just don't shout these messages in release mode.
                                }
                            }
                            Marshal.FreeCoTaskMem(cmd.InAndOut.pValueName);
                            DeleteHDC(hDC);
                        }
                        else
                        {
                            status = -1;
                        }
                    }
                    else
                    {
                        status = (int)Win32Constants.Win32ER.ERROR_NOT_READY;
                    }

                }//end of lock
            }
            catch
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Get VideoBios Information using BDF
        /// </summary>
        /// <param name="adapterIndex">Adapter index</param>
        /// <param name="displayName">Device object name</param>
        /// <param name="BDF">BDF Data containing Bus,Device,Function,Revision,MachineName for proper device tagging</param>
        /// <param name="videoBiosInfo">Video BIOS information data structure object</param>
        /// <returns>
        /// 0 = Successful
        /// 1 = Failed
        /// -1 = error occurred when obtaining a device context.
        /// </returns>
        internal override int CIGetVideoBiosInfo(int adapterIndex, string displayName, BDFDataStruct BDF, bool useBDF, ref Gdi32APICI.CIVIDEOBIOSINFO videoBiosInfo)
        {
            int status = 0;
            IntPtr hDC = CreateHDC(displayName);
            if (IntPtr.Zero != hDC)
            {
                Gdi32APICI.CWDDECMD cmd = new Gdi32APICI.CWDDECMD();
                int cmdSize = Marshal.SizeOf(cmd);

                cmd.ulSize = (uint)cmdSize;
                cmd.ulEscape32 = (uint)Gdi32APICI.ATIPRIV_ESC.ATIPRIVESC_GETVIDEOBIOSINFO;
                int videoBiosInfoSize = Marshal.SizeOf(videoBiosInfo);
                // As in CIGetAsicID with BDF, a lookup failure is returned in place of the escape
                // status.
                if (useBDF)
                {
                    status = this.UpdateIndexField(displayName, BDF, ref cmd.ulIndex);
                }
                if (status == 0)
                {
                    // This escape is sent only after a successful lookup, or when no lookup was
                    // asked for.
                    status = Gdi32APICI.ExtEscapeX(hDC, Gdi32APICI.DISPDIAG_ESCAPE, cmdSize, ref cmd, videoBiosInfoSize, ref videoBiosInfo);
                }
                DeleteHDC(hDC);
            }
            else
            {
                status = -1;
            }
            return status;
        }
    }
}
