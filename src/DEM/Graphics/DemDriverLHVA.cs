using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Constants = PRIRETIA.ACE.DEM.Graphics.Constants;

namespace PRIRETIA.ACE.DEM.Graphics
{
    public sealed class DemDriverLHVA : DemDriverVA
    {
        private const uint EscapeDxMMAdvancedGetCurrentSettings = 0xA00004;
        private const uint EscapeDxMMAdvancedSetCurrentSettings = 0xA00005;
        private const uint EscapeDxMMQueryVideoCapabilities = 0xA0000A;
        private const int DemVaEscapeSucceed = 0xA00001;

        /// <summary>
        /// Performs the driver escape calls; created once per instance in the constructor.
        /// </summary>
        private DEMToADLCall EscapeCall;

        #region Constructor

        internal DemDriverLHVA()
            : base()
        {
            EscapeCall = new DEMToADLCall();
        }

        #endregion

        #region DEM to ADL Calls

        internal override int VAGetAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL adjustInfoAll)
        {
            int result = 0;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();

            //Init commands to send
            InitMMACEGetInfo(ref inputCommand, 0, 0, ref inputSize);

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(adjustInfoAll);

            //Make the Driver call
            adjustInfoAll = (Gdi32APIVA.ADJUSTINFOALL)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedGetCurrentSettings, inputSize, outputSize, inputCommand, adjustInfoAll, ref result);

