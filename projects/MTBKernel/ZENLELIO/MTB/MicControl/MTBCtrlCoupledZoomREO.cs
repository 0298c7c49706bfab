using System;
using BelbeNia;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// The MTBCtrlCoupledZoomREO class selects which zoom (observation,
	/// illumination or both coupled) is driven by the REO commands.
	/// </summary>
	public class MTBCtrlCoupledZoomREO
		: MTBCtrlCan29CoupledZoom
	{
		/// <summary>
		/// REO component bound to this control; all zoom selection commands and status monitoring
		/// go through it.
		/// </summary>
		public MTBCtrlComponentREO m_BaseREOComponent;

		/// <summary>
		/// Last zoom selection reported by the hardware; 3 means both zooms are coupled.
		/// </summary>
		private byte m_ZoomSelection;

		/// <summary>
		/// Zoom number last requested by a zoom component; starts at the observation zoom's status
		/// bit number.
		/// </summary>
		private byte m_LastZoomSelectionCmd;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="device">Usually the CAN controller.</param>
		public MTBCtrlCoupledZoomREO(MTBCtrlDevice device)
			: base(device)
		{
			m_BaseREOComponent = new MTBCtrlComponentREO(this, 160);
			m_LastZoomSelectionCmd = MTBCtrlObservationZoomREO.StatusBitNr;
			m_AvailableCmdSetModes["SETZOOMCOUPLING"] = MTBCmdSetModes.Synchronous;
		}

		public byte ZoomSelection
		{
			get { return m_ZoomSelection; }
		}

		/// <summary>
		/// Keeps m_Coupled in step with the selection, so a coupling change is raised whenever any
		/// selection arrives, including ones from monitoring.
		/// </summary>
		protected void OnZoomSelectionChanged(byte selection)
		{
			m_ZoomSelection = selection;

			// selection 3: both zooms are coupled
			if (selection == 3)
			{
				OnZoomCouplingChanged(MTBOnOff.On);
				m_Coupled = MTBOnOff.On;
				return;
			}

			OnZoomCouplingChanged(MTBOnOff.Off);
			m_Coupled = MTBOnOff.Off;
		}

		public bool SetZoomSelectionCmd(byte zoomNr, MTBCmdSetModes mode, int timeout)
		{
			// A selection of 0 means no specific zoom, so the last requested zoom is sent instead.
			if (zoomNr == 0)
				zoomNr = m_LastZoomSelectionCmd;

			byte[] parameter = new byte[] { zoomNr };

			if ((mode & MTBCmdSetModes.Synchronous) == 0)
			{
				// The asynchronous path updates the selection only when the completion callback
				// fires.
				if (! m_BaseREOComponent.SendMsg(mode, 25, 2, parameter,
					new CompletionFuncDelegate(ZoomSelectionCompleted), new int[1]))
					return false;
			}
			else
			{
				object data;
				// In synchronous mode the reply byte must be 0, otherwise the command counts as
				// failed and the selection is left unchanged.
				if (! m_BaseREOComponent.SendReadMsg(25, 2, parameter, out data, 10000, new int[1])
					|| ((byte[])data)[0] != 0)
					return false;

				OnZoomSelectionChanged(zoomNr);
			}

			return true;
		}

		public byte ReadZoomSelection()
		{
			object data;

			// Returns 0 when the read fails, which callers cannot tell apart from a real selection
			// of 0.
			if (! m_BaseREOComponent.SendReadMsg(24, 3, null, out data, 0, new int[] { -1 }))
				return 0;

			return ((byte[])data)[0];
		}

		public void ZoomSelectionCompleted(MsgParams parms)
		{
			OnZoomSelectionChanged(((byte[])parms.Data)[0]);
		}

		/// <summary>
		/// Uses the monitored value when monitoring is on, to save a bus read.
		/// </summary>
		public void SelectZoom(int zoomNr)
		{
			byte currentSelection;
			if (! IsMonitoring)
				currentSelection = ReadZoomSelection();
			else
				currentSelection = m_ZoomSelection;

			// The request is stored even when coupled, so a later selection of 0 (uncoupling)
			// falls back to this zoom.
			m_LastZoomSelectionCmd = (byte)zoomNr;

			// coupled zooms are moved together, nothing to select
			if (currentSelection == 3)
				return;

			SetZoomSelectionCmd(m_LastZoomSelectionCmd, MTBCmdSetModes.Async, 0);
		}

		protected override void AnalyseMessage(CZCom_MessageType msgType,
			short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr,
			short PID, Object message)
		{
			// data read to the requested message
			byte[] messageBr = null;
			// A message without data arrives as DBNull; messageBr then stays null.
			if (message != System.DBNull.Value)
				messageBr = (byte[])message;

			// check if it is a reply to me
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29
				|| sourceAddr != m_Device.CanNodeAddress
				|| cmdNr != m_BaseREOComponent.CmdNr)
			{
				return;
			}

			switch (cmdClass)
			{
				case 7:
					break;
				default:
					return;
			}

			// zoom selection message
			if (cmdSubNr != 3)
				return;

			// Byte 0 of a subcommand 3 reply holds the selection value.
			OnZoomSelectionChanged(messageBr[0]);
		}

		/// <summary>
		/// Reads the current zoom selection and starts monitoring if it is on.
		/// </summary>
		/// <returns>The result of the tests.</returns>
		public override bool InitFromHardware()
		{
			if (! base.InitFromHardware())
				return false;

			try
			{
				m_ZoomSelection = ReadZoomSelection();

				if (m_BaseREOComponent.ReadMonitoringIsOn())
					StartMonitoring("MainCtrl");
			}
			catch (Exception e)
			{
				// Any failure while reading the hardware is reported as a configuration change.
				ConfigurationHasChanged = true;
				TraceConfigChanged("General failure", "", "");
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, e);
			}

			return true;
		}

		protected override bool SetZoomCouplingCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			// Coupling on maps to selection 3; off maps to 0, which sends the last requested zoom.
			byte selection = (byte)(onOff == MTBOnOff.On ? 3 : 0);
			return SetZoomSelectionCmd(selection, mode, timeout);
		}

		protected override MTBOnOff ReadZoomCoupling()
		{
			if (ReadZoomSelection() != 3)
				return MTBOnOff.Off;

			return MTBOnOff.On;
		}
	}
}
