using System.Linq;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A touch led changer</summary>
	public class MTBCtrlChangerAuroxMD34 : MTBCtrlChangerAuroxSD62
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlChangerAuroxMD34(MTBCtrlDevice device)
			: base(device)
        {
            
        }

		/// <summary>handle position monitoring</summary>
		/// <param name="oldPosition">old position</param>
		/// <param name="newPosition">actual position</param>
		protected override void HandlePositionMonitoring(int oldPosition, int newPosition)
		{
            // Unlike the SD62 base, reaching the target alone settles the move. oldPosition does
            // not have to match, so one status reading at the target is enough.
            if (m_TargetPosition != int.MinValue)
            {
                //check if new position is target position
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
                // Without a pending target, only a real change to a defined position (not 0) is
                // reported as settled.
                if ((newPosition != 0) && (oldPosition != newPosition))
                {
                    OnSettled(newPosition);
                }
            }
		}

    }

	/// <summary>
	/// On/off changer whose state comes from status byte 3, bit 0. Positions are translated through
	/// a fixed table.
	/// </summary>
	public class MTBCtrlOnOffChangerAuroxMD34 : MTBCtrlChangerAuroxMD34
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlOnOffChangerAuroxMD34(MTBCtrlDevice device)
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

                case 1: return 15;
                // toDevice is ignored because the table is its own inverse, e.g. 1 -> 15 -> 1 and
                // 2 -> 127 -> 2.
                case 2: return 127;
                case 15: return 1;
                case 127: return 2;
                // Any other value, including 0, maps to 0 (undefined). The base mapping is never
                // applied here.
                default: return 0;
            }
        }
	}

	/// <summary>
	/// Mode changer read from status byte 4. Device positions are the MTB positions minus one.
	/// </summary>
	public class MTBCtrlModeChangerAuroxMD34 : MTBCtrlChangerAuroxMD34
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlModeChangerAuroxMD34(MTBCtrlDevice device)
			: base(device)
		{
			m_PositionStatusByte = 4;
			m_PositionStatusBit = 0;
			//position 0 is RESET-Position on MCU
			//to reset this position use sendCmd with
			// byte 1 = 0x4F
			// byte 2 = 0x01
			m_UndefinedPosition = 16; //Using 16 because InitFromXml checks the defined position while the device is at 0.
		}

		/// <summary>convert position</summary>
		protected override int ConvertPosition(int position, bool toDevice)
		{
			//position 0 is undefined
			//definied positions are 1 by 1 smaller. 1 == 0, 2 == 1 ...
			if (toDevice)
				position--;
			else
			{
				// A device value equal to m_UndefinedPosition (16) reads as 0. Values in [0,
				// m_MaxPosition) shift up by one, e.g. device 0 -> MTB 1. Larger values pass
				// unchanged.
				if (position == m_UndefinedPosition)
					position = 0;
				else if (position >= 0 && position < m_MaxPosition)
                        position++;
			}
			// The shifted value still goes through the base mapping, so 0x7F, and 0 while no
			// target is pending, become the cached position.
			return base.ConvertPosition(position, toDevice);
		}
	}

	/// <summary>
	/// Service-mode changer whose position is never read back from hardware. The last accepted
	/// command is reported instead.
	/// </summary>
	public class MTBCtrlServiceModeChangerAuroxMD34 : MTBCtrlChangerAuroxMD34
	{
		protected int m_DevicePosition; //The position read from device
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlServiceModeChangerAuroxMD34(MTBCtrlDevice device)
			: base(device)
		{
		}

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            //Move mode device to position 2 (normal mode) to avoid syncronisation problems
            SetPositionCmd(2, MTBCmdSetModes.Default, -1);
            // The result of the move to 2 is ignored, so init succeeds even if that command is
            // refused.
            return true;
        }

        protected override int ConvertPosition(int position, bool toDevice)
		{
			//position 0 ist undefined
			//m_MaxPosition = 2
			switch (position)
			{
				//     ControlID   ServiceModeChanger
				//     ---------   ------------------
				//        1        service-mode
				//        2        normal-mode
				// MTB    |  1   |       2

                case 1: return 127;
                // Self-inverse table like the on/off changer but with codes swapped: 1 <-> 127, 2
                // <-> 15.
                case 2: return 15;
                case 127: return 1;
                case 15: return 2;
                default: return 0;
			}
		}

		/// <summary>Read the actual position from device</summary>
		/// <returns>On controlled component: actual position. Otherwise 0</returns>
		public override int ReadPosition()
		{
			// Returns the MTB position last accepted by SetPositionCmd, or 0 before the first
			// successful command.
			return m_DevicePosition;
		}

		/// <summary>Send a position command to the device</summary>
		/// <param name="position">position</param>
		/// <returns>true if succeeded</returns>
		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			//overwrite the device position
			m_DevicePosition = position;
            // m_DevicePosition must be assigned first, because monitoring reads it back through
            // ReadPosition.
            DoPositionChangedMonitoring();		//Ensure the event for position changed will fired in callers thread

			return true;
        }
    }
}
