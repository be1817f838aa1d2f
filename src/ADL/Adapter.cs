using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PRIRETIA.ACE.ADL
{
	/// <summary>
	/// Capability record for one adapter; the mask marks which bits of the value are valid, so read
	/// the value only through the mask.
	/// </summary>
	public struct ADLAdapterDisplayCap
	{
		public int iAdapterIndex;

		public int iAdapterDisplayCapMask;

		public int iAdapterDisplayCapValue;
	}

	public struct ADLActivatableSource
	{
		public int AdapterIndex;

		public int NumActivatableSources;

		public int iActivatableSourceMask;

		public int iActivatableSourceValue;
	}

	/// <summary>
	/// Names the master and slave GPU by bus location; ADLBDF is embedded by value, so field order
	/// must match the native record.
	/// </summary>
	public struct ADLSlaveGPU
	{
		public int AdapterIndex;

		public ADLBDF ADLBDFMaster;

		public ADLBDF ADLBDFSlave;

		public int SlaveGPUMask;

		public int SlaveGPUValue;
	}

	/// <summary>
	/// One adapter as the driver lists it; records lie one after another in a block that the
	/// library allocates through the memory callback, so strings are fixed-size and inline.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct ADLAdapterInfo
	{
		public int AdapterIndex;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string UDID;

		public int BusNumber;

		public int DriverNumber;

		public int FunctionNumber;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string AdapterName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string DisplayName;

		public int Present;

		public int Exist;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string DriverPath;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string DriverPathExt;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string PNPString;

		public int OSDisplayIndex;
	}

	/// <summary>
	/// Escape packet for the driver channel; CWDDECode goes in preset and comes back holding the
	/// driver's result. Input and output point at caller-owned buffers of the given sizes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ADLChannelPacket
	{
		public int AdapterIndex;

		public int CWDDECode;

		public int DeviceHandle;

		public int InputSize;

		public IntPtr InputData;

		public int OutputSize;

		public IntPtr OutputData;
	}

	/// <summary>
	/// ADLChannelPacket that also names the adapter by bus, device and function.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ADLChannelPacketX2
	{
		public int AdapterIndex;

		public int iBus;

		public int iDevice;

		public int iFunction;

		public int CWDDECode;

		public int DeviceHandle;

		public int InputSize;

		public IntPtr InputData;

		public int OutputSize;

		public IntPtr OutputData;
	}

	public delegate int ADL_Adapter_ASICFamilyType_Get(int iAdapterIndex, ref int lpAsicTypes, ref int lpValids);

	public delegate int ADL_Adapter_Active_Get(int adapterIndex, ref int active);

	public delegate int ADL_Adapter_Active_Set(int adapterIndex, int adapterStatus, ref int newlyActivate);

	/// <summary>
	/// preferTargets points to an unmanaged block the caller owns, holding numPreferTarget entries.
	/// </summary>
	public delegate int ADL_Adapter_Active_SetPrefer(int adapterIndex, int status, int numPreferTarget, IntPtr preferTargets, ref int newlyActivate);

	/// <summary>
	/// On return numDisplayCaps gives the count of ADLAdapterDisplayCap records at
	/// adapterDisplayCaps; the native side allocates that block.
	/// </summary>
	public delegate int ADL_Adapter_Display_Caps(int adapterIndex, ref int numDisplayCaps, out IntPtr adapterDisplayCaps);

	public delegate int ADL_Adapter_GPUSlave_Get(int adapterIndex, ref int numGPUSlave, out IntPtr gpuSlaves);

	public delegate int ADL_Adapter_NumberOfActivatableSources_Get(int adapterIndex, ref int numSources, out IntPtr activeSources);

	public delegate int ADL_Adapter_Primary_Get(ref int primaryAdapterIndex);

	public delegate int ADL_Adapter_Primary_Set(int primaryAdapterIndex);

	public delegate int ADL_Adapter_Speed_Caps(int adapterIndex, ref int numSpeedCaps, ref int numValidCaps);

	public delegate int ADL_Adapter_Speed_Get(int adapterIndex, ref int numCurent, ref int numDefault);

	public delegate int ADL_Adapter_Speed_Set(int adapterIndex, int speed);
}
