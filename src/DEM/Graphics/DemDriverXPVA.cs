/*
 * Sends display-adjustment, deinterlacing, video-control and video-capability commands for a named
 * display through Gdi32APIVA.ExtEscapeX with escape 29446. Each override opens a device context
 * with CreateHDC, builds a command block, makes one escape call, releases the context with
 * DeleteHDC and passes the result through GetVACallResult. Get calls build their block with
 * InitMMACEGetInfo, set calls with InitMMACESetInfo, and both fill the CWDDECMD header through
 * InitcmdStruct. The adapterIndex argument is never read, so the display name alone selects the
 * device. When no device context is obtained, the escape is skipped and the call returns -1.
 */
using System;
using System.Runtime.InteropServices;
using PRIRETIA.ACE.ADL;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// This class implements DemDriverVA.  This class allows DEM to make VA calls using methods implemented in this class.
    /// </summary>
    public sealed class DemDriverXPVA : DemDriverVA
    {
        /// <summary>
        /// Internal, so instances can only be created inside this assembly; the class declares no
        /// fields of its own.
        /// </summary>
        internal DemDriverXPVA()
        {
        }

        /// <summary>
        /// VAGetAdjustInfo implementation
        /// </summary>
        internal override int VAGetAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL adjustInfoAll)
        {
            int returnValue = -1;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            // A non-zero context is released by DeleteHDC right after the escape; a zero context
            // skips the call and the method returns -1.
            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_GETMMACEINFO vaInCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();
                // Command 0 with index 0. inputSize receives the header plus the get-command
                // block.
                InitMMACEGetInfo(ref vaInCommand, 0, 0, ref inputSize);
                // outputSize tells the escape how many bytes adjustInfoAll can receive; the struct
                // is passed by ref, so the results come back in it.
                outputSize = Marshal.SizeOf(adjustInfoAll);
                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref adjustInfoAll);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            // The -1 from the failed-context path passes through GetVACallResult unchanged.
            return GetVACallResult(returnValue); 
        }

        /// <summary>
        /// Writes noOfItems adjustment entries from adjustDataInputAll. The header and set block
        /// are built in a common CWDDECMD_SETMMACEDATA, which has no data field, and are then
        /// copied into the typed command struct that also carries the entries.
        /// </summary>
        internal override int VASetAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL adjustDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int returnValue = -1;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL vaInCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL();
                Gdi32APIVA.CWDDECMD_SETMMACEDATA commonCommandStructure = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();
                // Command 0 with index 0. The size of one entry is taken from AdjustInput1, so
                // inputSize covers the header, the set block and noOfItems entries.
                this.InitMMACESetInfo(ref commonCommandStructure, 0, Marshal.SizeOf(adjustDataInputAll.AdjustInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

                // These copies must follow InitMMACESetInfo, since the common struct stays empty
                // until that call fills it.
                vaInCommand.cmd = commonCommandStructure.cmd;
                vaInCommand.VASetCommand = commonCommandStructure.VASetCommand;
                vaInCommand.DataInput = adjustDataInputAll;

                // A set call expects no reply: outputSize stays 0 and a zeroed IntPtr is passed as
                // the output argument.
                IntPtr tempBuffer = new IntPtr();

                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref tempBuffer);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue); 
        }

        /// <summary>
        /// Same flow as VAGetAdjustInfo with command 0, but the reply is read into the video
        /// variant of the adjustment struct.
        /// </summary>
        internal override int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll)
        {
            int returnValue = -1;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_GETMMACEINFO vaInCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();
                InitMMACEGetInfo(ref vaInCommand, 0, 0, ref inputSize);
                outputSize = Marshal.SizeOf(adjustInfoAll);
                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref adjustInfoAll);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        /// <summary>
        /// Same flow as VASetAdjustData with command 0, using the video variant of the input struct
        /// and its first entry to size each item.
        /// </summary>
        internal override int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO adjustDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int returnValue = -1;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO vaInCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO();
                Gdi32APIVA.CWDDECMD_SETMMACEDATA commonCommandStructure = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();
                this.InitMMACESetInfo(ref commonCommandStructure, 0, Marshal.SizeOf(adjustDataInputAll.AdjustInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

                vaInCommand.cmd = commonCommandStructure.cmd;
                vaInCommand.VASetCommand = commonCommandStructure.VASetCommand;
                vaInCommand.DataInput = adjustDataInputAll;

                IntPtr tempBuffer = new IntPtr();

                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref tempBuffer);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        internal override int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll)
        {
            int returnValue;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_GETMMACEINFO vaInCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();
                // Command 2 selects the deinterlacing component; the rest matches the adjustment
                // get path.
                InitMMACEGetInfo(ref vaInCommand, 2, 0, ref inputSize);
                outputSize = Marshal.SizeOf(deIntInfoAll);
                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref deIntInfoAll);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        internal override int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL deIntDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int returnValue;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL vaInCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL();
                Gdi32APIVA.CWDDECMD_SETMMACEDATA commonCommandStructure = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();
                // Command 2, with the size of DeIntInput1 per entry; with noOfItems 0 the input is
                // only the header plus the set block.
                this.InitMMACESetInfo(ref commonCommandStructure, 2, Marshal.SizeOf(deIntDataInputAll.DeIntInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

                vaInCommand.cmd = commonCommandStructure.cmd;
                vaInCommand.VASetCommand = commonCommandStructure.VASetCommand;
                vaInCommand.DataInput = deIntDataInputAll;

                IntPtr tempBuffer = new IntPtr();

                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref tempBuffer);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        internal override int VASetVideoData(int adapterIndex, string displayName, Gdi32APIVA.VIDEO_CONTROL_DATA videoData)
        {
            int returnValue;
            Int32 inputSize = 0;
            Int32 outputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD_SETMMACEDATA_VIDEO_CONTROL_DATA vaInCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_VIDEO_CONTROL_DATA();
                Gdi32APIVA.CWDDECMD_SETMMACEDATA commonCommandStructure = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();
                // Command 7 with exactly one item the size of videoData; passing false for
                // letApplicationDecide makes boEnable true.
                this.InitMMACESetInfo(ref commonCommandStructure, 7, Marshal.SizeOf(videoData), 1, false, 0, ref inputSize);
                vaInCommand.cmd = commonCommandStructure.cmd;
                vaInCommand.VASetCommand = commonCommandStructure.VASetCommand;
                vaInCommand.DataInput = videoData;

                IntPtr tempBuffer = new IntPtr();

                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref tempBuffer);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        /// <summary>
        /// Uses a bare CWDDECMD with no MMACE block. Its own marshalled size is both ulSize and
        /// inputSize, escape 10485770 goes in ulEscape32, and ulIndex stays 0 from default
        /// initialisation.
        /// </summary>
        internal override int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData)
        {
            int returnValue = 0;
            Int32 outputSize = 0;
            Int32 inputSize = 0;

            IntPtr HDC = this.CreateHDC(displayName);

            if (IntPtr.Zero != HDC)
            {
                Gdi32APIVA.CWDDECMD vaInCommand = new Gdi32APIVA.CWDDECMD();
                vaInCommand.ulSize = (UInt32)Marshal.SizeOf(vaInCommand);
                vaInCommand.ulEscape32 = 10485770u;
                inputSize = (Int32)vaInCommand.ulSize;
                outputSize = Marshal.SizeOf(videoCapsData);

                returnValue = Gdi32APIVA.ExtEscapeX(HDC, 29446, inputSize, ref vaInCommand, outputSize, ref videoCapsData);

                this.DeleteHDC(HDC);
            }
            else
                returnValue = -1;

            return GetVACallResult(returnValue);
        }

        //The BDF overloads ignore the bus/device/function data and forward to the plain calls.
        internal override int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll, BDFDataStruct BDF, bool useBDF)
        {
            return VAGetVideoAdjustInfo(adapterIndex, displayName, ref adjustInfoAll);
        }

        internal override int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO AdjustDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF)
        {
            return VASetVideoAdjustData(adapterIndex, displayName, AdjustDataInputAll, noOfItems, letApplicationDecide);
        }

        internal override int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll, BDFDataStruct BDF, bool useBDF)
        {
            return VAGetDeIntlacingInfo(adapterIndex, displayName, ref deIntInfoAll);
        }

        internal override int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL DeIntDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF)
        {
            return VASetDeIntLacingData(adapterIndex, displayName, DeIntDataInputAll, noOfItems, letApplicationDecide);
        }

        internal override int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData, BDFDataStruct BDF, bool useBDF)
        {
            return VAGetVideoCapability(adapterIndex, displayName, ref videoCapsData);
        }

        /// <summary>
        /// Builds a get command: a header with escape 10485764 and the given index, followed by a
        /// GETMMACEINFO block for the chosen component. ulSize is set last, after both parts exist,
        /// as the sum of their marshalled sizes, and the same number goes back to the caller as
        /// inputSize.
        /// </summary>
        private void InitMMACEGetInfo(ref Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand, int vaGetCommandNumber, int index, ref Int32 inputSize)
        {
            // Both parts are replaced first, so no earlier contents of the caller's struct
            // survive.
            inputCommand.cmd = new Gdi32APIVA.CWDDECMD();
            inputCommand.VAGetCommand = new Gdi32APIVA.GETMMACEINFO();
            this.InitcmdStruct(ref inputCommand.cmd, 10485764u, index);
            this.InitEscapeVAGetCommandStruct(ref inputCommand.VAGetCommand, (UInt32)vaGetCommandNumber);
            inputCommand.cmd.ulSize = (UInt32)Marshal.SizeOf(inputCommand.cmd) + (UInt32)Marshal.SizeOf(inputCommand.VAGetCommand);
            inputSize = (Int32)inputCommand.cmd.ulSize;
        }

        /// <summary>
        /// Builds a set command with escape 10485765. ulSize adds the item payload to the two fixed
        /// parts. For example, if the header marshalled to 12 bytes and the set block to 32, three
        /// 20-byte items would give 12 + 32 + 3 * 20 = 104. The arithmetic is unsigned, and the
        /// result is cast back to Int32 for inputSize.
        /// </summary>
        private void InitMMACESetInfo(ref Gdi32APIVA.CWDDECMD_SETMMACEDATA inputCommand, int vaSetCommandNumber, int oneItemDataSize, int noOfItems, bool letApplicationDecide, int index, ref Int32 inputSize)
        {
            inputCommand.cmd = new Gdi32APIVA.CWDDECMD();
            inputCommand.VASetCommand = new Gdi32APIVA.SETMMACEDATA();
            this.InitcmdStruct(ref inputCommand.cmd, 10485765u, index);
            this.InitEscapeVASetCommandStruct(ref inputCommand.VASetCommand, (UInt32)vaSetCommandNumber, noOfItems, letApplicationDecide);
            inputCommand.cmd.ulSize = (UInt32)Marshal.SizeOf(inputCommand.cmd) + (UInt32)Marshal.SizeOf(inputCommand.VASetCommand) + ((UInt32)oneItemDataSize * (UInt32)noOfItems);
            inputSize = (Int32)inputCommand.cmd.ulSize;
        }

        /// <summary>
        /// Sets only the escape code and index; ulSize is left to the caller, which can only
        /// compute it once the full command is assembled.
        /// </summary>
        private void InitcmdStruct(ref Gdi32APIVA.CWDDECMD cmd, UInt32 escapeCode, Int32 index)
        {
            cmd.ulEscape32 = escapeCode;
            cmd.ulIndex = (UInt32)index;
        }

        /// <summary>
        /// ulCount is zero on the get path, while the set path stores the caller's item count
        /// there; the block's own marshalled size goes in ulSize.
        /// </summary>
        private void InitEscapeVAGetCommandStruct(ref Gdi32APIVA.GETMMACEINFO vaGetCommand, UInt32 mmaceCode)
        {
            vaGetCommand.ulSize = (UInt32)Marshal.SizeOf(vaGetCommand);
            vaGetCommand.ulCount = 0;
            vaGetCommand.mmaceFlag = (Gdi32APIVA.MMACECOMPONENT)mmaceCode;
            vaGetCommand.ulPadding = new UInt32[5];
        }

        /// <summary>
        /// The count is the number of items that follow the block. boEnable is the inverse of
        /// letApplicationDecide, so passing true for letApplicationDecide stores false.
        /// </summary>
        private void InitEscapeVASetCommandStruct(ref Gdi32APIVA.SETMMACEDATA vaSetCommand, UInt32 mmaceCode, Int32 noOfItems, bool letApplicationDecide)
        {
            vaSetCommand.ulSize = (UInt32)Marshal.SizeOf(vaSetCommand);
            vaSetCommand.ulCount = (UInt32)noOfItems;
            vaSetCommand.mmaceFlag = (Gdi32APIVA.MMACECOMPONENT)mmaceCode;
            vaSetCommand.boEnable = !letApplicationDecide;
            vaSetCommand.ulPadding = new UInt32[4];
        }

        //Maps the VA call success code 10485761 to 0; any other result is returned unchanged.
        private int GetVACallResult(int returnValue)
        {
            if (returnValue == 10485761)
                return 0;
            else
                return returnValue;
        }
    }
}
