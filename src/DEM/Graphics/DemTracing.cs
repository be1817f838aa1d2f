/*
 * Writes one Trace line for each driver call and one for each reply, adding the
 * BusNo:DriverNo:FunctionNo suffix only when useBDF is true. Neither method reads Enabled, so
 * callers check it first.
 */
namespace PRIRETIA.ACE.DEM.Graphics
{
    using System.Diagnostics;

    /// <summary>
    /// Traces the driver calls and their replies while Enabled is set.
    /// </summary>
    internal static class DemTracing
    {
        internal static bool Enabled;

        internal static void TraceCall(string displayName, uint escapeID, int inSize, int outSize, object input, BDFDataStruct bdf, bool useBDF)
        {
            // input is printed through ToString, so a struct record without an override shows only
            // its type name.
            Trace.WriteLine(string.Format("DEM call {0} escape 0x{1:X} in {2} out {3} {4}{5}", displayName, escapeID, inSize, outSize, input,
                useBDF ? string.Format(" at {0}:{1}:{2}", bdf.BusNo, bdf.DriverNo, bdf.FunctionNo) : string.Empty));
        }

        internal static void TraceReturn(int returnValue, object output)
        {
            Trace.WriteLine(string.Format("DEM return {0} {1}", returnValue, output));
        }
    }
}
