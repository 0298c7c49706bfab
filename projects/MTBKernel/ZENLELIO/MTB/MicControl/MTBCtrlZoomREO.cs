using System;
using BelbeNia;
using System.Xml;
using System.Diagnostics;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// The MTBCtrlZoomREO class implements the IMTBZoom interface and 
	/// provides initialization and control of the zoom component.
	/// </summary>
	public class MTBCtrlZoomREO
		:	MTBCtrlCan29Servo,
			IMTBZoom
	{
		/// <summary>
		/// Vignetting free limit (AD value), for zooms that report one (as MTBCtrlZoom).
		/// </summary>
		protected bool m_HasVignettingFreeLimit;
		protected int m_VignettingFreeLimit;

		protected virtual int ReadVignettingFreeModeLimit()
		{
			return 0;
		}

		protected void UpdateVignettingFreeLimit(int limit)
		{
			m_VignettingFreeLimit = limit;
		}

		/// <summary>
		/// The REO component used to send the zoom commands and to manage
		/// the status bit monitoring.
		/// </summary>
		public MTBCtrlComponentREO m_BaseREOComponent;

		/// <summary>
		/// coupled zoom component
		/// </summary>
		public MTBCtrlCoupledZoomREO m_CoupledZoom;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="device">Usually the CAN controller.</param>
		public MTBCtrlZoomREO(MTBCtrlDevice device)
			: base(device)
		{
			// The node addresses differ by the status bit number, which the subclasses set after
			// this constructor has run.
			m_BaseREOComponent = new MTBCtrlComponentREO(this, 160);
		}

		/// <summary>
		/// Each command first makes the coupled zoom component drive this zoom; the number passed
		/// is the status bit minus 1.
		/// </summary>
		private void SelectThis()
		{
			if (m_CoupledZoom == null)
				return;
			m_CoupledZoom.SelectZoom(m_BaseREOComponent.StatusBitNr - 1);
		}

		private bool ReadZoomRange(out int minADObservation, out int maxADObservation,
			out int minADIllumination, out int maxADIllumination)
		{
			// int.MinValue marks the ranges as unread when the read fails.
			minADObservation = int.MinValue;
			maxADObservation = int.MinValue;
			minADIllumination = int.MinValue;
			maxADIllumination = int.MinValue;

			// an get the actual state from hardware
			object data;

			if (! m_BaseREOComponent.SendReadMsg(24, 15, null, out data, 0, new int[] { -1 }))
				return false;

			byte[] bytes = (byte[]) data;
			minADObservation = MTBTool.ConvertCan29UShort(bytes, 0);
			maxADObservation = MTBTool.ConvertCan29UShort(bytes, 2);
			// Older replies carry only the observation range (4 bytes); the illumination zoom then
			// uses the same range.
			if (bytes.Length >= 8)
			{
				minADIllumination = MTBTool.ConvertCan29UShort(bytes, 4);
				maxADIllumination = MTBTool.ConvertCan29UShort(bytes, 6);
			}
			else
			{
				minADIllumination = minADObservation;
				maxADIllumination = maxADObservation;
			}

			return true;
		}

		/// <summary>
		/// Gets and updates zoom range. The range is depending on the selected coupled zoom
		/// component.
		/// </summary>
		/// <returns>true if executed</returns>
		public bool GetZoomRange()
		{
			// read wide zoom message with minAD and maxAD of observation and illumination zoom
			int minADObservation, maxADObservation, minADIllumination, maxADIllumination;
			if (! ReadZoomRange(out minADObservation, out maxADObservation,
				out minADIllumination, out maxADIllumination))
			{
				return false;
			}

			// set observation or illumination zoom range
			if (m_BaseREOComponent.StatusBitNr == MTBCtrlObservationZoomREO.StatusBitNr)
			{
				m_MinPositionADValue = minADObservation;
				m_MaxPositionADValue = maxADObservation;
			}
			else
			{
				m_MinPositionADValue = minADIllumination;
				m_MaxPositionADValue = maxADIllumination;
			}

			// The scale maps AD values to magnification by dividing by 1000, e.g. AD 2500 gives
			// 2.5.
			m_PositionScales[""].SetScale(m_MinPositionADValue, m_MaxPositionADValue,
				m_MinPositionADValue / 1000f, m_MaxPositionADValue / 1000f);

			return true;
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
				case 6:	// position message
					// The position reply holds both zooms: observation at byte 0, illumination at
					// byte 2.
					UpdatePosition( MTBTool.ConvertCan29Short(messageBr,
						  m_BaseREOComponent.StatusBitNr == MTBCtrlObservationZoomREO.StatusBitNr
							? 0	// observation negative offset
							: sizeof(ushort)));	// illumination negative offset

					break;

				case 1:	// status bit monitoring message
				{
					// if it was previously busy ....
					bool bBusyState = IsBusy;

					// status reflects status on zoom component
					bool zoomIsBusy = ((messageBr[0] & (1 << 3)) >= (1 << 3));

					if (! zoomIsBusy)
					{
						// .... and now not busy, then set synchronous event.
						if (bBusyState)
						{
							// Settled is signalled only on a busy-to-idle change, so repeated idle
							// messages do not fire it again.
							m_SettledEvent.Set();
							UpdateSettled(m_Position);
						}
					}

					m_Device.UpdateComponentIsBusy(m_ID, zoomIsBusy ? BusyState.Busy : BusyState.NotBusy);
					break;
				}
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
				Trace.WriteLine("InitFromXML", "MTBCtrlZoomREO");
				Trace.Indent();
			}
			base.InitFromXML(node, toCompare);

			try
			{
				// The simulation uses the AD range known after the XML has been read.
				base.InitSimulationComponent(node, m_Device.SimulationDevice, (ushort)m_MinPositionADValue, (ushort)m_MaxPositionADValue);
			}
			catch (Exception e)
			{
				string msg = MTBResource.Instance.GetResString("errConfigFile");
				throw new MTBException(msg, MTBExceptionCode.ErrConfigFile, e, "ZoomREO \"" + Name + "\"");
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
				// NodeStates of -1 means unknown; the availability checks and the range read are
				// then skipped.
				if ((nodeStates = ((MTBCtrlDeviceREO)m_Device).NodeStates) != -1)
				{
					// Each zoom is present only if its own status bit is set in the node states.
					if (((nodeStates >> m_BaseREOComponent.StatusBitNr) & 1) == 0)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Component available", "false", "true");
						return false;
					}

					// Get and update zoom range
					GetZoomRange();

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

		public override void Init()
		{
			base.Init ();
			m_CoupledZoom = (MTBCtrlCoupledZoomREO)Device.Root.GetComponentCtrl("MTBCoupledZoom");
		}


		public override BusyState IsBusyState
		{
			get { return base.IsBusyState; }
			set 
			{ 
				base.IsBusyState = value;
                // The coupled zoom's busy state is pushed out again whenever either zoom's state
                // changes.
                if (m_CoupledZoom != null)
                    m_Device.UpdateComponentIsBusy("MTBCoupledZoom", m_CoupledZoom.IsBusyState);
						
			}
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

			// check position range.
  			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return false;

			// update target position.
			m_TargetPosition = position;
			OnTargetPositionChanged(position);
			SelectThis();
			// The position is sent as a signed short, so values above 32767 wrap.
			byte[] parameter = MTBTool.ConvertCan29Data(new object[] { (short)position });
			int[] lParam = { 0 };

			if (!m_BaseREOComponent.SendMsg(mode, 25, 8, parameter, null, lParam))
				return false;

			if (! DoSynchronous(mode, timeout))
				return false;

			return true;
		}

		/// <summary>
		/// Queries hardware and returns the read position.
		/// </summary>
		/// <returns> -1 if an error occurred while reading the data from the hardware;
		/// other, the current Zoom position information.</returns>
		public override int ReadPosition()
		{
			short val = 0;

			// no servo
			if (m_Motorization == MTBMotorization.Manual)
				return m_Position;

			// request position
			object data;

			int[] result = new int[1];	// Result.
			result[0] = -1;
			if (! m_BaseREOComponent.SendReadMsg(24, 6, null, out data, 0, result))
			{
				return -1;
			}

			byte[] bytes = (byte[]) data;

			// get value of observation or illumination zoom
			val = MTBTool.ConvertCan29Short(bytes, m_BaseREOComponent.StatusBitNr
				== MTBCtrlObservationZoomREO.StatusBitNr
				? 0	// observation negative offset
				: sizeof(ushort));	// illumination negative offset

			return val;
		}

		public override bool MoveCmd(int speed)
		{
			if (! base.MoveCmd(speed))
				return false;

			// update target position.
			m_TargetPosition = speed >= 0 ? m_MaxPositionADValue : m_MinPositionADValue;
			m_Speed = speed;
			SelectThis();
			byte[] parameter = MTBTool.ConvertCan29Data(new object[] { (byte)speed, false });
			int[] lParam = { 0, 10 };

			if (!m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 25, 11,
				parameter, null, lParam))
				return false;

			return true;
		}

		public override bool StopCmd()
		{
			// doesn't need to stop.
			if (m_Motorization != MTBMotorization.Motorized)
				return false;

			// update target position.
			m_TargetPosition = Int32.MinValue;
			m_Speed = 0;
			SelectThis();
			bool ret = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 25,
				12, null, null, new int[] { -1 });
			return ret;
		}

		/// <summary>
		/// Starts the monitoring of the change of zoom position AD value and monitoring
		/// of status bit.
		/// </summary>
		/// <param name="clientID">Who does what with that.</param>
		/// <returns>The result of the function.</returns>
		public override bool StartMonitoring(string clientID)
		{
			// Selection has to come before monitoring starts, so the position read belongs to this
			// zoom.
			SelectThis();

			if (! base.StartMonitoring(clientID))
				return false;
			
			if (! m_BaseREOComponent.StartMonitoring(clientID))
				return false;

			int position = ReadPosition();
			UpdatePosition(position);

			m_SettledPosition = position;

			return true;
		}

		public override bool StopMonitoring(string clientID)
		{
			SelectThis();

			if (! base.StopMonitoring(clientID))
				return false;
			
			if (! m_BaseREOComponent.StopMonitoring(clientID))
				return false;

			return true;
		}

	}
}
