using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Axiovert200 Focuslogik
    /// </summary>
    public class MTBCtrlFocusDeviceAxiovert200 : MTBCtrlFocusDeviceAxioPlanVert 
    {

        #region Konstruktoren 
        /// <summary>
        /// Axiovert200 Focuslogik
        /// </summary>
        /// <param name="root"></param>
        public MTBCtrlFocusDeviceAxiovert200(MTBCtrlRoot root) : base (root)
        {
        }
        #endregion 
    }
}
