using System;
using System.Threading;

using ZENLELIO.MTB.Api;

using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	//------------------------------------------------------------------------
	/// <summary>
	/// Extends the changer component to a shutter.
	/// The difference is that the command is doing an automatic close after
	/// a specified exposure time
	/// </summary>
	//------------------------------------------------------------------------
	public class MTBCtrlShutterREO : MTBCtrlChangerREO, IMTBShutter
	{
		/// <summary>
		/// 1 or 2 depending on whether element 0 is the open state; -1 until the first exposure
		/// works it out.
		/// </summary>
		private short m_OpenPos;

		//----------------------------------------------------------------------------
		/// <summary>	Constructor method</summary>
		/// <param name="device">	Device object reference</param>
		//----------------------------------------------------------------------------
		public MTBCtrlShutterREO(MTBCtrlDevice device) : base(device)
		{
			m_BaseREOComponent.SetCmdNumbers(161,
											 161);
			m_BaseREOComponent.StatusBitNr = 4;

			// Command numbers
			m_SetPositionCmd = 2;
			m_ReadPositionCmd = 3;
			// Offset 1 turns node byte 0 into position 1 and back.
			m_PositionOffset = 1;

			m_OpenPos = -1;

			// EXPOSE is advertised as SyncWaitBusy only.
			m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Open, exposes and close a shutter
		/// </summary>
		/// <param name = "exposeTime"> The time in milliseconds </param>
		/// <param name = "mode"> The mode to expose </param>
		/// <returns> true if successful, otherwise false </returns>
		//----------------------------------------------------------------------------
		public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			// Element 0 is assumed to be a MTBCtrlShutterState. Its Open flag decides whether
			// position 1 or 2 is open, and the result is cached.
			if (m_OpenPos == -1)
				if (((MTBCtrlShutterState)m_Elements[0]).Open == true)
					m_OpenPos = 1;
				else
					m_OpenPos = 2;

			m_SettledEvent.Reset();
			
			int m_curPos;
			if (!base.IsMonitoring)
			{
				m_curPos= ReadPosition();
			}
			else
			{
				m_curPos=m_Position;
			}

			// Only sends the open command when needed. If it fails, nothing is closed and false is
			// returned.
			if (m_curPos != m_OpenPos && !this.SetPositionCmd(m_OpenPos, mode, timeout))
			{
				return false;
			}

			if (((int)mode & (int)MTBCmdSetModes.Synchronous) == (int)MTBCmdSetModes.Synchronous)
			{
				// 1 ms is 10,000 ticks of 100 ns, so 50 ms waits 500,000 ticks. Times above about
				// 214,748 ms overflow int.
				exposeTime *= 10000;	// 1 ticks/100ns -> 1ms = 1000000ns
				DateTime startTime = DateTime.Now;

				// The length of the exposure is determined by a time delay.
				while ((DateTime.Now-startTime).Ticks < exposeTime)
				{
					Thread.Sleep(10);
				}

				// Closing means going to the other of positions 1 and 2; its result is not
				// checked.
				this.SetPositionCmd((m_OpenPos == 1)?2:1, mode, timeout);
			}
			else
			{
				// Non-waiting modes close on a pool thread, and the method returns true at once.
				Object[] param = {exposeTime, mode, timeout};
				// Do a concurrent thread to close the shutter
				ThreadPool.QueueUserWorkItem(new WaitCallback(CloseShutter),param);
			}
			return true;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Close shutter function for use in non-waiting exposure.
		/// Will be called by thread.
		/// </summary>
		/// <param name = "param"> Array of parameters: time, mode, timeout</param>
		//----------------------------------------------------------------------------
		public void CloseShutter(Object param)
		{

			// Shutter is busy -> wait until it is available
			while (this.IsBusy)
			{
				// Waits for the opening move to finish before timing starts, so the exposure is
				// measured from the settled open state.
				Thread.Sleep(10);
			}
			int exposeTime = (int)((Object[])param)[0];
			MTBCmdSetModes mode = (MTBCmdSetModes)((Object[])param)[1];
			int timeout = (int)((Object[])param)[2];

			exposeTime *= 10000;	// 1 ticks/100ns -> 1ms = 1000000ns
			DateTime startTime = DateTime.Now;

			// The length of the exposure is determined by a time delay.
			while ((DateTime.Now-startTime).Ticks < exposeTime)
			{
				Thread.Sleep(10);
			}

			// The close result is discarded because nobody on this thread can receive it.
			this.SetPositionCmd((m_OpenPos == 1)?2:1, mode, timeout);
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Expose an asynchronous method
		/// </summary>
		/// <param name="exposeTime"> Exposure time in milliseconds </param>
		/// <param name="mode"> Command mode </param>
		/// <returns> true if successful, otherwise false </returns>
		//----------------------------------------------------------------------------
		public bool Expose(int exposeTime, MTBCmdSetModes mode)
		{
			if (IsLocked)
			{
				 throw new MTBException(MTBResource.Instance.GetResString("errLocked"), 
					 MTBExceptionCode.Locked);
			}
			// A timeout of -1 is passed when the caller gives none.
			return ExposeCmd(exposeTime, mode, -1);
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Expose an synchronous method
		/// </summary>
		/// <param name="exposeTime"> Exposure time in milliseconds </param>
		/// <param name="mode"> Command mode </param>
		/// <returns> true if successful, otherwise false </returns>
		//----------------------------------------------------------------------------
		public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if (IsLocked)
			{
				 throw new MTBException(MTBResource.Instance.GetResString("errLocked"), 
					 MTBExceptionCode.Locked);
			}
			return ExposeCmd(exposeTime, mode, timeout);
		}

		//----------------------------------------------------------------------------
		/// <summary>Exposes if the component is not 
		/// locked by another client.</summary> 
		/// <param name="exposeTime"> Exposure time in milliseconds </param>
		/// <param name="mode"> Command mode </param>
		/// <returns> true if successful, otherwise false </returns>
		//----------------------------------------------------------------------------
		public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
		{
			// Rejects only when another client holds the lock.
			if (IsLockedForOtherClient(clientID))
			{
				 throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), 
					 MTBExceptionCode.WrongLockingID);
			}
			return ExposeCmd(exposeTime, mode, -1);
		}

		//----------------------------------------------------------------------------
		/// <summary>Exposes if the component is not 
		/// locked by another client.</summary> 
		/// <param name="exposeTime"> Exposure time in milliseconds </param>
		/// <param name="mode"> Command mode </param>
		/// <returns> true if successful, otherwise false </returns>
		//----------------------------------------------------------------------------
		public bool Expose(string clientID,  int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if (IsLockedForOtherClient(clientID))
			{
				 throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), 
					 MTBExceptionCode.WrongLockingID);
			}
			return ExposeCmd(exposeTime, mode, timeout);
		}
	}
	
}
