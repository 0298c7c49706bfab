////////////////////////////////////////////////////////////////////////
// PROJECT NAME: MTBDeviceControllers
// MODULE NAME:  MTBCtrlStage
// $Revision: 80955 $
// $Date: 2010-11-01 14:08:52 +0100 (Mo, 01 Nov 2010) $
////////////////////////////////////////////////////////////////////////
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controller class for a stage - the stage is a container components
    /// like the x or y axis to a stage e.g.
    /// </summary>
    public class MTBCtrlStage : MTBCtrlComponent, IMTBStage
    {
        #region Constructors and destructor

        /// <summary>
        /// Initializes controller depending on used HAL system
        /// </summary>
        /// <param name="device">Parent device that provides communication via driver or appStandard</param>
        public MTBCtrlStage(MTBCtrlDevice device)
            : base(device)
        { 
            (m_AvailableCmdSetModes)["SETPOSITION"] = MTBCmdSetModes.Synchronous;
        }

        #endregion
        #region Public events

        /// <summary>
        /// Event method for position settled event
        /// </summary>
        /// <param name="xPosition">new position of component as a hash</param>
        /// <param name="yPosition">new position of component as a hash</param>
        public virtual void OnPositionSettled(int xPosition, int yPosition)
        {
            // Both axes are converted to their scaled tables before any handler runs, so every
            // subscriber gets the same snapshot even if the axes move while the handlers are
            // queued.
            Hashtable xPositions = m_XAxis.GetScaledPositions(xPosition);
            Hashtable yPositions = m_YAxis.GetScaledPositions(yPosition);

            if (MTBPositionSettledEvent != null)
            {
                // The handlers are walked one by one so that a single handler that fails can be
                // dropped without keeping the others from being called.
                foreach (MTBStagePositionSettledHandler eventMethod in MTBPositionSettledEvent.GetInvocationList())
                {
                    try
                    {
                        // FireAndForget does not wait for the handler, so this method returns at
                        // once. The catch below only sees exceptions that are thrown while the
                        // call is being queued.
                        AsyncHelper.FireAndForget(m_UniqueName, eventMethod, new object[] { xPositions, yPositions });
                    }
                    catch (Exception ex)
                    {
                        // A handler that could not be queued is unsubscribed, so it is not tried
                        // again at the next settle. Removing it does not affect the invocation
                        // list that is already being walked.
                        MTBPositionSettledEvent -= eventMethod;
                        AsyncHelper.TraceEventException(ex, MTBPositionSettledEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Updates component busy state and throws notification that position has been reached, when
        /// it is called by both axes.
        /// </summary>
        public virtual void UpdateSettled()
        {
            // Each axis calls this when it settles. The event fires only on the call that finds
            // both axes idle, so one stage settle is reported per move and not one per axis.
            if (m_XAxis.IsBusy || m_YAxis.IsBusy)
                return;
            OnPositionSettled(m_XAxis.Position, m_YAxis.Position);
        }
        /// <summary>
        /// Updates Busy/not busy state for stage. Stage will be not busy until both axes are not busy
        /// anymore
        /// </summary>
        /// <param name="busy">stage busy state or not busy state</param>
        public void UpdateBusy(BusyState busy)
        {
            // A busy state goes through at once. NotBusy is passed on only when both axes report
            // NotBusy, so the stage stays busy until the slower axis finishes.
            if (busy != BusyState.NotBusy || 
                m_XAxis.IsBusyState == BusyState.NotBusy && m_YAxis.IsBusyState == BusyState.NotBusy)
                m_Device.UpdateComponentIsBusy(m_ID, busy);
        }
        #endregion
        #region Public methods

        /// <summary>
        /// The axis classes are created from the configuration by name. The stage must therefore be
        /// initialised before its axes can be used, and the stage methods below assume both axes
        /// exist.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            // The comparison stage is used only to find the matching axes, so that each axis can
            // flag its own configuration changes.
            MTBCtrlStage toCompareStage = null;
            if (toCompare != null)
                toCompareStage = (MTBCtrlStage)toCompare;

            try
            {
                XmlNode xaxis = node["XAxis"];
	            if (xaxis != null)
                {
                    // An XAxis node without a "Class" attribute throws a NullReferenceException
                    // here. The catch below turns it into a config parse error.
                    string className = xaxis.Attributes["Class"].InnerXml;
                    // The type is looked up in the assembly whose version equals the entry
                    // assembly's version. The second argument, true, makes an unknown class name
                    // throw rather than return null.
                    Type cls = Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
                                                              className, System.Reflection.Assembly.GetEntryAssembly().GetName().Version), true);
					// The number 1 passed here marks this axis as x, and the y axis gets 2. The
					// axis class must have a constructor that takes (device, int).
					m_XAxis = (MTBCtrlAxis)Activator.CreateInstance(cls, new object[] { m_Device, 1 });
                    MTBCtrlAxis toCompareXAxis = null;
                    if (toCompare != null)
                        toCompareXAxis = toCompareStage.m_XAxis;
					m_XAxis.InitFromXML(xaxis, toCompareXAxis);
					// The axis is registered as a component of the device in its own right.
					// Without this, the device could not send busy and position updates to it.
					m_Device.AddComponent(m_XAxis);
                }

	            XmlNode yaxis = node["YAxis"];
	            if (yaxis != null)
                {
                    string className = yaxis.Attributes["Class"].InnerXml;
                    Type cls = Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
                                                          className, System.Reflection.Assembly.GetEntryAssembly().GetName().Version), true);
					// The number 2 passed here marks this axis as y, to match the 1 used for x.
					m_YAxis = (MTBCtrlAxis)Activator.CreateInstance(cls, new object[] { m_Device, 2 });
                    MTBCtrlAxis toCompareYAxis = null;
                    if (toCompare != null)
                        toCompareYAxis = toCompareStage.m_YAxis;
					m_YAxis.InitFromXML(yaxis, toCompareYAxis);
					m_Device.AddComponent(m_YAxis);
                }

                // This runs inside the try block, so a failure while setting up simulation is also
                // reported as a config parse error.
                InitSimulationComponent(node, m_Device.SimulationDevice, true);
            }
            catch (Exception ex)
            {
                // Any failure in the block above, including a missing class or a failed cast, is
                // wrapped with the stage name, so the faulty configuration entry can be found.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                    ex, "Stage \"" + Name + "\"");
            }

            // A configuration change in either axis marks the whole stage as changed. One changed
            // axis is enough, which is why the y axis is checked only when x has not changed.
            if (toCompare != null)
            {
                if (m_XAxis != null && m_XAxis.ConfigurationHasChanged)
                    ConfigurationHasChanged = true;
                else if (m_YAxis != null && m_YAxis.ConfigurationHasChanged)
                    ConfigurationHasChanged = true;
            }
        }
        /// <summary>
        /// Performs initialization after all components are loaded (could be
        /// overwritten by controller)
        /// </summary>
        /// <returns>true - if no error occurred, otherwise - false</returns>
        public override bool FinishInitialization()
		{
            // Axes can flag changes during their own later initialisation, so their state is
            // checked again here before the base class finishes.
            if (m_XAxis.ConfigurationHasChanged || m_YAxis.ConfigurationHasChanged)
                 ConfigurationHasChanged = true;
            return base.FinishInitialization();
        }
        /// <summary>
        /// Start monitoring - the component periodically updates its properties to fire change events
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        public override bool StartMonitoring(string clientID)
        {
            // Monitoring goes out to the axes only if the stage itself accepted the client. The
            // return values of the axis calls are ignored.
            if (!base.StartMonitoring(clientID)) return false;
            m_XAxis.StartMonitoring(clientID);
            m_YAxis.StartMonitoring(clientID);
            return true;
        }
        /// <summary>
        /// Stops monitoring - no automatic update of properties and events anymore.
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        public override bool StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID)) return false;
            m_XAxis.StopMonitoring(clientID);
            m_YAxis.StopMonitoring(clientID);
            return true;
        }
        /// <summary>
        /// Locks the hardware - nobody else could access to it. (As long as all use this lock method.)
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        public override bool Lock(string clientID)
        {
            // The lock is all or nothing. If either axis refuses the lock, every lock already
            // taken is released, so the client never holds only part of the stage.
            if (!base.Lock(clientID)) return false;
            if (!m_XAxis.Lock(clientID))
            {
                base.Unlock(clientID);
                return false;
            }
            if (!m_YAxis.Lock(clientID))
            {
                base.Unlock(clientID);
                m_XAxis.Unlock(clientID);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Removes lock from the hardware - now anybody could access to it.
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        public override bool Unlock(string clientID)
        {
            // The non-short-circuit | is used so that all three unlocks always run. The result is
            // true if any of them released a lock.
            return base.Unlock(clientID) | m_XAxis.Unlock(clientID) | m_YAxis.Unlock(clientID);
        }
        #endregion
        #region Command method stubs

        /// <summary>
        /// Method that reads the stage xy-position
        /// - implementation depends on the motorized system
        /// </summary>
        /// <param name="xPosition">measured x-position as scaled value in state step</param>
        /// <param name="yPosition">measured y-position as scaled value in state step</param>
        public virtual void ReadPosition(out int xPosition, out int yPosition)
        {
            // These are direct hardware reads in device units. The cached axis positions are not
            // updated here.
            xPosition = m_XAxis.ReadPosition();
            yPosition = m_YAxis.ReadPosition();
        }
        /// <summary>
        /// Method that changes XY-stage position 
        /// </summary>
        /// <param name="xPosition">new x-position as scaled value in state step</param>
        /// <param name="yPosition">new y-position as scaled value in state step</param>
        /// <param name="mode">move command mode (e.g. synchronously)</param>
        /// <param name="timeout">time to wait (in ms) until move error is returned (only synchron mode) (-1 = Not Set)</param>
        /// <returns>true - if no error occurred, otherwise - false</returns>
        public virtual bool SetPositionCmd(int xPosition, int yPosition, MTBCmdSetModes mode, int timeout)
        {
            // Both axes are started asynchronously so they move at the same time, and the
            // synchronous wait, if any, is done once for the whole stage.
            bool result = m_XAxis.SetPositionCmd(xPosition, MTBCmdSetModes.Async, timeout);
            // The &= here means the result is true only if both axes accepted the command; the
            // y axis is sent its command even if the x axis refused.
            result &= m_YAxis.SetPositionCmd(yPosition, MTBCmdSetModes.Async, timeout);

            // wait for axis synced ?
            bool syncFinished = true;
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
            {
                // A timeout below zero means not set, and the stage default m_SyncTimeout is used
                // instead. For example, -1 waits m_SyncTimeout ms, while 500 waits 500 ms.
                syncFinished = WaitReady(timeout >= 0 ? timeout : m_SyncTimeout);
            }
            if (!syncFinished)
            {
                log.ErrorFormat("Timeout on setting position synchronously for {0}", this.ID);
            }

            // A synchronous call that times out returns false even if both axes accepted their
            // commands. In asynchronous mode syncFinished stays true.
            result &= syncFinished;
            return result;
        }
        /// <summary>
        /// Method that moves the stage with the given moving speed (negative values, default direction)
        /// </summary>
        /// <param name="xSpeed">new x-speed (AD speed value or discrete steps (rate))</param>
        /// <param name="ySpeed">new y-speed (AD speed value or discrete steps (rate))</param>
        /// <returns>true - if no error occurred, otherwise - false</returns>
        public virtual bool MoveCmd(int xSpeed, int ySpeed)
        {
		    // If the x axis fails, the y axis is never sent a command. If the y axis fails, x may
		    // already be moving.
		    if (!m_XAxis.MoveCmd(xSpeed))
                return false;
		    if (!m_YAxis.MoveCmd(ySpeed))
                return false;
            return true;
        }
        /// <summary>
        /// Method that stops XY-stage motion
        /// </summary>
        /// <returns>true - if no error occurred, otherwise - false</returns>
        public virtual bool StopCmd()
        {
            // Only a stage that is controllable by motor can be stopped. Any other stage returns
            // false without sending a command.
            if (m_Motorization != MTBMotorization.Controllable)
                return false;
            else
            {
                // If stopping x fails, no stop is sent to the y axis.
                if (!m_XAxis.StopCmd())
                    return false;
                if (!m_YAxis.StopCmd())
                    return false;
                return true;
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Stage x axis 
        /// </summary>
        public IMTBStageAxis XAxis { get { return (IMTBStageAxis)(object)m_XAxis; } }
        /// <summary>
        /// Stage y axis 
        /// </summary>
        public IMTBStageAxis YAxis { get { return (IMTBStageAxis)(object)m_YAxis; } }
        #endregion
        #region Interface IMTBStage

        /// <summary>
        /// Gets actual x and y position of stage in the given unit
        /// </summary>
        /// <param name="xPosition">current x-position in the response unit (e.g. mm)</param>
        /// <param name="yPosition">current y-position in the response unit (e.g. mm)</param>
        /// <param name="unit">requested unit for position value</param>
        public void GetPosition(out double xPosition, out double yPosition, string unit)
        {
            // The same access check is made by every public entry point. A stage that is neither
            // readable nor controllable throws instead of returning a value.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // When monitoring is on, the cached positions are kept up to date by the monitor.
            // Without it, the hardware is read here and the change events are raised before the
            // cache is updated.
            if (!this.IsMonitoring)
            {
                int xPos;
                int yPos;

                ReadPosition(out xPos, out yPos);

                // The change events must run before the Position assignment. The axis override
                // skips positions equal to the cached value, and it works out the measurement
                // position from the new value.
                m_XAxis.OnPositionChanged(xPos);
                m_YAxis.OnPositionChanged(yPos);

                m_XAxis.Position = xPos;
                m_YAxis.Position = yPos;
            }

            // An unknown unit string fails when the scale table is looked up. No default unit is
            // used here.
            xPosition = m_XAxis.PositionScales[unit].GetScaledValue(m_XAxis.Position);
            yPosition = m_YAxis.PositionScales[unit].GetScaledValue(m_YAxis.Position);
        }
        /// <summary>
        /// Sets the XY-stage position in the given unit
        /// </summary>
        /// <param name="xPosition">x-position to set in the requested unit (e.g. mm)</param>
        /// <param name="yPosition">y-position to set in the requested unit (e.g. mm)</param>
        /// <param name="unit">algebraic unit of the position value (e.g. mm or nm)</param>
        /// <param name="mode">indicates whether call should wait until stage has reached its position</param>
        /// <param name="timeout">time to wait (in ms) until move error is returned (only synchron mode) (-1 = Not Set)</param>
        /// <returns>true if successful, else false (lock status problem or general I/O problem)</returns>
        public bool SetPosition(double xPosition, double yPosition, string unit, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // This overload has no client ID, so any lock blocks it, including a lock held by the
            // caller.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Each axis converts the requested value into its own device units, so the two axes
            // may use different scales for the same unit.
            int xPos = m_XAxis.GetPositionADValue(xPosition, unit, mode);
            int yPos = m_YAxis.GetPositionADValue(yPosition, unit, mode);

            // The timeout argument is passed on; a value below zero makes SetPositionCmd fall back
            // to m_SyncTimeout.
            return SetPositionCmd(xPos, yPos, mode, timeout);
        }
        /// <summary>
        /// Sets the XY-stage position in the given unit
        /// </summary>
        /// <param name="xPosition">x-position to set in the requested unit (e.g. mm)</param>
        /// <param name="yPosition">y-position to set in the requested unit (e.g. mm)</param>
        /// <param name="unit">algebraic unit of the position value (e.g. mm or nm)</param>
        /// <param name="mode">mode of continual action (sync/asynch)</param>
        /// <returns>true if successful, else false (lock status problem or general I/O problem)</returns>
        public bool SetPosition(double xPosition, double yPosition, string unit, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            int xPos = m_XAxis.GetPositionADValue(xPosition, unit, mode);
            int yPos = m_YAxis.GetPositionADValue(yPosition, unit, mode);

            // The timeout of -1 makes a synchronous move wait the default m_SyncTimeout.
            return SetPositionCmd(xPos, yPos, mode, -1);
        }
        /// <summary>
        /// Sets the XY-stage position in the given unit
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        /// <param name="xPosition">x-position to set in the requested unit (e.g. mm)</param>
        /// <param name="yPosition">y-position to set in the requested unit (e.g. mm)</param>
        /// <param name="unit">algebraic unit of the position value (e.g. mm or nm)</param>
        /// <param name="mode">indicates whether call should wait until stage has reches its position</param>
        /// <param name="timeout">time to wait (in ms) until move error is returned (only synchron mode) (-1 = Not Set)</param>
        /// <returns>true if successful, else false (lock status problem or general I/O problem)</returns>
        public bool SetPosition(string clientID, double xPosition, double yPosition, string unit, MTBCmdSetModes mode, int timeout)
        {

            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Only a lock held by another client blocks this overload. The client that holds the
            // lock may still move the stage.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int xPos = m_XAxis.GetPositionADValue(xPosition, unit, mode);
            int yPos = m_YAxis.GetPositionADValue(yPosition, unit, mode);

            // The timeout argument is passed on, as in the overload without a client ID.
            return SetPositionCmd(xPos, yPos, mode, timeout);
        }
        /// <summary>
        /// Sets the XY-stage position in the given unit
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        /// <param name="xPosition">x-position to set in the requested unit (e.g. mm)</param>
        /// <param name="yPosition">y-position to set in the requested unit (e.g. mm)</param>
        /// <param name="unit">algebraic unit of the position value (e.g. mm or nm)</param>
        /// <param name="mode">mode of continual action (sync/asynch)</param>
        /// <returns>true if successful, else false (lock status problem or general I/O problem)</returns>
        public bool SetPosition(string clientID, double xPosition, double yPosition, string unit, MTBCmdSetModes mode)
        {

            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int xPos = m_XAxis.GetPositionADValue(xPosition, unit, mode);
            int yPos = m_YAxis.GetPositionADValue(yPosition, unit, mode);

            return SetPositionCmd(xPos, yPos, mode, -1);
        }
        /// <summary>
        /// Moves the stage to x and y direction
        /// </summary>
        /// <param name="xMoveSpeed">moving speed of the stage to x direction in the requested unit (e.g. mm/s)
        /// - sign gives the direction</param>
        /// <param name="yMoveSpeed">moving speed of the stage to y direction in the requested unit (e.g. mm/s)
        /// - sign gives the direction</param>
        /// <param name="unit">algebraic unit of the moving speed value (e.g. mm/s)</param>
        /// <returns>true if successful (command on the way), else false (meaningless!
        /// (no reaction of controller or general I/O problem))</returns>
        public bool Move(double xMoveSpeed, double yMoveSpeed, string unit)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The direction and the size of the speed are split apart because the scale converts
            // magnitudes only. The sign is applied again to the device value. For example, -2.5
            // mm/s becomes -(AD value of 2.5).
            int xdir = Math.Sign(xMoveSpeed);
            int ydir = Math.Sign(yMoveSpeed);
            xMoveSpeed = Math.Abs(xMoveSpeed);
            yMoveSpeed = Math.Abs(yMoveSpeed);
            // A null or empty unit falls back to the axis's own default speed unit.
            int xSpeed = m_XAxis.SpeedScales[string.IsNullOrEmpty(unit) ? m_XAxis.SpeedDefaultUnit : unit].GetADValue(xMoveSpeed);
            int ySpeed = m_YAxis.SpeedScales[string.IsNullOrEmpty(unit) ? m_YAxis.SpeedDefaultUnit : unit].GetADValue(yMoveSpeed);
            // A speed of zero gives a direction of 0, so that axis is sent a speed of 0.
            return MoveCmd(xdir * xSpeed, ydir * ySpeed);
        }
        /// <summary>
        /// Moves the stage to x and y direction
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        /// <param name="xMoveSpeed">moving speed of the stage to x direction in the requested unit (e.g. mm/s)
        /// - sign gives the direction</param>
        /// <param name="yMoveSpeed">moving speed of the stage to y direction in the requested unit (e.g. mm/s)
        /// - sign gives the direction</param>
        /// <param name="unit">algebraic unit of the moving speed value (e.g. mm/s)</param>
        /// <returns>true if successful (command on the way), else false (meaningless!
        /// (no reaction of controller or general I/O problem))</returns>
        public bool Move(string clientID, double xMoveSpeed, double yMoveSpeed, string unit)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // The sign is separated from the magnitude, for the same reason as in the overload
            // without a client ID.
            int xdir = Math.Sign(xMoveSpeed);
            int ydir = Math.Sign(yMoveSpeed);
            xMoveSpeed = Math.Abs(xMoveSpeed);
            yMoveSpeed = Math.Abs(yMoveSpeed);
            int xSpeed = m_XAxis.SpeedScales[string.IsNullOrEmpty(unit) ? m_XAxis.SpeedDefaultUnit : unit].GetADValue(xMoveSpeed);
            int ySpeed = m_YAxis.SpeedScales[string.IsNullOrEmpty(unit) ? m_YAxis.SpeedDefaultUnit : unit].GetADValue(yMoveSpeed);
            return MoveCmd(xdir * xSpeed, ydir * ySpeed);
        }
        /// <summary>
        /// Stops the stage
        /// </summary>
        /// <returns>true if successful, else false (general I/O problem)</returns>
        public bool Stop()
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // StopCmd returns false without sending a command when the stage is not controllable
            // by motor.
            return StopCmd();
        }
        /// <summary>
        /// Stops the stage
        /// </summary>
        /// <param name="clientID">unique id of client (plugin) that start the control</param>
        /// <returns>true if successful, else false (general I/O problem)</returns>
        public bool Stop(string clientID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return StopCmd();
        }
        /// <summary>
        /// Gets the euler distance from origin to the last position
        /// </summary>
        /// <param name="unit">algebraic unit of the distance value</param>
        public double GetMeasurementDistance(string unit)
        {
            // Both axes are asked for values in the same unit, so the distance is only meaningful
            // if that unit means the same length on x and y.
            double xOrigin = m_XAxis.GetMeasurementOrigin(unit);
            double yOrigin = m_YAxis.GetMeasurementOrigin(unit);
            double xPos = m_XAxis.GetMeasurementPosition(unit);
            double yPos = m_YAxis.GetMeasurementPosition(unit);

            // This is the straight-line distance in the plane. For example, an origin at (1, 1)
            // and a position at (4, 5) give sqrt(9 + 16) = 5.
            return Math.Sqrt((xPos - xOrigin) * (xPos - xOrigin) + (yPos - yOrigin) * (yPos - yOrigin));
        }
        /// <summary>
        /// Event when position on stage has settled
        /// </summary>
        public event MTBStagePositionSettledHandler MTBPositionSettledEvent;
        #endregion

        #region Protected fields

        /// <summary>
        /// x-axis
        /// </summary>
        protected MTBCtrlAxis m_XAxis;
        /// <summary>
        /// y-axis
        /// </summary>
        protected MTBCtrlAxis m_YAxis;
        #endregion

        #region Preparation for logging

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
