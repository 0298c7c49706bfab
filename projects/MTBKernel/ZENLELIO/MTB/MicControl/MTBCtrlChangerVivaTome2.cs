using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A touch led changer</summary>
	public class MTBCtrlChangerVivaTome2 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlChangerVivaTome2(MTBCtrlDevice device)
			: base(device)
		{
		}

		/// <summary>handle position monitoring</summary>
		/// <param name="oldPosition">old position</param>
		/// <param name="newPosition">actual position</param>
		protected override void HandlePositionMonitoring(int oldPosition, int newPosition)
		{
			// Unlike the SD62 base, reaching the target alone settles the move. oldPosition need
			// not match, so one reading at the target is enough.
			if (m_TargetPosition != int.MinValue)
			{
				if (newPosition == m_TargetPosition)
				{
					OnSettled(newPosition);
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

					//the component was in busy mode
					m_SettledEvent.Set();
				}
			}
			else
			{
				// Without a target, only a change to a non-zero position is reported as settled.
				if ((newPosition != 0) && (oldPosition != newPosition))
				{
					OnSettled(newPosition);
				}
			}
		}
	}

	/// <summary>An onOff changer</summary>
	public class MTBCtrlOnOffChangerVivaTome2 : MTBCtrlChangerVivaTome2
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlOnOffChangerVivaTome2(MTBCtrlDevice device)
			: base(device)
		{
			// On/off state comes from status byte 3, bit 0.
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
					// 0x7F, and others give 0. The base mapping is bypassed.
					case 2: return 0x7f;
					case 0xF: return 1;
					case 0x7f: return 2;
					default: return 0;
			}
		}
	}
}
