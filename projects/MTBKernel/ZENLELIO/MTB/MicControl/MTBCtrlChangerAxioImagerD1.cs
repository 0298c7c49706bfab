/*
 * Controls one position changer on a CAN29 node: it sends position reads and move commands, and
 * turns incoming status and error messages into busy, position and settled updates on the owning
 * device. InitFromHardware compares the reported maximum position and motorization with the
 * configured values and sets ConfigurationHasChanged on any mismatch or failed read. A component
 * built in the constructor reads and processes the status word. StartMonitoring, which
 * InitFromHardware may call, seeds the cached position and status. SetPositionCmd keeps the
 * pending target in m_TargetPosition so that relative moves add up.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  #region MTBCtrlChangerAxioImagerD1 class
  public class MTBCtrlChangerAxioImagerD1 : MTBCtrlCan29Changer
  {
    #region Construction / Destruction

    public MTBCtrlChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
			// 161 is the same command number that AnalyseMessage filters on and that every read
			// and move request below sends.
			m_BaseAxioImagerD1Component = new MTBCtrlComponentAxioImagerD1(this, 161);
    }

    #endregion Construction / Destruction

    #region MTBCtrlCan29Device implementation

    /// <param name="msgType">CAN message type.</param>
    /// <param name="sourceAddr">CAN address of source stand.</param>
    /// <param name="cmdClass">CAN command class.</param>
    protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr,
                                                                     short cmdSubNr, short PID, object message)
    {
      // A message without payload arrives as DBNull.Value and leaves data null; any other object
      // is cast to byte[], which throws InvalidCastException if it is not one.
      byte[] data = null;

      if(message != DBNull.Value)
      {
        data = (byte[])message;
      }

      if(data == null || data.Length == 0)
      {
        return;
      }

      // Acts only on CAN29 messages with command number 161 from the port device's node address
      // whose first payload byte is this changer's CAN ID or 0; messages for other changers on the
      // same node stop here.
      if((data[0] != m_CanID && data[0] != 0) || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
         sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != 161)
      {
        return;
      }
      
      // Monitored Class.
      switch(cmdClass)
      {
      #region 0x07 (nMsgClassSTATUS)
      case 0x07:
        // Monitored.
        switch(cmdSubNr)
        {
        #region 0x01 (nMsgSubClassSTATUS_IS_BUSY)
        case 0x01:
          // ORs Busy into the current state instead of replacing it, so flags already in m_IsBusy
          // are kept.
          m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
          break;
        #endregion
        #region 0x02 (nMsgSubClassSTATUS_POSITION)
        case 0x02:
          // The position is the 16-bit value starting at byte 1, after the CAN ID byte.
          this.UpdatePosition(MTBTool.ConvertCan29Short(data, 1));
          break;
        #endregion
        #region 0x03 (nMsgSubClassSTATUS_TP_POSITION)
        // The position is recorded as settled. NotBusy is sent only when m_IsBusy holds no Busy
        // flag; otherwise the busy state is left as it is.
        case 0x03:
          short position = MTBTool.ConvertCan29Short(data, 1);
          this.UpdateSettled(position);
          if((m_IsBusy & BusyState.Busy) == 0)
          {
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
          }
          break;
        #endregion
        #region 0x04 (nMsgSubClassSTATUS_SYSTEM)
        case 0x04:
          int stateFlags = 0;
          // Payload length sets the width: more than 3 bytes is read as a 32-bit value from byte
          // 1, and 3 bytes give a 16-bit value.
          if(data.Length > 3)
          {
            stateFlags = MTBTool.ConvertCan29Long(data, 1);
          }
          else
          {
            stateFlags = MTBTool.ConvertCan29Short(data, 1);
          }
          // Passes false here, whereas the status processed in StartMonitoring passes true.
          m_BaseAxioImagerD1Component.ProcessStatus(stateFlags, false);
          break;
        #endregion
        }
      break;
      #endregion

      #region 0x08 (nMsgClassWARNING)
      case 0x08:
        break;
      #endregion
      #region 0x09 (nMsgClassERROR)
      case 0x09:
        // Monitored.
        if(cmdSubNr == 1)
        {
          // Error sub-number 1 wakes anything waiting on m_SettledEvent and clears busy, so a wait
          // can end even though no settled position arrives.
          m_SettledEvent.Set();
          m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        }
        break;
      #endregion
      }
    }
		#endregion

    #region Overrides

		/// <summary>
		/// Runs base init, then the maximum-position read (sub-number 5), the monitoring flag and
		/// the status word, in that order. Any mismatch or failed read sets ConfigurationHasChanged
		/// and returns false. An exception sets the same flag and is wrapped in an MTBException.
		/// </summary>
		public override bool InitFromHardware()
		{
			if(!base.InitFromHardware())
				return false;
			
			try
			{
				object readParam;
				// maxPosition is reused below for the monitoring flag and then for the status
				// word.
				int maxPosition = 0;
				byte[] data = {(byte)m_CanID};
				bool success = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 
																		16, 24, 161, 5, data, out readParam, 
																		((MTBCtrlCanPortDevice)m_Device).CanProcID, 0);

				if(success)
				{
					maxPosition = MTBTool.ConvertCan29Short((byte[])readParam, 1);
					if(maxPosition != m_MaxPosition)
					{
						ConfigurationHasChanged = true;
						this.TraceConfigChanged("MaxPosition",maxPosition.ToString(), m_MaxPosition.ToString());
						return false;
					}

					success = m_BaseAxioImagerD1Component.ReadMonitoringStatus(out maxPosition);
				}
				
				if(success)
				{
					// With flag 1, StartMonitoring reads and processes the status itself, so the
					// component's Status is used instead of reading again.
					if(maxPosition == 1)
					{
						StartMonitoring("MainCtrl");
						maxPosition = m_BaseAxioImagerD1Component.Status;
					}
					else
					{
						success = m_BaseAxioImagerD1Component.ReadStatus(out maxPosition);
					}
				}
				
				if(success)
				{
					int motorisation;
					// Bit 0x0004 wins over 0x0002: status 0x0006 gives Coded, 0x0002 gives
					// Motorized, and neither bit gives None.
					if((maxPosition & 0x0004) > 0)
						motorisation = (int)MTBMotorization.Coded;
					else if((maxPosition & 0x0002) > 0)
						motorisation = (int)MTBMotorization.Motorized;
					else
						motorisation = (int)MTBMotorization.None;

					if(motorisation != (int)m_Motorization)
					{
						ConfigurationHasChanged = true;	
						this.TraceConfigChanged("Motorization",motorisation.ToString(), m_Motorization.ToString());
						return false;
					}

					// Bit 10 (0x0400) sets the initial busy state: 0x0406 reports Busy, and 0x0006
					// reports NotBusy.
					int componentPresent = (maxPosition >> 10) & 0x0001;
					m_Device.UpdateComponentIsBusy(m_ID, (componentPresent == 1) ? BusyState.Busy : BusyState.NotBusy);
					m_BaseAxioImagerD1Component.ProcessStatus(maxPosition, false); 
				}

        if(!success)
        {
          ConfigurationHasChanged = true;
          this.TraceConfigChanged("Communication error","","");
          return false;
        }
			}
			catch(Exception ex)
			{
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), (MTBExceptionCode)unchecked((int)0x80041020), ex);
			}
			return true;
		}

		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if(!base.SetPositionCmd(position, mode, timeout))
				return false;

			int currentPos;
			// While monitoring, AnalyseMessage keeps m_Position current, so no bus read is needed;
			// ReadPosition yields -1 on failure.
			if(this.IsMonitoring)
			{
				currentPos = m_Position;
			}
			else
			{
				currentPos = ReadPosition();
			}
			
			// RELATIVE MODE.
			int targetPosition = position;
			if((mode & MTBCmdSetModes.Relative) != 0)
			{
				// A pending target (anything but int.MinValue) is the base, so two quick +1
				// commands from 2 go to 3 and then to 4.
				if(m_TargetPosition != int.MinValue)
				{
					targetPosition = m_TargetPosition + position;
				}
				else
				{
					targetPosition = currentPos + position;
				}
				// Wraps around m_MaxPosition. With a maximum of 6, 5+3=8 gives 2, 5-5=0 gives 6,
				// and 2-7=-5 (the C# remainder keeps the sign) gives 1.
				targetPosition = targetPosition % m_MaxPosition;

				if(targetPosition <= 0)
				{
					targetPosition += m_MaxPosition;
				}
			}

			// Position out of range.
			if(targetPosition <= 0  || targetPosition > MaxPosition)
				return false;
			// If the pending target (or, with none pending, the current position) equals target position, do not send this position to the device!
			if(targetPosition == ((m_TargetPosition != int.MinValue) ? m_TargetPosition : currentPos))
				return false;

			// The target is stored before sending, so the next relative step and the duplicate
			// check build on it.
			m_TargetPosition = targetPosition;
			this.OnTargetPositionChanged((short)targetPosition);

			byte[] data = MTBTool.ConvertCan29Data(new object[] {(byte)m_CanID, (short)targetPosition});
			// A move uses class 25 and sub-number 1, while reads use class 24. A failed send
			// returns false with m_TargetPosition already set.
			if(!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 16,
			  25, 161, 1, ((MTBCtrlCanPortDevice)m_Device).CanProcID, data))
			{
				return false;
			}

			// DoSynchronous decides the wait from the caller's mode and timeout.
			if(!DoSynchronous(mode, timeout))
				return false;
				
			return true;
		}

		/// <summary>
		/// Read current position. 
		/// </summary>
		/// <returns>Position read from the changer.</returns>
		public override int ReadPosition()
		{
			// not motorized - return the cached position
			if(m_Motorization == MTBMotorization.None)
			{
				return m_Position;
			}

			object readParam;
			byte[] data = {(byte)m_CanID};
			// This is the same read as in InitFromHardware, but with sub-number 1 instead of 5.
			if(!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 16,
			  24, 161, 1, data, out readParam, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
			{
				return -1;
			}
			
			// Byte 0 of the reply is skipped; AnalyseMessage checks that byte against the CAN ID.
			return MTBTool.ConvertCan29Short((byte[])readParam, 1);
		}

		/// <summary>
		/// Start monitoring of changer.
		/// </summary>
		/// <param name="clientID">ID of calling client.</param>
		/// <returns>true if success.</returns>
		public override bool StartMonitoring(string clientID)
		{
			// Seeds the cached position and the status after the base starts monitoring. A failed
			// status read returns false while monitoring stays started.
			if(!base.StartMonitoring(clientID))
				return false;

			this.UpdatePosition(ReadPosition());
			
			int status;
			if(!m_BaseAxioImagerD1Component.ReadStatus(out status))
				return false;

			m_BaseAxioImagerD1Component.ProcessStatus(status, true);

			return true;
		}

    #endregion
    #region Fields
    /// <summary>
    /// Created in the constructor and owned by this changer. It reads the status and the monitoring
    /// flag for InitFromHardware and StartMonitoring, and processes status flags.
    /// </summary>
    MTBCtrlComponentAxioImagerD1 m_BaseAxioImagerD1Component;
    #endregion Fields
  }
  #endregion MTBCtrlChangerAxioImagerD1 class
}
