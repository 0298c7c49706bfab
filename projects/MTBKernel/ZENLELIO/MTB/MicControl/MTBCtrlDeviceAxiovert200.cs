using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// AV200 Gerätelogik
    /// </summary>
    public class MTBCtrlDeviceAxiovert200 : MTBCtrlDeviceAxioPlanVert
    {

        #region Konstruktoren 

        /// <summary>
        ///  AV200 Gerätelogik
        /// </summary>
        /// <param name="root"></param>
        public MTBCtrlDeviceAxiovert200(MTBCtrlRoot root)
            : base(root)
        {
            // Set after the base constructor has run, so it replaces any value the base assigned
            // to this field.
            m_ApplicationNameDefine = "AV"; 
        }

        #endregion
    }
}