            return GetVACallResult(result);
        }


        internal override int VASetAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL adjustDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int result = 0;
            int inputSize = 0;

            Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 0, Marshal.SizeOf(adjustDataInputAll.AdjustInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = adjustDataInputAll;

            IntPtr outputCommand = new IntPtr();
            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result);

            return GetVACallResult(result);
        }

        internal override int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll)
        {
            // Starts at -1 so a result the call never writes comes back as a failure code.
            int result = -1;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();

            // Init commands to send
            InitMMACEGetInfo(ref inputCommand, 0, 0, ref inputSize);

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(adjustInfoAll);

            //Make the Driver call
            adjustInfoAll = (Gdi32APIVA.ADJUSTINFOALL_VIDEO)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedGetCurrentSettings, inputSize, outputSize, inputCommand, adjustInfoAll, ref result);

            return GetVACallResult(result);
        }


        internal override int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO adjustDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int result = -1;
            int inputSize = 0;
            Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 0, Marshal.SizeOf(adjustDataInputAll.AdjustInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = adjustDataInputAll;

            IntPtr outputCommand = new IntPtr();
            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result);

            return GetVACallResult(result);
        }


        internal override int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll)
        {
            int result = 0;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();

            //Init commands to send
            InitMMACEGetInfo(ref inputCommand, 2, 0, ref inputSize);

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(deIntInfoAll);

            //Make the Driver call
            deIntInfoAll = (Gdi32APIVA.DEINTINFOALL)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedGetCurrentSettings, inputSize, outputSize, inputCommand, deIntInfoAll, ref result);

            return GetVACallResult(result);
        }

        internal override int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL deIntDataInputAll, int noOfItems, bool letApplicationDecide)
        {
            int result = 0;
            int inputSize = 0;
            Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 2, Marshal.SizeOf(deIntDataInputAll.DeIntInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver in a single buffer
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = deIntDataInputAll;
            IntPtr outputCommand = new IntPtr();

            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result);

            return GetVACallResult(result);
        }

        internal override int VASetVideoData(int adapterIndex, string displayName, Gdi32APIVA.VIDEO_CONTROL_DATA videoData)
        {
            int result = 0;
            int inputSize = 0;
            Gdi32APIVA.CWDDECMD_SETMMACEDATA_VIDEO_CONTROL_DATA inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_VIDEO_CONTROL_DATA();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 7, Marshal.SizeOf(videoData), 1, false, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = videoData;

            IntPtr outputCommand = new IntPtr();
            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result);

            return GetVACallResult(result);
        }

        internal override int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData)
        {
            int result = 0;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD inputCommand = new Gdi32APIVA.CWDDECMD();

            //Set Escape Code & input buffer size
            inputCommand.ulSize = (UInt32)Marshal.SizeOf(inputCommand);
            inputCommand.ulEscape32 = EscapeDxMMQueryVideoCapabilities;
            inputSize = (int)inputCommand.ulSize;

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(videoCapsData);

            //Make the Driver call
            videoCapsData = (Gdi32APIVA.VIDEOCAPSDATA)EscapeCall.DoOneDriverCallVA(adapterIndex, displayName, EscapeDxMMQueryVideoCapabilities, inputSize, outputSize, inputCommand, videoCapsData, ref result);

            return GetVACallResult(result);
        }

        /// <summary>
        /// Same request as the overload without BDF, but sent through DoOneDriverCall so the
        /// adapter can be addressed by its PCI bus location when useBDF is set.
        /// </summary>
        internal override int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll, BDFDataStruct BDF, bool useBDF)
        {
            int result = -1;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();

            // Init commands to send
            InitMMACEGetInfo(ref inputCommand, 0, 0, ref inputSize);

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(adjustInfoAll);

            //Make the Driver call
            adjustInfoAll = (Gdi32APIVA.ADJUSTINFOALL_VIDEO)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeDxMMAdvancedGetCurrentSettings, inputSize, outputSize, inputCommand, adjustInfoAll, ref result, BDF, useBDF);

            return GetVACallResult(result);
        }

        internal override int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO adjustDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF)
        {
            int result = -1;
            int inputSize = 0;
            Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_ADJUSTINPUTALL_VIDEO();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 0, Marshal.SizeOf(adjustDataInputAll.AdjustInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = adjustDataInputAll;

            IntPtr outputCommand = new IntPtr();
            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result, BDF, useBDF);

            return GetVACallResult(result);
        }
        internal override int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll, BDFDataStruct BDF, bool useBDF)
        {
            int result = 0;
            int inputSize = 0;
            int outputSize = 0;

            Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand = new Gdi32APIVA.CWDDECMD_GETMMACEINFO();

            //Init commands to send
            InitMMACEGetInfo(ref inputCommand, 2, 0, ref inputSize);

            //Calculate size of return structure

            outputSize = Marshal.SizeOf(deIntInfoAll);

            //Make the Driver call
            deIntInfoAll = (Gdi32APIVA.DEINTINFOALL)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeDxMMAdvancedGetCurrentSettings, inputSize, outputSize, inputCommand, deIntInfoAll, ref result, BDF, useBDF);

            return GetVACallResult(result);
        }

        internal override int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL deIntDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF)
        {
            int result = 0;
            int inputSize = 0;
            Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL inputCommand = new Gdi32APIVA.CWDDECMD_SETMMACEDATA_DEINTINPUTALL();
            Gdi32APIVA.CWDDECMD_SETMMACEDATA cmd = new Gdi32APIVA.CWDDECMD_SETMMACEDATA();

            //Init commands to send
            InitMMACESetInfo(ref cmd, 2, Marshal.SizeOf(deIntDataInputAll.DeIntInput1), noOfItems, letApplicationDecide, 0, ref inputSize);

            //Copy all the commands to final buffer structure that need to be passed to driver in a single buffer
            inputCommand.cmd = cmd.cmd;
            inputCommand.VASetCommand = cmd.VASetCommand;
            inputCommand.DataInput = deIntDataInputAll;

            IntPtr outputCommand = new IntPtr();

            //Make the Driver call
            outputCommand = (IntPtr)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeDxMMAdvancedSetCurrentSettings, inputSize, 0, inputCommand, outputCommand, ref result, BDF, useBDF);

            return GetVACallResult(result);
        }

        internal override int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData, BDFDataStruct BDF, bool useBDF)
        {
            int result = 0;
            int inputSize = 0;
            int outputSize = 0;
            Gdi32APIVA.CWDDECMD inputCommand = new Gdi32APIVA.CWDDECMD();

            //Set Escape Code & input buffer size
            inputCommand.ulSize = (UInt32)Marshal.SizeOf(inputCommand);
            inputCommand.ulEscape32 = EscapeDxMMQueryVideoCapabilities;
            inputSize = (int)inputCommand.ulSize;

            //Calculate size of return structure
            outputSize = Marshal.SizeOf(videoCapsData);

            //Make the Driver call
            videoCapsData = (Gdi32APIVA.VIDEOCAPSDATA)EscapeCall.DoOneDriverCall(adapterIndex, displayName, EscapeDxMMQueryVideoCapabilities, inputSize, outputSize, inputCommand, videoCapsData, ref result, BDF, useBDF);

            return GetVACallResult(result);
        }
        #endregion

        #region IOCTRL to Driver commands

        /// <summary>
        /// Builds the header and get command for a get escape; vaGetCommandNumber picks the
        /// component, and inputSize receives the byte count of header plus get command.
        /// </summary>
        private void InitMMACEGetInfo(ref Gdi32APIVA.CWDDECMD_GETMMACEINFO inputCommand, int vaGetCommandNumber, int index, ref int inputSize)
        {
            //Initialize the input buffers
            inputCommand.cmd = new Gdi32APIVA.CWDDECMD();
            inputCommand.VAGetCommand = new Gdi32APIVA.GETMMACEINFO();

            //Initialize the command/address buffer
            InitcmdStruct(ref inputCommand.cmd, EscapeDxMMAdvancedGetCurrentSettings, index);

            InitEscapeVAGetCommandStruct(ref inputCommand.VAGetCommand, (uint)vaGetCommandNumber);

            // The header size counts the header plus the get command only, because a get request
            // carries no data items.
            inputCommand.cmd.ulSize = (uint)(Marshal.SizeOf(inputCommand.cmd)
                                    + Marshal.SizeOf(inputCommand.VAGetCommand));
            inputSize = (int)inputCommand.cmd.ulSize;
        }

        /// <summary>
        /// Builds the header and set command for a set escape; vaSetCommandNumber picks the
        /// component (0 picture adjustments, 2 deinterlacing, 7 video control data in the callers
        /// here) and inputSize receives the total byte count to send.
        /// </summary>
        private void InitMMACESetInfo(ref Gdi32APIVA.CWDDECMD_SETMMACEDATA inputCommand, int vaSetCommandNumber,
                                      int oneItemDataSize, int noOfItems,
                                      bool letApplicationDecide, int index,
                                      ref int inputSize)
        {
            //Initialize the input buffers
            inputCommand.cmd = new Gdi32APIVA.CWDDECMD();
            inputCommand.VASetCommand = new Gdi32APIVA.SETMMACEDATA();

            //Initialize the command/address buffer
            InitcmdStruct(ref inputCommand.cmd, EscapeDxMMAdvancedSetCurrentSettings, index);

            //Initialize the locally defined MMACE structs
            InitEscapeVASetCommandStruct(ref inputCommand.VASetCommand, (uint)vaSetCommandNumber,
                                          noOfItems, letApplicationDecide);

            // The size written into the header covers the header, the set command and noOfItems
            // data items of oneItemDataSize bytes each; for example 3 items of 40 bytes add 120
            // bytes. It must match the payload the caller packs after the command, since the same
            // value becomes the input size of the escape.
            inputCommand.cmd.ulSize = (uint)(Marshal.SizeOf(inputCommand.cmd)
                                             + Marshal.SizeOf(inputCommand.VASetCommand)
                                             + (oneItemDataSize * noOfItems));

            inputSize = (int)inputCommand.cmd.ulSize;
        }

        /// <summary>
        /// Initializes the IOCTRL Input data structure
        /// </summary>
        /// <param name="cmd">ref param.. actual buffer to be filled</param>
        /// <param name="escapeCode">Input Param..  relevant Escape Code</param>
        private void InitcmdStruct(ref Gdi32APIVA.CWDDECMD cmd, uint escapeCode, int index)
        {
            cmd.ulEscape32 = (uint)escapeCode;
            cmd.ulIndex = (uint)index;
        }

        private void InitEscapeVAGetCommandStruct(ref Gdi32APIVA.GETMMACEINFO vaGetCommand, uint mmaceCode)
        {
            //Initialize the struct to default values
            vaGetCommand.ulSize = (uint)Marshal.SizeOf(vaGetCommand);
            // A get request sends no items, so the count stays zero.
            vaGetCommand.ulCount = 0;
            vaGetCommand.mmaceFlag = (Gdi32APIVA.MMACECOMPONENT)mmaceCode;
            // The padding array is allocated on every call so the get command always marshals with
            // a five-element block.
            vaGetCommand.ulPadding = new uint[5];
        }

        /// <summary>
        /// Initializes the Set MMACE data variables which wraps ioctrl data structure
        /// </summary>
        /// <param name="letApplicationDecide">set true to restore application decides to use the data</param>
        private void InitEscapeVASetCommandStruct(ref Gdi32APIVA.SETMMACEDATA vaSetCommand, uint mmaceCode, int noOfItems, bool letApplicationDecide)
        {
            //Initialize struct to default values
            vaSetCommand.ulSize = (uint)Marshal.SizeOf(vaSetCommand);
            vaSetCommand.ulCount = (uint)noOfItems;
            vaSetCommand.mmaceFlag = (Gdi32APIVA.MMACECOMPONENT)mmaceCode;
            // boEnable is the inverse of letApplicationDecide: passing true clears the flag so the
            // application decides, and passing false sets it so the given data is applied.
            vaSetCommand.boEnable = !letApplicationDecide;
            // The padding array is allocated on every call so the set command always marshals with
            // a four-element block.
            vaSetCommand.ulPadding = new uint[4];
        }

        private int GetVACallResult(int returnValue)
        {
            // The driver reports success with DemVaEscapeSucceed rather than zero, so success is
            // mapped to 0 and every other value, including a result left unchanged by the call, is
            // passed back to the caller as is.
            return returnValue == DemVaEscapeSucceed ? 0 : returnValue;
        }

        #endregion
    }
}
