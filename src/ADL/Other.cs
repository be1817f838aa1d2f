/*
 * Declares record layouts and native call signatures for display maps and targets, modes, SLS
 * grids and maps, bezel offsets and split display. C# structs default to sequential layout, so
 * records marshal field by field in declaration order, and field order and types must match the
 * native side. Each call returns an int status. Where a ref int count comes before an out IntPtr,
 * the callee fills in the count and a pointer to that many records, which the caller reads one
 * record size at a time. IntPtr inputs point at caller-owned buffers that must stay valid for the
 * whole call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PRIRETIA.ACE.ADL
{
	/// <summary>
	/// Names a device by bus, driver and function. It is embedded inline twice in ADLSlaveGPU, so
	/// each copy takes 20 bytes there.
	/// </summary>
	public struct ADLBDF
	{
		public int BusID;

		public int DriverID;

		public int FunctionID;

		public int BDFMask;

		public int BDFValue;
	}

	/// <summary>
	/// Four ints, 16 bytes. It is embedded by value in targets, offsets and split display records,
	/// and passed by value to the split display calls.
	/// </summary>
	public struct ADLDisplayID
	{
		public int DisplayLogicalIndex;

		public int DisplayPhysicalIndex;

		public int DisplayLogicalAdapterIndex;

		public int DisplayPhysicalAdapterIndex;
	}

	public struct ADLDisplayMannerism
	{
		public int DisplayManner;
		public int DisplayOrder;
		public int DisplayRow;
		public int DisplayColumn;
	};

	/// <summary>
	/// ADLMode sits inline between the index and the counts, so any change to ADLMode shifts every
	/// later field and changes this record's size.
	/// </summary>
	public struct ADLDisplayMap
	{
		public int DisplayMapIndex;

		public ADLMode ADLMode;

		public int iNumDisplayTarget;

		public int iFirstDisplayTargetArrayIndex;

		public int DisplayMapMask;

		public int DisplayMapValue;
	}

	/// <summary>
	/// A display mode; it is only ever carried whole, inside the map and mode records.
	/// </summary>
	public struct ADLMode
	{
	}

	/// <summary>
	/// An SLS map; it is only ever carried whole, in records and delegate parameters.
	/// </summary>
	public struct ADLSLSMap
	{
	}

	/// <summary>
	/// Seven ints in all, DisplayID's four and then three more, so each record is 28 bytes when
	/// stepping through a returned block.
	/// </summary>
	public struct ADLDisplayTarget
	{
		public ADLDisplayID DisplayID;
		public int DisplayMapIndex;
		public int DisplayTargetMask;
		public int DisplayTargetValue;
	}

	public struct ADLPossibleMapping
	{
		public int DisplayIndex;
		public int DisplayControllerIndex;
		public int DisplayMannerSupported;
	}

	public struct ADLSLSGrid
	{
		public int AdapterIndex;
		public int SLSGridIndex;
		public int SLSGridRow;
		public int SLSGridColumn;
		public int SLSGridMask;
		public int iSLSGridValue;
	}

	public struct ADLSLSMode
	{
		public int AdapterIndex;
		public int SLSMapIndex;
		public int SLSModeIndex;
		public ADLMode displayMode;
		public int SLSNativeModeMask;
		public int SLSNativeModeValue;
	}

	public struct ADLSLSOffset
	{
		public int AdapterIndex;
		public int SLSMapIndex;
		public ADLDisplayID displayID;
		public int BezelModeIndex;
		public int BezelOffsetX;
		public int BezelOffsetY;
		public int BezelOffsetMask;
		public int BezelffsetValue;
	}

	/// <summary>
	/// The map and the target are embedded whole by value, so this record's size depends on both
	/// embedded types.
	/// </summary>
	public struct ADLPossibleSLSMap
	{
		public int SLSMapIndex;
		public int NumSLSMap;
		public ADLSLSMap lpSLSMap;
		public int NumSLSTarget;
		public ADLDisplayTarget DisplayTarget;
	}

	public struct ADLBezelOffsetSteppingSize
	{
		public int AdapterIndex;
		public int BezelOffsetSteppingSizeX;
		public int BezelOffsetSteppingSizeY;
		public int BezelOffsetSteppingSizeMask;
		public int BezelOffsetSteppingSizeValue;
	}

	public struct ADLSplitDisplayState
	{
		public int AdapterIndex;
		public ADLDisplayID DisplayID;
		public int SplitDisplayStateMask;
		public int SplitDisplayStateValue;
	}

	public struct ADLSplitDisplayMode
	{
		public int AdapterIndex;
		public ADLDisplayID DisplayID;
		public int SplitDisplayModeMask;
		public int SplitDisplayModeValue;
	}

	public struct ADLSplitDisplayType
	{
		public int AdapterIndex;
		public ADLDisplayID DisplayID;
		public int SplitDisplayTypeMask;
		public int SplitDisplayTypeValue;
	}

	public struct ADLSplitDisplayCaps
	{
		public int AdapterIndex;
		public ADLDisplayID DisplayID;
		public int SplitDisplayCapsMask;
		public int SplitDisplayCapsValue;
	}

	/// <summary>
	/// Refers to its maps and targets by pointer rather than inline, with each count beside its
	/// pointer. With 8-byte pointers each IntPtr aligns to 8: the pointers land at offsets 16 and
	/// 32 and the record is 40 bytes, against 24 bytes with 4-byte pointers.
	/// </summary>
	public struct ADLPossibleMappingForValidation
	{
		public int iAdapterIndex;
		public int Index;
		public int NumDisplayMap;
		public IntPtr DisplayMap;
		public int NumDisplayTarget;
		public IntPtr DisplayTarget;
	}

	public struct ADLPossibleMappingResult
	{
		public int Index;
		public int PossibleMapResultMask;
		public int PossibleMapResultValue;
	}

	/// <summary>
	/// ByValArray places exactly 40 ADLDisplayMap records inline, so the struct is 40 times one
	/// record's size. Set the field to a 40-element array before passing the record to native code.
	/// </summary>
	public struct ADLDisplayMapArray
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
		public ADLDisplayMap[] ADLDispMapArray;
	}

	/// <summary>
	/// Same fixed inline layout for targets: 40 records of 28 bytes each gives 1120 bytes.
	/// </summary>
	public struct ADLDisplayTargetArray
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
		public ADLDisplayTarget[] ADLDispTargetArray;
	}

	/// <summary>
	/// Holds 1024 ADLMode records inline, so any change to ADLMode's size is multiplied 1024 times
	/// here.
	/// </summary>
	public struct ADLModeArray
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
		public ADLMode[] ADLModes;
	}

	/// <summary>
	/// The callee fills in the count and a pointer to that many stepping-size records for the
	/// adapter.
	/// </summary>
	public delegate int ADL_Display_BezelOffsetSteppingSize_Get(int adapterIndex, ref int numBezelOffsetStepppingSize, out IntPtr bezelOffsetSteppingSizes);

	public delegate int ADL_Display_BezelOffset_Set(int adapterIndex, int slsMapIndex, int numSLSOffset, IntPtr slsOffsets, int option);

	/// <summary>
	/// One count and pointer pair goes in with the possible SLS maps, and another comes back with
	/// the results.
	/// </summary>
	public delegate int ADL_Display_BezelSupported_Validate(int adapterIndex, int numPossibleSLSMap, IntPtr possibleSLSMaps, ref int numPossibleMapResult, out IntPtr possibleMapResults);

	/// <summary>
	/// Returns two arrays at once, maps and targets, each with its own count. Read both counts
	/// before walking either pointer.
	/// </summary>
	public delegate int ADL_Display_DisplayMapConfig_Get(int adapterIndex, ref int displayMaps, out IntPtr displayMapArray, ref int numDisplayTargets, out IntPtr displayTargetArray, int option);

	/// <summary>
	/// From the current maps and targets it returns two separate lists, targets that could be added
	/// and targets that could be removed, each with its own count.
	/// </summary>
	public delegate int ADL_Display_DisplayMapConfig_PossibleAddAndRemove(int adapterIndex, int numDisplayMap, IntPtr lpDisplayMaps, int numDisplayTarget, IntPtr displayTargets, ref int numPossibleAddTarget, out IntPtr possibleAddTargets, ref int numPossibleRemoveTarget, out IntPtr possibleRemoveTargets);

	/// <summary>
	/// Counterpart of the Get signature above. Here the counts pass by value and the caller
	/// supplies both arrays.
	/// </summary>
	public delegate int ADL_Display_DisplayMapConfig_Set(int adapterIndex, int displayMaps, IntPtr displayMapArray, int numDisplayTargets, IntPtr displayTargetArray);

	public delegate int ADL_Display_DisplayMapConfig_Validate(int adapterIndex, int numPossibleMap, IntPtr possibleMaps, ref int numPossibleMapResult, out IntPtr possibleMapResult);

	/// <summary>
	/// Status comes back through the ref. The matching Set below takes the same value as a plain
	/// int.
	/// </summary>
	public delegate int ADL_Display_ForcibleDisplay_Get(int adapterIndex, int displayIndex, ref int status);

	public delegate int ADL_Display_ForcibleDisplay_Set(int adapterIndex, int displayIndex, int status);

	/// <summary>
	/// modeInfo receives numModes records for one display. Modes_Set takes the same count and
	/// pointer shape, but as input.
	/// </summary>
	public delegate int ADL_Display_Modes_Get(int adapterIndex, int displayIndex, ref int numModes, out IntPtr modeInfo);

	public delegate int ADL_Display_Modes_Set(int adapterIndex, int displayIndex, int numModes, IntPtr modeInfo);

	/// <summary>
	/// Preset mappings go in as a caller array, and the possible mappings for the enquired
	/// controller come back as a count and pointer.
	/// </summary>
	public delegate int ADL_Display_PossibleMapping_Get(int adapterIndex, int numberOfPresetMapping, IntPtr presetMappings, int enquiryControllerIndex, ref int numberOfEnquiryPossibleMappings, out IntPtr enquiryPossibleMappings);

	public delegate int ADL_Display_PossibleMode_Get(int adapterIndex, ref int numModes, out IntPtr modeInfo);

	public delegate int ADL_Display_PossibleMode_WinXP_Get(int adapterIndex, int numberOfPresetMapping, IntPtr presetMappingsArray, int largeDesktopSupportedType, int devicePanningControl, ref int numModes, out IntPtr modeArray);

	public delegate int ADL_Display_SLSGrid_Caps(int adapterIndex, ref int numSLSGrid, out IntPtr slsGrids, int options);

	/// <summary>
	/// ADLSLSMap is passed by value, not by pointer, and the new map's index comes back through
	/// slsMapIndex.
	/// </summary>
	public delegate int ADL_Display_SLSMapConfig_Create(int adapterIndex, ADLSLSMap SLSMap, int numSLSTarget, IntPtr slsTargets, int bezelModePercent, ref int slsMapIndex, int options);

	public delegate int ADL_Display_SLSMapConfig_Delete(int adapterIndex, int slsMapIndex);

	/// <summary>
	/// Takes one caller buffer for the map, then returns five count and pointer pairs: targets,
	/// standard modes, bezel modes, transient modes and bezel offsets.
	/// </summary>
	public delegate int ADL_Display_SLSMapConfig_Get(int adapterIndex, int slsMapIndex, IntPtr slsMap, ref int numSLSTarget, out IntPtr slsTargets, ref int numStandardMode, out IntPtr standardModes, ref int numBezelMode, out IntPtr bezelModes, ref int numTransientMode, out IntPtr TransientModes, ref int numBezelOffset, out IntPtr bezelOffset, int options);

	public delegate int ADL_Display_SLSMapConfig_Rearrange(int adapterIndex, int slsMapIndex, int numDisplayTarget, IntPtr slsTargets, ADLSLSMap SLSMap, int options);

	public delegate int ADL_Display_SLSMapConfig_SetState(int adapterIndex, int slsMapIndex, int state);

	public delegate int ADL_Display_SLSMapIndexList_Get(int adapterIndex, ref int numSLSMapIndex, out IntPtr slsMapIndexList, int options);

	/// <summary>
	/// Works in reverse of the map queries: it takes a target list and returns the matching SLS map
	/// index.
	/// </summary>
	public delegate int ADL_Display_SLSMapIndex_Get(int adapterIndex, int numDisplayTarget, IntPtr displayTargets, ref int slsMapIndex);

	/// <summary>
	/// Caps and current and default state come back through ref structs, while the sibling types
	/// return as a separate count and pointer pair.
	/// </summary>
	public delegate int ADL_Display_SplitDisplay_Get(int adapterIndex, ADLDisplayID displayID, ref ADLSplitDisplayCaps splitDisplayCaps, ref ADLSplitDisplayState currentState, ref ADLSplitDisplayMode currentMode, ref ADLSplitDisplayType currentType, ref int numSiblingType, out IntPtr siblingTypes, ref ADLSplitDisplayState defaultState, ref ADLSplitDisplayMode defaultMode);

	public delegate int ADL_Display_SplitDisplay_RestoreDesktopConfiguration(int adapterIndex, ADLDisplayID displayID, ref int resultMask, ref int resultValue);

	/// <summary>
	/// Display ID, state and mode all go by value, so only the status comes back.
	/// </summary>
	public delegate int ADL_Display_SplitDisplay_Set(int adapterIndex, ADLDisplayID displayID, ADLSplitDisplayState currentState, ADLSplitDisplayMode currentMode);
}
