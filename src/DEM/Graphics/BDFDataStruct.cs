/*
 * Groups bus, driver and function numbers as one value-copied record.
 */
namespace PRIRETIA.ACE.DEM.Graphics
{
    internal struct BDFDataStruct
    {
        internal int BusNo;
        internal int DriverNo;
        internal int FunctionNo;
    }
}
