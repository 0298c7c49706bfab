/*
 * Device class for another stand, built on MTBCtrlCan29Device rather than the Can29Stands device
 * base, that only sets its application name code.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceAxioVertA1 : MTBCtrlCan29Device
    {
        #region construction, destruction
        public MTBCtrlDeviceAxioVertA1(MTBCtrlRoot root) :
            base(root)
        {
            // Set after the base constructor has run, so it replaces any earlier value.
            m_ApplicationNameDefine = "AVA";
        }
        #endregion construction, destruction

    }
}
