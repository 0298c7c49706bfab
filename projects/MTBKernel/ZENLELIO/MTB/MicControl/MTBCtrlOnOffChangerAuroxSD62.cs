using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>An onOff changer</summary>
	public class MTBCtrlOnOffChangerAuroxSD62 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlOnOffChangerAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			m_PositionStatusByte = 3;
			m_PositionStatusBit = 0;
		}
		/// <summary>convert position</summary>
		protected override int ConvertPosition(int position, bool toDevice)
		{
			//position 0 ist undefined
			switch (position)
			{
					//       ControlID   Light-guide       Scanhead
					//       ---------   -----------       --------
					//              1   FRONT             BACK
					//              2   REAR              FRONT
					//             15   BACK              REAR
					//            127   RESET             RESET
					// MTB    |   0     |   1     2     15     |  127
				
					case 1: return 0xf;
					// toDevice is ignored because the table is its own inverse: 1 <-> 0x0F, 2 <->
					// 0x7F, and anything else gives 0. The base mapping is bypassed, so 0x7F reads
					// as 2, not as the cached position.
					case 2: return 0x7f;
					case 0xF: return 1;
					case 0x7f: return 2;
					default: return 0;
			}
		}
	}
}
