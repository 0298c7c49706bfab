using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Api.Communication;
using ZENLELIO.MTB.Api.Helper;
using ZENLELIO.MTB.Api.Messages;
using ZENLELIO.MTB.Tool;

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
