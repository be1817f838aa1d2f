namespace PRIRETIA.ACE.DEM.Graphics
{
   using System;
   using System.Collections.Generic;
   using System.Runtime.InteropServices;
   using PRIRETIA.ACE.ADL;

   /// <summary>
   /// Operating System Adapter Information
   /// </summary>
   public class OSAdapterInfo
   {
      private int _AdapterCountPresent;
      private int _AdapterCountTotal;
      private List<PNPVideoCLSDataStruct> _PNPVideoCLSData;
      private List<OSAdapterInfoDataStruct> _OSAdapterInfoData;
      private readonly object LockDriverCall = new object();

      internal const int DRIVER_INDEX_ERROR = -1;
      internal const int DISPLAY_DEVICE_NAME_ERROR = -2;
      internal const int ASPECT_NAME_ERROR = -3;
      internal const int TREE_NODE_ERROR = -4;
      internal const int HDC_null_ERROR = -5;
      public const int PRIRETIAVendorID = 0x1002;
      public const int MAX_ADAPTER_COUNT = 32;
      /// <summary>
      /// Initializes a new instance of the <see cref="OSAdapterInfo"/> class.
      /// </summary>
      public OSAdapterInfo()
      {
      }

      #region public methods

      /// <summary>
      /// Refreshes the adapter information.
      /// </summary>
      /// <param name="refreshADL">if refreshADL is set to true ADL_Main_Control_Refresh will be called.</param>
      public void RefreshAdapterInfo(bool refreshADL)
      {
         try
         {
            // The lock serialises the refresh with the readers, which take the same lock, so a
            // reader sees the whole old list or the whole new one.
            lock (LockDriverCall)
            {
               // The state is cleared before the driver call, so if the refresh throws, callers
               // see zero adapters instead of stale data.
               _AdapterCountPresent = 0;
               _OSAdapterInfoData = new List<OSAdapterInfoDataStruct>();
               _AdapterCountTotal = 0;
               RefreshAdapterInfoUsingADL(refreshADL);
            }
         }
         catch (ArgumentNullException) { }
         catch (NullReferenceException) { }
         catch (ArgumentOutOfRangeException) { }
      }

      /// <summary>
      /// Gets the adapter count, including active and inactive.
      /// </summary>
      /// <returns> the total number of adapters</returns>
      public int GetAdapterCount()
      {
         int adapterCount;
         lock (LockDriverCall)
         {
            adapterCount = _AdapterCountTotal;
         }

         return adapterCount;
      }

      /// <summary>
      /// Gets the adapter count, only including active adapters.
      /// </summary>
      /// <returns>the number of currently active adapters</returns>
      public int GetPresentAdapterCount()
      {
         int adapterCount;
         lock (LockDriverCall)
         {
            adapterCount = _AdapterCountPresent;
         }

         return adapterCount;
      }

      /// <summary>
      /// Gets the DEM driver index of the primary GPU device.
      /// </summary>
      /// <returns>the DEM driver index of the primary display</returns>
      public int GetPrimary()
      {
         int monitorIndex = 0;
         int driverIndex = DRIVER_INDEX_ERROR;

         try
         {
            User32API.DISPLAY_DEVICE displayDevice = new User32API.DISPLAY_DEVICE();
            displayDevice.cb = Marshal.SizeOf(displayDevice);
            while (User32API.EnumDisplayDevices(null, monitorIndex, ref displayDevice, 0))
            {
               // A device counts only if it is both active and primary. A mask result of at least
               // the flag value means the bit is set.
               if (((displayDevice.StateFlags & User32API.DISPLAY_DEVICE_ACTIVE) >= User32API.DISPLAY_DEVICE_ACTIVE) &&
                  ((displayDevice.StateFlags & User32API.DISPLAY_DEVICE_PRIMARY_DEVICE) >= User32API.DISPLAY_DEVICE_PRIMARY_DEVICE))
               {
                  // Returns DRIVER_INDEX_ERROR if the primary display name is not in the adapter
                  // list, or if no device is both active and primary.
                  driverIndex = GetDEMAdapterIndex(displayDevice.DeviceName);
                  break;
               }

               monitorIndex++;
            }
         }
         catch (Exception errorMessage)
         {
            // The rethrow keeps only the message; the original exception type and stack trace are
            // lost.
            throw new Exception(errorMessage.Message);
         }

         return driverIndex;
      }

      /// <summary>
      /// Gets the current active adapter if the adapter index is not primary
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>the DEM driver index of the active adapter</returns>
      public int GetActive(int demAdapterIndex)
      {
         int monitorIndex = 0;
         int activeDriverIndex = DRIVER_INDEX_ERROR;
         try
         {
            bool demAdapterIndexDisabled;
            string displayDeviceName;
            User32API.DISPLAY_DEVICE displayDevice;
            bool displayDeviceIsEnabled;
            int adapterIndex;
            lock (LockDriverCall)
            {
               demAdapterIndexDisabled = false;

               // An index outside 0.._AdapterCountTotal-1 returns DRIVER_INDEX_ERROR without
               // enumerating displays.
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  displayDeviceName = _OSAdapterInfoData[demAdapterIndex].DispDeviceName;

                  displayDevice = new User32API.DISPLAY_DEVICE();
                  displayDevice.cb = Marshal.SizeOf(displayDevice);
                  while (User32API.EnumDisplayDevices(null, monitorIndex, ref displayDevice, 0))
                  {
                     displayDeviceIsEnabled = ((displayDevice.StateFlags & User32API.DISPLAY_DEVICE_ACTIVE) >= User32API.DISPLAY_DEVICE_ACTIVE);

                     // Here the display is the requested adapter. If it is active, it wins at
                     // once. If not, enumeration continues only while no active substitute has
                     // been found, and otherwise the earlier substitute is kept.
                     if (displayDevice.DeviceName.Equals(displayDeviceName))
                     {
                        demAdapterIndexDisabled = true;
                        if (displayDeviceIsEnabled)
                        {
                           activeDriverIndex = demAdapterIndex;
                           break;
                        }
                        else if (activeDriverIndex == DRIVER_INDEX_ERROR)
                        {
                           monitorIndex++;
                           continue;
                        }
                        else
                        {
                           break;
                        }
                     }
                     else if ((displayDeviceIsEnabled) && (activeDriverIndex == DRIVER_INDEX_ERROR))
                     {
                        for (adapterIndex = 0; adapterIndex < _AdapterCountTotal; adapterIndex++)
                        {
                           if (_OSAdapterInfoData[adapterIndex].DispDeviceName.Equals((displayDevice.DeviceName)))
                           {
                              if (!IsPRIRETIADevice(_OSAdapterInfoData[adapterIndex].PNPDeviceID))
                              {
                                 break;
                              }
                              else
                              {
                                 activeDriverIndex = adapterIndex;
                                 break;
                              }
                           }
                        }

                        // Stops once the requested adapter has been seen as inactive and a
                        // substitute exists. Otherwise scanning goes on, so the requested adapter
                        // can still win if it appears later and is active.
                        if ((demAdapterIndexDisabled) && (activeDriverIndex != DRIVER_INDEX_ERROR))
                        {
                           break;
                        }
                     }

                     monitorIndex++;
                  }
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return activeDriverIndex;
      }

      /// <summary>
      /// Determines whether the display device with the given name is active
      /// </summary>
      /// <param name="deviceName">Name of the device.</param>
      /// <returns>true if the display device is active</returns>
      public bool GetActive(string deviceName)
      {
         int monitorIndex = 0;
         bool isActive = false;

         try
         {
            User32API.DISPLAY_DEVICE displayDevice = new User32API.DISPLAY_DEVICE();
            displayDevice.cb = Marshal.SizeOf(displayDevice);
            while (User32API.EnumDisplayDevices(null, monitorIndex, ref displayDevice, 0))
            {
               // The name comparison is case-sensitive, and the device must also have its active
               // bit set.
               if (displayDevice.DeviceName.Equals(deviceName) &&
                  ((displayDevice.StateFlags & User32API.DISPLAY_DEVICE_ACTIVE) >= User32API.DISPLAY_DEVICE_ACTIVE))
               {
                  isActive = true;
                  break;
               }

               monitorIndex++;
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return isActive;
      }

      /// <summary>
      /// Determines whether the the device specified by demAdapterIndex is an PRIRETIA Device
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>true if the the device is an PRIRETIA device</returns>
      public bool IsPRIRETIAAdapter(int demAdapterIndex)
      {
         bool isPRIRETIAAdapter = false;
         try
         {
            lock (LockDriverCall)
            {
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  isPRIRETIAAdapter = IsPRIRETIADevice(_OSAdapterInfoData[demAdapterIndex].PNPDeviceID);
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return isPRIRETIAAdapter;
      }

      #endregion

      #region internal functions

      /// <summary>
      /// Gets the name of the device.
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>the device name.  May be null if the DEM index is out of range</returns>
      internal string GetDeviceName(int demAdapterIndex)
      {
         string deviceName = null;
         try
         {
            lock (LockDriverCall)
            {
               // Out of range, this returns null rather than throwing.
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  deviceName = _OSAdapterInfoData[demAdapterIndex].DispDeviceName;
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return deviceName;
      }

      /// <summary>
      /// Gets the DEM index of the target PRIRETIA device
      /// </summary>
      /// <param name="deviceName">Name of the device.</param>
      /// <returns>the driver index. If the device is not present, -1 is returned</returns>
      public int GetDEMAdapterIndex(string deviceName)
      {
         int demAdapterIndex = DRIVER_INDEX_ERROR;

         try
         {
            int adapterIndex;
            lock (LockDriverCall)
            {
               for (adapterIndex = 0; adapterIndex < _AdapterCountTotal; adapterIndex++)
               {
                  // Returns the first adapter whose display name matches exactly. Adapters sharing
                  // a display name resolve to the lowest index.
                  if (_OSAdapterInfoData[adapterIndex].DispDeviceName.Equals(deviceName))
                  {
                     demAdapterIndex = adapterIndex;
                     break;
                  }
               }
            }
         }
         catch (Exception errorMessage)
         {
             throw new Exception(errorMessage.Message);
         }

         return demAdapterIndex;
      }

      /// <summary>
      /// Gets the CCC driver index of the target PRIRETIA device
      /// </summary>
      /// <param name="deviceName">Name of the device.</param>
      /// <returns>the driver index. If the device is not present, -1 is returned</returns>
      public int GetDriverIndex(string deviceName)
      {
         int demAdapterIndex = DRIVER_INDEX_ERROR;
         int driverIndex = DRIVER_INDEX_ERROR;

         try
         {
            int adapterIndex;
            lock (LockDriverCall)
            {
               for (adapterIndex = 0; adapterIndex < _AdapterCountTotal; adapterIndex++)
               {
                  if (_OSAdapterInfoData[adapterIndex].DispDeviceName.Equals(deviceName))
                  {
                     demAdapterIndex = adapterIndex;
                     break;
                  }
               }

               // A negative value means no name matched, and the method then returns
               // DRIVER_INDEX_ERROR.
               if (demAdapterIndex >= 0)
               {
                  driverIndex = _OSAdapterInfoData[demAdapterIndex].DriverIndex;
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return driverIndex;
      }

      /// <summary>
      /// Gets the CCC alternate Driver Index associated with the target DEM Adapter Index.
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>the driver index if the demAdapterIndex is valid.  Returns -1 if the demAdapter Index is out-of-range.</returns>
      public int GetDriverIndex(int demAdapterIndex)
      {
         int driverIndex = DRIVER_INDEX_ERROR;
         try
         {
            lock (LockDriverCall)
            {
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  driverIndex = _OSAdapterInfoData[demAdapterIndex].DriverIndex;
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return driverIndex;
      }

      /// <summary>
      /// Gets the registry path using the demAdapterIndex.
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>the registry path. May be null if the DEM Index is out of range.</returns>
      internal string GetDeviceIDPath(int demAdapterIndex)
      {
         string deviceIDPath = null;

         try
         {
            lock (LockDriverCall)
            {
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  deviceIDPath = _OSAdapterInfoData[demAdapterIndex].DeviceIDPath;
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return deviceIDPath;
      }

      /// <summary>
      /// Gets the registry path using the demAdapterIndex.
      /// </summary>
      /// <param name="demAdapterIndex">The DEM adapter index.</param>
      /// <returns>the registry path. May be null if the DEM Index is out of range.</returns>
      internal string GetDeviceIDPathExt(int demAdapterIndex)
      {
         string deviceIDPathExt = null;

         try
         {
            lock (LockDriverCall)
            {
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  deviceIDPathExt = _OSAdapterInfoData[demAdapterIndex].DeviceIDPathExt;
                  if (deviceIDPathExt != null)
                  {
                     // Embedded NUL characters left over from fixed-size native strings are removed.
                     // A null path becomes an empty string, so an in-range index never returns null.
                     deviceIDPathExt = deviceIDPathExt.Replace("\0", "");
                  }
                  else
                  {
                     deviceIDPathExt = string.Empty;
                  }
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return deviceIDPathExt;
      }

      /// <summary>
      /// Return BDF data using the demAdapterIndex
      /// </summary>
      /// <param name="demAdapterIndex">index into _OSAdapterInfoData</param>
      /// <returns>BDF data</returns>
      internal BDFDataStruct GetBDF(int demAdapterIndex)
      {
         string adapterUDID = string.Empty;
         try
         {
            // Unlike the other accessors, this method does not range-check demAdapterIndex, so an
            // invalid index throws.
            lock (LockDriverCall)
            {
               adapterUDID = _OSAdapterInfoData[demAdapterIndex].UDID;
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return GetBDF(adapterUDID);
      }

      /// <summary>
      /// Return BDF data using the UDID
      /// </summary>
      /// <param name="adapterUDID">adapter UDID</param>
      /// <returns>BDF data</returns>
      internal BDFDataStruct GetBDF(string adapterUDID)
      {
         BDFDataStruct BDFData = new BDFDataStruct();
         try
         {
            // If no UDID matches, bus, device and function all stay 0. The caller cannot tell this
            // apart from a real adapter at 0:0:0.
            BDFData.BusNo = 0;
            BDFData.DriverNo = 0;
            BDFData.FunctionNo = 0;

            // The loop bound is _AdapterCountTotal, which stays equal to _PNPVideoCLSData.Count
            // after a successful refresh because both lists grow together.
            lock (LockDriverCall)
            {
               for (int i = 0; i < _AdapterCountTotal; i++)
               {
                  // The UDID is compared with ordinal, case-sensitive string equality, unlike the
                  // case-insensitive match in UpdateAssociateAllAdaptersToOSAdapter.
                  if (adapterUDID == _PNPVideoCLSData[i].UDID)
                  {
                     BDFData.BusNo = _PNPVideoCLSData[i].BusNo;
                     BDFData.DriverNo = _PNPVideoCLSData[i].DriverNo;
                     BDFData.FunctionNo = _PNPVideoCLSData[i].FunctionNo;

                     break;
                  }
               }
            }
         }
         catch (NullReferenceException) { }
         catch (ArgumentOutOfRangeException) { }

         return BDFData;
      }

      /// <summary>
      /// Return adapter index using the BDF settings.
      /// </summary>
      /// <param name="busNo">bus number</param>
      /// <param name="deviceID">device number</param>
      /// <param name="functionNo">function number</param>
      /// <returns>adapter index</returns>
      internal int GetAdapterIndexFromBDF(int busNo, int deviceID, int functionNo)
      {
         BDFDataStruct BDFData;
         BDFData.BusNo = busNo;
         BDFData.DriverNo = deviceID;
         BDFData.FunctionNo = functionNo;

         return GetAdapterIndexFromBDF(BDFData);
      }

      /// <summary>
      /// Return adapter index using the BDF settings.
      /// </summary>
      /// <param name="BDF">BDF data</param>
      /// <returns>adapter index</returns>
      internal int GetAdapterIndexFromBDF(BDFDataStruct BDF)
      {
         int adapterIndex = -1;

         try
         {
            lock (LockDriverCall)
            {
               for (int i = 0; i < _AdapterCountTotal; i++)
               {
                  // The first adapter matching all three parts of the location wins. Returns -1 when
                  // none match or the list is not built yet.
                  if (BDF.BusNo == _PNPVideoCLSData[i].BusNo &&
                      BDF.DriverNo == _PNPVideoCLSData[i].DriverNo &&
                      BDF.FunctionNo == _PNPVideoCLSData[i].FunctionNo)
                  {
                     adapterIndex = i;
                     break;
                  }
               }
            }
         }
         catch (NullReferenceException) { }
         catch (ArgumentOutOfRangeException) { }

         return adapterIndex;
      }
      #endregion

      #region private methods

      /// <summary>
      /// Gets the associated adapters.
      /// </summary>
      /// <param name="demAdapterIndex">the DEM index of the target adapter</param>
      /// <param name="assoicatedAdapters">if the target adapter has associated adapters, the associated adapters' DEM index will be represented in the array.</param>
      /// <returns>the array of all the associated adapter. If the target adapter does not contain any associated
      /// adapters, the length of the array will be 0</returns>
      public int GetAssociatedAdapters(int demAdapterIndex, out int[] assoicatedAdapters)
      {
         int adapterLength = 0;
         assoicatedAdapters = new int[0];
         try
         {
            lock (LockDriverCall)
            {
               if ((demAdapterIndex >= 0) && (demAdapterIndex < _AdapterCountTotal))
               {
                  // The array is copied, so callers cannot change the stored association list. The
                  // return value equals the copied array's length, and is 0 for an out-of-range
                  // index.
                  adapterLength = _OSAdapterInfoData[demAdapterIndex].AssociatedAllAdapters.Length;
                  assoicatedAdapters = new int[adapterLength];
                  Array.Copy(_OSAdapterInfoData[demAdapterIndex].AssociatedAllAdapters, assoicatedAdapters, adapterLength);
               }
            }
         }
         catch (Exception errorMessage)
         {
            throw new Exception(errorMessage.Message);
         }

         return adapterLength;
      }

      /// <summary>
      /// Return if the PNPDevice is an PRIRETIA device
      /// </summary>
      /// <param name="pnpDevice">the pnp device id</param>
      /// <returns>true if PRIRETIA device</returns>
      private bool IsPRIRETIADevice(string pnpDevice)
      {
         // if the pnp device vendor id is the same as the PRIRETIA vendor ID (0x1002), return true.
         // Otherwise, return false
         pnpDevice = pnpDevice.Substring(8, 4);
         // Reads the four hex digits at offset 8 of the PnP ID as the vendor ID, e.g.
         // "PCI\VEN_1002&DEV_..." yields 0x1002. An ID shorter than 12 characters makes Substring
         // throw, and non-hex text makes Convert throw.
         UInt16 deviceVendorID = Convert.ToUInt16(pnpDevice, 16);
         if (OSAdapterInfo.PRIRETIAVendorID == deviceVendorID)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Enumerates the display devices.  Used when the ADL do not have information of devices in certain conditions
      /// </summary>
      /// <returns> Number of display device</returns>
      private ushort EnumerateDisplayDevices()
      {
         int monitorIndex = 0;
         int driverIndex = 0;
         ushort demAdapterIndex = 0;
         ushort osVideoControllerIndex = 0;

         User32API.DISPLAY_DEVICE displayDevice = new User32API.DISPLAY_DEVICE();
         displayDevice.cb = Marshal.SizeOf(displayDevice);

         try
         {
            while (User32API.EnumDisplayDevices(null, monitorIndex, ref displayDevice, 0))
            {
               // Only PCI-backed display devices are recorded. All three indices rise together, so
               // entry n gets 0-based index n in each.
               if (displayDevice.DeviceID != null && displayDevice.DeviceID.Contains("PCI\\") && displayDevice.DeviceID.Length > 0)
               {
                  OSAdapterInfoDataStruct curAdapterData = new OSAdapterInfoDataStruct();
                  curAdapterData.DispDeviceName = displayDevice.DeviceName;

                  /*
                   * The OS index is the index of all GPU devices on the system not based on some other criteria.  If there is one PRIRETIA GPU and one Nvidia GPU, then the PRIRETIA GPU
                   * should have an OS index of 0 and the Nvidia GPU should have an OS index of 1.
                    */
                  curAdapterData.OSVideoControllerIndex = osVideoControllerIndex;

                  /*
                   * The CCC ADL driver has it's own indexing mechanism that is based on display objects installed rather than all GPU devices on the system.  This type index is compatible
                   * with the ADLAdapterInfoX2.iOSDisplayIndex.
                   */
                  curAdapterData.DriverIndex = driverIndex;
                  // Entries built here have no UDID or PNPDeviceID. Code that reads those fields
                  // may get null for them.
                  curAdapterData.DeviceIDPath = displayDevice.DeviceKey;

                  curAdapterData.AdapterName = displayDevice.DeviceString.Trim();
                  curAdapterData.DEMAdapterIndex = demAdapterIndex;
                  curAdapterData.Present = true;
                  curAdapterData.Exist = true;
                  curAdapterData.DriverVersion = 0;
                  _OSAdapterInfoData.Add(curAdapterData);

                  demAdapterIndex += 1;
                  driverIndex += 1;
                  osVideoControllerIndex++;
               }

               monitorIndex++;
            }
         }
         catch (Exception error)
         {
            throw new Exception(error.Message);
         }

         // Returns how many entries this call added, as a ushort.
         return demAdapterIndex;
      }

      private void UpdateAssociateAllAdaptersToOSAdapter()
      {
         for (int i = 0; i < _OSAdapterInfoData.Count; i++)
         {
            List<int> AssociatedAllAdapters = new List<int>();

            String UDID = _OSAdapterInfoData[i].UDID;
            int BusNo = GetBusNoByUDID(UDID);
            OSAdapterInfoDataStruct adapterInfo = new OSAdapterInfoDataStruct();
            // OSAdapterInfoDataStruct is copied out, changed, and written back by index, because
            // changing a list element in place would only change a copy.
            adapterInfo = _OSAdapterInfoData[i];

            // GetBusNoByUDID returns -1 when no PnP record has this UDID. The adapter then gets an
            // empty array rather than null, which GetAssociatedAdapters relies on when it reads
            // Length.
            if (-1 != BusNo)
            {
               foreach (PNPVideoCLSDataStruct curPNPVideoCLSData in _PNPVideoCLSData)
               {
                  String dUDID = curPNPVideoCLSData.UDID;
                  int dBusNo = curPNPVideoCLSData.BusNo;
                  // An adapter shares a bus with every other record that has the same bus number
                  // but a different UDID. The UDID test ignores case, while the DEM-index lookup
                  // below matches UDIDs exactly.
                  if (BusNo == dBusNo && !(UDID.Equals(dUDID, StringComparison.InvariantCultureIgnoreCase)))
                  {
                     // Only the first OS record with a matching UDID is added, so one associated
                     // entry is added per PnP record on the bus.
                     foreach (OSAdapterInfoDataStruct curOsAdapterInfoData in _OSAdapterInfoData)
                     {
                        if (curOsAdapterInfoData.UDID == dUDID)
                        {
                           AssociatedAllAdapters.Add(curOsAdapterInfoData.DEMAdapterIndex);
                           break;
                        }
                     }
                  }
               }
            }

            adapterInfo.AssociatedAllAdapters = new int[AssociatedAllAdapters.Count];
            AssociatedAllAdapters.CopyTo(adapterInfo.AssociatedAllAdapters);
            _OSAdapterInfoData[i] = adapterInfo;

         }
      }

      private int GetBusNoByUDID(String UDID)
      {
         // -1 marks a UDID with no PnP record. Callers treat it as having no bus.
         int busNo = -1;
         foreach (PNPVideoCLSDataStruct curPNPVideoCLSData in _PNPVideoCLSData)
         {
            if (curPNPVideoCLSData.UDID == UDID)
            {
               busNo = curPNPVideoCLSData.BusNo;
               break;
            }
         }
         return busNo;
      }

      /// <summary>
      /// Refreshes the used Adapter Info structure
      /// </summary>
      /// <param name="refreshADL">if true call ADL_Main_Control_Refresh</param>
      private void RefreshAdapterInfoUsingADL(bool refreshADL)
      {
         try
         {
            int adapterCount = 0;
            int adlResult = DRIVER_INDEX_ERROR;

            if (refreshADL)
            {
               ADL.ADL_Main_Control_Refresh();
            }

            // The call's result is ignored. If it fails, adapterCount stays 0 and no records are
            // read.
            ADL.ADL_Adapter_NumberOfAdapters_Get(ref adapterCount);

            IntPtr AdapterBuffer = IntPtr.Zero;
            try
            {
               adlResult = ADL.ADL_Adapter_AdapterInfoX2_Get(out AdapterBuffer);
               if (adlResult == 0)
               {
                  // The lists and counters are reset only after a successful query. On a nonzero
                  // result they keep the empty state set by RefreshAdapterInfo, so every lookup
                  // sees zero adapters.
                  _OSAdapterInfoData = new List<OSAdapterInfoDataStruct>();
                  _PNPVideoCLSData = new List<PNPVideoCLSDataStruct>();
                  _AdapterCountPresent = 0;
                  _AdapterCountTotal = 0;

                  for (int adapterIndex = 0; adapterIndex < adapterCount; adapterIndex++)
                  {
                     // Each record sits at AdapterBuffer plus adapterIndex times the struct size,
                     // so adapterCount must not exceed the number of records the driver wrote. The
                     // count comes from a separate call made before this buffer is filled.
                     ADLAdapterInfo AdapterInformation = (ADLAdapterInfo)Marshal.PtrToStructure(new IntPtr(AdapterBuffer.ToInt64() +
                                                          (adapterIndex * Marshal.SizeOf(typeof(ADLAdapterInfo)))), typeof(ADLAdapterInfo));
                     OSAdapterInfoDataStruct OsAdapterInfoData = new OSAdapterInfoDataStruct();
                     OsAdapterInfoData.UDID = AdapterInformation.UDID;
                     OsAdapterInfoData.DEMAdapterIndex = AdapterInformation.AdapterIndex;
                     // The native fields are ints where 1 means true; any other value means false.
                     OsAdapterInfoData.Present = AdapterInformation.Present == 1;
                     // This stores the OS display index as the driver index.
                     OsAdapterInfoData.DriverIndex = AdapterInformation.OSDisplayIndex;         // os display index
                     // ADL-built entries all get OS video controller index 0.
                     OsAdapterInfoData.OSVideoControllerIndex = 0;
                     OsAdapterInfoData.PNPDeviceID = AdapterInformation.PNPString;
                     OsAdapterInfoData.DeviceIDPath = AdapterInformation.DriverPath;
                     OsAdapterInfoData.AdapterName = AdapterInformation.AdapterName;
                     OsAdapterInfoData.DispDeviceName = AdapterInformation.DisplayName;
                     OsAdapterInfoData.DeviceIDPathExt = AdapterInformation.DriverPathExt;
                     OsAdapterInfoData.Exist = AdapterInformation.Exist == 1;
                     _OSAdapterInfoData.Add(OsAdapterInfoData);

                     PNPVideoCLSDataStruct PNPVideoCLS = new PNPVideoCLSDataStruct();
                     PNPVideoCLS.UDID = AdapterInformation.UDID;
                     PNPVideoCLS.PnpString = AdapterInformation.PNPString;
                     PNPVideoCLS.ClsGUID = AdapterInformation.DriverPathExt;
                     PNPVideoCLS.VideoGUID = AdapterInformation.DriverPath;
                     // Active is set only when the adapter exists; otherwise it keeps the struct
                     // default.
                     if (OsAdapterInfoData.Exist == true)
                     {
                        PNPVideoCLS.Active = true;
                     }
                     PNPVideoCLS.AdapterName = AdapterInformation.AdapterName;
                     PNPVideoCLS.BusNo = AdapterInformation.BusNumber;
                     PNPVideoCLS.DriverNo = AdapterInformation.DriverNumber;
                     PNPVideoCLS.FunctionNo = AdapterInformation.FunctionNumber;

                     _PNPVideoCLSData.Add(PNPVideoCLS);

                     // Present adapters are counted separately from the total, so
                     // _AdapterCountPresent is at most _AdapterCountTotal.
                     if (OsAdapterInfoData.Present)
                     {
                        _AdapterCountPresent += 1;
                     }
                     _AdapterCountTotal += 1;
                  }
               }
            }
            catch (Exception errorMessage)
            {
               // A marshalling failure is only logged, so the refresh then proceeds with the
               // adapters read so far.
               Console.WriteLine(errorMessage.Message);
            }
            finally
            {
               // The buffer is freed even when marshalling throws partway. Adapters already added
               // stay in the lists, and the counts match them.
               ADL.ADL_Main_Memory_Free(AdapterBuffer);
            }

            // update the AssociatedAllAdapters object
            UpdateAssociateAllAdaptersToOSAdapter();
         }
         catch (ArgumentNullException) { }
         catch (NullReferenceException) { }
         catch (ArgumentOutOfRangeException) { }
      }
      #endregion
   }
}
