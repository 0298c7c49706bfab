/*
 * Builds a Can29 device that keeps all base behaviour but clears its application name define.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCan29FocusDevice : MTBCtrlCan29Device
    {
        public MTBCtrlCan29FocusDevice(MTBCtrlRoot root) : base(root)
        {
            m_ApplicationNameDefine = string.Empty;
        }
    }
}
