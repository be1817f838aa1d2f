/*
 * Native signatures for load balancing: per-adapter caps, a read of mask, current and default
 * values with no adapter index, and a set.
 */
using System.Security;

namespace PRIRETIA.ACE.ADL
{
	public delegate int ADL_Workstation_LoadBalancing_Caps(int iAdapterIndex, ref int ResultMask, ref int ResultValue);

	public delegate int ADL_Workstation_LoadBalancing_Get(ref int ResultMask, ref int CurrentValue, ref int DefaultValue);

	public delegate int ADL_Workstation_LoadBalancing_Set(int iCurState);
}
