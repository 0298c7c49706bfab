using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A calibration onoff changer</summary>
	public class MTBCtrlCalibrationOnOffChangerAuroxSD62 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlCalibrationOnOffChangerAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			// Calibration on/off state comes from status byte 7, bit 0, with the base position
			// rules.
			m_PositionStatusByte = 7;
			m_PositionStatusBit = 0;
		}
	}
}
