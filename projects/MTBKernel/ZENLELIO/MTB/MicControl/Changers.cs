/*
 * Drives changer components of a device reached through MTBCtrlDeviceCSU, using text commands for
 * reads and writes. The base class reads a position by sending a query string and parsing the
 * reply. It sets a position by working out a target (wrapping it in CYCLIC mode), sending a
 * command, lowering the monitoring priority and waiting through DoSynchronous. Monitoring polls
 * ReadPosition, and once the pending target is reached it clears busy and signals m_SettledEvent.
 * Subclasses supply the command strings: the shutter maps open and closed onto positions 1 and 2
 * and adds timed exposure, while the beam splitter and port changers format DM_POS and PT_POS
 * commands.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Threading;
using System.Xml;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlChangerCSU : MTBCtrlChanger
	{
        /// <summary>
        /// Query string that ReadPosition sends. Each subclass assigns it, in its constructor or,
        /// for the port changer, in InitFromXML.
        /// </summary>
        protected string m_ReadPositionCmdString;

        /// <summary>
        /// While a target is pending (m_TargetPosition is not Int32.MinValue), only reaching that
        /// target settles, clears busy and releases waiters on m_SettledEvent. With no target, any
        /// change to a nonzero position settles, for example a manual move from 2 to 3. Zero is
        /// skipped because parsing returns 0 for unreadable replies.
        /// </summary>
        private void HandlePositionMonitoring(Int32 oldPosition, Int32 newPosition)
        {
            if (m_TargetPosition != Int32.MinValue)
            {
                if (newPosition == m_TargetPosition)
                {
                    OnSettled(newPosition);
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    m_SettledEvent.Set();
                }
            }
            else
            {
                if ((newPosition != 0) && (oldPosition != newPosition))
                {
                    OnSettled(newPosition);
                }
            }
        }

        /// <summary>
        /// Puts monitoring back to High priority, which SetPositionCmd lowered to Normal for the
        /// move, and then reports the settled position.
        /// </summary>
        protected virtual void OnSettled(Int32 position)
        {
            ChangePositionMonitoring(MTBMonitoringPriorities.High);
            UpdateSettled(position);
        }

        /// <summary>
        /// Base returns an empty command. Each subclass overrides this with the device syntax for a
        /// move.
        /// </summary>
        protected virtual String GetSetPositionCmdString(Int32 position)
        {
            return String.Empty;
        }

        /// <summary>
        /// Returns 0 for empty or unparseable text. Valid positions run from 1 to m_MaxPosition, so
        /// 0 never matches a real position.
        /// </summary>
        protected virtual Int32 GetPositionFromPositionString(String positionString)
        {
            if (String.IsNullOrEmpty(positionString))
            {
                return 0;
            }
            try
            {
                return Int32.Parse(positionString);
            }
            catch
            {
                return 0;
            }
        }

        protected override Boolean SetPositionCmd(Int32 position, MTBCmdSetModes mode, Int32 timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }
            Int32 currentPos;
            // Uses the position cached by monitoring when available, which saves a device round
            // trip.
            if (IsMonitoring)
            {
                currentPos = m_Position;
            }
            else
            {
                currentPos = ReadPosition();
            }
            // considering CYCLIC mode & modulo
            Int32 targetPos = position;
            // In CYCLIC mode, position is an offset from the pending target, or from the current
            // position when no move is pending, and the result wraps into 1..m_MaxPosition.
            // Examples with max 6: from 5, +3 gives 8 % 6 = 2. From 5, -5 gives 0, which becomes
            // 6. From 5, -12 gives -7 % 6 = -1, which becomes 5.
            if ((mode & MTBCmdSetModes.CYCLIC) != 0)
            {
                if (m_TargetPosition != Int32.MinValue)
                {
                    targetPos = m_TargetPosition + position;
                }
                else
                {
                    targetPos = currentPos + position;
                }
                targetPos %= m_MaxPosition;
                if (targetPos <= 0)
                {
                    targetPos += m_MaxPosition;
                }
            }
            // Non-cyclic targets outside 1..m_MaxPosition are rejected before anything is sent.
            if ((targetPos <= 0) || (targetPos > m_MaxPosition))
            {
                return false;
            }
            // Asking for the current position sends nothing and returns false.
            if (targetPos == currentPos)
            {
                return false;
            }
			// The target is stored before the command is sent, so monitoring can recognise
			// arrival.
			m_TargetPosition = targetPos;
            OnTargetPositionChanged((Int16)targetPos);

            if (!(m_Device as MTBCtrlDeviceCSU).SendCSU(GetSetPositionCmdString(targetPos)))
            {
                return false;
            }
            // Normal priority applies while the move is under way. OnSettled switches back to High
            // on arrival.
            ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the cached position when motorization is Unknown, -1 if the query fails, and
        /// otherwise the parsed reply (0 if it is unreadable).
        /// </summary>
        public override Int32 ReadPosition()
        {
            if (m_Motorization == MTBMotorization.Unknown)
            {
                return m_Position;
            }
            String response;
            if (!(m_Device as MTBCtrlDeviceCSU).SendReadCSU(m_ReadPositionCmdString, out response))
            {
                return -1;
            }
            return GetPositionFromPositionString(response);
        }

        /// <summary>
        /// Polls once right away, so the position is current as soon as monitoring starts.
        /// </summary>
        public override Boolean StartMonitoring(String clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }
            DoPositionChangedMonitoring();
            return true;
        }

        /// <summary>
        /// A failed read (-1) leaves the state untouched. The old position is captured before
        /// UpdatePosition so that HandlePositionMonitoring can compare the two. Exceptions are
        /// swallowed, so a failed poll does not reach the caller.
        /// </summary>
        public override void DoPositionChangedMonitoring()
        {
            try
            {
                Int32 newPos = ReadPosition();
                if (newPos == -1)
                {
                    return;
                }
                Int32 oldPos = m_Position;
                UpdatePosition(newPos);
                HandlePositionMonitoring(oldPos, newPos);
            }
            catch (Exception)
            {
            }
        }

        public MTBCtrlChangerCSU(MTBCtrlDevice device) : base(device)
        {
            m_IsCan29 = false;
        }
	}

    /// <summary>
    /// Shutter with two positions, 1 and 2: m_OpenPos is the open one and the other is closed.
    /// </summary>
    public class MTBCtrlShutterCSU : MTBCtrlChangerCSU, IMTBShutter
    {
        /// <summary>
        /// Stays -1 until Init, or the constructor, picks 1 or 2.
        /// </summary>
        private Int16 m_OpenPos;

        /// <summary>
        /// Opens the shutter if needed and then closes it after exposeTime milliseconds. With
        /// EXPOSE set, the wait and the close happen on the calling thread. Otherwise CloseShutter
        /// runs on the thread pool and this returns right away.
        /// </summary>
        public Boolean ExposeCmd(Int32 exposeTime, MTBCmdSetModes mode, Int32 timeout)
        {
            m_SettledEvent.Reset();
            Int32 currentPos;
            if (IsMonitoring)
            {
                currentPos = m_Position;
            }
            else
            {
                currentPos = ReadPosition();
            }
            if (currentPos != m_OpenPos)
            {
                if (!SetPositionCmd(m_OpenPos, mode, timeout))
                {
                    return false;
                }
            }
            if ((mode & MTBCmdSetModes.EXPOSE) == MTBCmdSetModes.EXPOSE)
            {
                // Converts milliseconds to ticks (1 ms = 10,000 ticks, so 50 ms is 500,000). The
                // product is an Int32, so exposeTime must stay at or below 214,748 ms to fit.
                exposeTime *= 10000;
                DateTime start = DateTime.UtcNow;
                // Polls every 10 ms, so the exposure can run past exposeTime by up to about one
                // sleep interval.
                while ((DateTime.UtcNow - start).Ticks < exposeTime)
                {
                    Thread.Sleep(10);
                }
                // Moves to the closed position, the other of 1 and 2. The result is not checked.
                SetPositionCmd((m_OpenPos == 1) ? 2 : 1, mode, timeout);
            }
            else
            {
                // QueueUserWorkItem passes a single object, so the arguments are boxed in a fixed
                // order that CloseShutter unpacks.
                Object[] wrapperList = new Object[3];
                wrapperList[0] = exposeTime;
                wrapperList[1] = mode;
                wrapperList[2] = timeout;
                ThreadPool.QueueUserWorkItem(CloseShutter, wrapperList);
            }
            return true;
        }

        /// <summary>
        /// Waits until IsBusy clears, so the opening move has finished, before timing starts. The
        /// exposure is therefore measured from the moment the shutter is open.
        /// </summary>
        public void CloseShutter(Object param)
        {
            Int32 exposeTime = (Int32)((Object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((Object[])param)[1];
            Int32 timeout = (Int32)((Object[])param)[2];
            while (IsBusy)
            {
                Thread.Sleep(10);
            }
            exposeTime *= 10000;
            DateTime start = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).Ticks < exposeTime)
            {
                Thread.Sleep(10);
            }
            SetPositionCmd((m_OpenPos == 1) ? 2 : 1, mode, timeout);
        }

        /// <summary>
        /// If no open position was set, it is taken after base.Init from the Open flag of the first
        /// element. That element is position 1 if open, otherwise position 2 is open.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (m_OpenPos == -1)
            {
                if ((m_Elements[0] as MTBCtrlShutterState).Open)
                {
                    m_OpenPos = 1;
                }
                else
                {
                    m_OpenPos = 2;
                }
            }
        }

        protected override string GetSetPositionCmdString(Int32 position)
        {
            // Any position other than the open one sends the close command.
            return (position == m_OpenPos) ? "SHO" : "SHC";
        }

        /// <summary>
        /// The reply "OPEN" maps to m_OpenPos. Any other non-empty reply maps to the closed
        /// position.
        /// </summary>
        protected override Int32 GetPositionFromPositionString(String positionString)
        {
            if (String.IsNullOrEmpty(positionString))
            {
                return 0;
            }
            if (positionString == "OPEN")
            {
                return m_OpenPos;
            }
            return ((m_OpenPos == 1) ? 2 : 1);
        }

        /// <summary>
        /// Registers EXPOSE so callers can request the blocking exposure path.
        /// </summary>
        public MTBCtrlShutterCSU(MTBCtrlDevice device) : base(device)
        {
            m_OpenPos = -1;
            m_ReadPositionCmdString = "SH ?";
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.EXPOSE;
        }

        /// <summary>
        /// Exposes for a specified time
        /// </summary>
        /// <param name="exposeTime">Time to expose [milliseconds]</param>
        /// <param name="mode">Expose mode. Currently only SYNCHRONE is implemented.</param>
        /// <returns>Expose has finished successfully. Note: your are only garantued, that the exposing has started</returns>
        /// <exception cref="MTBException">E_MTB_NOT_CONTROLLABLE, E_MTB_LOCKED</exception>
        public Boolean Expose(Int32 exposeTime, MTBCmdSetModes mode)
        {
            // Requires some read/write accessibility and rejects any active lock. The clientID
            // overloads reject only locks held by another client.
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == MTBAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            // Passes Timeout.Infinite, so any synchronous wait in SetPositionCmd has no time
            // limit.
            return ExposeCmd(exposeTime, mode, Timeout.Infinite);
        }

        /// <summary>
        /// Exposes for a specified time
        /// </summary>
        /// <param name="exposeTime">Time to expose [milliseconds]</param>
        /// <param name="mode">Expose mode. Currently only SYNCHRONE is implemented.</param>
        /// <param name="timeout">Timeout during waiting for the action, if  mode is synchrone. Set to Timeout.Infinite, if timeout-capability is not needed.</param>
        /// <returns>Expose has finished successfully. Note: your are only garantued, that the operation has started</returns>
        /// <exception cref="MTBException">E_MTB_NOT_CONTROLLABLE, E_MTB_LOCKED</exception>
        public Boolean Expose(Int32 exposeTime, MTBCmdSetModes mode, Int32 timeout)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == MTBAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }

        /// <summary>
        /// Exposes for a specified time
        /// </summary>
        /// <param name="clientID">Client identification</param>
        /// <param name="exposeTime">Time to expose [milliseconds]</param>
        /// <param name="mode">Expose mode. Currently only SYNCHRONE is implemented.</param>
        /// <exception cref="MTBException">E_MTB_NOT_CONTROLLABLE, E_MTB_WRONG_LOCK_ID</exception>
        /// <remarks>The timeout for exposing is set to <i>Timeout.Infinite</i></remarks>
        public Boolean Expose(String clientID, Int32 exposeTime, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == MTBAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, Timeout.Infinite);
        }

        /// <summary>
        /// Exposes for a specified time
        /// </summary>
        /// <param name="clientID">Client identification</param>
        /// <param name="exposeTime">Time to expose [milliseconds]</param>
        /// <param name="mode">Expose mode. Currently only SYNCHRONE is implemented.</param>
        /// <param name="timeout">Timeout during waiting for the action, if  mode is synchrone. Set to Timeout.Infinite, if timeout-capability is not needed.</param>
        /// <returns>Expose has finished successfully. Note: your are only garantued, that the exposing has started</returns>
        /// <exception cref="MTBException">E_MTB_NOT_CONTROLLABLE, E_MTB_WRONG_LOCK_ID</exception>
        public Boolean Expose(String clientID, Int32 exposeTime, MTBCmdSetModes mode, Int32 timeout)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == MTBAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }
    }

	/// <summary>
	/// Sets positions with "DM_POS n" and reads them with "DM_POS ?".
	/// </summary>
	public class MTBCtrlDichroicBeamSplitterChangerCSU : MTBCtrlChangerCSU
	{
        protected override String GetSetPositionCmdString(Int32 position)
        {
            return String.Format("DM_POS {0}", position);
        }

        public MTBCtrlDichroicBeamSplitterChangerCSU(MTBCtrlDevice device) : base(device)
        {
            m_ReadPositionCmdString = "DM_POS ?";
        }
    }

    public class MTBCtrlPortChangerCSU : MTBCtrlChangerCSU
    {
        /// <summary>
        /// Builds the query after base.InitFromXML, so it embeds m_CanID as it stands at that
        /// point.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);
            m_ReadPositionCmdString = String.Format("PT_POS {0} ?", m_CanID);
        }

        /// <summary>
        /// The move command carries the same m_CanID as the query, followed by the target position.
        /// </summary>
        protected override String GetSetPositionCmdString(Int32 position)
        {
            return String.Format("PT_POS {0} {1}", m_CanID, position);
        }

        public MTBCtrlPortChangerCSU(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
