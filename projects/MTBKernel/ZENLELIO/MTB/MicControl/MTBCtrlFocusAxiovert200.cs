using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl 
{
    /// <summary>
    /// AV200 Focuskomponente
    /// </summary>
    public class MTBCtrlFocusAxiovert200 : MTBCtrlFocusAxioPlanVert
    {
        #region Konstruktoren 

        /// <summary>
        /// AV200  Focuskomponente 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlFocusAxiovert200(MTBCtrlDevice device) : base(device)
        {

        }

        #endregion

    }
}
