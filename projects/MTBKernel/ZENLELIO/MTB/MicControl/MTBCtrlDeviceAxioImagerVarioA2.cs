/*
 * Adds only the application name define "IVA" to the CAN29 device base.
 */
namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDeviceAxioImagerVarioA2 : MTBCtrlCan29Device
	{
		public MTBCtrlDeviceAxioImagerVarioA2(MTBCtrlRoot root):
			base(root) { 
				m_ApplicationNameDefine = "IVA"; 
		}
	}
}
