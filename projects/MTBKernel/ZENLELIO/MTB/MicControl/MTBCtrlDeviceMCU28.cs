/*
 * Device class for this controller that sets the application name define to "MC" and reports an
 * empty application date.
 */
using System;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceMCU28 : MTBCtrlCan11Device
    {
        #region Konstruktor
        public MTBCtrlDeviceMCU28(MTBCtrlRoot root) : base(root)
        {
            m_ApplicationNameDefine = "MC";
        }
        #endregion

        public override string GetApplicationDate()
        {
            return String.Empty;
        }
    }
}
