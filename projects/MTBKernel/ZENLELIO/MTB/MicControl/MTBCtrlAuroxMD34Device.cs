/*
 * Adapts the SD62 device handling to the MD34: it reports the fixed name AuroxMD34, has no button
 * on/off control, and monitors a six-byte status answer.
 */
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlAuroxMD34Device : MTBCtrlAuroxSD62Device
    {
        public MTBCtrlAuroxMD34Device(MTBCtrlRoot root)
            : base(root)
        {
            m_ApplicationNameDefine = "AuroxMD34";
            m_HasButtonsOnOff = false;
            m_StatusLength = 6; 
        }
        public override string GetApplicationName()
        {
            m_ApplicationName = "AuroxMD34";
            return m_ApplicationName;
        }
    }
}
