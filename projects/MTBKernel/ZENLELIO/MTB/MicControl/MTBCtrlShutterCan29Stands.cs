using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

using Marshal = System.Runtime.InteropServices.Marshal;

namespace ZENLELIO.MTB.MicControl
{
	#region MTBCtrlShutter
	/// <summary>
	/// Derived class for a shutter.
	/// </summary>
	public class MTBCtrlShutterCan29Stands : MTBCtrlChangerCan29Stands, IMTBShutter
	{
		private short m_OpenPos = -1;

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">Device containing these command set.</param>
		public MTBCtrlShutterCan29Stands(MTBCtrlDevice device) : base(device)
		{
			// additional cmd set modes
			m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;	// instead of "NONE"
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Shutter Open/Close Method. If the shutter can't be set to expose mode (doesn't toggle immediately), 
		/// the method tries to go back in open and not-open position until retries expire.
		/// </summary>
		/// <param name="exposeTime">[1e-4s] Time in which the shutter should be exposed. You can only gice values >= 1e-4s</param>
		/// <param name="mode">Command set mode: synchronously, asynchronously, ...</param>
		/// <param name="timeout">[1e-4s] Timeout after which the acknowledge shall be received. -1: infinite.</param>
		/// <returns>true - successfull</returns>
		public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			// The first call fixes which position counts as open, based on the state of the first
			// element: 1 if it is open, otherwise 2. Later calls reuse that value.
			if (m_OpenPos == -1)	// current position can be set to m_OpenPos
			{
				if (((MTBCtrlShutterState)m_Elements[0]).Open)
					m_OpenPos = 1;
				else	// shutter is active (green) and will be deactivated
					m_OpenPos = 2;
			}
			
			// Reset before any command is sent, so waiters cannot see a settled state left over
			// from an earlier move.
			m_SettledEvent.Reset();
			int cP;
			// Without monitoring, m_Position is not updated by callbacks, so the position is read
			// from the device.
			if (IsMonitoring)
				cP = m_Position;
			else	// position not updated by Callbacks, determine manuelly
				cP = ReadPosition();

			if (cP != m_OpenPos)	// shutter doesn't toggle in exposure mode --> toggle in open and close position
			{
				if (!SetPositionCmd(m_OpenPos, mode, timeout))		// open
					return false;
			}			

			if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
			{
				// mode synchonous
				exposeTime = exposeTime * 10000;	// [10µs]
				DateTime start = DateTime.Now;
				while(((TimeSpan)(DateTime.Now - start)).Ticks < exposeTime)
				{
					// Sleeping for 10 ms limits the accuracy of the exposure to about that amount,
					// whatever the resolution asked for.
					System.Threading.Thread.Sleep(10);		// [ms]
				}
				// close
				SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
			}
			else
			{
				// asynchronous
				object[] param = {exposeTime, mode, timeout};
				// The worker closes the shutter later, so true is returned before the exposure has
				// ended.
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.CloseShutter), param);	// works
			}

			return true;
		}

		/// <summary>
		/// Closes the shutter.
		/// </summary>
		/// <param name="param"></param>
		public void CloseShutter(object param)
		{
			int exposeTime = (int)((object[])param)[0];
			MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
			int timeout = (int)((object[])param)[2];
			// The exposure time starts counting only after the open move has finished.
			while (IsBusy)
				System.Threading.Thread.Sleep(10);		// [ms]

			exposeTime = exposeTime * 10000;	// [10µs]
			DateTime start = DateTime.Now;
			while(((TimeSpan)(DateTime.Now - start)).Ticks < exposeTime)
			{
				System.Threading.Thread.Sleep(10);		// [ms]
			}
			// close
			SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
		}
		
		#endregion

		#region IMTBShutter Implementation
		/// <summary>
		/// Shutter Open/Close Method.
		/// </summary>
		/// <param name="exposeTime">[1e-4s] Time in which the shutter should be exposed. You can only use values >= 1e-4s (achievable accuracy).</param>
		/// <param name="mode">Command set mode: synchronously, asynchronously, ...</param>
		/// <returns>true - successfull</returns>
		/// <exception cref="MTBException"><i>MTB_ERRBASE_LOCKED</i>: the resource is locked for this client and no command was sent.</exception>
		public bool Expose(int exposeTime, MTBCmdSetModes mode)
		{
			if (IsLocked)
			{
				// A locked resource throws instead of returning false, and no command is sent.
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			return ExposeCmd(exposeTime, mode, -1);
		}

		/// <summary>
		/// Shutter Open/Close Method.
		/// </summary>
		/// <param name="exposeTime">[1e-4s] Time in which the shutter should be exposed. You can only use values >= 1e-4s (achievable accuracy).</param>
		/// <param name="mode">Command set mode: synchronously, asynchronously, ...</param>
		/// <param name="timeout">[1e-4s] Timeout after which the acknowledge shall be received. -1: infinite.</param>
		/// <returns>true - successfull</returns>
		/// <exception cref="MTBException"><i>MTB_ERRBASE_LOCKED</i>: the resource is locked for this client and no command was sent.</exception>
		public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if (IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			return ExposeCmd(exposeTime, mode, timeout);
		}
		
		/// <summary>
		/// Shutter Open/Close Method.
		/// </summary>
		/// <param name="clientID">Client unique ID (GUID).</param>
		/// <param name="exposeTime">[1e-4s] Time in which the shutter should be exposed. You can only use values >= 1e-4s (achievable accuracy).</param>
		/// <param name="mode">Command set mode: synchronously, asynchronously, ...</param>
		/// <returns>true - successfull</returns>
		/// <exception cref="MTBException"><i>MTB_ERRBASE_LOCKINGID</i>: the client ID doesn't match and no command was sent.</exception>
		public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
		{
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
			}
			return ExposeCmd(exposeTime, mode, -1);
		}
		
		/// <summary>
		/// Shutter Open/Close Method.
		/// </summary>
		/// <param name="clientID">Client unique ID (GUID).</param>
		/// <param name="exposeTime">[1e-4s] Time in which the shutter should be exposed. You can only use values >= 1e-4s (achievable accuracy).</param>
		/// <param name="mode">Command set mode: synchronously, asynchronously, ...</param>
		/// <param name="timeout">[1e-4s] Timeout after which the acknowledge shall be received. -1: infinite.</param>
		/// <returns>true - successfull</returns>
		/// <exception cref="MTBException"><i>MTB_ERRBASE_LOCKINGID</i>: the client ID doesn't match and no command was sent.</exception>
		public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
			}
			return ExposeCmd(exposeTime, mode, timeout);
		}

		#endregion
	}
	#endregion
}
