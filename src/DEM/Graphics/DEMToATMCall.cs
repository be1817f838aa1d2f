/*
 * Sends driver escape commands for a named display through a 32-bit or 64-bit driver interface,
 * chosen once at construction. Each call passes through an instance-wide lock and shared unmanaged
 * buffers that live as long as the object. The main DoOneDriverCall method stamps the size and
 * escape code into the command header by reflection. It then copies the input and output
 * structures into the buffers and calls the plain or adapter-location escape. The reply is read
 * back into a new output object. The overloads only fill in defaults: size -1 means "measure the
 * structure", and the BDF flag follows whether a BDF value was passed.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Contains the driver escape calls.
    /// </summary>
    public class DEMToATMCall : DemDriverBase
    {
        /// <summary>
        /// Set once in the constructor to the 64-bit or 32-bit implementation, so every escape goes
        /// through the variant matching the process and OS.
        /// </summary>
        private PriretiaDMM PriretiaDMMInterface;

        #region Native Methods

        /// <summary>
        /// Declared here but not called by any method in this class; escapes go through
        /// PriretiaDMMInterface instead.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "ExtEscape")]
        internal static extern int ExtEscape(IntPtr hDC, int nEscape, int inputSize, IntPtr InputData, int outputSize, IntPtr OutputData);

        #endregion

        /// <summary>
        /// Serializes every use of inputBuffer, outputBuffer and extraInput, which all calls on
        /// this instance share.
        /// </summary>
        private readonly object LockDriverCall = new object();

        #region buffer
        /// <summary>
        /// Input buffer.
        /// </summary>
        private IntPtr inputBuffer = IntPtr.Zero;

        /// <summary>
        /// Output buffer.
        /// </summary>
        private IntPtr outputBuffer = IntPtr.Zero;

        /// <summary>
        /// Extra input buffer.
        /// </summary>
        private IntPtr extraInput = IntPtr.Zero;

        /// <summary>
        /// Init the class.
        /// </summary>
        public DEMToATMCall()
        {
            // The bitness check runs once, so the interface choice is fixed for the object's
            // lifetime.
            DemShare share = new DemShare();

            if (share.GetIsOSandApplication64() == true)
            {
                this.PriretiaDMMInterface = new PriretiaDMM64();
            }
            else
            {
                this.PriretiaDMMInterface = new PriretiaDMM32();
            }

            // Every input and output structure marshalled by this class must fit in these
            // 4096-byte blocks, because the sizes are never checked against them.
            this.inputBuffer = Marshal.AllocCoTaskMem(4096);
            this.outputBuffer = Marshal.AllocCoTaskMem(4096);

            // Holds the marshalled BDF adapter-location structure, so a BDFDataStruct must fit in
            // 16 bytes.
            this.extraInput = Marshal.AllocCoTaskMem(16);
        }

        /// <summary>
        /// De-constructor.
        /// </summary>
        ~DEMToATMCall()
        {
            // The buffers are released only here, when the object is finalized, and each one is
            // checked for zero before it is freed.
            if (IntPtr.Zero != this.inputBuffer)
            {
                Marshal.FreeCoTaskMem(this.inputBuffer);
            }
            if (IntPtr.Zero != this.outputBuffer)
            {
                Marshal.FreeCoTaskMem(this.outputBuffer);
            }
            if (IntPtr.Zero != this.extraInput)
            {
                Marshal.FreeCoTaskMem(this.extraInput);
            }
        }

        #endregion

        #region DoOneDriverCall

        /// <summary>
        /// Wrapper for  ulInSize set to -1 and  ulOutSize is set to -1 and BDF structure is missing.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue)
        {
            // The -1 sizes make the main overload measure inputObj and outputObj with
            // Marshal.SizeOf, and useBDF false skips the adapter-location path.
            return DoOneDriverCall(displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, default(BDFDataStruct), false);
        }

        /// <summary>
        /// Wrapper for  ulInSize set to -1 and  ulOutSize is set to -1 .
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <param name="BDF"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF)
        {
            // Passing a BDF always turns on the adapter-location path, so BDF.BusNo must be 0 or
            // more or the call returns -1 without reaching the driver.
            return DoOneDriverCall(displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, BDF, true);
        }

        /// <summary>
        /// Wrapper for  ulInSize set to -1 and  ulOutSize is set to -1 .
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <param name="BDF"></param>
        /// <param name="useBDF"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF, bool useBDF)
        {
            return DoOneDriverCall(displayName, escapeID, -1, -1, inputObj, outputObj, ref returnValue, BDF, useBDF);
        }

        /// <summary>
        /// Wrapper for  BDFDataStruct BDF is missing.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inSize"></param>
        /// <param name="outSize"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue)
        {
            // Explicit sizes are used as given only when greater than zero; zero or a negative
            // value still falls back to Marshal.SizeOf.
            return DoOneDriverCall(displayName, escapeID, inSize, outSize, inputObj, outputObj, ref returnValue, default(BDFDataStruct), false);
        }

        /// <summary>
        /// Wrapper for useBDF == true.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inSize"></param>
        /// <param name="outSize"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <param name="BDF"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF)
        {
            return DoOneDriverCall(displayName, escapeID, inSize, outSize, inputObj, outputObj, ref returnValue, BDF, true);
        }

        /// <summary>
        /// This method used to do Driver call.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inSize"></param>
        /// <param name="outSize"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <param name="BDF"></param>
        /// <param name="useBDF"></param>
        /// <returns></returns>
        internal object DoOneDriverCall(string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue, BDFDataStruct BDF, bool useBDF)
        {
            // Tracing is done outside the lock, so trace output from several threads may
            // interleave with calls on this instance.
            if (DemTracing.Enabled == true)
                DemTracing.TraceCall(displayName, escapeID, inSize, outSize, inputObj, BDF, useBDF);

            int inSizelocal = inSize;
            int outSizelocal = outSize;
            lock (this.LockDriverCall)
            {
                OSAdapterInfo adapterInfo = new OSAdapterInfo();
                // An inactive display never reaches the driver: returnValue becomes -1 and
                // outputObj comes back unchanged.
                if (adapterInfo.GetActive(displayName)) // Use active adapter
                {
                    try
                    {
                        object structObj = new object();
                        if (inputObj.GetType().FullName.IndexOf("Gdi32APICI") >= 0)
                        {
                            structObj = new Gdi32APICI.CWDDECMD();
                        }
                        else if (inputObj.GetType().FullName.IndexOf("Gdi32APIDI") >= 0)
                        {
                            structObj = new Gdi32APIDI.CWDDECMD();
                        }

                        Type inputObjTypeCwddecmd = inputObj.GetType();

                        // The input is either the command struct itself or a wrapper whose cmd
                        // field holds it. The write-back below must make the same choice.
                        if (inputObjTypeCwddecmd.FullName.EndsWith("CWDDECMD"))
                        {
                            structObj = inputObj;
                        }
                        else
                        {
                            // For a wrapper, the command header is taken from its declared "cmd"
                            // field; if there is no such field, the exception is caught below and
                            // the call returns -1.
                            structObj = ReadOneFieldUsingInvokeMember(inputObj, inputObjTypeCwddecmd, "cmd");
                        }

                        Type structType = structObj.GetType();
                        
                        // The size measures the whole input object, wrapper included, not just the
                        // command header. For example, inSize -1 with a wrapper gives
                        // SizeOf(wrapper), and that value goes into the header's ulSize.
                        inSizelocal = inSize > 0 ? inSize : Marshal.SizeOf(inputObj);

                        if (structType != null)
                        {
                            // SetOneFieldUsingInvokeMember swallows failures, so a header without
                            // ulSize or ulEscape32 is sent with those fields left as they were.
                            structObj = SetOneFieldUsingInvokeMember(structObj, structType, "ulSize", (uint)inSizelocal);
                            structObj = SetOneFieldUsingInvokeMember(structObj, structType, "ulEscape32", escapeID);
                        }
                        
                        // This must match the earlier choice between the struct itself and its
                        // "cmd" field, or the stamped header would not end up in the object that
                        // is marshalled.
                        if (inputObjTypeCwddecmd.FullName.EndsWith("CWDDECMD"))
                        {
                            inputObj = structObj;
                        }
                        else
                        {
                            inputObj = SetOneFieldUsingInvokeMember(inputObj, inputObjTypeCwddecmd, "cmd", structObj);
                        }

                        if (outputObj != null)
                        {
                            Type outputObjType;
                            outputObjType = outputObj.GetType();
                            // A null or IntPtr output gives the driver an output size of 0. For an
                            // IntPtr, nothing is copied in or read back.
                            if (outputObjType != null && outputObjType != typeof(System.IntPtr))
                            {
                                outSizelocal = outSize > 0 ? outSize : Marshal.SizeOf(outputObj);

                                // Inputs whose type name contains Gdi32APIVA keep their output
                                // ulSize as the caller set it; all other outputs get the computed
                                // size stamped in.
                                if (inputObj.GetType().FullName.IndexOf("Gdi32APIVA") < 0)
                                {
                                    outputObj = SetOneFieldUsingInvokeMember(outputObj, outputObjType, "ulSize", (uint)outSizelocal);
                                }
                            }
                            else
                            {
                                outSizelocal = 0;
                            }
                        }
                        else
                        {
                            outSizelocal = 0;
                        }

                        // Monitor locks are re-entrant, so taking LockDriverCall again on the same
                        // thread does not block.
                        lock (this.LockDriverCall)
                        {
                            // fDeleteOld is false, so any content the structure held in the buffer
                            // from an earlier call is overwritten, not freed.
                            Marshal.StructureToPtr(inputObj, this.inputBuffer, false);
                            if (outputObj != null)
                            {
                                Marshal.StructureToPtr(outputObj, this.outputBuffer, false);
                            }
                            // Only the BDF path uses extraInput; the plain path sends the input
                            // and output buffers alone.
                            if (useBDF == true)
                            {
                                // A negative bus number marks "no adapter location": the call is
                                // skipped, returnValue is -1, and the output is not read back.
                                if (BDF.BusNo >= 0)
                                {
                                    PRIRETIA_EXTESCAPEEXPARAM extParameters = default(PRIRETIA_EXTESCAPEEXPARAM);
                                    // The parameter block carries its own size and a flag telling
                                    // the driver to read pAdapterLocation, which points at the BDF
                                    // copied into extraInput.
                                    extParameters.ulSize = (uint)Marshal.SizeOf(extParameters);
                                    extParameters.ulFlags = PriretiaDMM.PRIRETIA_EXTESCAPEEXPARAM_FLAG_ADAPTER_LOCATION;
                                    extParameters.pAdapterLocation = this.extraInput;
                                    Marshal.StructureToPtr(BDF, extParameters.pAdapterLocation, true);
                                    returnValue = this.PriretiaDMMInterface.PriretiaDMM_ExtEscapeExX(displayName, inSizelocal, this.inputBuffer, outSizelocal, this.outputBuffer, ref extParameters);

                                    if (outputObj != null)
                                    {
                                        // PtrToStructure builds a new object from the buffer, so
                                        // callers must use the returned value rather than the
                                        // outputObj they passed in.
                                        outputObj = Marshal.PtrToStructure(this.outputBuffer, outputObj.GetType());
                                    }
                                }
                                else
                                {
                                    returnValue = -1;
                                }
                            }
                            else
                            {
                                // Here the driver's escape result becomes returnValue directly,
                                // and the output is read back whatever that result is.
                                returnValue = this.PriretiaDMMInterface.PriretiaDMM_ExtEscapeX(displayName, inSizelocal, this.inputBuffer, outSizelocal, this.outputBuffer);

                                if (outputObj != null)
                                {
                                    outputObj = Marshal.PtrToStructure(this.outputBuffer, outputObj.GetType());
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure gives -1. The returned outputObj is then whatever it held
                        // before the failure, possibly with ulSize already stamped but never
                        // filled by the driver.
                        returnValue = -1;
                    }
                }
                else
                {
                    returnValue = -1;
                }
            }

            // The traced return value is the same one handed back to the caller through the ref
            // parameter.
            if (DemTracing.Enabled == true)
                DemTracing.TraceReturn(returnValue, outputObj);

            return outputObj;
        }

        /// <summary>
        /// This method used to do Driver call.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="escapeID"></param>
        /// <param name="inSize"></param>
        /// <param name="outSize"></param>
        /// <param name="inputObj"></param>
        /// <param name="outputObj"></param>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        internal object DoOneDriverCallVA(string displayName, uint escapeID, int inSize, int outSize, object inputObj, object outputObj, ref int returnValue)
        {
            // Unlike DoOneDriverCall, this path does not check that the adapter is active, does
            // not write ulSize or the escape code, and does not trace. The caller must supply
            // ready-made structures and real sizes.
            try
            {
                // An exception here gives -1, as in DoOneDriverCall.
                lock (this.LockDriverCall)
                {
                    Marshal.StructureToPtr(inputObj, this.inputBuffer, false);
                    // outputObj must not be null here; a null is caught as an exception and turns
                    // into returnValue -1.
                    Marshal.StructureToPtr(outputObj, this.outputBuffer, false);
                    returnValue = this.PriretiaDMMInterface.PriretiaDMM_ExtEscapeX(displayName, inSize, this.inputBuffer, outSize, this.outputBuffer);

                    // The output is read back only for a positive outSize; otherwise the caller's
                    // outputObj is returned unchanged.
                    if (outSize > 0)
                    {
                        outputObj = Marshal.PtrToStructure(this.outputBuffer, outputObj.GetType());
                    }
                }
            }
            catch
            {
                returnValue = -1;
            }
            return outputObj;
        }
        #endregion
        /// <summary>
        /// set single value.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="objType"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        internal object SetOneFieldUsingInvokeMember(object obj, Type objType, string fieldName, object fieldValue)
        {
            // The same object reference is returned whether or not the set succeeds, so callers
            // cannot tell from the result whether the field was written.
            object outObj = obj;
            try
            {
                // DeclaredOnly limits the lookup to fields declared on objType itself, public or
                // not. An inherited field, a wrong name or a type mismatch throws, and that
                // exception is discarded.
                objType.InvokeMember(fieldName, BindingFlags.SetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic, null, obj, new object[] { fieldValue });
                outObj = obj;
            }
            catch
            {
            }
            return outObj;
        }

        /// <summary>
        /// read single value.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="objType"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal object ReadOneFieldUsingInvokeMember(object obj, Type objType, string fieldName)
        {
            // Unlike the setter, this method lets a missing field's exception through to the
            // caller. In DoOneDriverCall, the surrounding catch turns it into returnValue -1.
            return objType.InvokeMember(fieldName, BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic, null, obj, null);
        }
    }
}
