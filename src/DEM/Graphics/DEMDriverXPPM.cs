using System;
using System.Runtime.InteropServices;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Public class containing methods for the drivers implemented using the XPPM interface
    /// </summary>
    public sealed class DemDriverXPPM : DemDriverPM
    {
        internal DemDriverXPPM() {}

        #region Public calls with global TSD
        /*
         * Global TSD: Values of all of power managment features are controlled by global TSD
         */

        /// <summary>
        /// Gets information about the features of PowerPlay.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="featureID">Feature that needs to be queried, e.g. FeatureID.efidPowerContainment.</param>
        /// <param name="featureStatus">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetFeature(
            int adapterIndex,
            string displayName,
            int featureID,
            ref Gdi32APIPM.CWDDEPM_GETFEATURESTATUS featureStatus)
        {
            // Passes an empty BDF with useBDF false, so the request is addressed only through the
            // display handle and no index lookup happens.
            return PMGetFeatureBase(
                adapterIndex,
                displayName,
                new BDFDataStruct(),
                false,
                featureID,
                ref featureStatus);
        }

        /// <summary>
        /// Changes the current state of a specific feature.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="setFeatureStatus">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetFeature(
            int adapterIndex,
            string displayName,
            Gdi32APIPM.CWDDEPM_SETFEATURESTATUS setFeatureStatus)
        {
            int callSize; // size of data buffer
            int sizeOfOutput; // size of data buffer for the output result
            int callResult = PM_SUCCESS;
            // When no display handle can be created, nothing is sent and PM_SUCCESS is returned,
            // so callers cannot tell that nothing happened. Most methods in this class follow this
            // pattern.
            IntPtr hdc = CreateHDC(displayName);

            // The handle is released right after the escape, so each call opens and closes its own
            // DC.
            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETFEATURESTATUS_INPUT setFeatureStatusInput =
                    new Gdi32APIPM.CWDDEPM_SETFEATURESTATUS_INPUT();
                setFeatureStatusInput.cmd = new Gdi32APIPM.CWDDECMD();
                setFeatureStatusInput.InAndOut = new Gdi32APIPM.CWDDEPM_SETFEATURESTATUS();
                setFeatureStatusInput.InAndOut = setFeatureStatus;
                // The size is taken after the caller's structure has been copied in, and the same
                // value is written into cmd.ulSize, so the header always describes the whole
                // packet.
                callSize = Marshal.SizeOf(setFeatureStatusInput);
                // Set calls expect no output data, so the output size is zero and outputDataPtr
                // serves only as a placeholder for the ref argument.
                sizeOfOutput = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_SETFEATURESTATUS Escape call down to the driver
                setFeatureStatusInput.cmd.ulSize = (uint) callSize;
                setFeatureStatusInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetFeatureStatus;
                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    callSize,
                    ref setFeatureStatusInput,
                    sizeOfOutput,
                    ref outputDataPtr);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }
        #endregion Public calls with global TSD

        #region Power source interface. Based on global TSD. Independent from power source
        /*
         * Power source interface.
         * Based on global TSD.
         * Independent from power source
         * PM_GetPowerSourceConfiguration()
         * PM_GetPowerSourceMapping()
         * PM_SetPowerSourceMapping()
         */

        /// <summary>
        /// Gets information about the power-source configuration (n-stage/slider/mode).
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="powerSourceConfigration">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPowerSourceConfiguration(
            int adapterIndex,
            string displayName,
            ref Gdi32APIPM.CWDDEPM_POWERSOURCE_CONFIGURATION powerSourceConfigration)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                // Get calls with no parameters send only the command header. The driver fills the
                // caller's structure directly, so its marshalled size is the output length.
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                outDataBufferSize = Marshal.SizeOf(powerSourceConfigration);

                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetPowerSourceConfiguration;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref powerSourceConfigration);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets information about the power-source mapping (low/medium/high).
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="powerSourceID">ID of the particular power-source state.</param>
        /// <param name="powerSourceMapping">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPowerSourceMapping(
            int adapterIndex,
            string displayName,
            int powerSourceID,
            ref Gdi32APIPM.CWDDEPM_GETPOWERSOURCEMAPPING powerSourceMapping)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT powerSourceInput = new Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT();
                powerSourceInput.cmd = new Gdi32APIPM.CWDDECMD();
                powerSourceInput.InAndOut = new Gdi32APIPM.CWDDEPM_POWERSOURCE();
                powerSourceInput.InAndOut.ulPowerSource = (uint) powerSourceID;
                // The inner block's ulSize describes the inner block alone, while cmd.ulSize below
                // covers the whole packet.
                powerSourceInput.InAndOut.ulSize = (uint)Marshal.SizeOf(powerSourceInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(powerSourceInput);
                outDataBufferSize = Marshal.SizeOf(powerSourceMapping);

                // Send CWDDEPM_PERFORMANCECONTROL_GETPOWERSOURCEMAPPING Escape call down to the driver
                powerSourceInput.cmd.ulSize = (uint) inDataBufferSize;
                powerSourceInput.cmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetPowerSourceMapping;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref powerSourceInput,
                    outDataBufferSize,
                    ref powerSourceMapping);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Changes the current power source mapping (low/medium/high).
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="setPowerSourceMapping">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetPowerSourceMapping(
            int adapterIndex,
            string displayName,
            Gdi32APIPM.CWDDEPM_SETPOWERSOURCEMAPPING setPowerSourceMapping)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETPOWERSOURCEMAPPING_INPUT cwddepmSetPowerSourceMappingInput =
                    new Gdi32APIPM.CWDDEPM_SETPOWERSOURCEMAPPING_INPUT();
                cwddepmSetPowerSourceMappingInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmSetPowerSourceMappingInput.InAndOut = new Gdi32APIPM.CWDDEPM_SETPOWERSOURCEMAPPING();
                cwddepmSetPowerSourceMappingInput.InAndOut = setPowerSourceMapping;
                inDataBufferSize = Marshal.SizeOf(cwddepmSetPowerSourceMappingInput);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_SETPOWERSOURCEMAPPING Escape call down to the driver
                cwddepmSetPowerSourceMappingInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmSetPowerSourceMappingInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetPowerSourceMapping;
                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmSetPowerSourceMappingInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }
        #endregion Power source interface

        /// <summary>
        /// Gets battery level.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="batteryLevel">Reference to the structure</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetBatteryLevel(
            int adapterIndex,
            string displayName,
            ref Gdi32APIPM.CWDDEPM_GETBATTERYLEVEL batteryLevel)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT cwddepmPowerSourceInput = new Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT();
                inDataBufferSize = Marshal.SizeOf(cwddepmPowerSourceInput);
                outDataBufferSize = Marshal.SizeOf(batteryLevel);

                // Send ATID_PerformanceControl_GetBatteryLevel Escape call down to the driver
                cwddepmPowerSourceInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmPowerSourceInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetBatteryLevel;

                cwddepmPowerSourceInput.InAndOut.ulSize = (uint)Marshal.SizeOf(cwddepmPowerSourceInput.InAndOut);
                // Battery level is always queried for the battery power source, whatever the
                // caller's current source.
                cwddepmPowerSourceInput.InAndOut.ulPowerSource = (uint)
                    Gdi32APIPM.CWDDEPM_POWERSOURCE.cwddepmPowerSourceBattery;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmPowerSourceInput,
                    outDataBufferSize,
                    ref batteryLevel);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);            
        }

        /// <summary>
        /// Sets battery level.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="setbatteryLevel">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetBatteryLevel(
            int adapterIndex,
            string displayName,
            Gdi32APIPM.CWDDEPM_SETBATTERYLEVEL setbatteryLevel)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETBATTERYLEVEL_INPUT cwddepmSetBatteryLevelInput =
                    new Gdi32APIPM.CWDDEPM_SETBATTERYLEVEL_INPUT();
                cwddepmSetBatteryLevelInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmSetBatteryLevelInput.InAndOut = new Gdi32APIPM.CWDDEPM_SETBATTERYLEVEL();
                cwddepmSetBatteryLevelInput.InAndOut = setbatteryLevel;
                inDataBufferSize = Marshal.SizeOf(cwddepmSetBatteryLevelInput);
                // Set calls expect no output data; outputDataPtr is only a placeholder.
                outDataBufferSize = 0;

                // Send ATID_PerformanceControl_SetBatteryLevel Escape call down to the driver
                cwddepmSetBatteryLevelInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmSetBatteryLevelInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetBatteryLevel;
                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmSetBatteryLevelInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the current power savings state.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="powerSavingState">Reference to the power savings state value.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPowerSavingState(
            int adapterIndex,
            string displayName,
            ref int powerSavingState)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetPowerSavingState;

                Gdi32APIPM.CWDDEPM_POWERSAVINGSTATE pwrSavingState = new Gdi32APIPM.CWDDEPM_POWERSAVINGSTATE();
                // ulSize is stamped before the call so the driver sees the expected output layout.
                // The output length is taken from the same value so the two cannot disagree.
                pwrSavingState.ulSize = (uint)Marshal.SizeOf(pwrSavingState);
                outDataBufferSize = (int) pwrSavingState.ulSize;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref pwrSavingState);
                // pwrSavingState is copied out whatever the call returns, so a failed escape sets
                // powerSavingState to zero.
                powerSavingState = (int)pwrSavingState.ulPowerState;
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        #region Power source based calls
        /*
         * Power source based calls.
         * Power source can be selected throug PM User interface available both in the ICP and control panel.
         * Based on power source TSD.
         * ulPowerSource parameter mustbe specified
         * UserStates:
         * Eyefinity
         * PM_GetThermalState ()
         * PM_GetUserStateInfo ()
         * 3DBatltyBenefit parameter in the PTM is replaced with UserState parameter and PM_GetUserStateInfo() and
         *     should be called once for each of the particular user state of interest (e.g, Eyefinity)
         * PM_SetUserStates()
         */

        /// <summary>
        /// Gets the parameters of a particular user state.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="userStateType">User state type</param>
        /// <param name="userStatesInfo">User states info</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetUserStatesInfo(
            int adapterIndex,
            string displayName,
            int userStateType,
            ref Gdi32APIPM.CWDDEPM_USERSTATEPARAMETERS userStatesInfo)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_USERSTATE_INPUT cwddepmUserStateInput =
                    new Gdi32APIPM.CWDDEPM_USERSTATE_INPUT();
                cwddepmUserStateInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmUserStateInput.InAndOut = new Gdi32APIPM.CWDDEPM_USERSTATE();

                // Each user state type needs its own query; one call returns the parameters of a
                // single state.
                cwddepmUserStateInput.InAndOut.ulUserState = (uint)userStateType;
                cwddepmUserStateInput.InAndOut.ulSize = (uint)Marshal.SizeOf(cwddepmUserStateInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(cwddepmUserStateInput);
                outDataBufferSize = Marshal.SizeOf(userStatesInfo);

                // Send CWDDEPM_PERFORMANCECONTROL_GETUSERSTATE Escape call down to the driver
                cwddepmUserStateInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmUserStateInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetUserState;

                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmUserStateInput,
                    outDataBufferSize,
                    ref userStatesInfo);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Sets the user states.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="userState">User state to set</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetUserStates(
            int adapterIndex,
            string displayName,
            Gdi32APIPM.CWDDEPM_SETUSERSTATE userState)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETUSERSTATE_INPUT cwddepmSetUserStateInput =
                    new Gdi32APIPM.CWDDEPM_SETUSERSTATE_INPUT();
                cwddepmSetUserStateInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmSetUserStateInput.InAndOut = userState;
                inDataBufferSize = Marshal.SizeOf(cwddepmSetUserStateInput);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_SETUSER Escape call down to the driver
                cwddepmSetUserStateInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmSetUserStateInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetUserState;

                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmSetUserStateInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the actual temperature
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="temperature">Reference to the temperature to be filled</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetTemperature(
            int adapterIndex,
            string displayName,
            ref int temperature)
        {
            // Routes to the shared temperature query with usingBDF false; the empty BDF is never
            // read.
            return PMGetTemperature(adapterIndex, displayName, new BDFDataStruct(), false, ref temperature);
        }
        #endregion Power source based calls

        #region No power source based calls
        /*
         * Calls without power source
         * Based on global TSD
         * PM_GetCurrentClock()
         * PM_TurnOnOff_Temperature()
         */
        /// <summary>
        /// Specify the clock, current activity and memory.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="currentClockInfo">Reference to the structure</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetCurrentClock(
            int adapterIndex,
            string displayName,
            ref Gdi32APIPM.CWDDEPM_CLOCKINFO currentClockInfo)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetCurrentClock;
                // ulSize in the caller's structure is overwritten with its marshalled size, so any
                // value the caller set there is ignored.
                currentClockInfo.ulSize = (uint)Marshal.SizeOf(currentClockInfo);
                outDataBufferSize = (int) currentClockInfo.ulSize;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref currentClockInfo);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        ///  Gets the settings of the variable backlight intensity level
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="variBrightLevel">Reference to the structure containing the variable backlight level data</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetVariBright2(
            int adapterIndex,
            string displayName,
            ref Gdi32APIPM.CWDDEPM_GETVARIBRIGHTLEVEL variBrightLevel)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetVariBrightLevel;

                // ulSize is overwritten with the marshalled size before sending; the same value
                // sets the output length.
                variBrightLevel.ulSize = (uint) Marshal.SizeOf(variBrightLevel);
                outDataBufferSize = (int) variBrightLevel.ulSize;

                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref variBrightLevel);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Not supported by this interface.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="variBrightLevel">Reference to the structure containing variable backlight level data</param>
        /// <returns>error code</returns>
        internal override int PMGetVariBright2(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref Gdi32APIPM.CWDDEPM_GETVARIBRIGHTLEVEL variBrightLevel)
        {
            // This interface cannot address a device by BDF, so the BDF overload always returns
            // 0xC00003 through GetPMCallResult, which leaves that code unchanged because only
            // 0xC00000 is remapped.
            return GetPMCallResult(0xC00003);
        }

        /// <summary>
        /// Sets the variable backlight intensity level
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="VariBrightLevel">Reference to the structure holding the variable backlight data to be set</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetVariBright2(
            int adapterIndex,
            string displayName,
            Gdi32APIPM.CWDDEPM_SETVARIBRIGHTLEVEL VariBrightLevel)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = PM_SUCCESS;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETVARIBRIGHTLEVEL_INPUT cwddepmVariBrightLevelInput =
                    new Gdi32APIPM.CWDDEPM_SETVARIBRIGHTLEVEL_INPUT();
                cwddepmVariBrightLevelInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmVariBrightLevelInput.InputData = VariBrightLevel;
                inDataBufferSize = Marshal.SizeOf(cwddepmVariBrightLevelInput);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_SETVARIBRIGHT Escape call down to the driver
                cwddepmVariBrightLevelInput.cmd.ulSize = (uint) inDataBufferSize;
                cwddepmVariBrightLevelInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetVariBrightLevel;
                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmVariBrightLevelInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Not supported by this interface.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display device data BDF structure</param>
        /// <param name="VariBrightLevel">Reference to the structure containing variable backlight level settings</param>
        /// <returns>error code</returns>
        internal override int PMSetVariBright2(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            Gdi32APIPM.CWDDEPM_SETVARIBRIGHTLEVEL VariBrightLevel)
        {
            // As with the BDF getter, this overload never reaches the driver and always returns
            // 0xC00003.
            return GetPMCallResult(0xC00003);
        }
        #endregion No power source based calls

        #region PowerXpress calls

        /// <summary>
        /// Gets the current PowerXpress active adapter
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="currentActiveAdapter">structure that holds the active adapter data</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPowerXpressActiveAdapter(int adapterIndex, string displayName,
            ref Gdi32APIPM.CWDDEPM_POWERXPRESS_GETACTIVEADAPTER currentActiveAdapter)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            // PowerXpress methods start at -1 and return -1 when no DC can be created, unlike the
            // other methods, which report PM_SUCCESS in that case.
            int callResult = -1;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint)inDataBufferSize;
                pmCallCmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddePriretiaPxGetActiveAdapter;
                currentActiveAdapter.ulSize = (uint)Marshal.SizeOf(currentActiveAdapter);
                outDataBufferSize = (int)currentActiveAdapter.ulSize;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref currentActiveAdapter);
                DeleteHDC(hdc);
                // The result is mapped only on the path where the escape was sent; the -1 from the
                // else branch is returned as is.
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                // -1 signals that no DC could be created; it is never passed through
                // GetPMCallResult.
                callResult = -1;
            }
            return callResult;
        }

        /// <summary>
        /// Requests PowerXpress to switch to another active adapter
        /// (to be used by LDDM using the native PowerXpress interface)
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="currentActiveAdapter">structure holding the current active adapter data</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetPowerXpressActiveAdapter(int adapterIndex, string displayName,
            Gdi32APIPM.CWDDEPM_EVENT currentActiveAdapter)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = -1;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_EVENT_INPUT cwddepmEventInput = new Gdi32APIPM.CWDDEPM_EVENT_INPUT();
                cwddepmEventInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmEventInput.InAndOut = new Gdi32APIPM.CWDDEPM_EVENT();
                // The caller's event structure is sent as it stands, so the caller must have set
                // its own ulSize and fields.
                cwddepmEventInput.InAndOut = currentActiveAdapter;
                inDataBufferSize = Marshal.SizeOf(cwddepmEventInput);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_PXSETGPUTOUSE Escape call down to the driver
                cwddepmEventInput.cmd.ulSize = (uint)inDataBufferSize;
                cwddepmEventInput.cmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmPowerXpressSetActiveAdapter;

                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmEventInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                callResult = -1;
            }
            return callResult;
        }

        /// <summary>
        /// Restores the PowerXpress user defined settings to default adapter.
        /// (to be used by LDDM using the native PowerXpress interface).
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMRestorePowerXpressDefaultAdapter(int adapterIndex, string displayName)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = -1;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                // Restoring the default sends only the command header; the driver needs no
                // parameters and returns no data.
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_RESTSYSDEFAULTPXGPU Escape call down to the driver
                pmCallCmd.ulSize = (uint)inDataBufferSize;
                pmCallCmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmRestorePowerXpressDefaultAdapter;

                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref pmCallCmd,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                callResult = -1;
            }
            return callResult;
        }

        /// <summary>
        /// Gets the default adapter selection
        /// (the selection that would be restored by PM_RestorePowerXpressDefaultAdapter)
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="powerSource">structure defining power source</param>
        /// <param name="defaultPwrSourceMapping">structure holding the default power source mapping</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPXDefaultUserPreference(int adapterIndex, string displayName,
            Gdi32APIPM.CWDDEPM_POWERSOURCE powerSource, ref Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING defaultPwrSourceMapping) 
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = -1;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT powerSourceInput = new Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT();
                powerSourceInput.cmd = new Gdi32APIPM.CWDDECMD();
                powerSourceInput.InAndOut = new Gdi32APIPM.CWDDEPM_POWERSOURCE();
                // The caller's power source structure is copied in whole, so its ulSize must
                // already be valid. The same request shape serves both the default and the current
                // preference queries, which differ only in the escape code.
                powerSourceInput.InAndOut = powerSource;
                inDataBufferSize = Marshal.SizeOf(powerSourceInput);

                // Send CWDDEPM_PERFORMANCECONTROL_PXGETDEFUSERPREF Escape call down to the driver
                powerSourceInput.cmd.ulSize = (uint)inDataBufferSize;
                powerSourceInput.cmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmPowerXpressGetDefaultUserPreference;

                // The output ulSize is stamped so the driver knows how much it may write into the
                // caller's mapping.
                defaultPwrSourceMapping.ulSize = (uint)Marshal.SizeOf(defaultPwrSourceMapping);
                outDataBufferSize = (int)defaultPwrSourceMapping.ulSize;

                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref powerSourceInput,
                    outDataBufferSize,
                    ref defaultPwrSourceMapping);
                DeleteHDC(hdc);
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                callResult = -1;
            }
            return callResult;
        }

        /// <summary>
        /// Gets the current user adapter selection
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="powerSource">power source structure</param>
        /// <param name="currentPwrSourceMapping">structure containing the current power source mapping</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetPXUserPreference(int adapterIndex, string displayName,
            Gdi32APIPM.CWDDEPM_POWERSOURCE powerSource, ref Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING currentPwrSourceMapping)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = -1;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT powerSourceInput = new Gdi32APIPM.CWDDEPM_POWERSOURCE_INPUT();
                powerSourceInput.cmd = new Gdi32APIPM.CWDDECMD();
                powerSourceInput.InAndOut = new Gdi32APIPM.CWDDEPM_POWERSOURCE();
                powerSourceInput.InAndOut = powerSource;
                inDataBufferSize = Marshal.SizeOf(powerSourceInput);

                // Send CWDDEPM_PERFORMANCECONTROL_PXGETUSERPREF Escape call down to the driver
                powerSourceInput.cmd.ulSize = (uint)inDataBufferSize;
                powerSourceInput.cmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmPowerXpressGetUserPreference;

                currentPwrSourceMapping.ulSize = (uint)Marshal.SizeOf(currentPwrSourceMapping);
                outDataBufferSize = (int)currentPwrSourceMapping.ulSize;

                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref powerSourceInput,
                    outDataBufferSize,
                    ref currentPwrSourceMapping);
                DeleteHDC(hdc);
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                callResult = -1;
            }
            return callResult;
        }

        /// <summary>
        /// Sets the PowerXpress user preference
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="newPwrSourceMapping">structure holding new power adapter mapping</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetPXUserPreference(int adapterIndex, string displayName,
            Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING newPwrSourceMapping)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data buffer
            int callResult = -1;

            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING_INPUT cwddepmPWEventInput =
                    new Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING_INPUT();
                cwddepmPWEventInput.cmd = new Gdi32APIPM.CWDDECMD();
                cwddepmPWEventInput.InAndOut = new Gdi32APIPM.CWDDEPM_POWERXPRESSPOWERSOURCEMAPPING();
                cwddepmPWEventInput.InAndOut = newPwrSourceMapping;
                inDataBufferSize = Marshal.SizeOf(cwddepmPWEventInput);
                outDataBufferSize = 0;

                // Send CWDDEPM_PERFORMANCECONTROL_PXSETUSERPREF Escape call down to the driver
                cwddepmPWEventInput.cmd.ulSize = (uint)inDataBufferSize;
                cwddepmPWEventInput.cmd.ulEscape32 =
                    (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmPowerXpressSetUserPreference;

                IntPtr outputDataPtr = IntPtr.Zero;
                callResult = Gdi32APIPM.ExtEscapeX(
                    hdc,
                    Gdi32APIPM.PRIRETIAEscape,
                    inDataBufferSize,
                    ref cwddepmPWEventInput,
                    outDataBufferSize,
                    ref outputDataPtr);
                DeleteHDC(hdc);
                callResult = GetPMCallResult(callResult);
            }
            else
            {
                callResult = -1;
            }
            return callResult;
        }

        #endregion //PowerXpress
        
        #region Private functions

        /// <summary>
        /// Mapps PM call specific error code into standard one.
        /// </summary>
        /// <param name="returnValue">Error code to be mapped</param>
        /// <returns>The mapping</returns>
        private int GetPMCallResult(int returnValue)
        {
            // The driver reports success as 0xC00000, while callers of this class expect
            // PM_SUCCESS; any other code, including values produced before the escape is sent,
            // passes through unchanged.
            if(returnValue == 0xC00000)
            {
                return PM_SUCCESS;
            }
            
            return returnValue;
        }
        #endregion Private functions

        #region Calls that depends on the power source
        
        #region Calls with power source TSD
        /*
         * These calls are dependent on power source. Separate value is defined for each power source.
         * However, values are controlled by power source TSD, not by BDF
         */

        /// <summary>
        /// Gets information about the features of PowerPlay.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="featureID">Feature that needs to be queried, e.g. FeatureID.efidPowerContainment.</param>
        /// <param name="featureStatus">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetFeature(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            int featureID,
            ref Gdi32APIPM.CWDDEPM_GETFEATURESTATUS featureStatus)
        {
            // Same feature query as the global overload, but with useBDF true so cmd.ulIndex is
            // filled from the BDF first.
            return
                PMGetFeatureBase(
                    adapterIndex,
                    displayName,
                    BDF,
                    true,
                    featureID,
                    ref featureStatus);
        }

        /// <summary>
        /// Gets information about a PowerPlay feature, optionally addressing the device by its BDF.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="useBDF">Whether the BDF is used to address the device</param>
        /// <param name="featureID">Feature that needs to be queried, e.g. FeatureID.efidPowerContainment.</param>
        /// <param name="featureStatus">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        private int PMGetFeatureBase(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            bool useBDF,
            int featureID,
            ref Gdi32APIPM.CWDDEPM_GETFEATURESTATUS featureStatus)
        {
            int callSize; // size of data buffer
            int sizeOfOutput; // size of data buffer output
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_FEATURE_INPUT featureInput = new Gdi32APIPM.CWDDEPM_FEATURE_INPUT();
                featureInput.cmd = new Gdi32APIPM.CWDDECMD();
                featureInput.InAndOut = new Gdi32APIPM.CWDDEPM_FEATURE();
                featureInput.InAndOut.ulFeature = (uint) featureID;
                featureInput.InAndOut.ulSize = (uint)Marshal.SizeOf(featureInput.InAndOut);
                callSize = Marshal.SizeOf(featureInput);
                sizeOfOutput = Marshal.SizeOf(featureStatus);

                // Send CWDDEPM_PERFORMANCECONTROL_GET_FEATURE_STATUS Escape call down to the driver
                featureInput.cmd.ulSize = (uint) callSize;
                featureInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetFeatureStatus;

                // Only the BDF overload sets ulIndex. The global overload leaves it at its default
                // value and sends the escape to the device behind the display handle.
                if (useBDF)
                {
                    // UpdateIndexField writes straight into the command header's ulIndex through a
                    // ref to the field.
                    callResult = UpdateIndexField(displayName, BDF, ref featureInput.cmd.ulIndex);
                }

                // callResult starts at PM_SUCCESS, so the escape is always sent when useBDF is
                // false. When the BDF lookup fails, its code is returned and no escape is sent.
                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        callSize,
                        ref featureInput,
                        sizeOfOutput,
                        ref featureStatus);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the PowerPlay version information.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="version">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetVersion(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref Gdi32APIPM.CWDDEPM_VERSION version)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetVersion;
                outDataBufferSize = Marshal.SizeOf(version);
                // Version queries always resolve the device by BDF; there is no overload without
                // BDF.
                callResult = UpdateIndexField(displayName, BDF, ref pmCallCmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref pmCallCmd,
                        outDataBufferSize,
                        ref version);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Query all available fans on the system.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="fanSpeedInfo">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetFanSpeedInfo(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref Gdi32APIPM.CWDDEPM_FANSPEEDINFO fanSpeedInfo)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT thermalControllerInput =
                    new Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT();
                thermalControllerInput.cmd = new Gdi32APIPM.CWDDECMD();
                thermalControllerInput.InAndOut = new Gdi32APIPM.CWDDEPM_THERMALCONTROLLER();
                // Thermal controller 0 is always used; other controllers cannot be reached through
                // this method.
                thermalControllerInput.InAndOut.ulThermalControllerIndex = 0;
                thermalControllerInput.InAndOut.ulSize = (uint)Marshal.SizeOf(thermalControllerInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(thermalControllerInput);
                thermalControllerInput.cmd.ulSize = (uint) inDataBufferSize;
                thermalControllerInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmFanSpeedInfo;
                outDataBufferSize = Marshal.SizeOf(fanSpeedInfo);
                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref thermalControllerInput.cmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref thermalControllerInput,
                        outDataBufferSize,
                        ref fanSpeedInfo);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Queries the specified fan's speed.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="speedType">Either CWDDEPM_FANSPEEDTYPE.efstRPM or CWDDEPM_FANSPEEDTYPE.efstPercentage</param>
        /// <param name="fanSpeed">Value of the structure is filled upon return</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetFanSpeed(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            int speedType,
            ref Gdi32APIPM.CWDDEPM_FANSPEEDVALUE fanSpeed)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_FANSPEEDQUERY_INPUT fanSpeedInput =
                    new Gdi32APIPM.CWDDEPM_FANSPEEDQUERY_INPUT();
                fanSpeedInput.cmd = new Gdi32APIPM.CWDDECMD();
                fanSpeedInput.InAndOut = new Gdi32APIPM.CWDDEPM_FANSPEEDQUERY();
                fanSpeedInput.InAndOut.ulSpeedType = (uint) speedType;
                // Speed queries are fixed to thermal controller 0. The speed type chooses between
                // RPM and percentage, and the driver's reply is in that unit.
                fanSpeedInput.InAndOut.ulThermalControllerIndex = 0;
                fanSpeedInput.InAndOut.ulSize = (uint)Marshal.SizeOf(fanSpeedInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(fanSpeedInput);
                fanSpeedInput.cmd.ulSize = (uint) inDataBufferSize;
                fanSpeedInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmFanSpeedQuery;
                outDataBufferSize = Marshal.SizeOf(fanSpeed);
                callResult = UpdateIndexField(displayName, BDF, ref fanSpeedInput.cmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref fanSpeedInput,
                        outDataBufferSize,
                        ref fanSpeed);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Sets the fan to a manual fixed speed.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="speedType">Either CWDDEPM_FANSPEEDTYPE.efstRPM or CWDDEPM_FANSPEEDTYPE.efstPercentage</param>
        /// <param name="fanSpeed">Fan speed value</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetFanSpeed(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            int speedType,
            int fanSpeed)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_FANSPEEDSETTING_INPUT fanSpeedInput =
                    new Gdi32APIPM.CWDDEPM_FANSPEEDSETTING_INPUT();
                fanSpeedInput.cmd = new Gdi32APIPM.CWDDECMD();
                fanSpeedInput.InAndOut = new Gdi32APIPM.CWDDEPM_FANSPEEDSETTING();
                fanSpeedInput.InAndOut.ulSpeedType = (uint) speedType;
                fanSpeedInput.InAndOut.ulThermalControllerIndex = 0;
                fanSpeedInput.InAndOut.ulFanSpeed = (uint) fanSpeed;
                fanSpeedInput.InAndOut.ulSize = (uint)Marshal.SizeOf(fanSpeedInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(fanSpeedInput);
                // An output size of sizeof(int) is passed, but the output argument is only a
                // zeroed pointer placeholder, so nothing is read back.
                outDataBufferSize = Marshal.SizeOf(fanSpeed);
                fanSpeedInput.cmd.ulSize = (uint) inDataBufferSize;
                fanSpeedInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmFanSpeedSetting;
                IntPtr outputPtr = IntPtr.Zero;
                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref fanSpeedInput.cmd.ulIndex);
                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref fanSpeedInput,
                        outDataBufferSize,
                        ref outputPtr);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Reset fan speed settings to their default values.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSResetFanSpeedToDefault(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT thermalControllerInput =
                    new Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT();
                thermalControllerInput.cmd = new Gdi32APIPM.CWDDECMD();
                thermalControllerInput.InAndOut = new Gdi32APIPM.CWDDEPM_THERMALCONTROLLER();
                thermalControllerInput.InAndOut.ulThermalControllerIndex = 0;
                thermalControllerInput.InAndOut.ulSize = (uint)Marshal.SizeOf(thermalControllerInput.InAndOut);                
                inDataBufferSize = Marshal.SizeOf(thermalControllerInput);
                // Reset returns no data, so the output length is zero.
                outDataBufferSize = 0;
                thermalControllerInput.cmd.ulSize = (uint) inDataBufferSize;
                thermalControllerInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmFanSpeedReset;
                IntPtr outputPtr = IntPtr.Zero;
                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref thermalControllerInput.cmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref thermalControllerInput,
                        outDataBufferSize,
                        ref outputPtr);
                }                
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets overdrive 5 (OD5) parameters.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="OD5Parameters">Reference to the OD5 parameters structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetOD5Parameters(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref Gdi32APIPM.CWDDEPM_ODPARAMETERS OD5Parameters)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmOD5GetParameters;
                outDataBufferSize = Marshal.SizeOf(OD5Parameters);
                // The BDF lookup must succeed before the escape is sent; a failure code from it is
                // returned through GetPMCallResult unchanged.
                callResult = UpdateIndexField(displayName, BDF, ref pmCallCmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref pmCallCmd,
                        outDataBufferSize,
                        ref OD5Parameters);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets overdrive 5 (OD5) performance levels in the list provided.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="numberOfLevels">Number of performance levels in the list provided</param>
        /// <param name="OD5PerformanceLevels">Reference to the OD5 engine and memory clocks performance level structure list.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetOD5PerformanceLevels(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            int numberOfLevels,
            ref System.Collections.Generic.List<Gdi32APIPM.CWDDEPM_ODPERFORMANCELEVEL> OD5PerformanceLevels)
        {
            // Current and default levels share one packet layout and differ only in the escape
            // code passed down.
            return PMGetOD5CurrentOrDefaultPerformanceLevels(
                adapterIndex,
                displayName,
                BDF,
                (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmOD5GetPerformanceLevels,
                numberOfLevels,
                ref OD5PerformanceLevels);
        }

        /// <summary>
        /// Gets overdrive 5 (OD5) default performance levels in the list provided.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="numberOfLevels">Number of performance levels in the list provided</param>
        /// <param name="OD5DefaultPerformanceLevels">Reference to the OD5 engine and memory clocks performance level structure list.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetOD5DefaultPerformanceLevels(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            int numberOfLevels,
            ref System.Collections.Generic.List<Gdi32APIPM.CWDDEPM_ODPERFORMANCELEVEL> OD5DefaultPerformanceLevels)
        {
            return PMGetOD5CurrentOrDefaultPerformanceLevels(
                adapterIndex,
                displayName,
                BDF,
                (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmOD5GetDefaultPerformanceLevels,
                numberOfLevels,
                ref OD5DefaultPerformanceLevels);
        }
        
        /// <summary>
        /// Gets the current or default overdrive 5 (OD5) performance levels, depending on the PM call number.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="PMCallNumber">PM call number</param>
        /// <param name="numberOfLevels">Number of performance levels in the list provided</param>
        /// <param name="OD5PerformanceLevels">Reference to the OD5 engine and memory clocks performance level structure list.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        private int PMGetOD5CurrentOrDefaultPerformanceLevels(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            uint PMCallNumber,
            int numberOfLevels,
            ref System.Collections.Generic.List<Gdi32APIPM.CWDDEPM_ODPERFORMANCELEVEL> OD5PerformanceLevels)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_ODGETCLOCKSINPUT_INPUT code_ODGetClocksInput =
                    new Gdi32APIPM.CWDDEPM_ODGETCLOCKSINPUT_INPUT();
                code_ODGetClocksInput.cmd = new Gdi32APIPM.CWDDECMD();
                code_ODGetClocksInput.InAndOut =
                    new Gdi32APIPM.CWDDEPM_ODGETCLOCKSINPUT();
                code_ODGetClocksInput.InAndOut.ulSize = (uint)Marshal.SizeOf(code_ODGetClocksInput.InAndOut);
                inDataBufferSize = Marshal.SizeOf(code_ODGetClocksInput);

                Gdi32APIPM.CWDDEPM_ODGETCLOCKSOUTPUT code_ODGetClocksOutput =
                    new Gdi32APIPM.CWDDEPM_ODGETCLOCKSOUTPUT();
                // The output size counts the ulSize header plus only as many level entries as
                // requested, so the driver writes no more than the levels asked for. For example,
                // with a 4-byte ulSize and a level entry of L bytes, two levels give 4 + 2L.
                outDataBufferSize =
                    Marshal.SizeOf(code_ODGetClocksOutput.ulSize) +
                    Marshal.SizeOf(code_ODGetClocksOutput.level0) * (int)numberOfLevels;

                // Send CWDDEPM_PERFORMANCECONTROL_GETODX Escape call down to the driver
                code_ODGetClocksInput.cmd.ulSize = (uint) inDataBufferSize;
                code_ODGetClocksInput.cmd.ulEscape32 = PMCallNumber;

                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref code_ODGetClocksInput.cmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref code_ODGetClocksInput,
                        outDataBufferSize,
                        ref code_ODGetClocksOutput);

                    // The raw driver code is mapped before it is tested, because the driver's
                    // success value is 0xC00000 rather than PM_SUCCESS.
                    if (PM_SUCCESS == GetPMCallResult(callResult))
                    {
                        // Levels are appended to the caller's list, not written in place, so any
                        // entries already in it are kept. A count outside 1 to 3 adds nothing even
                        // when the call succeeds.
                        switch (numberOfLevels)
                        {
                            case 3:
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level0);
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level1);
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level2);
                                break;
                            case 2:
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level0);
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level1);
                                break;
                            case 1:
                                OD5PerformanceLevels.Add(code_ODGetClocksOutput.level0);
                                break;
                        }
                    }
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Sets overdrive 5 (OD5) performance levels from the list provided.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="numberOfLevels">Number of performance levels in the list provided</param>
        /// <param name="OD5PerformanceLevels">OD5 engine and memory clocks performance level structure list.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetOD5PerformanceLevels(
            int adapterIndex, 
            string displayName, 
            BDFDataStruct BDF, 
            int numberOfLevels, 
            System.Collections.Generic.List<Gdi32APIPM.CWDDEPM_ODPERFORMANCELEVEL> OD5PerformanceLevels)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_ODSETCLOCKS_INPUT code_ODSetClocksInput =
                new Gdi32APIPM.CWDDEPM_ODSETCLOCKS_INPUT();
                code_ODSetClocksInput.cmd = new Gdi32APIPM.CWDDECMD();
                code_ODSetClocksInput.InAndOut =
                    new Gdi32APIPM.CWDDEPM_ODSETCLOCKS();
                code_ODSetClocksInput.InAndOut.ulSize = (uint)Marshal.SizeOf(code_ODSetClocksInput.InAndOut);
                // The input size is the command header, two 4-byte header fields of the set-clocks
                // block, and numberOfLevels level entries, so unused trailing level slots are not
                // sent. With 3 levels it is sizeof(cmd) + 8 + 3 * sizeof(level0).
                inDataBufferSize = 
                    Marshal.SizeOf(code_ODSetClocksInput.cmd) + 
                    Marshal.SizeOf(code_ODSetClocksInput.InAndOut.ulSize) * 2 + 
                    Marshal.SizeOf(code_ODSetClocksInput.InAndOut.level0) * (int)numberOfLevels;

                // Only counts 1 to 3 copy levels; any other count leaves every level slot zeroed
                // while the size above still scales with that count. The list must hold at least
                // numberOfLevels entries, or the indexer throws ArgumentOutOfRangeException.
                switch (numberOfLevels)
                {
                    case 3:
                        code_ODSetClocksInput.InAndOut.level2 = OD5PerformanceLevels[2];
                        code_ODSetClocksInput.InAndOut.level1 = OD5PerformanceLevels[1];
                        code_ODSetClocksInput.InAndOut.level0 = OD5PerformanceLevels[0];
                        break;
                    case 2:
                        code_ODSetClocksInput.InAndOut.level1 = OD5PerformanceLevels[1];
                        code_ODSetClocksInput.InAndOut.level0 = OD5PerformanceLevels[0];
                        break;
                    case 1:
                        code_ODSetClocksInput.InAndOut.level0 = OD5PerformanceLevels[0];
                        break;                    
                }

                outDataBufferSize = 0;
                
                // Send the OD5 set performance levels Escape call down to the driver
                code_ODSetClocksInput.cmd.ulSize = (uint) inDataBufferSize;
                code_ODSetClocksInput.cmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmOD5SetPerformanceLevels;
                IntPtr outputData = IntPtr.Zero;

                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref code_ODSetClocksInput.cmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref code_ODSetClocksInput,
                        outDataBufferSize,
                        ref outputData);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the current overdrive 5 (OD5) activity.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="OD5CurrentActivity">Reference to the OD5 activity structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetOD5CurrentActivity(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref Gdi32APIPM.CWDDEPM_ACTIVITY OD5CurrentActivity)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDECMD pmCallCmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(pmCallCmd);
                pmCallCmd.ulSize = (uint) inDataBufferSize;
                pmCallCmd.ulEscape32 = (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmOD5GetCurrentActivity;
                callResult = UpdateIndexField(displayName, BDF, ref pmCallCmd.ulIndex);

                if (PM_SUCCESS == callResult)
                {
                    // The output length is computed only when the escape is about to be sent; on a
                    // failed lookup it is never needed.
                    outDataBufferSize = Marshal.SizeOf(OD5CurrentActivity);
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref pmCallCmd,
                        outDataBufferSize,
                        ref OD5CurrentActivity);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the actual temperature
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="temperature">Reference to the temperature to be filled</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetTemperature(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            ref int temperature)
        {
            // Same query as the global overload, but with the index field filled from the BDF
            // before sending.
            return PMGetTemperature(adapterIndex, displayName, BDF, true, ref temperature);
        }
         
        /// <summary>
        /// Gets the actual temperature, optionally addressing the device by its BDF.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="usingBDF">Whether the BDF is used to address the device</param>
        /// <param name="temperature">Reference to the temperature to be filled</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal int PMGetTemperature(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            bool usingBDF,
            ref int temperature)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);
            
            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT thermalControllerInput =
                    new Gdi32APIPM.CWDDEPM_THERMALCONTROLLER_INPUT();
                thermalControllerInput.cmd = new Gdi32APIPM.CWDDECMD();
                inDataBufferSize = Marshal.SizeOf(thermalControllerInput);
                thermalControllerInput.cmd.ulSize = (uint)inDataBufferSize;
                thermalControllerInput.cmd.ulEscape32 = (uint)Gdi32APIPM.CWDDEPM_PMCALL.cwddepmTemperatureControl;
                // InAndOut is written through the field of the struct itself, so the changes
                // stick. This works because the input is a local value-type variable.
                thermalControllerInput.InAndOut.ulThermalControllerIndex = 0;
                thermalControllerInput.InAndOut.ulSize = (uint) Marshal.SizeOf(thermalControllerInput.InAndOut);
                Gdi32APIPM.CWDDEPM_TEMPERATURE tempInfo = new Gdi32APIPM.CWDDEPM_TEMPERATURE();
                tempInfo.ulSize = (uint)Marshal.SizeOf(tempInfo);
                outDataBufferSize = (int) tempInfo.ulSize;

                // The BDF-less overload skips the index lookup, so callResult stays PM_SUCCESS and
                // the escape is always sent.
                if(usingBDF)
                {
                    callResult = UpdateIndexField(displayName, BDF, ref thermalControllerInput.cmd.ulIndex);
                }

                if (PM_SUCCESS == callResult)
                {
                    // Send CWDDEPM_PERFORMANCECONTROL_TEMPERTURE Escape call down to the driver
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref thermalControllerInput,                        
                        outDataBufferSize,
                        ref tempInfo);
                    // tempInfo is read only after the escape has been sent. If the driver fails,
                    // it still holds zero, so temperature is set to zero even though an error code
                    // is returned.
                    temperature = (int) tempInfo.ulTemperature;
                }                
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Gets the count of the specified event.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="eventCounter">Event counter to query</param>
        /// <param name="eventCount">Reference to the event count structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMGetCountOfEvent(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            Gdi32APIPM.CWDDEPM_EVENTCOUNTER eventCounter,
            ref Gdi32APIPM.CWDDEPM_EVENTCOUNT eventCount)
        {
            int inDataBufferSize;  // size of input data
            int outDataBufferSize; // size of output data
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_EVENTCOUNTER_INPUT eventCounterInput =
                    new Gdi32APIPM.CWDDEPM_EVENTCOUNTER_INPUT();
                eventCounterInput.cmd = new Gdi32APIPM.CWDDECMD();
                eventCounterInput.InAndOut = new Gdi32APIPM.CWDDEPM_EVENTCOUNTER();
                // The caller's counter selector is copied in as it stands, including its own
                // ulSize.
                eventCounterInput.InAndOut = eventCounter;
                inDataBufferSize = Marshal.SizeOf(eventCounterInput);
                outDataBufferSize = Marshal.SizeOf(eventCount);
                // Send CWDDEPM_PERFORMANCECONTROL_GETCNT Escape call down to the driver
                eventCounterInput.cmd.ulSize = (uint) inDataBufferSize;
                eventCounterInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmGetCountersStatus;
                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref eventCounterInput.cmd.ulIndex);
                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        inDataBufferSize,
                        ref eventCounterInput,
                        outDataBufferSize,
                        ref eventCount);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }

        /// <summary>
        /// Changes the current state of a specific feature.
        /// </summary>
        /// <param name="adapterIndex">display adapter this applies to</param>
        /// <param name="displayName">as in the "\\DISPLAY#" form, but must not be empty string</param>
        /// <param name="BDF">Reference to the display data BDF structure</param>
        /// <param name="setFeatureStatus">Reference to the structure.</param>
        /// <returns>0 upon success, otherwise the error code.</returns>
        internal override int PMSetFeature(
            int adapterIndex,
            string displayName,
            BDFDataStruct BDF,
            Gdi32APIPM.CWDDEPM_SETFEATURESTATUS setFeatureStatus)
        {
            int callSize; // size of data buffer
            int OutputDataSize; // size of data buffer for the output result
            int callResult = PM_SUCCESS;
            IntPtr hdc = CreateHDC(displayName);

            if (IntPtr.Zero != hdc)
            {
                Gdi32APIPM.CWDDEPM_SETFEATURESTATUS_INPUT setFeatureStatusInput =
                    new Gdi32APIPM.CWDDEPM_SETFEATURESTATUS_INPUT();
                setFeatureStatusInput.cmd = new Gdi32APIPM.CWDDECMD();
                setFeatureStatusInput.InAndOut = new Gdi32APIPM.CWDDEPM_SETFEATURESTATUS();
                setFeatureStatusInput.InAndOut = setFeatureStatus;
                callSize = Marshal.SizeOf(setFeatureStatusInput);
                OutputDataSize = 0;

                // Send PM_CMD_SetFeatureStatus Escape call down to the driver
                setFeatureStatusInput.cmd.ulSize = (uint) callSize;
                setFeatureStatusInput.cmd.ulEscape32 =
                    (uint) Gdi32APIPM.CWDDEPM_PMCALL.cwddepmSetFeatureStatus;
                IntPtr outputData = IntPtr.Zero;
                // The index lookup runs after the packet is fully built but before sending. If it
                // fails, the DC is still released and the lookup's code is returned.
                callResult = UpdateIndexField(
                    displayName,
                    BDF,
                    ref setFeatureStatusInput.cmd.ulIndex);
                if (PM_SUCCESS == callResult)
                {
                    callResult = Gdi32APIPM.ExtEscapeX(
                        hdc,
                        Gdi32APIPM.PRIRETIAEscape,
                        callSize,
                        ref setFeatureStatusInput,
                        OutputDataSize,
                        ref outputData);
                }
                DeleteHDC(hdc);
            }
            return GetPMCallResult(callResult);
        }
        #endregion Calls with power source TSD
        #endregion Calls that depends on the power source TSD
    }
}
