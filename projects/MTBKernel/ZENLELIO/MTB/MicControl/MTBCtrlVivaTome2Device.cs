/*
 * A device variant that keeps the AuroxSD62 device behaviour but reports "VivaTome2" as its
 * application name, writing it to the field on every call.
 */
namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlVivaTome2Device : MTBCtrlAuroxSD62Device
    {
        public MTBCtrlVivaTome2Device(MTBCtrlRoot root) : base(root)
        {
            base.m_ApplicationNameDefine = "VivaTome2";
        }

        public override string GetApplicationName()
        {
            base.m_ApplicationName = "VivaTome2";
            return base.m_ApplicationName;
        }
    }
}
