/*
 * Two stand device classes share the MTBCtrlDeviceCan29Stands base and take the root it needs.
 * Each constructor sets m_ApplicationNameDefine after base construction, and that value is all
 * that separates the two classes.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDeviceAxioImagerZ2 : MTBCtrlDeviceCan29Stands
	{
        public MTBCtrlDeviceAxioImagerZ2(MTBCtrlRoot root) : base(root)
        {
            //name defines
            this.m_ApplicationNameDefine = "IM2";
        }
	}
    /// <summary>
    /// Same shape as the class above, but with a different application name define.
    /// </summary>
    public class MTBCtrlDeviceAxioImagerVarioZ : MTBCtrlDeviceCan29Stands
    {
        public MTBCtrlDeviceAxioImagerVarioZ(MTBCtrlRoot root) : base(root)
        {
            //name defines
            this.m_ApplicationNameDefine = "IVZ";
        }
    }
}
