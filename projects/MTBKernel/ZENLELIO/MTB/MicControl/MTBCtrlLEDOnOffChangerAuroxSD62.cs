using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A LED onOff changer</summary>
	public class MTBCtrlLEDOnOffChangerAuroxSD62 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlLEDOnOffChangerAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			// LED on/off state comes from status byte 8, bit 0.
			m_PositionStatusByte = 8;
			m_PositionStatusBit = 0;
		}
	}
}
