using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for MTBCtrlChangerUniblitz
    /// </summary>
    public class MTBCtrlChangerUniblitz : MTBCtrlChanger
    {
        #region private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int m_SetPositionBase;
        private int m_SettleWaitTime;
        private System.Threading.Timer m_SettleWaitTimer;

        #endregion

        #region public Methods

        /// <summary>
        /// Constructor for MTBCtrlChangerUniblitz
        /// </summary>
        /// <param name="device">Device the Changer belongs to</param>
        public MTBCtrlChangerUniblitz(MTBCtrlDevice device): base(device)
        {
            // from MTBCtrlBase
            m_IsCan29 = false;
            // from Base in MTB
            m_UseMonitoringThreads = false;
            // The timer is created disarmed (Infinite due time). Only SetPositionCmd arms it,
            // after a position byte has been sent.
            m_SettleWaitTimer = new Timer(FinishMove, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a timer thread once the settle time has elapsed. The target is reported as
        /// reached on time alone, not on a reply from the device. The position is updated and Ready
        /// is set before the settled event fires, so anything waiting on that event sees the new
        /// state.
        /// </summary>
        private void FinishMove(object state)
        {
            UpdateSettled(m_TargetPosition);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Init from XML
        /// </summary>
        /// <param name="node">XmlNode with configuration</param>
        /// <param name="toCompare">The MTBCtrlIdent Object to compare with after init to check if config data fits the identified hardware</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);
            // The command byte is this base plus the position (1-based). For example, CAN ID 10
            // and position 2 give byte 11, and position 1 sends the CAN ID itself.
            m_SetPositionBase = m_CanID - 1;
            try {
                XmlNode settlewaitTimex = node["SettleWaitTime"];
                if (null != settlewaitTimex) {
                    // A missing node leaves the settle time at 0, so FinishMove fires as soon as
                    // the timer is armed.
                    m_SettleWaitTime = int.Parse(settlewaitTimex.InnerXml, CultureInfo.InvariantCulture);
                    // A negative value would mean Timeout.Infinite (-1) or make Timer.Change
                    // throw, so it is replaced by 1 ms.
                    if (m_SettleWaitTime < 0) {
                        m_SettleWaitTime = 1;
                    }
                }
            } catch (Exception ex) {
                // Parse failures, whether format or overflow, are reported as configuration errors
                // that name this component.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, new object[] { "ChangerUniblitz \"" + Name + "\"" });
            }
        }

        /// <summary>
        /// to be called by MTBController after all components are in OnlseLine state
        /// </summary>
        /// <returns>true if successfull</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            StartMonitoring("MainCtrl");

            return true;
        }

        /// <summary>
        /// Commands changer to move to specificied position
        /// </summary>
        /// <param name="position">position to assume</param>
        /// <param name="mode">pass modes to interpret position</param>
        /// <param name="timeout">wait for command to be finished in ms -1 = don't wait</param>
        /// <returns></returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
                return false;

            // first remeber last position
            int oldPos = m_Position;
            int newPos = position;

            // evaluate mode, set absxsolute position, regarding to relative or direction
            if ((mode & MTBCmdSetModes.Relative) != 0) {
                // Relative moves wrap around 1..m_MaxPosition. C# % keeps the dividend's sign, so
                // results of 0 or below are shifted up by one full turn. For example, with a
                // maximum of 4, position 1 moved by -2 gives -1 % 4 = -1, which becomes 3.
                newPos = oldPos + position;
                newPos = newPos % m_MaxPosition;
                if (newPos <= 0) {
                    newPos = newPos + m_MaxPosition;
                }
            }

            // Absolute positions outside 1..m_MaxPosition are rejected without sending anything.
            if (newPos <= 0 || newPos > m_MaxPosition) {
                return false;
            }

            //no new position do nothing
            if (newPos == oldPos) {
                return false; 
            }

            if (newPos == m_TargetPosition) {
                // If the target position is the same as the last, we do not have to send the command again;
                // Assertion: Device only acts on changes, therefore we are already in the right position
                // (although the reply has probably not been dispatched yet)
                return false;
            }
            // The target is stored and announced before the byte goes out, so the settle callback
            // reports this target.
            var oldTarget = m_TargetPosition;
            m_TargetPosition = newPos;
            OnTargetPositionChanged((short)newPos);
            if (!((MTBCtrlDeviceUniblitz)m_Device).Send((byte)(m_SetPositionBase + newPos))) {
                m_TargetPosition = oldTarget;
                return false;
            }

            // Re-arming restarts the settle countdown, so a new move postpones FinishMove for the
            // previous one.
            m_SettleWaitTimer.Change(m_SettleWaitTime, Timeout.Infinite);

            if (!DoSynchronous(mode, timeout)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// called for MTBCtrlAccessChangerProxy
        /// </summary>
        /// <returns></returns>
        public override int ReadPosition()
        {
            // Returns the cached position. The hardware is never queried.
            return m_Position;
        }
        #endregion
        #region protected Methods

        /// <summary>
        /// Dispose the MTBCtrlChangerUniblitz object
        /// </summary>
        /// <param name="disposing">Unmanaged resources are always released when the method is called. Managed objects are released when the parameter is true and the method has been called directly or indirectly by a user's code. Managed objects are never disposed if the parameter is false.</param>
        protected override void Dispose(bool disposing)
        {
            try {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");
                // The settle timer is disposed before base cleanup, inside the try, so a failure
                // here cannot skip base.Dispose.
                m_SettleWaitTimer.Dispose();
            } catch {
                // don't throw exceptions within dispose, just ignore the exception
            } finally {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
