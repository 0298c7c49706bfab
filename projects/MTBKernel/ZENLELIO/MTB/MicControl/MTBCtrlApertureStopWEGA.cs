/*
 * Drives a servo aperture stop over a CAN29 node, where a position is a single byte sent through
 * an REO component. Absolute moves go through SetPositionCmd, and the device's reply comes back in
 * PositionMoveCompleted. Continuous moves (MoveCmd) run DoVelocityMove on a thread-pool worker.
 * That worker steps the target by 2 units per tick, paced by a 50 ms timer that signals a shared
 * AutoResetEvent, until StopCmd or an error sets m_Speed to 0. Status notifications from the node
 * arrive in AnalyseMessage, which keeps the busy, settled and position state in step with the
 * hardware.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlApertureStopWEGA : MTBCtrlCan29Servo
    {
        /// <summary>
        /// REO component that carries all commands and monitoring for this stop; InitFromHardware
        /// tests its StatusBitNr against the device's node states.
        /// </summary>
        public MTBCtrlComponentREO m_BaseREOComponent;
        /// <summary>
        /// Fires every 50 ms only while DoVelocityMove runs, and is stopped when that loop exits.
        /// </summary>
        private Timer m_VelocityMoveSmoothTimer;
        /// <summary>
        /// Created signalled, so the first WaitOne in DoVelocityMove returns at once; after that
        /// the timer callback releases one step at a time.
        /// </summary>
        private AutoResetEvent m_VelocityMoveSmoothEvent;

        public MTBCtrlApertureStopWEGA(MTBCtrlDevice device)
            : base(device)
        {
            m_BaseREOComponent = new MTBCtrlComponentREO((MTBCtrlComponent)this, 160);
            m_BaseREOComponent.StatusBitNr = 5;
            this.m_BaseREOComponent.MonitoringByte = (byte)CanServoMsgIDPos.APERTURESTOPPDR;
            m_VelocityMoveSmoothEvent = new AutoResetEvent(true);
            m_VelocityMoveSmoothTimer = new Timer(OnVelocitiyMoveSmoothTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Completion callback handed to SendMsg by SetPositionCmd: byte 0 of the answer is the
        /// reached position and byte 2 an error code. On PositionNotReached, m_Speed is zeroed so
        /// any running velocity loop ends, and the error text uses the requested position from
        /// parms.Data. In every case the settled event is released, position and settled state are
        /// updated and the component is marked not busy, so a synchronous waiter is freed even
        /// after an error.
        /// </summary>
        public void PositionMoveCompleted(MsgParams parms)
        {
            byte[] data = (byte[])parms.Answer;

            if (data.Length >= 3 && data[2] == (byte)CanServoError.PositionNotReached)
            {
                // Velocity move id done
                m_Speed = 0;
                string errorText = string.Format(MTBResource.Instance.GetResString("errPositionNotReached"), ((byte[])parms.Data)[0]);
                MTBExceptionCode code = MTBExceptionCode.DeviceIncorrectStatus;
                this.OnMTBError(code, errorText.ToString());
            }

            m_SettledEvent.Set();

            int position = (int)data[0];
            this.UpdatePosition(position);
            this.UpdateSettled(position);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        }


        /// <summary>
        /// Worker loop for MoveCmd: only the sign of m_Speed matters, so a speed of -5 gives steps
        /// of -2 and 100 gives +2. Each pass waits for a timer tick (at most 250 ms), steps, clamps
        /// to the AD range and sends the position asynchronously. At a limit it keeps sending the
        /// clamped value until m_Speed becomes 0.
        /// </summary>
        private void DoVelocityMove(Object state)
        {
            int actPosition = m_Position;
            // The direction is fixed once per run; a reversal needs a new run, which MoveCmd
            // starts after stopping this one.
            int delta = Math.Sign(m_Speed) * 2;
            // start Velocity-Timer (callback is analysed in the EventThread !! do NOT LOCK the Event-Thread 
            this.m_VelocityMoveSmoothTimer.Change(0, 50);
            
            while (m_Speed != 0)
            {
                // The timeout keeps the loop moving at a slower pace if a timer tick is missed.
                m_VelocityMoveSmoothEvent.WaitOne(250, false);
                
                actPosition += delta;

                // check if AD value is within range
                if (actPosition < m_MinPositionADValue)
                    actPosition = m_MinPositionADValue;
                if (actPosition > m_MaxPositionADValue)
                    actPosition = m_MaxPositionADValue;

                // now move
                if (!this.SetPositionCmd(actPosition, MTBCmdSetModes.Async, 250))
                {
                    // A failed send ends continuous motion and clears the target.
                    this.StopCmd();
                    break;
                }
            }

            // Stops the timer whatever way the loop ended, so no ticks build up in the event
            // between runs.
            this.m_VelocityMoveSmoothTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        // TimerCallback is called by the .NET the Framework
        private void OnVelocitiyMoveSmoothTimer(Object stateInfo)
        {
            // Runs on a timer thread and only signals the event, so the callback never blocks.
            m_VelocityMoveSmoothEvent.Set();
        }


        /// <summary>
        /// Handles only non-empty CAN29 messages from this device's node that carry the REO
        /// component's command number and class 7. ASSEMBLY carries a status byte whose 0x20 bit is
        /// the servo busy flag. POSITION carries the current position in byte 0.
        /// </summary>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            if (!object.ReferenceEquals(message, System.DBNull.Value))
                data = (byte[])message;

            if (data == null || data.Length == 0)
                return;

            if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != this.m_BaseREOComponent.CmdNr)
                return;

            if (cmdClass != 7) return;

            switch (cmdSubNr)
            {
                case (short)MTBCtrlCmdSubnr.ASSEMBLY:
                        // While the busy state is forced, servo status must not override it.
                        if ((m_IsBusy & BusyState.BusyForced) == 0)
                        {
                            bool isBusy = this.IsBusy;
                            bool isBusyFlagInStatusByte = ((data[0] & 0x20) == 0x20);

                            // reset settled event if asynchronous move is completed
                            if (!isBusyFlagInStatusByte && isBusy)
                            {
                                m_SettledEvent.Set();
                                this.UpdateSettled(m_Position);
                            }

                            // update busy state from servo status
                            m_Device.UpdateComponentIsBusy(m_ID, (isBusyFlagInStatusByte ? BusyState.Busy : BusyState.NotBusy));
                        }
                    break;
                case (short)MTBCtrlCmdSubnr.POSITION:
                    this.UpdatePosition((int)data[0]);
                    break;
            }
        }


        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled) log.Debug("InitFromXML");
            base.InitFromXML(node, toCompare);
            // init simulation from config xml
            try
            {
                // The simulation component is given the device's simulation device and the AD
                // range as ushort values.
                this.InitSimulationComponent(node, new object[] { m_Device.SimulationDevice, (ushort)m_MinPositionADValue, (ushort)m_MaxPositionADValue });
            }
            catch (Exception exc)
            {
                // Any failure while setting up simulation is reported as a config-file error
                // naming this aperture stop.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc, new object[] { "ApertureStopWEGA \"" + Name + "\"" });
            }
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) return false;
            try
            {
                int nodeStates;

                // no error detection necessary because always assured before
                nodeStates = ((MTBCtrlDeviceREO)m_Device).NodeStates;
                if (nodeStates != -1)
                {
                    // is REO component available in device ?
                    if (((nodeStates >> m_BaseREOComponent.StatusBitNr) & 1) == 0)
                    {
                        ConfigurationHasChanged = true;
                        TraceConfigChanged("Component available", "false", "true");
                        return false;
                    }
                    if (m_BaseREOComponent.ReadMonitoringIsOn())
                        StartMonitoring("MainCtrl"); 
                }
            }
            catch (Exception exc)
            {
                // Any exception during the hardware check is also recorded as a configuration
                // change before it is wrapped and rethrown.
                ConfigurationHasChanged = true;
                TraceConfigChanged("General failure", "", "");
                //  --> "Control error, while initializing corresponding control component with data from hardware!"
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                        MTBExceptionCode.ControlWareMissMatch, exc);
            }
            return true;
        }

        public override Boolean SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout)) return false;

            // No need to do something?
            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
                return false;
            // Remember the desired target and raise target position changed event
            m_TargetPosition = position;
            // Target listeners are told before the command is sent, so they see the target even if
            // sending fails.
            this.OnTargetPositionChanged(position);

            // go to the position
            byte[] msg = new byte[] { (byte)position };
 

            // PositionMoveCompleted handles the reply, so position and busy state are updated
            // there rather than here.
            if (!m_BaseREOComponent.SendMsg(mode, 25, 32, msg, new CompletionFuncDelegate(PositionMoveCompleted)))
                return false;

            // For synchronous modes this waits up to the timeout for the move to settle.
            if (!DoSynchronous(mode, timeout)) return false;
            return true;
        }

        public override int ReadPosition()
        {
            // Without motorization the cached position is returned and the node is not asked.
            if (m_Motorization == MTBMotorization.None)
                return m_Position;

            object answer;
            // -1 signals a failed read to callers.
            if (!m_BaseREOComponent.SendReadMsg(24, (short)MTBCtrlCmdSubnr.POSITION, null, out answer, 0))
                return -1;
            return ((byte[])answer)[0];
        }

        public override bool MoveCmd(int speed)
        {
            if (!base.MoveCmd(speed)) return false;

            // A running velocity loop is stopped first. The 350 ms pause exceeds its 250 ms wait,
            // so the old worker can see m_Speed == 0 and exit before a new one starts.
            if (this.m_Speed != 0)
            {
                this.StopCmd();
                System.Threading.Thread.Sleep(350);
            }

            // set target to min or max to notify motion is not finished
            this.m_TargetPosition = (speed >= 0 ? m_MaxPositionADValue : m_MinPositionADValue);

            this.m_Speed = speed;

            // With speed 0 the worker starts the timer, finds m_Speed == 0 at once and stops the
            // timer again.
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoVelocityMove));

            return true;
        }

        public override Boolean StopCmd()
        {
            // Only motorized stops accept a stop; the speed is left unchanged otherwise.
            if (m_Motorization != MTBMotorization.Motorized)
                return false;

            // int.MinValue marks that no target is pending.
            this.m_TargetPosition = int.MinValue;
            // The velocity worker reads this on its next pass and leaves its loop.
            this.m_Speed = 0;
            return true;
        }

        public override Boolean StartMonitoring(string clientID)
        {
            // Base and REO monitoring must both start; if either fails, no position is read.
            if (!base.StartMonitoring(clientID)) return false;
            if (!this.m_BaseREOComponent.StartMonitoring(clientID)) return false;

            int newPosition = this.ReadPosition();
            this.UpdatePosition(newPosition);
            // Seeds the settled position with the freshly read value so that later settled updates
            // compare against real hardware.
            this.m_SettledPosition = newPosition;

            return true;
        }

        public override Boolean StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID)) return false;
            if (!this.m_BaseREOComponent.StopMonitoring(clientID)) return false;
            return true;
        }

        #region IMTBDispose
        protected override void Dispose(Boolean disposing)
        {
            // Errors while disposing the timer are swallowed so the base class is always disposed.
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose");
                m_VelocityMoveSmoothTimer.Dispose();
            }
            catch { }
            finally { base.Dispose(disposing); }
        }
        #endregion IMTBDispose


        static private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
