/*
 * Holds the marshaled layouts of the driver control escape: a CWDDECMD header whose ulEscape32
 * names the command, the payload records, and CWDDECMD_* pairs that put header and payload in one
 * buffer. ExtEscapeX is the single send path: it copies both records into unmanaged memory, calls
 * ExtEscape with the given escape and the caller's sizes, and copies the reply back. Tracing is a
 * static switch set through ConfigureTracing and read on every send.
 */
namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Records and escape codes of the driver control (CI) escapes, and the call that sends them
    /// on a device context.
    /// </summary>
    internal class Gdi32APICI
    {
        /// <summary>
        /// The display escape that carries every CI command; the command's ulEscape32 selects it.
        /// </summary>
        internal const int DISPDIAG_ESCAPE = 0x7101;

        /// <summary>
        /// These are mutable statics, so a change anywhere in the assembly affects every later use.
        /// </summary>
        internal static uint sulFunctionHidden = 1;
        internal static uint sulFunctionShow = 0;

        /// <summary>
        /// Where the escapes are traced; null when tracing is off.
        /// </summary>
        private static TraceSource traceSource;

        /// <summary>
        /// Traces the escapes to source, or stops tracing when source is null.
        /// </summary>
        internal static void ConfigureTracing(TraceSource source)
        {
            traceSource = source;
        }

        /// <summary>
        /// Sends input to the driver with ExtEscape and copies the driver's reply back into output.
        /// </summary>
        /// <returns>the result of ExtEscape</returns>
        internal static int ExtEscapeX<TInput, TOutput>(IntPtr hDC, int escape, int inputSize, ref TInput input, int outputSize, ref TOutput output)
        {
            // Each buffer is at least the marshaled size of its type even when the caller passes a
            // smaller size, so StructureToPtr never writes past it; for example, inputSize 0 with
            // a CWDDECMD still allocates 12 bytes while the driver is told 0.
            IntPtr inputData = Marshal.AllocCoTaskMem(Math.Max(inputSize, Marshal.SizeOf<TInput>()));
            IntPtr outputData = Marshal.AllocCoTaskMem(Math.Max(outputSize, Marshal.SizeOf<TOutput>()));
            try
            {
                Marshal.StructureToPtr(input, inputData, false);
                // output is copied in as well, so any fields the caller set before the call reach
                // the driver in the reply buffer.
                Marshal.StructureToPtr(output, outputData, false);
                // When outputSize is larger than the type, the buffer grows to match, but only the
                // first SizeOf<TOutput> bytes are read back.
                int status = DEMToATMCall.ExtEscape(hDC, escape, inputSize, inputData, outputSize, outputData);
                // The reply is copied back whatever the status says, so output is overwritten even
                // by a failed escape.
                output = Marshal.PtrToStructure<TOutput>(outputData);
                if (traceSource != null)
                {
                    // The escape code also serves as the trace event id, and only the type names
                    // and the status are logged, not the record contents.
                    traceSource.TraceEvent(TraceEventType.Verbose, escape, "ExtEscape {0} -> {1}: {2}", typeof(TInput).Name, typeof(TOutput).Name, status);
                }

                return status;
            }
            finally
            {
                // The finally block frees both buffers even when marshaling or the escape throws.
                Marshal.FreeCoTaskMem(inputData);
                Marshal.FreeCoTaskMem(outputData);
            }
        }

        /// <summary>
        /// Commands of the CI escape, written to CWDDECMD.ulEscape32.
        /// </summary>
        internal enum ATIPRIV_ESC : uint
        {
            /// <summary>
            /// Values are explicit and run from 1 to 29; they go into CWDDECMD.ulEscape32, not into
            /// the escape argument of ExtEscapeX.
            /// </summary>
            ATIPRIVESC_GETCHIPSET = 1,
            ATIPRIVESC_GETCHIP = 2,
            ATIPRIVESC_GETCHIP_EXT = 3,
            ATIPRIVESC_GETREG = 4,
            ATIPRIVESC_SETREG = 5,
            ATIPRIVESC_SETHIDEMODE = 6,
            ATIPRIVESC_GETWSINFO = 7,
            ATIPRIVESC_QUERYCAPS = 8,
            ATIPRIVESC_GETOVLTHMODE = 9,
            ATIPRIVESC_SETOVLTHMODE = 10,
            ATIPRIVESC_GETUSERSELECTIONS = 11,
            ATIPRIVESC_SETUSERSELECTIONS = 12,
            ATIPRIVESC_GETROTATION = 13,
            ATIPRIVESC_SETROTATION = 14,
            ATIPRIVESC_VALIDATIONROTATION = 15,
            ATIPRIVESC_GETMOUSEORIENTATION = 16,
            ATIPRIVESC_SETMOUSEORIENTATION = 17,
            ATIPRIVESC_GETDISPLAYASPECT = 18,
            ATIPRIVESC_USESAFEMODE = 19,
            ATIPRIVESC_GETVIDEOBIOSINFO = 20,
            ATIPRIVESC_CI_MULTIVPU = 21,
            ATIPRIVESC_CI_MULTIVPUCAPS = 22,
            ATIPRIVESC_MULTIVPUQUAD_CAPS = 23,
            ATIPRIVESC_CI_MULTIVPUQUAD = 24,
            ATIPRIVESC_SETADAPTERSPEED = 25,
            ATIPRIVESC_2DEVICESIN1ADAPTER = 26,
            ATIPRIVESC_GETDUMP = 27,
            ATIPRIVESC_CI_VLDGET = 28,
            ATIPRIVESC_CI_VLDSET = 29
        }

        /// <summary>
        /// Registry value types.
        /// </summary>
        internal enum CI_REGISTRY
        {
            /// <summary>
            /// The numbers match the Win32 registry type codes for REG_SZ, REG_BINARY and
            /// REG_DWORD.
            /// </summary>
            REG_SZ = 1,
            REG_BINARY = 3,
            REG_DWORD = 4
        }

        /// <summary>
        /// Functions of the multi-GPU escapes.
        /// </summary>
        internal enum MVPUOPTION : uint
        {
            mvpuOptionGetSupport = 1,
            mvpuOptionGetSelectedSlave = 2,
            mvpuOptionSetEnable = 3
        }

        /// <summary>
        /// Flags of the adapter speed escape.
        /// </summary>
        [Flags]
        internal enum ADAPTER_SPEED_CONTROL : uint
        {
            /// <summary>
            /// The flags combine bitwise, so setting both gives 0x3.
            /// </summary>
            FORCETOSETSPEED = 0x1,
            STORETOUSERMODE = 0x2
        }

        /// <summary>
        /// Header of every CI escape; ulIndex names the adapter when the call is aimed by bus location.
        /// </summary>
        internal struct CWDDECMD
        {
            /// <summary>
            /// Three uints, 12 bytes when marshaled; every CWDDECMD_* pair starts with this header.
            /// </summary>
            internal uint ulSize;
            internal uint ulEscape32;
            internal uint ulIndex;
        }

        internal struct CIDRIVERCAPS
        {
            internal uint ulSize;
            internal uint ulDriverCaps1;
        }

        internal struct CIULONG
        {
            internal uint ulSize;
            internal uint ulData;
        }

        internal struct CIMULTIVPUSTATUS
        {
            internal uint ulSize;
        }

        internal struct CIMULTIVPUSTATUS2
        {
            internal uint ulSize;
        }

        internal struct CIVLDMODEGET
        {
            internal uint ulSize;
        }

        internal struct CICALSTATUS
        {
            internal uint ulSize;
        }

        internal struct CIHIDEMODESET
        {
            internal uint ulSize;
            internal uint ulFunction;
        }

        internal struct CIREGISTRYDATA
        {
            internal uint ulSize;
            /// <summary>
            /// pValueName and pData are raw pointers: only the addresses are marshaled, so the
            /// memory they point to must stay valid until ExtEscapeX returns. Because of the
            /// IntPtrs the size depends on bitness: 24 bytes in a 32-bit process, and 40 in a
            /// 64-bit one after padding ulSize to 8 and the tail to a multiple of 8.
            /// </summary>
            internal IntPtr pValueName;
            internal IntPtr pData;
            internal uint ulDataSize;
            internal uint ulType;
            internal ushort usDevice;
            internal ushort usDeviceAsciiCode;
        }

        internal struct CIVLDMODESET
        {
            internal uint ulSize;
            internal uint ulFlags;
            internal uint ulVLDMode;
            internal uint ulVLDParticipants;
            /// <summary>
            /// The 16 participants marshal inline as 64 bytes, which makes the whole record 80
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal uint[] sulVLDParticipants;
        }

        internal struct CICALSTATUSSET
        {
            internal uint ulSize;
            internal uint ulNumSelectedTargets;
        }

        internal struct CIMULTIVPU
        {
            internal uint ulSize;
            internal uint ulFunction;
            internal uint ulArg1;
        }

        internal struct CIMULTIVPUQUAD
        {
            internal uint ulSize;
            internal uint ulFunction;
            /// <summary>
            /// MVPUComb has no fields but still marshals as 1 byte, so this record is 4 + 4 + 1
            /// bytes, padded to 12.
            /// </summary>
            internal MVPUComb Combination;
        }

        internal struct ADAPTERSPEEDFLAGS
        {
            /// <summary>
            /// This is a whole uint, so it takes 4 bytes between ulFlags and ulAdapterSpeed, and
            /// CIADAPTERSPEED totals 16 bytes.
            /// </summary>
            internal uint ForceToSetSpeed;
        }

        internal struct CIADAPTERSPEED
        {
            internal uint ulSize;
            internal uint ulFlags;
            internal ADAPTERSPEEDFLAGS adapterSpeedFlags;
            internal uint ulAdapterSpeed;
        }

        // Payloads that are only passed whole.
        internal struct CIASICID
        {
        }

        /// <summary>
        /// Like every field-less record here, Marshal.SizeOf gives 1, so ExtEscapeX allocates at
        /// least 1 byte for it.
        /// </summary>
        internal struct CIASICID_EXT
        {
        }

        internal struct CICHIPSETID
        {
        }

        internal struct CIWSINFO
        {
        }

        internal struct CIOVLTHEATERMODE
        {
        }

        internal struct CIUSERSELECTIONS
        {
        }

        internal struct CIROTATION
        {
        }

        internal struct CIMOUSEORIENTATION
        {
        }

        internal struct CIACEASPECT
        {
        }

        internal struct CIVIDEOBIOSINFO
        {
        }

        internal struct CIMULTIVPUCAPS
        {
        }

        internal struct CIMULTIVPUQUADCAPS
        {
        }

        internal struct CIDRIVERDUMP
        {
        }

        internal struct CI2DEVICESIN1ADAPTER
        {
        }

        internal struct CIREGISTEREVENT
        {
        }

        internal struct MVPUComb
        {
        }

        // Header followed by the payload it sends; InAndOut may also receive the reply.
        internal struct CWDDECMD_CIREGISTRYDATA
        {
            /// <summary>
            /// The header comes first, so the payload starts where CWDDECMD ends; with the
            /// pointer-bearing CIREGISTRYDATA that is offset 16 in a 64-bit process, not 12,
            /// because the payload aligns to 8.
            /// </summary>
            internal CWDDECMD cmd;
            internal CIREGISTRYDATA InAndOut;
        }

        internal struct CWDDECMD_CIHIDEMODESET
        {
            internal CWDDECMD cmd;
            internal CIHIDEMODESET InAndOut;
        }

        internal struct CWDDECMD_CIOVLTHEATERMODE
        {
            internal CWDDECMD cmd;
            internal CIOVLTHEATERMODE InAndOut;
        }

        internal struct CWDDECMD_CIUSERSELECTIONS
        {
            internal CWDDECMD cmd;
            internal CIUSERSELECTIONS InAndOut;
        }

        internal struct CWDDECMD_CIROTATION
        {
            internal CWDDECMD cmd;
            internal CIROTATION InAndOut;
        }

        internal struct CWDDECMD_CIMOUSEORIENTATION
        {
            internal CWDDECMD cmd;
            internal CIMOUSEORIENTATION InAndOut;
        }

        internal struct CWDDECMD_CI2DEVICESIN1ADAPTER
        {
            internal CWDDECMD cmd;
            internal CI2DEVICESIN1ADAPTER InAndOut;
        }

        internal struct CWDDECMD_CIVLDMODESET
        {
            internal CWDDECMD cmd;
            internal CIVLDMODESET InAndOut;
        }

        internal struct CWDDECMD_CIREGISTEREVENT
        {
            internal CWDDECMD cmd;
            internal CIREGISTEREVENT InAndOut;
        }

        /// <summary>
        /// CWDDECMD_CISUPPORTED and CWDDECMD_CALSUPPORT share one layout, a header plus a single
        /// uint, 16 bytes in all.
        /// </summary>
        internal struct CWDDECMD_CISUPPORTED
        {
            internal CWDDECMD cmd;
            internal uint InAndOut;
        }

        internal struct CWDDECMD_CICALSTATUS
        {
            internal CWDDECMD cmd;
            /// <summary>
            /// The calibration pair sends CICALSTATUSSET, not the CICALSTATUS record that the get
            /// and set methods return.
            /// </summary>
            internal CICALSTATUSSET InAndOut;
        }

        internal struct CWDDECMD_CIMULTIVPU
        {
            internal CWDDECMD cmd;
            internal CIMULTIVPU InAndOut;
        }

        internal struct CWDDECMD_CIMULTIVPUQUAD
        {
            internal CWDDECMD cmd;
            internal CIMULTIVPUQUAD InAndOut;
        }

        internal struct CWDDECMD_CIADAPTERSPEED
        {
            internal CWDDECMD cmd;
            /// <summary>
            /// The header plus CIADAPTERSPEED gives 28 bytes.
            /// </summary>
            internal CIADAPTERSPEED InAndOut;
        }

        internal struct CWDDECMD_CALSUPPORT
        {
            internal CWDDECMD cmd;
            internal uint ulSupported;
        }
    }
}
