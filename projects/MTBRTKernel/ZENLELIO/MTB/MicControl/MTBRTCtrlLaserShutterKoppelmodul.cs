using System;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Reflection;
using log4net;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBRTCtrlLaserShutterKoppelmodul.
	/// </summary>
	public class MTBRTCtrlLaserShutterKoppelmodul : MTBRTCtrlShutterKoppelmodul  
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Private Vars
		/// <summary>
		/// -1 until Init derives it from the CanID.
		/// </summary>
		protected int m_StairIndex;

		// wait time in ms after mechanical end is reached before we report settling
		private int m_SettleWaitTime;
		#endregion

		public MTBRTCtrlLaserShutterKoppelmodul(MTBCtrlDevice device)
			: base(device)
		{
			// Standardwerte
			m_StairIndex = -1;

			// default: 30ms
			m_SettleWaitTime = 30;
		}

		#region Prop
		public int StairIndex
		{
			get{ return m_StairIndex; }
		}

		#endregion

		#region Protected Methods
		/// <summary>
		/// Runs on a pool thread. Monitor.Wait releases SyncObject, so status changes and new
		/// SetPosition calls can get in while it waits.
		/// </summary>
		protected override void FinishSetPosition(DateTime dtCompleted, int targetPosition)
		{
			// read back the actual position if it does not match the presumed target;
			// in both cases we still wait until SettleWaitTime has passed before announcing completion.

			// wait Settling Time after the Move Completed
			DateTime dtFinalSettleTime = m_SettleWaitTime > 0
				? dtCompleted.Add(TimeSpan.FromMilliseconds(m_SettleWaitTime))
				: dtCompleted;	// (= min)

			lock (SyncObject)
			{
				while (true)
				{
					// just in case SetPosition was last called a 2nd time *after the 1st one was completed*
					if (targetPosition != m_TargetPosition) return;

					// Example: completion at t with SettleWaitTime 30 gives a deadline of t+30 ms.
					// A value of zero or less uses t itself.
					TimeSpan ts = dtFinalSettleTime.Subtract(DateTime.UtcNow);
					if (ts.TotalMilliseconds > 0)
					{
						// Pulses wake this early, so the loop re-checks both the target and the
						// deadline.
						Monitor.Wait(SyncObject, ts);
						// check if SettleWaitTime has *really* passed
						continue;
					}

					int curPosition = m_Position;
					if (IsMonitoring)
					{
						if (m_Position != targetPosition)
						{
							// If position hasn't yet been updated, give the monitor 500ms more
							if (DateTime.UtcNow.Subtract(dtFinalSettleTime).TotalMilliseconds < 500
								&& Monitor.Wait(SyncObject, 500))
								continue;

							curPosition = ReadPosition();
						}
					}
					else
					{
						curPosition = ReadPosition();
					}
					// update Settled info to mtb
					UpdateSettled(curPosition);

					// re-enable requests & signal completion to the client (a.s.a.p.)
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
					m_SettledEvent.Set();
				}
			}
		}

		// called from re/position events and when we get a status response after Lock/Unlock
		protected override void OnShutterStatusChanged(uint status)
		{
			lock (SyncObject)
			{
				// leave processing to base... it has all the details about shutter open/close positions
				ProcessShutterStatus(status);

				// needed for SetPosition to be able to detect early mech-end, when not monitoring
				Monitor.Pulse(SyncObject);
			}
		}
		#endregion

		#region Public Methods

		#region Init
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled) { log.Debug("InitFromXML - MTBRTCtrlLaserShutterKoppelmodul"); }

			base.InitFromXML(node, toCompare);

			// fehlende Parameter auf Default-Werte setzen
	
			// Attribute "SettleWaitTime"
			try 
			{
				// Read as a child element, not an attribute like ShutterBit. Parsing is
				// culture-invariant. A bad value becomes a DeviceConfigReadError.
				XmlNode xmlAttrSettleWaitTime = node["SettleWaitTime"];
				if(xmlAttrSettleWaitTime != null) 
				{
					m_SettleWaitTime = int.Parse(xmlAttrSettleWaitTime.InnerXml, CultureInfo.InvariantCulture);
				}
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
										MTBExceptionCode.ErrConfigFile, ex,
										new object[] {"ChangerUniblitz \"" + Name + "\""});
			}
		}

		public override void Init()
		{
			if (log.IsDebugEnabled) { log.Debug("Init - MTBRTCtrlLaserShutterKoppelmodul"); }
		
			// Example: CanID 0x11 gives stair 0 and 0x14 gives 3. This overrides any ShutterBit
			// from XML and must run before base.Init. A CanID below 0x11 gives a negative index,
			// and the byte cast wraps it.
			m_StairIndex = ((int) m_CanID) - 0x11;
			m_ControlSignalBit = (byte)m_StairIndex;

			// alles was sonst noch nötig ist base-Methode erledigen lassen
			base.Init();
		}
		#endregion Init
		#region Pos

		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
			{
				return false;
			}

			int newPosition;
			short procID;
			byte[] data;

			lock (SyncObject)
			{
				// choose another (temporary) start point if we've got a request-before-not-completed

				int startPos;
				// A pending target is the start point, so back-to-back requests chain from it.
				if (m_TargetPosition != Int32.MinValue)
				{
					startPos = m_TargetPosition;
				}
				else
				{
					startPos = this.Position;
				}

				newPosition = position;
				if ((mode & MTBCmdSetModes.Relative) != 0)
				{
					//programs are working on relative position
					newPosition = startPos + position;
					// Wraps into 1..m_MaxPosition. Example with max 2: start 2 plus 1 gives 1, and
					// start 1 minus 1 gives 0, then 2.
					newPosition %= m_MaxPosition;
					if (newPosition <= 0)
						newPosition += m_MaxPosition;
				}

				if (newPosition <= 0 || newPosition > MaxPosition)
				{
					return false;
				}

				// With nothing pending, requesting the current position returns false and sends
				// nothing.
				if (m_TargetPosition == Int32.MinValue && newPosition == startPos)
					return false;

				m_TargetPosition = newPosition;
				OnTargetPositionChanged((short)newPosition);

				// Wakes a waiting FinishSetPosition so it notices the changed target and returns.
				Monitor.Pulse(SyncObject);
			}

			// Requested outside the lock. The ID is released only if the send fails.
			procID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(m_SyncTimeout, OnSetPositionTimedOut, m_ID, newPosition);
			
			data = MTBTool.ConvertCan29Data((byte) m_CanID, (byte)newPosition);

			if(!((IPort) ((MTBCtrlCanPortDevice) m_Device).CanPort).
				SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 
				(short)((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, 
				0x10,
				0x19,
				0x52, 0x02,
				procID, 
				data))
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(procID);
				return false; 
			}

			if(!DoSynchronous(mode, timeout))
			{
				return false;
			}

			return true;
		}
		#endregion Pos
		#region Start / Stop

		public override bool StartMonitoring(string clientID) 
		{
			if (!base.StartMonitoring(clientID)) return false;

			// sets properties - repeats GetPosition as there is no way to know what will happen after StartMon
			UpdatePosition(ReadPosition());
			
			return true;
		}

		#endregion Start / Stop
	}
	#endregion Public Methods
}
