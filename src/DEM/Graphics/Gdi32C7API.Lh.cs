/*
 * Declares the gdi32 entry points and the unmanaged layouts used to send private escape buffers to
 * a display driver through D3DKMTEscape. D3DKMTOpenAdapterFromHdc turns a device context into the
 * adapter handle that D3DKMT_ESCAPE carries in hAdapter. Each nested KMT_I_* struct is one
 * complete escape buffer. It starts with a PRIRETIA_LHESCAPE_HDR, then a UInt32 and an input
 * payload, and for all but one, a UInt32 and an output payload. D3DKMT_ESCAPE refers to such a
 * buffer by pointer and byte count. The enums supply the header version, service components and
 * status codes used with these buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Has no instance members, only static externs and nested layout types, so callers reach it
    /// through its static members rather than by instantiating it.
    /// </summary>
    internal abstract class Gdi32APILHCI : Gdi32APICI
    {
        /// <summary>
        /// Returns an NTSTATUS where 0 means success; with SetLastError false that return value is
        /// the only error report. The struct is passed by reference, but the private data it points
        /// to is not marshaled with it, so that memory must stay valid for the whole call.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = false)]
        internal static extern int D3DKMTEscape(ref D3DKMT_ESCAPE InputBuffer);

        /// <summary>
        /// Reads hDc from the passed struct and, on success, fills hAdapter, AdapterOrdinal and
        /// VidPnSourceId in place; the return is an NTSTATUS, 0 on success.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int D3DKMTOpenAdapterFromHdc(ref D3DKMT_OPENADAPTERFROMHDC AdapterHandleInfo);

        // These are the same as those defined in Gdi32API but inline for efficiency reasons.
        // These do not get used very often at all and given that we never want GDI32 to be available to requesters
        // in the ParentProject these are safe to be defined here
        #region Inline Definitions

        internal struct KMT_I_CWDDECMD_O_CIDRIVERCAPS
        {
            /// <summary>
            /// Every struct in this region has the same shape: the 128-byte header, a UInt32, the
            /// input payload, a UInt32, then the output payload. Only the payload types change, so
            /// the header always sits at offset 0 and the input always starts at byte 132.
            /// </summary>
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIDRIVERCAPS OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIMULTIVPUCAPS
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIMULTIVPUCAPS OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIDRIVERDUMP
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIDRIVERDUMP OutputData;
        }

        /// <summary>
        /// This and the other buffers with a compound input name carry a command-specific input
        /// type instead of the bare CWDDECMD.
        /// </summary>
        internal struct KMT_I_CWDDECMD_CI2DEVICESIN1ADAPTER_O_CIULONG
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CI2DEVICESIN1ADAPTER InputData;
            internal UInt32 outputSize;
            internal CIULONG OutputData;
        }

        internal struct KMT_I_CWDDECMD_CIMULTIVPU_O_CIMULTIVPUSTATUS
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CIMULTIVPU InputData;
            internal UInt32 outputSize;
            internal CIMULTIVPUSTATUS OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIASICID
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIASICID OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CICHIPSETID
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CICHIPSETID OutputData;
        }

        internal struct KMT_I_CWDDECMD_CIREGISTRYDATA_O_CIREGISTRYDATA
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CIREGISTRYDATA InputData;
            internal UInt32 outputSize;
            internal CIREGISTRYDATA OutputData;
        }
        internal struct KMT_I_CWDDECMD_O_CIVIDEOBIOSINFO
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIVIDEOBIOSINFO OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIWSINFO
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIWSINFO OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIUSERSELECTIONS
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIUSERSELECTIONS OutputData;
        }

        internal struct KMT_I_CWDDECMD_CIUSERSELECTIONS_O_CIULONG
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CIUSERSELECTIONS InputData;
            internal UInt32 outputSize;
            internal CIULONG OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIVLDMODEGET
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIVLDMODEGET OutputData;
        }

        internal struct KMT_I_CWDDECMD_CIHIDEMODESET_O_CIHIDEMODESET
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CIHIDEMODESET InputData;
            internal UInt32 outputSize;
            internal CIHIDEMODESET OutputData;
        }

        /// <summary>
        /// The input type (CIVLDMODESET) and output type (CIVLDMODEGET) differ here, unlike the
        /// buffer just above, which uses the same type on both sides.
        /// </summary>
        internal struct KMT_I_CWDDECMD_CIVLDMODESET_O_CIVLDMODEGET
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD_CIVLDMODESET InputData;
            internal UInt32 outputSize;
            internal CIVLDMODEGET OutputData;
        }

        internal struct KMT_I_CWDDECMD_O_CIACEASPECT
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
            internal CIACEASPECT OutputData;
        }

        /// <summary>
        /// Ends at outputSize with no output field, so its marshaled size covers only the header,
        /// the input and the two size words.
        /// </summary>
        internal struct KMT_I_CWDDECMD_O_IntPtr
        {
            internal PRIRETIA_LHESCAPE_HDR LHHeader;
            internal UInt32 inputSize;
            internal CWDDECMD InputData;
            internal UInt32 outputSize;
        }

        #endregion Inline Definitions
    }

    internal struct PRIRETIA_LHESCAPE_HDR
    {
        /// <summary>
        /// The marshaled header holds 4 scalar UInt32s plus 4, 10 and 14 array elements, 32 values
        /// of 4 bytes each, so sizeof here is 128.
        /// </summary>
        internal UInt32 ulSize;                                 // sizeof (PRIRETIA_LHESCAPE_HDR)
        /// <summary>
        /// 65536 equals (major 1 &lt;&lt; 16) | minor 0, so the major version sits in the high 16
        /// bits and the minor version in the low 16.
        /// </summary>
        internal UInt32 ulHeaderVersion;                        // Version # of the escape code header - Currently supported version defined as PRIRETIA_LHESCAPE_HEADER_VER
        internal UInt32 ulEscapeCode;                           // the rest of the escape's fields are the actual data for the given service
        internal UInt32 ulClientID;                             // the client ID
        /// <summary>
        /// Each ByValArray is marshaled inline as exactly SizeConst UInt32 values, not as a
        /// pointer, which keeps the header a fixed 128 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        internal UInt32[] ulAdapterID;                          // Selected AsicId
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        internal UInt32[] ulMACRsrvd;                           // Used by MAC Lh
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        internal UInt32[] ulRsrvd;                              // Unused placeholders
    }

    // Service components addressed by an escape
    internal enum PRIRETIA_LH_ESCAPE_SERVICE_COMPONENT : int
    {
        /// <summary>
        /// Zero is the default value, so a header or field that was never set reads as this member.
        /// </summary>
        LHESCAPE_SC_UNINITALIZED                = 0,
        LHESCAPE_SC_KDX                         = 1,
        LHESCAPE_SC_DAL                         = 2,
        LHESCAPE_SC_KMD                         = 3,
        /// <summary>
        /// 255 marks the top of the range rather than a real component.
        /// </summary>
        LHESCAPE_SC_MAX_ENUM                    = 255,
    }

    // Constant enum types specific to Windows 7
    internal enum D3DKMT_CONST : int
    {
        LHESCAPE_UMDKMDIF_TOOL_HANG_THE_ASIC    = 0x01010101,
        LHESCAPE_UMDKMDIF_CWDDE                 = 0x02000000,

        /// <summary>
        /// Values in this enum overlap: LHESCAPE_OK and the minor version are both 0, and
        /// LHESCAPE_ERROR and the major version are both 1. Compare them numerically, because
        /// Enum.ToString cannot tell which name was meant.
        /// </summary>
        PRIRETIA_LHESCAPE_HEADER_MINOR_VER           = 0,                            // minor version #
        PRIRETIA_LHESCAPE_HEADER_MAJOR_VER           = 1,                            // major version #
        PRIRETIA_LHESCAPE_HEADER_VER                 = 65536,                        // Version # of our sample- used to ensure we're getting the correct data format of the services we're calling afterwards

        // Status return values for LH Layer calls
        LHESCAPE_OK                             = 0,                            // The function completed successfully.
        /// <summary>
        /// These status codes are separate from the NTSTATUS that D3DKMTEscape itself returns.
        /// </summary>
        LHESCAPE_ERROR                          = 1,                            // The function encountered an unspecific error.
        LHESCAPE_NOTSUPPORTED                   = 2,                            // The function is not supported.
        LHESCAPE_ERR_INVALIDSIZE                = 3,                            // Size of output data buffer is too small or too large.
    }

    /// <summary>
    /// Uses the default sequential layout; handles are 32-bit values. On a 64-bit process, the four
    /// leading UInt32 fields fill 16 bytes, so pPrivateDriverData lands on an 8-byte boundary with
    /// no padding.
    /// </summary>
    internal struct D3DKMT_ESCAPE
    {
        internal UInt32 hAdapter;
        internal UInt32 hDevice;
        /// <summary>
        /// Holds a D3DKMT_ESCAPETYPE value cast to UInt32.
        /// </summary>
        internal UInt32 Type;
        internal UInt32 Flags;
        /// <summary>
        /// Must point to pinned or unmanaged memory holding one of the KMT_I_* buffers, with
        /// PrivateDriverDataSize giving its length in bytes; a managed struct cannot be referenced
        /// here directly.
        /// </summary>
        internal IntPtr pPrivateDriverData;
        internal UInt32 PrivateDriverDataSize;
        internal UInt32 hContext;
    }

    /// <summary>
    /// A value of 0 passes an opaque private-data buffer to the driver, which is the form of the
    /// KMT_I_* buffers.
    /// </summary>
    internal enum D3DKMT_ESCAPETYPE
    {
        D3DKMT_ESCAPE_DRIVERPRIVATE = 0,
        D3DKMT_ESCAPE_VIDMM = 1,
        D3DKMD_ESCAPE_FORCETDR = 2,
        D3DKMD_ESCAPE_VIDSCH = 3,
    };

    // OpenAdapterFromHdc
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct D3DKMT_OPENADAPTERFROMHDC
    {
        /// <summary>
        /// The only input field; the call fills the fields after it.
        /// </summary>
        internal IntPtr hDc;
        internal UInt32 hAdapter;
        /// <summary>
        /// The adapter's locally unique identifier: eight bytes on a four-byte boundary, hence
        /// Pack = 4.
        /// </summary>
        internal UInt64 AdapterOrdinal;
        /// <summary>
        /// With Pack = 4 in a 64-bit process, the offsets are hDc 0, hAdapter 8, AdapterOrdinal 12
        /// and this field 20, for 24 bytes in total. Natural alignment would have moved
        /// AdapterOrdinal to 16 and given a size of 32.
        /// </summary>
        internal UInt32 VidPnSourceId;
    }
}
