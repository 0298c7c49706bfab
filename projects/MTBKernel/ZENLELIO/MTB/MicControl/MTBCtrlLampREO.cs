using System;
using System.Xml;
using System.Diagnostics;
using BelbeNia;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Implements the MTB lamp component using REO commands
	/// </summary>
	public class MTBCtrlLampREO
		: MTBCtrlCan29Lamp
	{
		public MTBCtrlComponentREO m_BaseREOComponent;

		private int m_LastPosition;

		private MTBOnOff m_Device3200K;

		private MTBOnOff m_DeviceOnOff;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="device">Usually the CAN controller.</param>
		public MTBCtrlLampREO(MTBCtrlDevice device)
			: base(device)
		{
			// The lamp uses a different REO node address from the zoom components.
			m_BaseREOComponent = new MTBCtrlComponentREO(this, 194);
			m_HasRemote = false;
			m_Has3200K = true;
			m_HasOnOff = true;
			m_LastPosition = -1;
			m_Device3200K = MTBOnOff.Off;
			m_DeviceOnOff = MTBOnOff.Off;

			// at this hardware version the halogen lamp is active.
			m_IsActive = true;
			// On/off is available only asynchronously; SetOnOffCmd forces asynchronous mode
			// whatever mode is requested.
			m_AvailableCmdSetModes["SETONOFF"] = MTBCmdSetModes.Async;
		}

		protected override void AnalyseMessage(CZCom_MessageType msgType,
			short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr,
			short PID, Object message)
		{
			// data read to the requested message
			byte[] messageBr = null;
			if (message != System.DBNull.Value)
				messageBr = (byte[])message;
	
			// check if it is a reply to me
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29
				|| sourceAddr != m_Device.CanNodeAddress
				|| cmdNr != m_BaseREOComponent.CmdNr)
			{
				return;
			}

			// check if it is a reply to the command I expect it to be.
			switch (cmdClass)
			{
				case 7:
					break;
				default:
					return;
			}

			switch (cmdSubNr)
			{
				// Two lamps share one node; subcommand 2 belongs to CAN ID 145 and subcommand 3 to
				// 146, and other IDs ignore both.
				case 2:	// position message of the lamp with CAN ID 145
				case 3:	// position message of the lamp with CAN ID 146
					// it's a reply to the other lamp
					if (cmdSubNr == 2 && m_CanID != 145)
						break;

					// it's a reply to the other lamp
					if (cmdSubNr == 3 && m_CanID != 146)
						break;

					// update wait state
					UpdatePosition((int)messageBr[0]);
					// Lamp state is derived from the brightness: 0 means off, anything else means
					// on.
					if (m_Position == 0)
						m_DeviceOnOff = MTBOnOff.Off;
					else
						m_DeviceOnOff = MTBOnOff.On;
					OnOnOffChanged(m_DeviceOnOff);
					m_OnOff = m_DeviceOnOff;

					// Brightness within 4 of 84 counts as the 3200K setting.
					if (MTBTool.IsInRange(m_Position, 84, 4))
					{
						m_Device3200K = MTBOnOff.On;
					}
					else
					{
						m_Device3200K = MTBOnOff.Off;
					}
					On3200KChanged(m_Device3200K);
					m_3200K = m_Device3200K;

					// Each position reply ends a pending command, because the lamp has no separate
					// busy bit.
					m_SettledEvent.Set();
					UpdateSettled(m_Position);
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

					break;
			}
		}
		
		/// <summary>
		/// Initializes the internal state from the given XML node.
		/// </summary>
		/// <param name="node">The XML node with the component configuration.</param>
        /// <param name="toCompare">component to compare</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("InitFromXML", "MTBCtrlLampREO");
				Trace.Indent();
			}
			base.InitFromXML(node, toCompare);

			try
			{
				base.InitSimulationComponent(node, m_Device.SimulationDevice);
			}
			catch (Exception e)
			{
				string msg = MTBResource.Instance.GetResString("errConfigFile");
				throw new MTBException(msg, MTBExceptionCode.ErrConfigFile, e, "LampREO \"" + Name + "\"");
			}
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
				Trace.Unindent();
		}

		/// <summary>
		/// Checks whether the hardware has been configured as in the configuration 
		/// file and initialize the REO component.
		/// </summary>
		/// <returns>The result of the tests.</returns>
		public override bool InitFromHardware()
		{
			if (! base.InitFromHardware())
				return false;

			try
			{
				// check whether the actual configuration is as defined in the XML
				// configuration file.
				int nodeStates;
				if ( (nodeStates = ((MTBCtrlDeviceREO)(m_Device)).NodeStates) != -1)
				{
					// Bit 0 means the device is present; bits 1 and 2 mean the lamps with CAN ID
					// 145 and 146 are present.
					if ( (nodeStates & (1 << 0)) == 0 )
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Device available", "false", "true");
						return false;
					}
					if ( m_CanID == 145
						&& ((nodeStates >> 1) & 1) == 0 )
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Component available", "false", "true");
						return false;
					}
					if ( m_CanID == 146
						&& ((nodeStates >> 2) & 1) == 0 )
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Component available", "false", "true");
						return false;
					}

					if (m_BaseREOComponent.ReadMonitoringIsOn())
						StartMonitoring("MainCtrl");
				}
			}
			catch (Exception e)
			{
				ConfigurationHasChanged = true;
				TraceConfigChanged("General failure", "", "");
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, e);
			}

			return true;
		}

		/// <summary>
		/// Sends a set position command.
		/// </summary>
		/// <remarks>Check position range and update target position.</remarks>
		/// <param name="position">The new position.</param>
		/// <param name="mode">The set position mode.</param>
		/// <param name="timeout">timeout.</param>
		/// <returns>The result of the message send function.</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (! base.SetPositionCmd(position, mode, timeout))
				return false;

			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return false;

			// update target position.
			m_TargetPosition = position;
			OnTargetPositionChanged(position);
			// Brightness is sent as a single byte.
			byte[] parameter = MTBTool.ConvertCan29Data(new object[] { (byte)position });

			if (!m_BaseREOComponent.SendMsg(mode, 25,
				(short)(m_CanID == 145 ? 2 : 3),
				parameter, null, new int[] { -1 }))
				return false;

			if (! DoSynchronous(mode, timeout))
				return false;

			return true;
		}

		public override int ReadPosition()
		{
			byte val = 0;

			if (m_Motorization == MTBMotorization.Manual)
				return m_Position;

			// request state
			object data;

			if (! m_BaseREOComponent.SendReadMsg(24,
				(short)(m_CanID == 145 ? 2 : 3), 
				null, out data, 0, new int[] { -1 }))
				return -1;

			val = ((byte[])data)[0];
			return val;
		}

		protected override bool Set3200KCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			int value = 0;

			if (onOff == MTBOnOff.On)
			{
				value = 84;
				// Remembers the brightness so turning 3200K off can restore it; with none stored,
				// turning it off fails.
				m_LastPosition = m_Position;
			} 
			else if (m_LastPosition >= 0)
			{
				value = m_LastPosition;
			} 
			else
			{
				return false;
			}

			// The state is set to pending before the position command, so the next position reply
			// clears it; if the command fails, no reply may follow, so it is cleared here.
			m_SettledEvent.Reset();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			if (SetPositionCmd(value, mode, timeout))
				return true;
			m_SettledEvent.Set();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			return false;
		}

		protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			int value = 0;

			if (onOff == MTBOnOff.Off)
			{
				value = 0;
				// Stores the brightness before switching off so that switching on can restore it; a
				// lamp already off (brightness 0) keeps the stored one. Turning on with nothing
				// stored fails.
				if (m_Position > 0)
					m_LastPosition = m_Position;
			} 
			else if (m_LastPosition >= 0)
			{
				value = m_LastPosition;
			} 
			else
			{
				return false;
			}

			// As for 3200K: pending until the next position reply, cleared here if the command fails.
			m_SettledEvent.Reset();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			if (SetPositionCmd(value, MTBCmdSetModes.Async, 0))
				return true;
			m_SettledEvent.Set();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			return false;
		}

		/// <summary>
		/// Returns the cached state from the last position reply and does not query the bus.
		/// </summary>
		protected override MTBOnOff Read3200K()
		{
			return m_Device3200K;
		}

		protected override MTBOnOff ReadOnOff()
		{
			return m_DeviceOnOff;
		}

		/// <summary>
		/// Starts monitoring of lamp position and on/off settings for
		/// halogen lamps with FW >= 1.0
		/// </summary>
		/// <param name="clientID"></param>
		/// <returns></returns>
		public override bool StartMonitoring(string clientID)
		{
			if (! base.StartMonitoring(clientID))
				return false;
			
			if (! m_BaseREOComponent.StartMonitoring(clientID))
				return false;

			// Derives on/off and 3200K from the freshly read position in the same way as for
			// monitoring messages.
			UpdatePosition(ReadPosition());
			if (m_Position == 0)
				m_DeviceOnOff = MTBOnOff.Off;
			else
				m_DeviceOnOff = MTBOnOff.On;
			OnOnOffChanged(m_DeviceOnOff);
			m_OnOff = m_DeviceOnOff;

			if (MTBTool.IsInRange(m_Position, 84, 4))
			{
				m_Device3200K = MTBOnOff.On;
			}
			else
			{
				m_Device3200K = MTBOnOff.Off;
			}
			On3200KChanged(m_Device3200K);
			m_3200K = m_Device3200K;

			return true;
		}

		public override bool StopMonitoring(string clientID)
		{
			if (! base.StopMonitoring(clientID))
				return false;
			
			if (! m_BaseREOComponent.StopMonitoring(clientID))
				return false;

			return true;
		}
	}

	/// <summary>
	/// Implements the MTB lamp component using REO commands for Coldlight Sources
	/// </summary>
	public class MTBCtrlColdLightSourceREO
		: MTBCtrlLampREO
	{
		public MTBCtrlColdLightSourceREO(MTBCtrlDevice device)
			: base(device)
		{
		}
	}
}
