/*
 * Defines a CAN29 device that stores "Lyra" as its application name define.
 */
namespace ZENLELIO.MTB.MicControl
{
	using ZENLELIO.MTB.Api;

	public class MTBCtrlDeviceLyra : MTBCtrlCan29Device
	{
		public MTBCtrlDeviceLyra (MTBCtrlRoot root)
			: base (root)
		{
			this.m_ApplicationNameDefine = "Lyra";
		}
	}
}
