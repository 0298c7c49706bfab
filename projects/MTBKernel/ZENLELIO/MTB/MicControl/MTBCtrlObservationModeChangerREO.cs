using System;
using System.Reflection;
using System.Diagnostics;

using ZENLELIO.MTB.Api;

using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlObservationModeChangerREO implementation of ObservationMode changer
	/// </summary>
	public class MTBCtrlObservationModeChangerREO : MTBCtrlChangerREO, IMTBObservationModeChanger
	{
		#region Members
		// the former requested objective changer
		private MTBCtrlObjectiveChangerSDocREO m_ObjectiveChanger;

		/// <summary>
		/// Same node values as the objective table: 1..3 map to mode 1 and 4..6 to mode 2, 0 means
		/// moving.
		/// </summary>
		int[] ObservationModePositions = {0, 1, 1, 1, 2, 2, 2};

		#endregion

		//----------------------------------------------------------------------------
		/// <summary>
		/// Create observation mode changer
		/// </summary>
		/// <param name="device"/> Device encapsulating this component
		//----------------------------------------------------------------------------
		public MTBCtrlObservationModeChangerREO(MTBCtrlDevice device) : base(device)
		{
			m_BaseREOComponent.SetCmdNumbers(224,
											 224);
			m_BaseREOComponent.StatusBitNr = 0;
			
			// Default command numbers (ObjectiveChanger)
			m_SetPositionCmd = 0;
			m_ReadPositionCmd = 6;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Initializations derived classes should call at its start
		/// </summary>
		//----------------------------------------------------------------------------
		public override void Init()
		{
			base.Init();
			// Cast to the SDoc objective changer; the two changers drive each other's monitoring.
			m_ObjectiveChanger = (MTBCtrlObjectiveChangerSDocREO)m_Device.GetComponentCtrl("MTBObjectiveChanger");
		}
		
		//----------------------------------------------------------------------------
		/// <summary>
		/// Presence of changer device will be available after this tfunction returns
		/// We also make sure that the objective changer uses also REO_Monitoring
		/// </summary>
		/// <returns>true</returns>
		//----------------------------------------------------------------------------
		public override bool StartMonitoring(string clientID)
		{
			bool startMonitoring = base.StartMonitoring(clientID);

			if (m_ObjectiveChanger != null && !m_ObjectiveChanger.IsMonitoringForClient(clientID))
			{
				m_ObjectiveChanger.StartMonitoring(clientID);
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

			if (m_ObjectiveChanger != null && m_ObjectiveChanger.IsMonitoringForClient(clientID))
			{
				m_ObjectiveChanger.StopMonitoring(clientID);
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
							if (msgData == null || msgData.Length == 0)
								break;
							//apply offset and translate to observation position
							int nodeIdx = msgData[0] + m_PositionOffset;
							if (nodeIdx < 0 || nodeIdx >= ObservationModePositions.Length)
								break;
							int posi = ObservationModePositions[nodeIdx];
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
			// Out-of-range node values and read failures (-1) are both returned as -1.
			if (nodePosition < 0 || nodePosition >= ObservationModePositions.Length)
			{
				return -1;
			}
			//read and translate to observation position
			return ObservationModePositions[nodePosition];
		}
	}
}
