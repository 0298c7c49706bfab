/*
 * Builds a Can29 device whose application name define is set to "PHX_Focus" on construction.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCan29TrinamicFocusDevice : MTBCtrlCan29Device
    {
        public MTBCtrlCan29TrinamicFocusDevice(MTBCtrlRoot root) : base(root)
        {
            m_ApplicationNameDefine = "PHX_Focus";
        }
    }
}
