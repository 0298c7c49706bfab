/*
 * Drives a shutter as a two-position changer whose status is read from byte 4, bit 0, and adds
 * timed exposures. Each public Expose overload first checks that hardware or local control is
 * allowed and that no lock blocks the caller. It then calls ExposeCmd, passing a timeout of -1
 * when none is given. ExposeCmd moves the shutter to its open position, waits for the exposure
 * time and then moves it to the other position. In synchronous mode this all happens on the
 * calling thread; otherwise CloseShutter does the wait and the close on a thread-pool thread. The
 * open position is learned once and cached.
 */
namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Threading;
    using ZENLELIO.MTB.Api;

    public class MTBCtrlShutterVivaTome2 : MTBCtrlChangerVivaTome2, IMTBShutter, IMTBChanger, IMTBComponent, IMTBBase, IMTBIdent
    {
        /// <summary>
        /// Changer position, 1 or 2, that opens the shutter. It is -1 until the first ExposeCmd
        /// reads it from element 0; after that, the other of 1 and 2 means closed.
        /// </summary>
        private short m_OpenPos;

        public MTBCtrlShutterVivaTome2(MTBCtrlDevice device) : base(device)
        {
            base.m_PositionStatusByte = 4;
            base.m_PositionStatusBit = 0;
            this.m_OpenPos = -1;
            base.m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
        }

        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // Either hardware or local control must be allowed. The lock check differs by
            // overload: IsLocked without a client ID, IsLockedForOtherClient with one.
            if ((base.m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode) (-2147217354));
            }
            if (this.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode) (-2147217400));
            }
            return this.ExposeCmd(exposeTime, mode, -1);
        }

        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((base.m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode) (-2147217354));
            }
            if (this.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode) (-2147217400));
            }
            return this.ExposeCmd(exposeTime, mode, timeout);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            if ((base.m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode) (-2147217354));
            }
            if (this.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode) (-2147217401));
            }
            return this.ExposeCmd(exposeTime, mode, -1);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((base.m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode) (-2147217354));
            }
            if (this.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode) (-2147217401));
            }
            return this.ExposeCmd(exposeTime, mode, timeout);
        }

        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if (this.m_OpenPos == -1)
            {
                this.m_OpenPos = (short) ((base.m_Elements[0] as MTBCtrlShutterState).Open ? 1 : 2);
            }
            base.m_SettledEvent.Reset();
            // Uses the cached position while monitoring keeps it up to date, otherwise asks the
            // device.
            int num = base.IsMonitoring ? base.m_Position : base.ReadPosition();
            // The shutter is moved only if it is not already open. If the opening move fails,
            // false is returned and no close is scheduled.
            if ((num != this.m_OpenPos) && !base.SetPositionCmd(this.m_OpenPos, mode, timeout))
            {
                return false;
            }
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
            {
                // Milliseconds become 100-nanosecond ticks, for example 50 ms gives 500000 ticks.
                // Because the loop polls every 10 ms, the wait can overrun by about that much.
                exposeTime *= 0x2710;
                DateTime now = DateTime.UtcNow;
                while ((DateTime.UtcNow - now).Ticks < exposeTime)
                {
                    Thread.Sleep(10);
                }
                // The result of the closing move is not checked, so true is returned once the open
                // step has succeeded.
                base.SetPositionCmd((this.m_OpenPos == 1) ? 2 : 1, mode, timeout);
                return true;
            }
            // The raw millisecond time is passed here because CloseShutter does the tick
            // conversion itself.
            object state = new object[] { exposeTime, mode, timeout };
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.CloseShutter), state);
            return true;
        }

        public void CloseShutter(object param)
        {
            int num = (int) ((object[]) param)[0];
            MTBCmdSetModes modes = (MTBCmdSetModes) ((object[]) param)[1];
            int timeout = (int) ((object[]) param)[2];
            // Waits until the opening move is no longer busy, so the exposure time is counted from
            // the end of that move.
            while (this.IsBusy)
            {
                Thread.Sleep(10);
            }
            num *= 0x2710;
            DateTime now = DateTime.UtcNow;
            while ((DateTime.UtcNow - now).Ticks < num)
            {
                Thread.Sleep(10);
            }
            base.SetPositionCmd((this.m_OpenPos == 1) ? 2 : 1, modes, timeout);
        }
    }
}
