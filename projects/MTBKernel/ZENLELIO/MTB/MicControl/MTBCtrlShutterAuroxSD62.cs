/*
 * Times an exposure by opening the shutter and closing it after a delay. ExposeCmd works out once
 * which of positions 1 and 2 is open, and moves there unless it is already there. In Wait mode it
 * then waits in the calling thread and closes, returning the close result. Otherwise it queues
 * CloseShutter on the thread pool, which waits for the busy state to clear, then for the exposure
 * time, then closes. The four public Expose overloads check control rights and locking before
 * calling ExposeCmd.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A shutter</summary>
	public class MTBCtrlShutterAuroxSD62 : MTBCtrlChangerAuroxSD62, IMTBShutter
	{
		/// <summary>
		/// Stays -1 until ExposeCmd first derives the open position, then is kept for all later
		/// exposures.
		/// </summary>
		private short m_OpenPos;

		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlShutterAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			m_PositionStatusByte = 4;
			m_PositionStatusBit = 0;
			m_OpenPos = -1;

			m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Wait;
		}

		/// <summary>expose</summary>
		public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
		{
            if (m_OpenPos == -1)
            {
                // The first element's Open flag picks the open position: true means 1, otherwise
                // 2.
                if (((MTBCtrlShutterState)m_Elements[0]).Open)
                    m_OpenPos = 1;
                else
                    m_OpenPos = 2;
            }
            // Clears the signal that HandlePositionMonitoring sets when a target is reached, so a
            // signal left from an earlier move is not taken for this one.
            m_SettledEvent.Reset();

            //position check because mtbSet is undefined and MCU will not signal
			int actpos;
			if (IsMonitoring)
				actpos = m_Position;
			else
				actpos = ReadPosition();
			// The inherited SetPositionCmd returns false when the target equals the current
			// position, so this check keeps an already open shutter from failing the call.
			if (actpos != m_OpenPos)
			{
				if (!SetPositionCmd(m_OpenPos, mode, timeout))
					return false;
			}

            if ((((int)mode) & (int)MTBCmdSetModes.Wait) == (int)MTBCmdSetModes.Wait)
            {
                //synchronous -> change back immediately
                exposeTime *= 10000;
                // The line above turns milliseconds into 100 ns ticks, so 50 ms gives 500000
                // ticks; exposeTime must stay under about 214748 ms for that to fit an int.
                // Sleeping in 10 ms steps can overshoot by up to one step.
                DateTime time = DateTime.UtcNow;
                while (((DateTime.UtcNow - time).Ticks < exposeTime))
                {
                    Thread.Sleep(10);
                }
                
                // Closes to whichever of 1 or 2 is not the open position. The close result is
                // returned.
                return SetPositionCmd((m_OpenPos == 1)? 2 : 1, mode, timeout);
            }
            else
            {
                //asynchronous
                object[] param = { exposeTime, mode, timeout };
                // The call returns true right after the open command, and the result of the later
                // close is not reported. The array order must match the indexes CloseShutter
                // reads.
                ThreadPool.QueueUserWorkItem(new WaitCallback(CloseShutter), param);
            }
			return true;
		}

		public void CloseShutter(object param)
		{
            //Wait until changer is not busy any more
            int exposetime = (int)((object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
            int timeout = (int)((object[])param)[2];
            // The exposure time is counted from when the component stops being busy.
            while (this.IsBusy)
            {
                Thread.Sleep(10);
            }
            exposetime *= 10000;
            DateTime time = DateTime.UtcNow;
            while (((DateTime.UtcNow - time).Ticks < exposetime))
            {
                Thread.Sleep(10);
            }
            SetPositionCmd((m_OpenPos == 1) ? 2 : 1, mode, timeout);
        }

        /// <summary>expose</summary>
        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // If neither accessibility bit 0x02 nor 0x04 is set, the shutter cannot be driven.
            if ((((int)m_Accessibility) & 0x06) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                
            if (this.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
                
            return ExposeCmd(exposeTime, mode, -1);
        }
        /// <summary>expose</summary>
        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((((int)m_Accessibility) & 0x06) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                
            if (this.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
                
            return ExposeCmd(exposeTime, mode, timeout);
        }
        /// <summary>expose</summary>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            if ((((int)m_Accessibility) & 0x06) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                
            // Unlike in the overloads without a client ID, a lock held by this same client does
            // not block.
            if (this.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
                
            return ExposeCmd(exposeTime, mode, -1);
        }
        /// <summary>expose</summary>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((((int)m_Accessibility) & 0x06) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                
            if (this.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return ExposeCmd(exposeTime, mode, timeout);
        }
	}
}
