using System;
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
