/*
 * Queries and sets one adapter's forced high 3D clock feature through two driver calls, passing
 * the device name that AdapterInformation resolves from the adapter index. The query reads a
 * capability mask to report support, and the setter passes the enable flag to the adapter speed
 * call; both return the driver's integer status.
 */
using System;
using System.Runtime.InteropServices;


namespace PRIRETIA.ACE.DEM.Graphics
{
	[System.CLSCompliantAttribute(true)]
	public sealed class Radeon3DSettings_0806 : DemBase , IDEMRadeon3DSettings_0806
	{

		public Radeon3DSettings_0806(DemDriverDI demDITemp, DemDriverCI demCITemp, OSAdapterInfo adapterInformation)
            :base(demDITemp, demCITemp, adapterInformation)
        {
        }

		public int GetForceHigh3DClockFeatureSupport(int demAdapterIndex, ref bool enabled, ref bool supported)
		{
            int result = 0;

            // Initialize default values
            supported = false;
            enabled = false;

            try
            {
                Gdi32APICI.CIDRIVERCAPS driverCaps = new Gdi32APICI.CIDRIVERCAPS();
                driverCaps.ulSize = (uint) Marshal.SizeOf(driverCaps);

                result = DemCI.CIGetDriverCaps(demAdapterIndex, AdapterInformation.GetDeviceName(demAdapterIndex), ref driverCaps);

                // A nonzero status skips the mask test, leaving supported false, and is returned
                // unchanged.
                if (result == 0)
                {
                    if ((driverCaps.ulDriverCaps1 & 64u) > 0)
                    {
                        supported = true;
                    }
                }

            }
            catch (Exception Ex)
            {
                // Only the original message is carried into the new exception.
                throw new ApplicationException(Ex.Message);
            }
            
			return result;
		}

		public int SetForceHigh3DClockFeatureEnabled(int demAdapterIndex, bool enable)
		{
            int result = 0;

            try
            {
                result = DemCI.CISetAdapterSpeed(demAdapterIndex, AdapterInformation.GetDeviceName(demAdapterIndex), enable);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }

            return result; 
        }
	}
}
