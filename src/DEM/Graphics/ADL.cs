namespace PRIRETIA.ACE.DEM.Graphics
{
    using System;
    using System.Runtime.InteropServices;
    using PRIRETIA.ACE.ADL;

    /// <summary>
    /// Calls into the ADL native library. The library is created once, before the first call,
    /// with a memory callback; the blocks it hands back through that callback are released with
    /// ADL_Main_Memory_Free.
    /// </summary>
    internal static class ADL
    {
        private const string ADLLibrary = "atiadlxx.dll";

        /// <summary>
        /// Allocation callback that ADL calls for every block it returns to the caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate IntPtr ADL_Main_Memory_Alloc(int size);

        /// <summary>
        /// Held for the life of the process, since the native side keeps the pointer.
        /// </summary>
        private static readonly ADL_Main_Memory_Alloc MemoryAlloc = Marshal.AllocCoTaskMem;

        /// <summary>
        /// Runs before the first call of any member, so every call finds the library created.
        /// </summary>
        static ADL()
        {
            ADL_Main_Control_Create(MemoryAlloc, 1);
        }

        [DllImport(ADLLibrary)]
        internal static extern int ADL_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters);

        [DllImport(ADLLibrary)]
        internal static extern int ADL_Main_Control_Refresh();

        [DllImport(ADLLibrary)]
        internal static extern int ADL_Adapter_NumberOfAdapters_Get(ref int numAdapters);

        /// <summary>
        /// info receives a block of ADLAdapterInfo records made through the memory callback.
        /// </summary>
        [DllImport(ADLLibrary)]
        internal static extern int ADL_Adapter_AdapterInfoX2_Get(out IntPtr info);

        [DllImport(ADLLibrary)]
        internal static extern int ADL_Send(ref ADLChannelPacket packet);

        [DllImport(ADLLibrary)]
        internal static extern int ADL_SendX2(ref ADLChannelPacketX2 packet);

        /// <summary>
        /// Frees a block that ADL allocated through MemoryAlloc.
        /// </summary>
        internal static void ADL_Main_Memory_Free(IntPtr buffer)
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }
}
