using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl 
{
	/// <summary>
	/// Summary description for MTBCtrlBaseChanger.
	/// </summary>
	public class MTBRTCtrlChangerKoppelmodul : MTBCtrlCan29Changer
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Protected Vars
		/// <summary>
		/// Command numbers 0x52/0x54 are passed to the helper in the constructor. ReadPosition and
		/// the laser shutter's SetPositionCmd use 0x52 directly, so the two places must change
		/// together.
		/// </summary>
		protected MTBRTCtrlChangerComponentKoppelmodul m_BaseChangerComponentKoppelmodul;
 
		// the position for the "position_open" status in the status word
		protected byte m_ControlSignalBit;
		#endregion

		/// <summary>
		/// Guards target/settled state and the settled event. The laser shutter also uses it for
		/// Monitor.Wait/Pulse, so it must stay a private object.
		/// </summary>
		private object					m_SyncObject = new Object();

		public MTBRTCtrlChangerKoppelmodul(MTBCtrlDevice device) : base(device)
		{
			// ein neues BaseChangerComponent
			m_BaseChangerComponentKoppelmodul = new MTBRTCtrlChangerComponentKoppelmodul(this, (short)0x52, (short)0x54);
			m_ControlSignalBit = 0;
		}

		#region Properties
		// weil sonst irgendwas anderes passiert bei der Synchronisation
		protected object SyncObject
		{
			get { return m_SyncObject; }
		}

		/// <summary>
		/// Returns a value representing the shutter open position
		/// </summary>
		public short OpenPosition { get { return (short)2; } }

		/// <summary>
		/// Returns a value representing the shutter close position
		/// </summary>
		public short ClosedPosition { get { return (short)1; } }
		#endregion

		#region protected methods
		/// <summary>
		/// Example: bit 3 with status 0x08 gives true. A uint shift uses only the low 5 bits of the
		/// count, so bit 33 tests bit 1.
		/// </summary>
		protected virtual bool GetControlSignalFromStatus(uint status)
		{
			return (((status >> m_ControlSignalBit) & 1) != 0);
		}

		// called from re/position events and when we get a status response after Lock/Unlock
		protected virtual bool ProcessShutterStatus(uint status)
		{
			int signalPosition = GetControlSignalFromStatus(status) ? OpenPosition : ClosedPosition;
			// Int32.MinValue marks no settled position. In that state the status only updates the
			// current position.
			if (m_SettledPosition != Int32.MinValue)
			{
				UpdateSettled(signalPosition);
			}
			else
			{
				// this might be the result from a previous command
				UpdatePosition(signalPosition);
			}

			return true;
		}

		// called when no completion message for the SetPosition command arrived in time
		protected virtual void OnSetPositionTimedOut()
		{
			if (log.IsErrorEnabled) log.Error("OnSetPositionTimedOut(" + ID + "): no completion message for SetPosition command received");

			// if SetProcIDTimeout is active, DON'T do anything
			if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
				return;

			lock (SyncObject)
			{
				// pretend the shutter IS currently stationary at this position
				UpdateSettled(Position);

				// re-enable requests & signal completion to the client (a.s.a.p.)
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				m_SettledEvent.Set();
			}
		}

		// called (from a separate thread) when we get a completion response to SetPosition command
		protected virtual void OnSetPositionMessageCompleted(int targetPosition)
		{
			// The completion time is taken here, before queueing, so the settle wait counts from
			// the message arriving, not from when a pool thread picks it up.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.FinishSetPosition), new object[] {DateTime.UtcNow, targetPosition});
		}
		/// <summary>
		/// Unpacks the {DateTime, int} array built in OnSetPositionMessageCompleted. The element
		/// order must match.
		/// </summary>
		private void FinishSetPosition(object args)
		{
			DateTime dtCompleted = (DateTime) ((object[])args)[0];
			int targetPosition = (int) ((object[])args)[1];

			FinishSetPosition(dtCompleted, targetPosition);
		}
		protected virtual void FinishSetPosition(DateTime dtCompleted, int targetPosition)
		{
			lock (SyncObject)
			{
				// just in case SetPosition was last called a 2nd time before the 1st one was completed
				if (targetPosition != m_TargetPosition) return;

				UpdateSettled(targetPosition);

				// re-enable requests & signal completion to the client (a.s.a.p.)
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				m_SettledEvent.Set();
			}
		}

		// called when the shutter status has changed
		// The completion (class 9) of a SetPosition command sent with a requested process ID: its tag
		// is the target position.
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] data = message as byte[];
			if (cmdClass != 9 || cmdNr != (short)CanCommand.SetPosition || data == null || data.Length == 0 || data[0] != m_CanID)
				return;
			object tag = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID);
			((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
			if (tag is int)
				OnSetPositionMessageCompleted((int)tag);
		}

		protected virtual void OnShutterStatusChanged(uint status)
		{
			lock (SyncObject)
			{
				ProcessShutterStatus(status);
			}
		}

		// if we're not monitoring.. well, this method could be anywhere in the code but it's convenient to implement here..
		protected void ForceUpdateSettled()
		{
			lock (SyncObject)
			{
				int curPosition = m_Position;
				m_SettledPosition = Int32.MinValue;
				UpdateSettled(curPosition);
			}
		}
		#endregion

		#region public methods
		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			base.InitFromXML(node, toCompare);

			// fehlende Parameter auf Default-Werte setzen
			
			// Attribute "ShutterBit"
			try 
			{
				// Optional. A missing attribute keeps the current bit. A non-numeric value or one
				// outside 0..255, e.g. "256", becomes a DeviceConfigReadError.
				XmlNode xmlAttrShutterBit = node.Attributes["ShutterBit"];
				if(xmlAttrShutterBit != null) 
				{
					m_ControlSignalBit = byte.Parse(xmlAttrShutterBit.InnerXml);
				}
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
										MTBExceptionCode.ErrConfigFile, ex,
										new object[] {"Component \"" + Name + "\""});
			}
		
		}


		public override bool InitFromHardware()
		{
			if(!base.InitFromHardware()) return false;

			try
			{
				ushort componentStatus;
				if(!m_BaseChangerComponentKoppelmodul.ReadDeviceStatus(out componentStatus)) 
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}

				// Prüfen auf Presence
				if((componentStatus & 0x01) == 0)
				{
					ConfigurationHasChanged = true;
					return false;
				}

				// evtl. Monitoring fortsetzen
				byte monitorStatus = 0;
				bool getMonStatusSucceeded = m_BaseChangerComponentKoppelmodul.ReadMonitoringStatus(out monitorStatus);
				
				// evtl. Monitoring fortsetzen
				if(getMonStatusSucceeded) 
				{
					if(monitorStatus == 1 ||
					   monitorStatus == 2)
					{
						// Monitoring status 1 or 2 resumes monitoring as "MainCtrl". The helper
						// sends nothing for that ID, and the result is ignored.
						this.StartMonitoring("MainCtrl");
					}
				}

				if(!getMonStatusSucceeded) 
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				// Every exception, including MTBExceptions from above, is rewrapped as
				// DeviceInitError.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
										MTBExceptionCode.ControlWareMissMatch, ex);
			}

			return true;
		}


		// read position by master component
		public override int ReadPosition()
		{
			// Unmotorized components never touch the bus.
			if(m_Motorization == MTBMotorization.None)
			{
				return m_Position;
			}		
	
			object answerData;
			byte [] data = new byte[] {(byte) m_CanID};
			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_Device).
				CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, 
										  0x10,
										  0x18,
										  0x52, 0x02,
										  data, 
										  out answerData, 
										  ((MTBCtrlCanPortDevice) m_Device).CanProcID, 0))
			{
				return -1;
			}			

			if(answerData == null) return -1;

			// Returns -1 on send failure, a null answer or a nonzero error word. The error word at
			// offset 2 is checked only when there are at least 4 bytes.
			if(((byte[]) answerData).Length >= 4) 
			{
				ushort canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 2);
				if(canCmdAnswer != 0) 
				{
					m_BaseChangerComponentKoppelmodul.OnCan29Error(canCmdAnswer, "");
					return -1;
				}
			}

			return  (byte) ((byte[]) answerData)[1];
		}

		public override bool StartMonitoring(string clientID)
		{
			// erst mal das base-Zeug machen
			if(!base.StartMonitoring(clientID)) return false;
			
			// ... dann das Spezielle
			if(!m_BaseChangerComponentKoppelmodul.StartMonitoring(clientID)) return false;

			return true;
		}

		public override bool StopMonitoring(string clientID)
		{
			// erst mal das base-Zeug machen
			if(!base.StopMonitoring(clientID)) return false;
			
			// ... dann das Spezielle
			if(!m_BaseChangerComponentKoppelmodul.StopMonitoring(clientID)) return false;

			return true;
		}

		/// <summary>
		/// Locking is handled entirely by the helper. The base Lock/Unlock is not called.
		/// </summary>
		public override bool Lock(string clientID) 
		{
			return m_BaseChangerComponentKoppelmodul.Lock(clientID);
		}

		public override bool Unlock(string clientID) 
		{
			return m_BaseChangerComponentKoppelmodul.Unlock(clientID);
		}

		#endregion
	}
}
