/*
 * Sends driver escape commands to a display adapter through ADL.ADL_Send or ADL.ADL_SendX2. The
 * main DoOneDriverCall overload takes a boxed command struct and stamps its CWDDECMD header with
 * the input size and escape code by reflection. It then marshals input and output into unmanaged
 * buffers owned by the instance, sends the packet and reads the output back. The other overloads
 * only supply default sizes of -1 and the bus/device/function choice. DoOneDriverCallVA sends
 * caller-built structs with caller-given sizes and no header changes. Both send paths share the
 * same buffers under one lock object.
 */
using System;
using System.Runtime.InteropServices;
using PRIRETIA.ACE.ADL;
using System.Reflection;

namespace PRIRETIA.ACE.DEM.Graphics
{
    public class DEMToADLCall
    {
        /// <summary>
        /// Serialises use of the shared buffers below; both send paths take it before marshalling.
        /// </summary>
        private readonly object LockDriverCall = new object();

        IntPtr inputBuffer = IntPtr.Zero;
        IntPtr outputBuffer = IntPtr.Zero;
        IntPtr extraInput = IntPtr.Zero;

        public DEMToADLCall()
        {
            // Allocated once per instance and reused by both send paths, so any marshalled input
            // or output must fit in 4096 bytes.
            inputBuffer = Marshal.AllocCoTaskMem(4096); //for max Input data packet
            outputBuffer = Marshal.AllocCoTaskMem(4096); // for max output data packet
            extraInput = Marshal.AllocCoTaskMem(sizeof(uint) * 4); // Extra inputs
        }

        /// <summary>
        /// Frees the unmanaged blocks when the instance is collected; no other method releases
        /// them, so the memory lives as long as the object.
        /// </summary>
        ~DEMToADLCall()
        {
            if (IntPtr.Zero != inputBuffer)
                Marshal.FreeCoTaskMem(inputBuffer);

            if (IntPtr.Zero != outputBuffer)
                Marshal.FreeCoTaskMem(outputBuffer);

            if (IntPtr.Zero != extraInput)
                Marshal.FreeCoTaskMem(extraInput);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue)
        {
            // Sizes of -1 make the main overload measure the structs with Marshal.SizeOf; an empty
            // BDFDataStruct with useBDF false selects ADL_Send.
            return DoOneDriverCall(adapterIndex, displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, new BDFDataStruct(), false);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF)
        {
            // Passing a BDF without the flag turns useBDF on, so the call goes through ADL_SendX2.
            return DoOneDriverCall(adapterIndex, displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, BDF, true);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF, bool useBDF)
        {
            return DoOneDriverCall(adapterIndex, displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, BDF, useBDF);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue)
        {
            return DoOneDriverCall(adapterIndex, displayName, escapeID, inSize, outSize, inputObj, outputObj, ref returnValue, new BDFDataStruct(), false);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF)
        {
            return DoOneDriverCall(adapterIndex, displayName, escapeID, inSize, outSize, inputObj, outputObj, ref returnValue, BDF, true);
        }

        internal object DoOneDriverCall(int adapterIndex, string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF, bool useBDF)
        {
            // Tracing runs outside the lock, once before the call and once after it.
            if (DemTracing.Enabled)
            {
                DemTracing.TraceCall(displayName, escapeID, inSize, outSize, inputObj, BDF, useBDF);
            }

