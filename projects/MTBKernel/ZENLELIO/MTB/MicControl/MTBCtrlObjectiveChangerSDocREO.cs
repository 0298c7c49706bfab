using System;
using System.Reflection;
using System.Diagnostics;

using ZENLELIO.MTB.Api;

using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlObjectiveChangerSDocREO implementation of objective changer SDoc
	/// </summary>
	public class MTBCtrlObjectiveChangerSDocREO : MTBCtrlObjectiveChangerREO
	{
		#region Members
		// the former requested observation mode
		private MTBCtrlObservationModeChangerREO m_ObservationModeChanger;

		/// <summary>
		/// Maps node position (index) to objective position; index 0 is 0, which means moving. Node
		/// values 1..6 give objectives 1,2,3,1,2,3, so each objective occurs twice.
		/// </summary>
		int[] ObjectivePositions = {0, 1, 2, 3, 1, 2, 3};
		#endregion

		//----------------------------------------------------------------------------
		/// <summary>
		/// Create objective changer
		/// </summary>
		/// <param name="device"/> Device encapsulating this component
		//----------------------------------------------------------------------------
		public MTBCtrlObjectiveChangerSDocREO(MTBCtrlDevice device) : base(device)
		{
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Initializations derived classes should call at its start
		/// </summary>
		//----------------------------------------------------------------------------
		public override void Init()
		{
			base.Init();
			// Shares a node with the observation-mode changer, so monitoring on one is mirrored to
			// the other.
			m_ObservationModeChanger = (MTBCtrlObservationModeChangerREO)m_Device.GetComponentCtrl("MTBObservationModeChanger");
		}
		
		//----------------------------------------------------------------------------
		/// <summary>
		/// Presence of changer device will be available after this tfunction returns
		/// We also make sure that the observation mode changer uses also REO_Monitoring
		/// </summary>
		/// <returns>true</returns>
		//----------------------------------------------------------------------------
		public override bool StartMonitoring(string clientID)
		{
			bool startMonitoring = base.StartMonitoring(clientID);

			// The partner's monitoring is started even if base start failed; the result reports
			// only this changer.
			if (m_ObservationModeChanger != null && !m_ObservationModeChanger.IsMonitoringForClient(clientID))
			{
				m_ObservationModeChanger.StartMonitoring(clientID);
			}

			return startMonitoring;
		}

		//----------------------------------------------------------------------------
		/// <summary>		// Stopping will work
		/// </summary>
		//----------------------------------------------------------------------------
		public override bool StopMonitoring(string clientID)
		{
			bool stopMonitoring = base.StopMonitoring(clientID);

			if (m_ObservationModeChanger != null && m_ObservationModeChanger.IsMonitoringForClient(clientID))
			{
				m_ObservationModeChanger.StopMonitoring(clientID);
			}

			return stopMonitoring;
		}

		//----------------------------------------------------------------------------
		/// <summary>Analyze the CAN messages</summary>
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

			switch(cmdClass)
			{
				case 7:
					switch(cmdSubNr)
					{
						case 3:
						case 6:
							if (cmdSubNr != m_ReadPositionCmd)	// is telegram for us?
								break;
							//apply offset and translate to objective position
							int posi = ObjectivePositions[msgData[0] + m_PositionOffset];
							if (posi == 0)
							{
								m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
							}
							UpdatePosition(posi);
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
		/// <summary>Cyclically called function to read the actual value.
		///          All Drivestatus informations can be sent from the components
		///          via State command.</summary>
		/// <returns>the value of the position that was read</returns>
		//----------------------------------------------------------------------------
		public override int ReadPosition()
		{
			int nodePosition = base.ReadPosition();
			// Node values outside the table, and failed reads of -1, are returned as -1.
			if (nodePosition < 0 || nodePosition >= ObjectivePositions.Length)
			{
				return -1;
			}
			//read and translate to objective position
			return ObjectivePositions[nodePosition];
		}
	}
}
