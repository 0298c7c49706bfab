/*
 * Reuses the Can29Stands device unchanged except for the application name define it assigns.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDevicePhoenix : MTBCtrlDeviceCan29Stands
    {
        public MTBCtrlDevicePhoenix(MTBCtrlRoot root)
            : base(root)
        {
            // Assigned after the base constructor runs, so this value replaces any it set.
            m_ApplicationNameDefine = "PHX";
        }

    }
}
