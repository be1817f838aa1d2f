/*
 * Wraps two native escape entry points, a plain one and an extended one, behind an abstract base
 * so that callers can invoke them without naming a DLL. Each sealed subclass declares P/Invoke
 * imports into its own DLL, and its overrides pass every argument through unchanged and return the
 * native int result as is. The extended call also passes a parameter struct by reference, so the
 * native side can read it and write it back. Callers choose which subclass to create.
 */
namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds no state, so any instance is just a way to route a call to one DLL's exports.
    /// </summary>
    internal abstract class PriretiaDMM
    {
        /// <summary>
        /// The in and out buffers are raw pointers, so the caller allocates them, keeps them alive
        /// for the call and supplies their byte counts in cbInput and cbOutput.
        /// </summary>
        internal abstract int PriretiaDMM_ExtEscapeX(String szDevName, int cbInput,
                                                IntPtr lpszInData,
                                                int cbOutput,
                                                IntPtr lpszOutData);

        /// <summary>
        /// Same as the plain call, plus a struct passed by reference that the native code may
        /// update before it returns.
        /// </summary>
        internal abstract int PriretiaDMM_ExtEscapeExX(String szDevName, int cbInput,
                                                  IntPtr lpszInData,
                                                  int cbOutput,
                                                  IntPtr lpszOutData,
                                                  ref PRIRETIA_EXTESCAPEEXPARAM adapterParam);

        /// <summary>
        /// Has only bit 0 set, and is unsigned to match the uint ulFlags field of the parameter
        /// struct.
        /// </summary>
        public static uint PRIRETIA_EXTESCAPEEXPARAM_FLAG_ADAPTER_LOCATION = 0x00000001;
    }

    /// <summary>
    /// Binds to atipdl64.dll.
    /// </summary>
    internal sealed class PriretiaDMM64 : PriretiaDMM
    {
        /// <summary>
        /// DllImport's default CharSet is Ansi, so szDevName goes to native code as an ANSI string.
        /// </summary>
        [DllImport("atipdl64.dll")]
        internal static extern int
        PriretiaDMM_ExtEscape(String szDevName, int cbInput, IntPtr lpszInData,
                         int cbOutput, IntPtr lpszOutData);

        [DllImport("atipdl64.dll")]
        internal static extern int
        PriretiaDMM_ExtEscapeEx(String szDevName, int cbInput, IntPtr lpszInData,
                           int cbOutput, IntPtr lpszOutData,
                           ref PRIRETIA_EXTESCAPEEXPARAM adapterParam);

        internal override int PriretiaDMM_ExtEscapeX(String szDevName, int cbInput,
                                                IntPtr lpszInData,
                                                int cbOutput,
                                                IntPtr lpszOutData)
        {
            return PriretiaDMM_ExtEscape(szDevName, cbInput, lpszInData, cbOutput, lpszOutData);
        }

        /// <summary>
        /// Because adapterParam is passed by ref here and again in the import, any changes the
        /// native side makes reach the caller.
        /// </summary>
        internal override int PriretiaDMM_ExtEscapeExX(String szDevName, int cbInput,
                                                  IntPtr lpszInData,
                                                  int cbOutput,
                                                  IntPtr lpszOutData,
                                                  ref PRIRETIA_EXTESCAPEEXPARAM adapterParam)
        {
            return PriretiaDMM_ExtEscapeEx(szDevName, cbInput, lpszInData, cbOutput, lpszOutData, ref adapterParam);
        }
    }

    internal sealed class PriretiaDMM32 : PriretiaDMM
    {
        /// <summary>
        /// This class must only be used from a 32-bit process, the counterpart of PriretiaDMM64.
        /// </summary>
        [DllImport("atipdlxx.dll")]
        internal static extern int PriretiaDMM_ExtEscape(String szDevName, int cbInput, IntPtr lpszInData, int cbOutput, IntPtr lpszOutData);

        /// <summary>
        /// Takes the same signature as the 64-bit import, so both overrides stay interchangeable.
        /// </summary>
        [DllImport("atipdlxx.dll")]
        internal static extern int PriretiaDMM_ExtEscapeEx(String szDevName, int cbInput, IntPtr lpszInData, int cbOutput, IntPtr lpszOutData, ref PRIRETIA_EXTESCAPEEXPARAM adapterParam);

        internal override int PriretiaDMM_ExtEscapeX(String szDevName, int cbInput,
                                                IntPtr lpszInData,
                                                int cbOutput,
                                                IntPtr lpszOutData)
        {
            return PriretiaDMM_ExtEscape(szDevName, cbInput, lpszInData, cbOutput, lpszOutData);
        }

        internal override int PriretiaDMM_ExtEscapeExX(String szDevName, int cbInput,
                                                  IntPtr lpszInData,
                                                  int cbOutput,
                                                  IntPtr lpszOutData,
                                                  ref PRIRETIA_EXTESCAPEEXPARAM adapterParam)
        {
            return PriretiaDMM_ExtEscapeEx(szDevName, cbInput, lpszInData, cbOutput, lpszOutData, ref adapterParam);
        }

    }

    /// <summary>
    /// Field order sets the native layout, so reordering or adding fields changes what the DLL
    /// receives.
    /// </summary>
    internal struct PRIRETIA_EXTESCAPEEXPARAM
    {
        internal uint ulSize;
        internal uint ulFlags;
        /// <summary>
        /// Is pointer-sized, so the struct's size differs between 32-bit and 64-bit processes.
        /// </summary>
        internal System.IntPtr pAdapterLocation;
        /// <summary>
        /// Marshals as four uints inline in the struct rather than as a pointer to an array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        internal uint[] ulReserved;
    }
}
