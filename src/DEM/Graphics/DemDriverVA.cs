using Microsoft.Win32;
using Gdi32APIVA = PRIRETIA.ACE.DEM.Graphics.Gdi32Interface.Gdi32APIVA;

namespace PRIRETIA.ACE.DEM.Graphics
{
    /// <summary>
    /// Class <c>DemDriverVA</c> is the extension class to DemDriverBase,
    /// implements the VA GDI ESCAPE functions .
    /// </summary>
    public abstract class DemDriverVA : DemDriverBase
    {
        /// <summary>
        /// Function <c>VAGetAdjustInfo</c> , interface to gdi escape function call for VA Adjustment .
        /// </summary>
        internal abstract int VAGetAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL adjustInfoAll);

        /// <summary>
        /// Function <c>VASetAdjustData</c> , interface to gdi escape function call for VA Adjustment .
        /// </summary>
        internal abstract int VASetAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL AdjustDataInputAll,int noOfItems,bool letApplicationDecide);

        /// <summary>
        /// Function <c>VAGetDeIntlacingInfo</c> , interface to gdi escape function call for VA Deintlacing .
        /// </summary>
        internal abstract int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll);

        /// <summary>
        /// Function <c>VASetDeIntLacingData</c> , interface to gdi escape function call for VA Deintlacing .
        /// </summary>
        internal abstract int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL DeIntDataInputAll,int noOfItems,bool letApplicationDecide);

        /// <summary>
        /// Function <c>VASetVideoData</c> , interface to gdi escape function call for VA Video controls .
        /// </summary>
        internal abstract int VASetVideoData(int adapterIndex, string displayName, Gdi32APIVA.VIDEO_CONTROL_DATA videoData);

        /// <summary>
        /// Function <c>VAGetVideoCapability</c> , interface to gdi escape function call for VA Video capability .
        /// </summary>
        internal abstract int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData);

        /// <summary>
        /// Function <c>VAGetVideoAdjustInfo</c> , interface to gdi escape function call for VA SceneAR Adjustment .
        /// </summary>
        internal abstract int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll);
        /// <summary>
        /// Function <c>VASetVideoAdjustData</c> , interface to gdi escape function call for VA SceneAR Adjustment .
        /// </summary>
        internal abstract int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO AdjustDataInputAll, int noOfItems, bool letApplicationDecide);
        /// <summary>
        /// Function <c>VAGetVideoAdjustInfo</c> , interface to gdi escape function call for VA SceneAR Adjustment .
        /// </summary>
        internal abstract int VAGetVideoAdjustInfo(int adapterIndex, string displayName, ref Gdi32APIVA.ADJUSTINFOALL_VIDEO adjustInfoAll,BDFDataStruct BDF, bool useBDF);
        /// <summary>
        /// Function <c>VASetVideoAdjustData</c> , interface to gdi escape function call for VA SceneAR Adjustment .
        /// </summary>
        internal abstract int VASetVideoAdjustData(int adapterIndex, string displayName, Gdi32APIVA.ADJUSTINPUTALL_VIDEO AdjustDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF);            

        /// <summary>
        /// Function <c>VAGetDeIntlacingInfo</c> , interface to gdi escape function call for VA De-Interlacing .
        /// </summary>
        internal abstract int VAGetDeIntlacingInfo(int adapterIndex, string displayName, ref Gdi32APIVA.DEINTINFOALL deIntInfoAll, BDFDataStruct BDF, bool useBDF);
        /// <summary>
        /// Function <c>VASetDeIntLacingData</c> , interface to gdi escape function call for VA De-Interlacing .
        /// </summary>
        internal abstract int VASetDeIntLacingData(int adapterIndex, string displayName, Gdi32APIVA.DEINTINPUTALL DeIntDataInputAll, int noOfItems, bool letApplicationDecide, BDFDataStruct BDF, bool useBDF);
             

        /// <summary>
        /// Function <c>VAGetVideoCapability</c> , interface to gdi escape function call for VA Video capability .
        /// </summary>
        internal abstract int VAGetVideoCapability(int adapterIndex, string displayName, ref Gdi32APIVA.VIDEOCAPSDATA videoCapsData, BDFDataStruct BDF, bool useBDF);        
    }        
}
