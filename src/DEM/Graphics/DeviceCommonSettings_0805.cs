/*
 * Reads the custom display modes a graphics driver reports for one display of one adapter and
 * copies them into managed structs. The constructor hands its driver and adapter-info objects to
 * DemBase, and the method uses the driver object to query one mode at a time by index until the
 * driver signals the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PRIRETIA.ACE.DEM.Graphics
{
    public class DeviceCommonSettings_0805 : DemBase, IDEMDeviceCommonSettings_0805
    {
        /// <summary>
        /// CTOR - initialize pointer objects
        /// </summary>
        public DeviceCommonSettings_0805(DemDriverDI demDITemp, DemDriverCI demCITemp, OSAdapterInfo adapterInformation):base(demDITemp, demCITemp, adapterInformation)
        {
        }

        /// <summary>
        /// Returns 0 when at least one mode was read; otherwise returns the first call's nonzero
        /// code, or -1 if the first mode was empty, leaving customizedMode null and the count 0.
        /// </summary>
        public int GetDisplayCustomizedMode(int demAdapterIndex, int displayIndex, out DisplayCustomizedModeStruct[] customizedMode, out int numOfAllowedCustomModes)
        {
            int ret = 0;
            customizedMode = null;

            try
            {
                List<Gdi32APIDI.DISPLAYCUSTOMIZEDMODE> CList = new List<Gdi32APIDI.DISPLAYCUSTOMIZEDMODE>();
                Gdi32APIDI.DISPLAYCUSTOMIZEDMODE CModeStruct;

                int i = 0;
                // Index i advances only on a usable mode, so the loop stops on the first nonzero
                // driver code, the first empty mode, or after 100 modes.
                while (0 == ret)
                {
                    CModeStruct = new Gdi32APIDI.DISPLAYCUSTOMIZEDMODE();
                    // A new struct with its size field set is built for every index before the
                    // by-ref driver call.
                    CModeStruct.ulSize = (uint)Marshal.SizeOf(CModeStruct);
                    ret = DemDI.DIGetDisplayCustomizedMode(demAdapterIndex, AdapterInformation.GetDeviceName(demAdapterIndex), displayIndex, i, ref CModeStruct);

                    if (0 == ret)
                    {
                        // A mode with no height, width or refresh rate marks the end of the list
                        // and is not kept.
                        if ((0 >= CModeStruct.ulModeHeight) || (0 >= CModeStruct.ulModeWidth) || (0 >= CModeStruct.ulRefreshRate))
                        {
                            ret = -1;
                        }
                        else
                        {
                            // limit i up to 100 just to avoid infinite loop in case returned values are from 0 to 99
                            if (i >= 100)
                            {
                                // Leaves with ret still 0; the 101st mode read is dropped, so at
                                // most 100 are returned.
                                break;
                            }

                            CList.Add(CModeStruct);
                            i++;
                        }                        
                    }                    
                }

                numOfAllowedCustomModes = 0;

                // Once any mode was kept, the code that ended the loop is discarded; for example
                // three modes then -1 gives ret 0 and a three-element array.
                if (0 < i)
                {
                    ret = 0;

                    customizedMode = new DisplayCustomizedModeStruct[i];

                    i = 0;
                    // The vacancy count is taken from the first mode only.
                    numOfAllowedCustomModes = (int) CList[0].ulModeListVacancy;
                    foreach (Gdi32APIDI.DISPLAYCUSTOMIZEDMODE DCMode in CList)
                    {
                        customizedMode[i].BaseModeHeight = DCMode.ulBaseModeHeight;
                        customizedMode[i].BaseModeWidth = DCMode.ulBaseModeWidth;
                        customizedMode[i].ModeHeight = DCMode.ulModeHeight;
                        customizedMode[i].ModeWidth = DCMode.ulModeWidth;
                        customizedMode[i].RefreshRate = DCMode.ulRefreshRate;
                        customizedMode[i].ModeFlag = DCMode.ulFlags;

                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }

            return ret;
        }
    }
}
