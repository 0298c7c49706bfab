using System;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	using MTBTriggerChannelChangedHandler = MTBFluorescenceLEDTriggerChannelChangedHandler;
	using MTBPulseDurationChangedHandler = MTBFluorescenceLEDPulseDurationChangedHandler;

	public class MTBCtrlFluorescenceLED : MTBCtrlCan29Lamp, IMTBFluorescenceLED
	{

		#region Declarations

		/// <summary>
		/// Log4Net logger.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		// A global object that will be used to synchronize the use of the commands with 
		// multiple threads.
		private static object m_CommandSynchronizer = new object();

		// CAN command class used for read requests.
		private const short cCanCmdClassRead = 24;
		// CAN command class used for write requests.
		private const short cCanCmdClassWrite = 25;
		// CAN command number for port parameters.
		private const short cCanCmdNrPortParam = 178;

		public event MTBPulseDurationChangedHandler MTBPulseDurationChangedEvent;
        public event MTBTriggerChannelChangedHandler MTBTriggerChannelChangedEvent;

		private MTBCtrlComponentFluorescenceLED m_BaseFluorescenceLEDComponent;

		// Wavelength for this component as read from the hardware component.
		// This informatin is read only and described in the devcie itself.
		private int m_Wavelength;

		// PulseDuration as read from the component, it is configurable onlye.
		private UInt32 m_PulseDuration;

		// TriggerChannel as read from the component, it is configurable onlye.
		private Byte m_TriggerChannel;

		// Descrition of the Excitation filter defined in the configuration file only
		private String m_ExcitationFilterName;
		// Lower value is CANformated array index[0]
		private Int16 m_ExcitationFilterWavelengthLow;
		// Higher value is CANformated array index[1]
		private Int16 m_ExcitationFilterWavelengthHigh;
		#endregion


		/// <summary>
		/// Create a new instance of MTBCtrlFluorescenceLED.
		/// </summary>
		/// <param name="device">The device that controls the position of the new component.</param>
		public MTBCtrlFluorescenceLED(MTBCtrlDevice device)
			: base(device)
		{
			// The component helper receives this instance, so it must be created before any status
			// or monitoring call.
			m_BaseFluorescenceLEDComponent = new MTBCtrlComponentFluorescenceLED(this);

            m_LampType = MTBLampType.FluorescenceLED;
            m_HasRemote = false;
            m_Has3200K = false;
            m_HasOnOff = true;
		}


		#region MTBCtrlCan Members

		/// <summary>
		/// Analyses a received CAN message.
		/// </summary>
		/// <remarks>
		/// If the message fits to the current component and needs some 
		/// processing, then this might be done within this method.
		/// </remarks>
		/// <param name="msgType">The message type.</param>
		/// <param name="destAddr">The CAN destination address.</param>
		/// <param name="sourceAddr">The CAN source address.</param>
		/// <param name="cmdClass">The CAN command class.</param>
		/// <param name="cmdNr">The CAN command number.</param>
		/// <param name="cmdSubNr">The CAN command sub number.</param>
		/// <param name="PID">The CAN message PID.</param>
		/// <param name="message">The CAN message itself.</param>
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			Byte[] messageBytes = null;
            if (message != DBNull.Value)
            {
                messageBytes = (byte[])message;
            }
			// DBNull and empty payloads are ignored, so every later index into messageBytes can
			// rely on at least byte 0 being present.
			if (messageBytes == null || messageBytes.Length == 0)
			{
				return;
			}

			// Check that message is addressed to this component.
			// This component is also addressed if the sender has broadcasted 
			// the message. A status messge to a read request from an
			// other software module also fits.
			if ((messageBytes[0] != m_CanID && messageBytes[0] != (Byte)EDevAddr.Broadcast) ||
				(msgType != CZCom_MessageType.CZCom_MessageType_CAN29 &&
				 msgType != CZCom_MessageType.CZCom_MessageType_CAN29) ||
				(sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress) ||
				(cmdNr != (Int16)ECmdNr.PortParam))
			{
				return;
			}
			if (cmdClass == (Int16)ECmdClass.SpecialPeripherie)
			{
				// Commamd Class SpecialPeripherie (7):
				switch (cmdSubNr)
				{
					case (Int16)ECmdSpecialPeripherie.Temp:	//0x02
					case (Int16)ECmdSpecialSubClass.LampFLED05MireTempStatus: //0x05
						// Nothing to do on Temperature updates
						break;

					case (Int16)ECmdSpecialPeripherie.Posi: //0x01
						int position = MTBTool.ConvertCan29Short(messageBytes, 1);
						this.UpdatePosition(position);
						break;

					case (Int16)ECmdSpecialSubClass.LampFLED05MireSpeed:	//0x03
						UInt32 speed = MTBTool.ConvertCan29ULong(messageBytes, 1);
						// The change event is raised before the field is updated, because
						// OnPulseDurationChanged compares against the old m_PulseDuration to skip
						// repeated values. If these two lines are swapped, the event never fires.
						OnPulseDurationChanged(speed);
                        m_PulseDuration = speed;
						break;

                    case (Int16)ECmdSpecialSubClass.LampFLED05MireRef://0x04
                        // indicate if we are on or off
                        bool toOn = (messageBytes[1] == 2);
                        // The event is raised before m_OnOff is assigned, so any duplicate check
                        // inside OnOnOffChanged still sees the previous state.
                        OnOnOffChanged(toOn ? MTBOnOff.On : MTBOnOff.Off);
                        m_OnOff = toOn ? MTBOnOff.On : MTBOnOff.Off;
						break;

					case (Int16)ECmdSpecialSubClass.LampFLED05MireTriggerChannel://0x06
						Byte trigChan = messageBytes[1];
						// The event is raised before the field is assigned, because
						// OnTriggerChannelChanged returns early when the value equals
						// m_TriggerChannel.
						OnTriggerChannelChanged(trigChan);
						m_TriggerChannel = trigChan;
						break;

					case (Int16)ECmdSpecialSubClass.DevStatus://0x41
						m_BaseFluorescenceLEDComponent.ProcessStatus(
							MTBTool.ConvertCan29Long(messageBytes, 1));
						break;

					default:
						break;
				}	// switch (cmdSubNr)		
			}
			else if (cmdClass == (Int16)ECmdClass.Activator)
			{
				// Commamd Class Activator (9):
				switch (cmdSubNr)
				{
					case (Int16)ECmdActivator.Posi://0x01
					case (Int16)ECmdActivator.PosiError://0x81
						// The settled event is signalled before the position is applied so that a
						// synchronous waiter is released even when the reply carries an error.
						m_SettledEvent.Set();
						short position = MTBTool.ConvertCan29Short(messageBytes, 1);
						// Short replies with no error field (fewer than 5 bytes) count as success.
						// On an error the last known m_Position is kept instead of the reported
						// one.
						bool noError = ((messageBytes.Length < 5) ||
							(MTBTool.ConvertCan29Short(messageBytes, 3) == (Int16)ECommand.OK));
						if (!noError)
						{
							HandleCan29Error(MTBTool.ConvertCan29UShort(messageBytes, 3), (uint)0);
						}
						this.UpdateSettled(noError ? position : m_Position);
						m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
						break;

					case (Int16)ECmdActivator.Ref://0x04
					case (Int16)ECmdActivator.RefError://0x84
						// A value of 2 in byte 1 means "on". Any other value is taken as off.
						bool toOn = (messageBytes[1] == 2);
						// The result code starts at byte 2 here, not byte 3, because the on/off
						// state takes only one byte. A reply shorter than 4 bytes counts as
						// success.
						if (messageBytes.Length < 4 || MTBTool.ConvertCan29Short(messageBytes, 2) == (Int16)ECommand.OK)
						{
							OnOnOffChanged(toOn ? MTBOnOff.On : MTBOnOff.Off);
							m_OnOff = toOn ? MTBOnOff.On : MTBOnOff.Off;
						}
						else
						{
							HandleCan29Error(MTBTool.ConvertCan29UShort(messageBytes, 2), (uint)0);
						}
						m_SettledEvent.Set();
						m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
						break;

					case (Int16)ECmdActivator.StepBw:	//0x10 Reset filterwheel
					case (Int16)ECmdActivator.StepBwError://0x90
						bool noErrorStepBw = ((messageBytes.Length < 4) ||
							(MTBTool.ConvertCan29Short(messageBytes, 2) == (Int16)ECommand.OK));
						if (!noErrorStepBw)
						{
							HandleCan29Error(MTBTool.ConvertCan29UShort(messageBytes, 2), (uint)0);
						}
						m_SettledEvent.Set();
						m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
						break;
				}	// switch (cmdSubNr)		
			}
		}


		/// <summary>
		/// This class is called when an error was received.
		/// </summary>
		/// <param name="errorCode">The errorcode from the component</param>
		/// <param name="data">There is no data available in case of an error.</param>
		/// <returns>True if an error occurred and is not blocking to continue with the command function.</returns>
		protected bool HandleCan29Error(UInt16 errorCode, object data)
		{
			if (errorCode != (Int16)ECommand.OK)
			{
				// Check Invalid Data returned by the component
				string errorMsg;
				MTBExceptionCode errCode = GetMTBExceptionCode(errorCode, out errorMsg);
				if (errCode != MTBExceptionCode.NoError)
				{
					OnMTBError(errCode, errorMsg);
				}
			}
			// The result is true for any non-OK code, even when GetMTBExceptionCode maps it to
			// NoError and no error is raised.
			return errorCode != (Int16)ECommand.OK;
		}

		/// <summary>
		/// Return the error code byte of the CAN status message 
		/// </summary>
		/// <param name="errorCode">Value of CAN status message</param>
		/// <param name="errorMsg">Error message of this MTB component</param>
		private MTBExceptionCode GetMTBExceptionCode(UInt16 errorCode, out string errorMsg)
		{
			MTBExceptionCode exCode;
			string resString;
			// Only the low byte carries the error code. For example 0x1200 counts as OK, while
			// 0x0012 reports "0x12".
			if ((errorCode & 0xFF) == (UInt16)ECommand.OK)
			{
				resString = string.Empty;
				exCode = MTBExceptionCode.NoError;
			}
			else
			{
				resString = MTBResource.Instance.GetResString("errFromDevice");
				exCode = MTBExceptionCode.ExtApp;
			}
			// The resource string is expected to take the hex code as placeholder {0}. For OK, an
			// empty format string yields an empty message.
			errorMsg = string.Format(resString, string.Format("0x{0:X2}", (errorCode & 0xFF)));
			return exCode;
		}

		/// <summary>
		/// Read input information 1..3
		/// </summary>
		/// <param name="infoID">Information ID</param>
		/// <returns>The device human readable information if read is ok,
		/// otherwise an empty string</returns>
		private string ReadInformation(Byte infoID)
		{
			object result;
			byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID, infoID);
			if (!SendReadMessage(cCanCmdClassRead,
				cCanCmdNrPortParam, (short)ECmdSpecialPeripherie.Info,
				destData, out result))
			{
				return string.Empty;
			}
			Byte[] messageBytes = (Byte[])result;
			// The readable text starts at byte 2, after the CAN ID and the info ID echoed in the
			// reply.
			return MTBTool.ConvertCan29String(messageBytes, 2);
		}



		/// <summary>
		/// Read wavelength
		/// </summary>
		/// <returns>The wavelength if read is ok, othwerwise 0</returns>
		private int ReadWavelength()
		{
			string result = ReadInformation((Byte)EDeviceInformation.Wavelength);
			if (string.IsNullOrEmpty(result))
			{
				return 0;
			}
			// A non-numeric reply throws a FormatException. When this runs during
			// InitFromHardware, that exception surfaces as an InitFromHW MTBException.
			return Int32.Parse(result);
		}

		/// <summary>
		/// Read PulseDuration
		/// </summary>
		/// <returns>The PulseDuration if read is ok, otherwise 0</returns>
		private UInt32 ReadPulseDuration()
		{
			object result;
			byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID);
			if (!SendReadMessage(cCanCmdClassRead,
				cCanCmdNrPortParam, (short)ECmdSpecialSubClass.LampFLED05MireSpeed,
				destData, out result))
			{
				return 0;
			}
			Byte[] messageBytes = (Byte[])result;
			return MTBTool.ConvertCan29ULong(messageBytes, 1);
		}

		/// <summary>
		/// Set PulseDurationCmd
		/// </summary>
		/// <param name="duration">Pulse duration in ms.</param>
		/// <returns>True if command was successful, otherwise false.</returns>
		private bool SetPulseDurationCmd(UInt32 duration)
		{
			byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID, duration);
			object result;
			bool ok = SendReadMessage(cCanCmdClassWrite,
				cCanCmdNrPortParam, 
				(short)(m_IsLocked ? (short)ECmdSpecialSubClass.LampFLED05MireLockSpeedWr : (short)ECmdSpecialSubClass.LampFLED05MireSpeed),
				destData, out result);          
			if (ok)
			{
				Byte[] messageBytes = (Byte[])result;
				if (messageBytes.Length >= 7)
				{
					HandleCan29Error(MTBTool.ConvertCan29UShort(messageBytes, 5), null);
				}
			}
			return ok;
		}

		/// <summary>
		/// OnPulseDurationChanged
		/// </summary>
		/// <param name="duration">The pulse duration.</param>
		private void OnPulseDurationChanged(UInt32 duration)
		{
			// Unchanged values raise no event. This relies on callers assigning m_PulseDuration
			// only after calling this method.
			if (duration == m_PulseDuration)
			{
				return;
			}
			if (MTBPulseDurationChangedEvent != null)
			{
				foreach (MTBPulseDurationChangedHandler myEvent in MTBPulseDurationChangedEvent.GetInvocationList())
				{
					try
					{
                        // Each subscriber is invoked separately, so a subscriber that throws while
                        // being dispatched is removed without stopping delivery to the others.
                        AsyncHelper.FireAndForget(m_UniqueName, myEvent, new object[] { duration });
					}
					catch (Exception eAny)
					{
						MTBPulseDurationChangedEvent -= myEvent;

						AsyncHelper.TraceEventException(eAny, MTBPulseDurationChangedEvent);
					}
				}
			}
		}

        /// <summary>
        /// Read TriggerChannel
        /// </summary>
        /// <returns>The TriggerChannel if read is ok, otherwise 0</returns>
        private byte ReadTriggerChannel()
        {
            object result;
            byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID);
            if (!SendReadMessage(cCanCmdClassRead,
                cCanCmdNrPortParam, (short)ECmdSpecialSubClass.LampFLED05MireTriggerChannel,
                destData, out result))
            {
                return 0;
            }
            Byte[] messageBytes = (Byte[])result;
            return messageBytes[1];
        }

        /// <summary>
        /// Set TriggerChannelCmd
        /// </summary>
        /// <param name="triggerChannelNumber">The trigger channel to use.</param>
        /// <returns>True if command was successful, otherwise false.</returns>
        private bool SetTriggerChannelCmd(byte triggerChannelNumber)
        {
            byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID, triggerChannelNumber);
            object result;
            bool ok = SendReadMessage(cCanCmdClassWrite,
                cCanCmdNrPortParam, 
                (short)ECmdSpecialSubClass.LampFLED05MireTriggerChannel,
                destData, out result);
            if (ok)
            {
                Byte[] messageBytes = (Byte[])result;
                if (messageBytes.Length >= 4)
                {
                    // The error field sits at byte 2 because the trigger channel takes only one
                    // byte, at byte 1.
                    HandleCan29Error(MTBTool.ConvertCan29UShort(messageBytes, 2), null);
                }
            }
            return ok;
        }

        /// <summary>
        /// OnTriggerChannelChanged
        /// </summary>
        /// <param name="trigChan">The TriggerChannel.</param>
        private void OnTriggerChannelChanged(byte trigChan)
        {
            if (trigChan == m_TriggerChannel)
            {
                return;
            }
            if (MTBTriggerChannelChangedEvent != null)
            {
                foreach (MTBTriggerChannelChangedHandler myEvent in MTBTriggerChannelChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, myEvent, new object[]{trigChan});
                    }
                    catch (Exception eAny)
                    {
                        MTBTriggerChannelChangedEvent -= myEvent;

                        AsyncHelper.TraceEventException(eAny, MTBTriggerChannelChangedEvent);
                    }
                }
            }
        }
		#endregion


		#region MTBCtrlBase Members

		// Descendant members are ordered as follows at public interface:
		//
		// Public properties
		// public methods

		/// <summary>
		/// Initializes this instance from the appropriate section of the 
		/// MTB configuration file.
		/// </summary>
		/// <remarks>
		/// This method must be called before UpdateParam () because of missing 
		/// acquaintance with the component.
		/// After instantiating MTBCtrlComponent* call 
		/// InitFromXML() and then UpdateParam()
		/// </remarks>
		/// <param name="node">The node that contains the current component param.</param>
		/// <param name="toCompare">Compare init is true.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}

			// The base class is initialized first, so Name and CanID are available to the error
			// text and to the simulation setup below.
			base.InitFromXML(node, toCompare);
			try
			{
				XmlNode subnode = node["EmissionFilter"];

				if (subnode != null)
				{
					XmlNode el = subnode["Element"];

					// When EmissionFilter is present, an Element child with a Name attribute is
					// required. If it is absent, a NullReferenceException is thrown, which is
					// rethrown as a ConfigFile exception.
					m_ExcitationFilterName = MTBResource.Instance.GetComponentName(el.Attributes["Name"].InnerXml);

					subnode = el["ExcitationLow"];
					if (subnode != null)
					{
						// Int16.Parse throws on text that is not numeric or out of range, and this
						// too is reported as a configuration error.
						m_ExcitationFilterWavelengthLow = Int16.Parse(subnode.InnerXml);
					}


					subnode = el["ExcitationHigh"];
					if (subnode != null)
					{
						m_ExcitationFilterWavelengthHigh = Int16.Parse(subnode.InnerXml);
					}
				}
				// read optional values if there
				InitSimulationComponent(node, m_Device.SimulationDevice, this.CanID.ToString());
			}
			catch (Exception eAny)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, eAny, "LampFluorescenceLED \"" + this.Name + "\"");
			}
		}


		/// <summary>
		/// Initializes this from the real hardware device.
		/// </summary>
		/// <returns>True if initializing successful, otherwise false.</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
			{
				return false;
			}

			try
			{
				int state = 0; 
				int cmdWord = 0;
				bool ok = m_BaseFluorescenceLEDComponent.ReadStatus(out state);
                if (ok)
                {
                    // Each LED has a three-bit group in the status word, starting at bit 8, and
                    // the lowest bit of a group means "LED available". For example CAN ID 1 tests
                    // bit 8, CAN ID 2 tests bit 11 and CAN ID 3 tests bit 14.
                    int mask = 8 + ((m_CanID - 1) * 3);
                    if ((state & (1 << mask)) == 0)
                    {
                        ConfigurationHasChanged = true;
                        TraceConfigChanged("LED" + m_CanID + " not available on hardware but configured", "Status bit for 'LED available' not set", "Status bit for 'LED available' set");
                        return false;
                    }
                    ok = m_BaseFluorescenceLEDComponent.ReadMonitoringStatus(out cmdWord);
                }
                if (ok)
                {
					// In streaming mode, status arrives through monitoring. Otherwise the status
					// word read above is processed once here.
					if (cmdWord == (int)EMonitorCmdWord.CmdStreaming)
					{
						StartMonitoring("MainCtrl");
					}
					else
					{
						m_BaseFluorescenceLEDComponent.ProcessStatus(state);
					}
				}
                // A status of -1 is treated like a failed read, so the component is flagged as
                // changed configuration and initialization fails.
                if (!ok || state == -1)
                {
                    // Command could not be processed because of missing windows service
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
				m_sName = ReadInformation((Byte)EDeviceInformation.DeviceName);
				m_Wavelength = ReadWavelength();
			}
			catch (Exception eAny)
			{
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
										MTBExceptionCode.ControlWareMissMatch, eAny);
			}
			return true;
		}


		/// <summary>
		/// Set Position
		/// </summary>
		/// <remarks>
		/// Sends a command to the hardware, that the component shall be moved to
		/// a new position.
		/// </remarks>
		/// <param name="position">The final position of the component.</param>
		/// <param name="mode">Defines if method is synchronous or not and if it shall be queued in the pipeline or not.</param>
		/// <param name="timeout">Is only evaluated if <see cref="MTBCmdSetModes.Synchronous"/> is set. If <see cref="SynchronousTimeoutInf"/> the method waits endless for the command to be affected, otherwise the timeout is in milliseconds.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
			{
				return false;
			}

			// Positions outside the AD value range are rejected without sending anything.
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
			{
				return false;
			}

			// Older device firmware cannot take a second command while one is queued. Commands are
			// therefore serialized through a static lock shared by every instance.
			if (m_Device.ApplicationVersion < 2.0)
			{
				bool ok = false;
				// A version confilict exists between FL LED 2 reg component and
				// MTBMmCtrlz4 device and it crashes when a second command is sent
				// within a CAN30 is in queue
				lock (m_CommandSynchronizer)
				{
					ok = SetPositionCmd2(position, mode, timeout);
				}
				return ok;
			}

			return SetPositionCmd2(position, mode, timeout);
		}

		/// <summary>
		/// Set Position
		/// </summary>
		/// <remarks>
		/// Sends a command to the hardware, that the component shall be moved to
		/// a new position.
		/// </remarks>
		/// <param name="position">The set position.</param>
		/// <param name="mode">Defines if method is synchronous or not and if it shall be queued in the pipeline or not.</param>
		/// <param name="timeout">Is only evaluated if <see cref="MTBCmdSetModes.Synchronous"/> is set. If <see cref="SynchronousTimeoutInf"/> the method waits endless for the command to be affected, otherwise the timeout is in milliseconds.</param>
		/// <returns>True if successful, otherwise false.</returns>
		private bool SetPositionCmd2(int position, MTBCmdSetModes mode, int timeout)
		{
			// The target is recorded and announced before sending, so clients see the requested
			// position even if the send then fails.
			m_TargetPosition = position;
			OnTargetPositionChanged(position);
			byte[] destData = MTBTool.ConvertCan29Data((Byte)m_CanID, (short)position);

			if (!SendMessage(cCanCmdClassWrite,
				cCanCmdNrPortParam, 
				(short)(m_IsLocked ? (short)ECmdActivator.PosiLock : (short)ECmdActivator.Posi),
				destData))
			{
				return false;
			}
			return DoSynchronous(mode, timeout);
		}

		/// <summary>
		/// Read the current Position
		/// Cmd: Command issued via CAN bus
		/// </summary>
		/// <returns>The current position.</returns>
		public override int ReadPosition()
		{
			// A fixed component is never queried; the cached position is returned.
			if (m_Motorization == MTBMotorization.Manual)
			{
				return m_Position;
			}
			object result;
			byte[] destData = { (Byte)m_CanID };
			if (!SendReadMessage(cCanCmdClassRead,
					cCanCmdNrPortParam, (short)ECmdActivator.Posi,
					destData, out result))
			{
				// -1 signals a failed read to callers such as StartMonitoring.
				return -1;
			}
			Byte[] messageBytes = (Byte[])result;
			return MTBTool.ConvertCan29Short(messageBytes, 1);
		}


		/// <summary>
		/// Sets the state of this on / off component.
		/// </summary>
		/// <remarks>
		/// Gets the new on / of state and sends it to the component
		/// </remarks>
		/// <param name="onOff">On /Off state</param>
		/// <param name="mode">Defines if method is synchronous or not and if it shall be queued in the pipeline or not.</param>
		/// <param name="timeout">Is only evaluated if <see cref="MTBCmdSetModes.Synchronous"/> is set. If <see cref="SynchronousTimeoutInf"/> the method waits endless for the command to be affected, otherwise the timeout is in milliseconds.</param>
		/// <returns>
		/// Depending of success of the command.
		/// </returns>
		protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			if (m_Device.ApplicationVersion < 2.0)
			{
				bool ok = false;
				// A version confilict exists between FL LED 2 reg component and
				// MTBMmCtrlz4 device and it crashes when a second command is sent
				// within a CAN30 is in queue
				lock (m_CommandSynchronizer)
				{
					ok = SetOnOffCmd2(onOff, mode, timeout);
				}
				return ok;
			}

			return SetOnOffCmd2(onOff, mode, timeout);
		}

		/// <summary>
		/// Sets the state of this on / off component.
		/// </summary>
		/// <remarks>
		/// Gets the new on / of state and sends it to the component
		/// </remarks>
		/// <param name="onOff">On /Off state</param>
		/// <param name="mode">Defines if method is synchronous or not and if it shall be queued in the pipeline or not.</param>
		/// <param name="timeout">Is only evaluated if <see cref="MTBCmdSetModes.Synchronous"/> is set. If <see cref="SynchronousTimeoutInf"/> the method waits endless for the command to be affected, otherwise the timeout is in milliseconds.</param>
		/// <returns>
		/// Depending of success of the command.
		/// </returns>
		private bool SetOnOffCmd2(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			// The settled event is reset and the component marked busy before sending. Otherwise a
			// reply that arrives quickly could be lost, or a waiter could be released early. The
			// busy state is cleared on send failure or when the Ref reply arrives.
			m_SettledEvent.Reset();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			byte[] destData = { (Byte)m_CanID, (onOff == MTBOnOff.On) ? (Byte)EParam.Enable :
				(Byte)EParam.Disable };
			if (!SendMessage(cCanCmdClassWrite,
					cCanCmdNrPortParam,
					(short)(m_IsLocked ? (short)ECmdActivator.RefLock : (short)ECmdActivator.Ref),
					destData))
			{
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}
			return DoSynchronous(mode, timeout);
		}

		/// <summary>
		/// Read the current state of this on / off component.
		/// </summary>
		/// <remarks>
		/// Send a request to MtbHwDataCenter to read on / off state
		/// </remarks>
		protected override MTBOnOff ReadOnOff()
		{
			object result;
			byte[] destData = { (Byte)m_CanID };
			if (!SendReadMessage(cCanCmdClassRead, cCanCmdNrPortParam,
				(short)ECmdActivator.Ref, destData, out result))
			{
				// A failed read is reported as Off, not as an error.
				return MTBOnOff.Off;
			}
			Byte[] messageBytes = (Byte[])result;
			if (messageBytes[1] != (Byte)EParam.Enable)
			{
				return MTBOnOff.Off;
			}
			return MTBOnOff.On;
		}


		/// <summary>
		/// Start monitoring this component.
		/// </summary>
		/// <remarks>
		/// Do polling and update display and other controls permanently.
		/// </remarks>
		/// <param name="clientID">Client identifier to this call one (e.g. the caller's TCP/IP port).</param>
		/// <returns>True if successful, otherwise false.</returns>
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
			{
				return false;
			}

			if (!m_BaseFluorescenceLEDComponent.StartMonitoring(clientID))
			{
				return false;
			}
			// After monitoring starts, position, status and on/off state are read once, so clients
			// receive the current values instead of waiting for the next change.
			UpdatePosition(ReadPosition());

			int state;
			if (!m_BaseFluorescenceLEDComponent.ReadStatus(out state))
			{
				return false;
			}
			m_BaseFluorescenceLEDComponent.ProcessStatus(state);

			MTBOnOff onOff = ReadOnOff();
			OnOnOffChanged(onOff);
			// The on/off event is raised before m_OnOff is assigned, to match the order used in
			// AnalyseMessage.
			m_OnOff = onOff;
			return true;
		}


		/// <summary>
		/// Stop monitoring this component.
		/// </summary>
		/// <remarks>
		/// Fall back to previous polling settings except for requests from 
		/// UpdateParam() method.
		/// </remarks>
		/// <param name="clientID">Client identifier to this call one (e.g. the caller's TCP/IP port).</param>
		/// <returns>True if successful, otherwise false.</returns>
		public override bool StopMonitoring(string clientID)
		{
			if (!base.StopMonitoring(clientID))
			{
				return false;
			}

			if (!m_BaseFluorescenceLEDComponent.StopMonitoring(clientID))
			{
				return false;
			}
			return true;
		}
		#endregion MTBCtrlBase members

		#region MTBCtrlContinual members

		/// <summary>
		/// Locks this instance.
		/// </summary>
		/// <param name="clientID">The client identifier.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public override bool Lock(string clientID)
		{
			return m_BaseFluorescenceLEDComponent.Lock(clientID);
		}


		/// <summary>
		/// Unlocks this instance.
		/// </summary>
		/// <param name="clientID">The client identifier.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public override bool Unlock(string clientID)
		{
			return m_BaseFluorescenceLEDComponent.Unlock(clientID);
		}


		#endregion MTBCtrlContinual members

		#region MTBCtrlFluorescenceLED

		// Properties

		/// <summary>
		/// Returns the Wavelength (nm) fixed defined in device itself.
		/// </summary>
		/// <returns>The wavelength in nm as read from the device, otherwise 0.</returns>
		public short Wavelength
		{
			get
			{
				// The value is truncated to Int16. This is 0 if the read failed or
				// InitFromHardware has not run.
				return (Int16)m_Wavelength;
			}
		}

		/// <summary>
		/// Read PulseDuration
		/// </summary>
		/// <remarks>
		/// Factory access is required for writing
		/// </remarks>
		/// <returns>The pulse duration in ms.</returns>
		public uint GetPulseDuration()
		{
			// Either get or set accessibility allows both reading and writing here.
			if ((Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
											MTBExceptionCode.NotControllable);
			}

			// When not monitoring, the device is queried on every call. While monitoring, the
			// cached value kept current by AnalyseMessage is returned.
			if (!IsMonitoring)
			{
				UInt32 current = ReadPulseDuration();
				OnPulseDurationChanged(current);
				m_PulseDuration = current;
			}
			return m_PulseDuration;
		}

		/// <summary>
		/// SetPulseDuration.
		/// </summary>
		/// <remarks>
		/// Factory access is required for writing
		/// </remarks>
		/// <param name="duration">Pulse duration in ms.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool SetPulseDuration(UInt32 duration)
		{
			if ((Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
											MTBExceptionCode.NotControllable);
			}

			// Without a client ID, any active lock blocks the write, including one held by the
			// caller.
			if (IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
											MTBExceptionCode.Locked);
			}

			return SetPulseDurationCmd(duration);
		}

		/// <summary>
		/// SetPulseDuration.
		/// </summary>
		/// <param name="clientID">Client identifier to this call one (e.g. the caller's TCP/IP port).</param>
		/// <param name="duration">Pulse duration in ms.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool SetPulseDuration(string clientID, uint duration)
		{
			if ((Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			}

			// The lock owner may write; only other clients are refused.
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBExceptionCode.WrongLockingID);
			}
			return SetPulseDurationCmd(duration);
		}

        #endregion MTBCtrlFluorescenceLED

        #region MTBCtrlFluorescenceLED

        /// <summary>
        /// SetTriggerChannel
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public bool SetTriggerChannel(byte triggerChannelNumber)
        {
            if ((Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // This setter applies no lock check, unlike the pulse duration setters.
            return SetTriggerChannelCmd(triggerChannelNumber);
        }

        /// <summary>
        /// GetTriggerChannel
        /// </summary>
        /// <returns>Returns the used trigger channel.</returns>
        public Byte GetTriggerChannel()
        {
            if ((Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // Reads from the device only when not monitoring. Otherwise the value cached from
            // status messages is returned.
            if (!IsMonitoring)
            {
                Byte current = ReadTriggerChannel();
                OnTriggerChannelChanged(current);
                m_TriggerChannel = current;
            }
            return m_TriggerChannel;
        }

        /// <summary>
        /// Return emission wave length mapped inside this component
        /// </summary>
        /// <param name="name"> Name of given filter</param>
        /// <param name="wavelengthLow"> Excitation lower wavelength</param>
        /// <param name="wavelengthHigh"> Excitation upper wavelength</param>
        public void GetExcitationFilter(
            out String name, out Int16 wavelengthLow, out Int16 wavelengthHigh)
        {
            // These fields are null or 0 when the configuration has no EmissionFilter entry.
            name = m_ExcitationFilterName;
            wavelengthLow = m_ExcitationFilterWavelengthLow;
            wavelengthHigh = m_ExcitationFilterWavelengthHigh;
        }
		#endregion
	}
}