            lock (LockDriverCall)
            {
                int realInSize = inSize;  
                int realOutSize = outSize;

                OSAdapterInfo osAdapterInfo = new OSAdapterInfo();

                // An inactive display skips the send: returnValue becomes -1 and outputObj is
                // returned as given.
                if (osAdapterInfo.GetActive(displayName))
                {
                    try
                    {
                        //Set Escape code etc
                        object cwddeCmd = new object();

                        if (inputObj.GetType().FullName.IndexOf("Gdi32APICI") >= 0)
                            cwddeCmd = new Gdi32APICI.CWDDECMD();
                        else if (inputObj.GetType().FullName.IndexOf("Gdi32APIDI") >= 0)
                            cwddeCmd = new Gdi32APIDI.CWDDECMD();
                        else if (inputObj.GetType().FullName.IndexOf("Gdi32APIPM") >= 0)
                            cwddeCmd = new Gdi32APIPM.CWDDECMD();
                        else if (inputObj.GetType().FullName.IndexOf("Gdi32APIVA") >= 0)
                            cwddeCmd = new Gdi32APIVA.CWDDECMD();

                        Type inputClassType = inputObj.GetType();
                        // The header is either the input itself or its cmd field read by
                        // reflection; a missing cmd field throws and lands in the catch below,
                        // giving -1.
                        if (inputClassType.FullName.EndsWith("CWDDECMD"))
                            cwddeCmd = inputObj;
                        else
                            cwddeCmd = ReadOneFieldUsingInvokeMember(inputObj, inputClassType, "cmd");

                        Type cwddeClassType = cwddeCmd.GetType();
                        //if not provided, compute manually
                        realInSize = (inSize > 0 ? inSize : Marshal.SizeOf(inputObj));

                        if (cwddeClassType != null)
                        {
                            // cwddeCmd holds a boxed struct, so these writes change that box. A
                            // header without one of these fields is left unchanged, because
                            // SetOneFieldUsingInvokeMember ignores failures. Example: inSize -1
                            // yields the marshalled size of inputObj as ulSize, while inSize 64
                            // yields 64.
                            cwddeCmd = SetOneFieldUsingInvokeMember(cwddeCmd, cwddeClassType, "ulSize", (UInt32)realInSize);
                            cwddeCmd = SetOneFieldUsingInvokeMember(cwddeCmd, cwddeClassType, "ulEscape32", escapeID);
                        }

                        // The header read out of inputObj was a copy, so the updated box must be
                        // written back into the cmd field for the change to reach the marshalled
                        // input.
                        if (inputClassType.FullName.EndsWith("CWDDECMD"))
                            inputObj = cwddeCmd;
                        else
                            inputObj = SetOneFieldUsingInvokeMember(inputObj, inputClassType, "cmd", cwddeCmd);

                        if (outputObj != null)
                        {
                            Type outputClassType = outputObj.GetType();
                            //an IntPtr output carries no size
                            if (outputClassType != null && outputClassType != typeof(System.IntPtr))
                            {
                                // The output size follows the same rule as the input size: a
                                // positive outSize is used as is, otherwise the marshalled size of
                                // outputObj.
                                realOutSize = (outSize > 0 ? outSize : Marshal.SizeOf(outputObj));

                                // When the input belongs to the Gdi32APIVA family, the output's
                                // ulSize is left alone; otherwise the output size is written into
                                // it.
                                if (!(inputObj.GetType().FullName.IndexOf("Gdi32APIVA") >= 0))
                                    outputObj = SetOneFieldUsingInvokeMember(outputObj, outputClassType, "ulSize", (UInt32)realOutSize);
                            }
                            else
                                realOutSize = 0;
                        }
                        else
                            realOutSize = 0;

                        // Monitor locks are re-entrant, so taking LockDriverCall again on the same
                        // thread succeeds.
                        lock (LockDriverCall)
                        {
                            // With false, the buffers' old contents are overwritten without first
                            // freeing any memory they point to.
                            Marshal.StructureToPtr(inputObj, inputBuffer, false);
                            if (outputObj != null)
                                Marshal.StructureToPtr(outputObj, outputBuffer, false);

                            if (useBDF)
                            {
                                // The X2 packet adds bus, device and function numbers, with the
                                // device number taken from BDF.DriverNo.
                                ADLChannelPacketX2 input = new ADLChannelPacketX2();
                                input.AdapterIndex = adapterIndex;
                                input.iBus = BDF.BusNo;
                                input.iDevice = BDF.DriverNo;
                                input.iFunction = BDF.FunctionNo;
                                // CWDDECode is set to 1 before the send and read back afterwards
                                // as the call's result.
                                input.CWDDECode = 1;
                                input.DeviceHandle = 0;
                                input.InputSize = realInSize;
                                input.InputData = inputBuffer;
                                input.OutputSize = realOutSize;
                                input.OutputData = outputBuffer;

                                ADL.ADL_SendX2(ref input);
                                returnValue = input.CWDDECode;
                            }
                            else
                            {
                                ADLChannelPacket input = new ADLChannelPacket();
                                input.AdapterIndex = adapterIndex;
                                input.CWDDECode = 1;
                                input.DeviceHandle = 0;
                                input.InputSize = realInSize;
                                input.InputData = inputBuffer;
                                input.OutputSize = realOutSize;
                                input.OutputData = outputBuffer;

                                ADL.ADL_Send(ref input);
                                returnValue = input.CWDDECode;
                            }

                            // The output is read back from the buffer even when its size was 0;
                            // a null output stays null.
                            if (outputObj != null)
                                outputObj = Marshal.PtrToStructure(outputBuffer, outputObj.GetType());
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in reflection, marshalling or the send prints the message
                        // and reports -1; outputObj keeps whatever value it had reached.
                        System.Console.WriteLine(e.Message);
                        returnValue = -1;
                    }
                }
                else
                    returnValue = -1;
            }

            if (DemTracing.Enabled)
            {
                DemTracing.TraceReturn(returnValue, outputObj);
            }

            return outputObj;
        }

        /// <summary>
        /// Unlike the main overload, this path checks no display, sets no header fields and uses
        /// the sizes exactly as given. outputObj must be a non-null struct; otherwise marshalling
        /// throws, and the catch returns -1 with the original outputObj.
        /// </summary>
        internal object DoOneDriverCallVA(int adapterIndex, string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue)
        {
            try
            {
                lock (LockDriverCall)
                {
                    Marshal.StructureToPtr(inputObj, inputBuffer, false);
                    Marshal.StructureToPtr(outputObj, outputBuffer, false);

                    ADLChannelPacket input = new ADLChannelPacket();
                    input.AdapterIndex = adapterIndex;
                    input.CWDDECode = 1;
                    input.DeviceHandle = 0;
                    input.InputSize = inSize;
                    input.InputData = inputBuffer;
                    input.OutputSize = outSize;
                    input.OutputData = outputBuffer;

                    ADL.ADL_Send(ref input);
                    returnValue = input.CWDDECode;
                    outputObj = Marshal.PtrToStructure(outputBuffer, outputObj.GetType());
                    if (outSize > 0)
                    {
                        outputObj = Marshal.PtrToStructure(outputBuffer, outputObj.GetType());
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message); 
                returnValue = -1;
            }

            return outputObj;
        }

        /// <summary>
        /// Writes a field on the boxed struct and returns the same box, or the unchanged object
        /// when the write throws, so callers cannot tell the two apart. DeclaredOnly limits the
        /// search to fields declared on objType itself.
        /// </summary>
        internal object SetOneFieldUsingInvokeMember(object obj, Type objType, String fieldName, object fieldValue)
        {
            object result = obj;
            try
            {
                objType.InvokeMember(fieldName, BindingFlags.SetField | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, obj, new object[] { fieldValue });
                result = obj;
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Reads a declared field with the same binding rules; unlike the setter, it lets
        /// exceptions through to the caller.
        /// </summary>
        internal object ReadOneFieldUsingInvokeMember(object obj, Type objType, String fieldName)
        {
            return objType.InvokeMember(fieldName, BindingFlags.GetField | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, obj, null);
        }
    }
}
