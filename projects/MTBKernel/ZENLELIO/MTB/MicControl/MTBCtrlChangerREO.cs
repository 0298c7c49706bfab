using System;
using System.Diagnostics;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Base class for a REO changer
	/// </summary>
	public class MTBCtrlChangerREO : MTBCtrlCan29Changer
	{
		// Needed for SetPos and ReadPos
		// Will be changed for ReflectorChanger
		public MTBCtrlComponentREO  m_BaseREOComponent;
		/// <summary>
		/// Command sub-number sent to the node to move it; derived classes overwrite it in their
		/// constructors.
		/// </summary>
		protected byte m_SetPositionCmd;
		/// <summary>
		/// Sub-number of the position report; AnalyseMessage only acts on replies whose sub-number
		/// equals this value.
		/// </summary>
		protected byte m_ReadPositionCmd;
		/// <summary>
		/// Added to the node's byte on read and subtracted on write, so position = node value +
		/// offset. With offset 1, node byte 0 becomes position 1.
		/// </summary>
		protected int m_PositionOffset;	// Offset for scaling between position and node value

		//----------------------------------------------------------------------------
		/// <summary>Constructor</summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlChangerREO(MTBCtrlDevice device) : base(device)
		{
			// The REO component carries the CAN command number and status bit used for every send,
			// read and message filter below.
			m_BaseREOComponent = new MTBCtrlComponentREO(this, 0);

			// Default command numbers
			m_SetPositionCmd = 9;
			m_ReadPositionCmd = 6;

			// Nodes start at position index 0
			m_PositionOffset = 0;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Analyze the CAN messages
		/// </summary>
		/// <param name="msgType"/> CAN message type received
		/// <param name="destAddr"/> CAN message destination ID
		/// <param name="sourceAddr"/> CAN message source ID
		/// <param name="cmdClass"/> CAN message command class
		/// <param name="cmdNr"/> CAN message command number
		/// <param name="cmdSubNr"/> CAN message command sub number
		/// <param name="PID"/> Process ID
		/// <param name="message"/> Pointer to message data
		//----------------------------------------------------------------------------
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short	cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			// Stays null when the message carries no data (DBNull).
			byte[] msgData = null;

			if (message != System.DBNull.Value)
			{
				msgData = (byte[])message;
			}

			// Check if received message is from interest for this device
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
				sourceAddr != m_Device.CanNodeAddress ||
				cmdNr != m_BaseREOComponent.CmdNr
				)
				return;

			// Only command class 7 carries position reports; all other classes are ignored.
			switch(cmdClass)
			{
				case 7:
					switch(cmdSubNr)
					{
						case 3:
						case 6:
							// Sub-numbers 3 and 6 share one branch, so a changer only handles the
							// one that matches its own read command.
							if (cmdSubNr != m_ReadPositionCmd)	// is telegram for us?
								break;
							//apply offset
							int posi = msgData[0] + m_PositionOffset;
							// Position 0 means the changer is between positions, so it is flagged
							// as moving before the position is published.
							if (posi == 0)
							{
								m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
							}
							UpdatePosition(posi);
							// Any non-zero position is a settled stop: release waiters on the
							// settled event, then report Settled.
							if (posi != 0)
							{
								m_SettledEvent.Set();
								UpdateSettled(posi);
								m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
							}
							break;
					}
					break;
			}
		}

		//----------------------------------------------------------------------------
		/// <summary>Builds the data for the set position command</summary>
		/// <param name="position"/> target position
		//----------------------------------------------------------------------------
		protected virtual byte[] BuildSetPositionCmd(int targetPosition)
		{
			byte[] data = new byte[1];
			// The position is cast to one byte after removing the offset, so values outside 0..255
			// wrap silently.
			data[0] = (byte)(targetPosition-m_PositionOffset);
			return data;
		}

		//----------------------------------------------------------------------------
		/// <summary>Initialisations directly after configuration,  
		/// should be implemented for each hardware component
		/// separately</summary>
		//----------------------------------------------------------------------------
		public override bool InitFromHardware()
		{
			// Nothing is checked against the hardware if the base initialisation already failed.
			if (!base.InitFromHardware())
			{
				return false;
			}
			try
			{
				int nComponents=0;
				// NodeStates of -1 means the node states are not known; in that case the
				// availability check and monitoring start are both skipped.
				if ((nComponents = ((MTBCtrlDeviceREO)m_Device).NodeStates) != -1)
				{
					// Status Bit 'is available' is not set
					if (((nComponents >> m_BaseREOComponent.StatusBitNr) & 0x01) == 0x00)
					{
						// A clear availability bit is recorded as a configuration change and init
						// fails without throwing.
						ConfigurationHasChanged = true;
						TraceConfigChanged("Component available", "false", "true");
						return false;
					}

					// Start monitoring if main switch is on
					if (m_BaseREOComponent.ReadMonitoringIsOn())
					{
						StartMonitoring("MainCtrl");
					}
				}
			}
			catch (Exception fe)
			{
				// Any exception is traced as a configuration change and rethrown as MTBException
				// with the original as inner exception.
				this.ConfigurationHasChanged = true;
				this.TraceConfigChanged("General failure", "", "");
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), 
									   MTBExceptionCode.FinishInitError, 
									   fe);
			}
			return true;
		}

		//---------------------------------------------------------------------------
		/// <summary>Sets the new position of the changer component.</summary>
		/// <param name = "position"/> Target position, absolute or relative
		///                          depending on the mode
		/// <param name = "mode" /> The mode to apply the command
		/// <param name = "timeout"/> The timeout in milliseconds
		/// <returns>true if successful, false otherwise</returns>
		//---------------------------------------------------------------------------
		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			bool		  bRet = false;
			int m_posCmd=-1;

			bRet=base.SetPositionCmd(position,mode,timeout);
			if (!(bRet))
			{
				return false;
			}

			int m_curPos;
			// Without monitoring the cached position may be stale, so the hardware is queried
			// instead.
			if (!base.IsMonitoring)
			{
				m_curPos= ReadPosition();
			}
			else
			{
				m_curPos=m_Position;
			}

			// Calculate target position, check absolute value
			if (((int)mode & (int)MTBCmdSetModes.Relative)>0)
			{
				// A relative move chains onto a pending target if there is one, so several quick
				// relative steps add up rather than each starting from the old position.
				if (m_TargetPosition != int.MinValue)
				{
					m_posCmd = m_TargetPosition + position;
				}
				else
				{
					// A failed read (-1) gives no base for a relative move.
					if (m_curPos == -1)
					{
						return false;
					}
					m_posCmd = m_curPos+position;
				}

				//wrap around
				m_posCmd = m_posCmd % m_MaxPosition;
				// Keeps the result in 1..MaxPosition. With MaxPosition 6, position 5 plus 3 gives
				// 8 % 6 = 2; position 1 minus 1 gives 0, which becomes 6.
				if (m_posCmd <= 0)
				{
					m_posCmd += m_MaxPosition;
				}
			}
			else
			{ 
				// absolute
				m_posCmd = position;
			}

			// Absolute targets are not wrapped, so any value outside 1..MaxPosition is rejected
			// here.
			if ((m_posCmd <= 0) || (m_posCmd > this.MaxPosition))
			{
				return false;
			}

			// Moving to the current position returns false and sends nothing.
			if (m_posCmd == m_curPos)
			{
				return false;
			}

			// Now execute the command...
			m_TargetPosition = m_posCmd;
			this.OnTargetPositionChanged((short)m_posCmd);
			byte[] data = this.BuildSetPositionCmd(m_posCmd);
			int[] retCodes = new int[1];
			if (!m_BaseREOComponent.SendMsg(mode, 25, m_SetPositionCmd, data, null, retCodes))
			{
				return false;
			}

			// Waits for the move or returns at once, depending on the mode and timeout.
			if (!DoSynchronous(mode, timeout))
			{
				return false;
			}
			return true;
		}

		//----------------------------------------------------------------------------
		/// <summary>Reads the current position of the changer component.</summary>
		/// <returns>
		/// The position read, -1 if reading failed</returns>
		//----------------------------------------------------------------------------
		public override int ReadPosition()
		{
			short posNode = -1;

			// With motorisation off there is no node to ask, so the cached position is returned.
			if (m_Motorization == MTBMotorization.None)
			{
				return m_Position;
			}

			object answer;
			int[] retCodes = new int[1];
			retCodes[0] = -1;
			if (!m_BaseREOComponent.SendReadMsg(24, m_ReadPositionCmd, null, out answer, 0, retCodes))
			{
				return -1;
			}

			// Only the first reply byte holds the node position.
			posNode = ((byte[])answer)[0];
			//apply offset
			return posNode+m_PositionOffset;
		}

		//-------------------------------------------------------------------------------------
		/// <summary>
		/// This method overrides the method StartMonitoring, called by its parent class.
		/// </summary>
		/// <param name="clientID"> Unique client ID of monitoring client component
		/// returns  true if successful, else false </param>
		//-------------------------------------------------------------------------------------
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
			{
				return false;
			}

			// Both the base and the REO component must start; the first failure ends the call with
			// false.
			if (!m_BaseREOComponent.StartMonitoring(clientID))
			{
				return false;
			}

			//get actual position
			UpdatePosition(ReadPosition());

			return true;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// This method overrides the method StopMonitoring, called from its parent class
		/// </summary>
		/// <param name="clientID"> Unique client ID of monitoring client component
		/// returns  true if successful, else false </param>
		//---------------------------------------------------------------------
		public override bool StopMonitoring(string clientID)
		{
			if (!base.StopMonitoring(clientID))
			{
				return false;
			}

			// The component is stopped only after the base has stopped successfully.
			if (!m_BaseREOComponent.StopMonitoring(clientID))
			{
				return false;
			}

			return true;
		}

	}

}
