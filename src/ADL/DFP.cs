/*
 * Native signatures that read and set AllowOnlyCETimings for one display; Get fills support,
 * current and default through its refs.
 */
using System.Security;

namespace PRIRETIA.ACE.ADL
{
	public delegate int ADL_DFP_AllowOnlyCETimings_Get(int adapterIndex, int displayIndex, ref int support, ref int current, ref int defvalue);

	public delegate int ADL_DFP_AllowOnlyCETimings_Set(int adapterIndex, int displayIndex, int current);
}
