using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>An grid changer</summary>
	public class MTBCtrlGridChangerAuroxSD62 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlGridChangerAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			m_PositionStatusByte = 5;
			m_PositionStatusBit = 0;
			m_UndefinedPosition = 3; //Using 3 because InitFromXml checks the defined position while the device is at 0. This would fail, because then the grid stop at 3, but device is at 0
		}

		/// <summary>convert position</summary>
		protected override int ConvertPosition(int position, bool toDevice)
		{
			//position 0 is undefined.
			//On mtbsoftware->device interface undefined is used for unknown. This cannot work.
			if (!toDevice && position == m_UndefinedPosition)
				position = 0;
			// Device value 3 reads as 0, which the base turns into the cached position unless a
			// target is pending. Writes pass through unchanged.
			return base.ConvertPosition(position, toDevice);
		}
	}
}
