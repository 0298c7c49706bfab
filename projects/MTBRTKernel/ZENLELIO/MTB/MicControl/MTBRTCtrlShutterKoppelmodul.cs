/*
 * Builds a shutter on the changer: ExposeCmd opens it (position 2), waits for the exposure time
 * and closes it again (position 1). In synchronous mode the caller blocks for the whole exposure.
 * Otherwise CloseShutter runs on the thread pool, waits until the opening move is no longer busy,
 * then times the exposure and closes. The four Expose overloads check the accessibility bits and
 * the lock before delegating to ExposeCmd. Init cross-checks the configured shutter elements
 * against the fixed open and closed positions.
 */
using System;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlShutter.
	/// </summary>
	public class MTBRTCtrlShutterKoppelmodul : MTBRTCtrlChangerKoppelmodul, IMTBShutter
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Registers EXPOSE as an available command mode, limited to Synchronous.
		/// </summary>
		public MTBRTCtrlShutterKoppelmodul(MTBCtrlDevice device) : base (device) 
		{
			// und die zusätzlichen Modes
			m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
		}

		#region IMTBShutter Member
		public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
		{

			// Cleared first so that waiters on the settled event see the moves started here, not
			// an earlier completion.
			m_SettledEvent.Reset();

			// Uses the cached position while monitoring keeps it current, and otherwise reads it
			// from hardware.
			int curPosition;
			if(IsMonitoring)
				curPosition = m_Position;
			else
				curPosition = ReadPosition();

			// am besten sicherstellen dass der Shutter auch offen ist
			// mache den SetPosition nicht wenn er sowieso offen ist
			if(curPosition != OpenPosition)
			{
				if(!SetPositionCmd(OpenPosition, mode, timeout)) return false;
			}


			// wenn die Funktion synchron aufgerufen wird (durch MTBCmdSetMode.Sync) 
			// wird die Belichtungszeit hier abgewartet
			if((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
			{
				// in ms
				exposeTime = exposeTime * 10000;
				DateTime startTime = DateTime.UtcNow;
				// Milliseconds times 10000 gives ticks, so 50 ms means 500,000 ticks. The 10 ms
				// sleeps let the real exposure run up to about one sleep longer.
				while((DateTime.UtcNow - startTime).Ticks < exposeTime)
				{
					System.Threading.Thread.Sleep(10);
				}
				// The close result is ignored, so a synchronous expose returns true even if
				// closing fails.
				SetPositionCmd(this.ClosedPosition, mode, timeout);
			}
			else
			{
				// Daten wegpacken
				object [] args = new Object[] {exposeTime, mode, timeout};

				// Thread Pool aufrufen
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.CloseShutter), args);
			}

			// In asynchronous mode true only means that the close was queued.
			return true;
		}


		// läuft über Thread Pool
		public void CloseShutter(object param)
		{
			// The array order must match the one packed in ExposeCmd: exposeTime, mode, timeout.
			int exposureTime = (int) ((object[])param)[0];
			MTBCmdSetModes mode = (MTBCmdSetModes) ((object[])param)[1];
			int timeout = (int) ((object[])param)[2];

			// warte wen noch busy
			while(this.IsBusy)
			{
				// Waits for the opening move to finish so that timing starts with the shutter
				// open. There is no upper bound on this wait.
				System.Threading.Thread.Sleep(10);
			}

			// in ms
			exposureTime = exposureTime * 10000;
			DateTime startTime = DateTime.UtcNow;
			while((DateTime.UtcNow - startTime).Ticks < exposureTime)
			{
				System.Threading.Thread.Sleep(10);
			}
			SetPositionCmd(this.ClosedPosition, mode, timeout);
		}
		#endregion


		#region IMTBExpose Members

		public bool Expose(int exposeTime, MTBCmdSetModes mode)
		{
			// Both accessibility bits 0x02 and 0x04 clear means the shutter is not controllable.
			if(((int) m_Accessibility & 0x06) == 0x00)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);	
			}

			// With no client ID, any lock blocks the call, including one the caller holds. The
			// timeout passed on is -1.
			if(this.IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBExceptionCode.Locked);	
			}

			return ExposeCmd(exposeTime, mode, -1);
		}

		public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if(((int) m_Accessibility & 0x06) == 0x00)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			}

			if(this.IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBExceptionCode.Locked);	
			}

			return ExposeCmd(exposeTime, mode, timeout);
		}

		public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
		{
			if(((int) m_Accessibility & 0x06) == 0x00)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			}

			// Only a lock held by a different client blocks this call.
			if(IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBExceptionCode.WrongLockingID);	
			}


			return ExposeCmd(exposeTime, mode, -1);
		}

		public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if(((int) m_Accessibility & 0x06) == 0x00)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			}

			if(IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBExceptionCode.WrongLockingID);	
			}

			return ExposeCmd(exposeTime, mode, timeout);
		}
		#endregion


		public override void Init()
		{
			if (log.IsDebugEnabled) { log.Debug("Init - MTBRTCtrlShutterKoppelmodul"); }
			
			// Base Init runs first so that the element list and MinPosition are ready for the
			// check below.
			base.Init();
			
			// Plausibilitätsprüfung 
			for(int i=0;i<GetElementCount();i++)
			{			
				IMTBShutterState mtbShutterState = GetElement(i) as IMTBShutterState;
				if(mtbShutterState != null)
				{
					if(mtbShutterState.Open)
					{
						// Element index i maps to position i+MinPosition. For example, with
						// MinPosition 1 an open element at index 0 maps to position 1, not 2, so
						// the change is traced and flagged, but nothing is thrown.
						if(OpenPosition != i+MinPosition)
						{
							TraceConfigChanged("Shutter open position", (i+MinPosition).ToString(), OpenPosition.ToString());
							ConfigurationHasChanged = true;
						}
					}
					else 
					{
						if(ClosedPosition != i+MinPosition)
						{
							TraceConfigChanged("Shutter closed position", (i+MinPosition).ToString(), ClosedPosition.ToString());
							ConfigurationHasChanged = true;
						}
					}
				}
			}
		}
	}
}
