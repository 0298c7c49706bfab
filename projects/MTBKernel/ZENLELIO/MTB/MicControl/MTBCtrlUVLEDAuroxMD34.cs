using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A UVLED</summary>
	public class MTBCtrlUVLEDAuroxMD34 : MTBCtrlLampAuroxMD34
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlUVLEDAuroxMD34(MTBCtrlDevice device)
			: base(device)
		{
			// UV LED position comes from status byte 5, bit 0.
			m_PositionStatusByte = 5;
			m_PositionStatusBit = 0;
		}
	}
}
