using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Shutter that opens, waits the exposure time, then closes, with position 1 or 2 as the open
  /// state.
  /// </summary>
  public abstract class MTBCtrlShutterAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBShutter
  {
    #region Construction / Destruction

    public MTBCtrlShutterAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
			m_OpenPos = -1;
			m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
    }

    #endregion Construction / Destruction

		#region Methods
		
		public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			// The open position is worked out once from element 0: if it is marked open it is
			// position 1, otherwise position 2. The other position always counts as closed.
			if(m_OpenPos == -1)
			{
				if( ((MTBCtrlShutterState)m_Elements[0]).Open == true)
				{
					m_OpenPos = 1;
				}
				else
				{
					m_OpenPos = 2;
				}
			}
			
			// Resets the settled event before any move, so a wait sees only this exposure's settle
			// signal.
			m_SettledEvent.Reset();

			int position;
			if(this.IsMonitoring)
			{
				position = m_Position;
			}
			else
			{
				position = ReadPosition();
			}

			// Open the shutter, if it is not open.
			if(position != m_OpenPos)
			{
				if(!SetPositionCmd((int)m_OpenPos, mode, timeout))
				{
					return false;
				}
			}
			// In blocking mode the caller's thread waits out the exposure and then closes the
			// shutter; otherwise a thread-pool worker does it, and the call returns as soon as the
			// shutter has been told to open.
			if( ((int) mode & (int)MTBCmdSetModes.Synchronous) == (int)MTBCmdSetModes.Synchronous)
			{
				// Constant 10,000 is needed to convert milliseconds into Windows ticks.
				exposeTime *= 10000;
				DateTime start = DateTime.UtcNow;
				while((DateTime.UtcNow - start).Ticks < exposeTime)
				{
					System.Threading.Thread.Sleep(10);
				}
				// The close result is ignored, so true is returned even if closing fails.
				SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
			}
			else
			{
				object[] param = {exposeTime, mode, timeout};
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CloseShutter), param);
			}
			return true;
		}
		/// <summary>
		/// Close the shutter asynchronously.
		/// </summary>
		/// <param name="param">The first parameter is exposeTime, the second one is the set command mode, the third one is a timeout.</param>
		public void CloseShutter(object param)
		{
			// Gather parameters.
			int exposeTime = (int)((object[])param)[0];
			MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
			int timeout = (int)((object[])param)[2];

			while(this.IsBusy)
			{
				System.Threading.Thread.Sleep(10);
			}

			// Constant 10,000 is needed to convert milliseconds into Windows ticks.
			exposeTime *= 10000;
			DateTime start = DateTime.UtcNow;
			while((DateTime.UtcNow - start).Ticks < exposeTime)
			{
				System.Threading.Thread.Sleep(10);
			}
			SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
		}

		/// <param name="exposeTime"></param>
		/// <param name="mode"></param>
		/// <returns>
		/// <para><b>True</b> on successful operation, <b>False</b> otherwise.</para>
		/// </returns>
		/// <remarks>Interface-Member</remarks>
		public bool Expose (int exposeTime, MTBCmdSetModes mode)
		{
			if((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == MTBAccessibility.None)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)unchecked((int)0x80041036));
			}

			if(this.IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)unchecked((int)0x80041008));
			}

			return this.ExposeCmd(exposeTime, mode, -1);
		}
		/// <param name="exposeTime"></param>
		/// <param name="mode"></param>
		/// <param name="timeout"></param>
		/// <returns>
		/// <para><b>True</b> on successful operation, <b>False</b> otherwise.</para>
		/// </returns>
		/// <remarks>Interface-Member</remarks>
		public bool Expose (int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == MTBAccessibility.None)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)unchecked((int)0x80041036));
			}

			if(this.IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)unchecked((int)0x80041008));
			}

			return this.ExposeCmd(exposeTime, mode, timeout);
		}
		/// <param name="clientID"></param>
		/// <param name="exposeTime"></param>
		/// <param name="mode"></param>
		/// <returns>
		/// <para><b>True</b> on successful operation, <b>False</b> otherwise.</para>
		/// </returns>
		/// <remarks>Interface-Member</remarks>
		public bool Expose (string clientID, int exposeTime, MTBCmdSetModes mode)
		{
			if((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == MTBAccessibility.None)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)unchecked((int)0x80041036));
			}
			// Refuses the call only when another client holds the lock.
			if(this.IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)unchecked((int)0x80041007));
			}

			return this.ExposeCmd(exposeTime, mode, -1);
		}
		/// <param name="clientID"></param>
		/// <param name="exposeTime"></param>
		/// <param name="mode"></param>
		/// <param name="timeout"></param>
		/// <returns>
		/// <para><b>True</b> on successful operation, <b>False</b> otherwise.</para>
		/// </returns>
		/// <remarks>Interface-Member</remarks>
		public bool Expose (string clientID,int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == MTBAccessibility.None)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)unchecked((int)0x80041036));
			}
			if(this.IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)unchecked((int)0x80041007));
			}

			return this.ExposeCmd(exposeTime, mode, timeout);
		}
    #endregion Methods

		#region Fields
		/// <summary>Position of the shutter while opened.</summary>
		private short m_OpenPos;
		#endregion Fields

  }
}
