/*
 * Models one controllable axis of a device: it checks access and locking, converts between
 * unit-scaled values and raw A/D values, calls virtual hardware command methods and raises change
 * events. Every public setter follows the same path: optional feature flag, access check (Write or
 * Exclusive bit), lock check, unit conversion through a scale, then a protected *Cmd method that
 * subclasses override. Getters that honour IsMonitoring read the hardware only when no monitoring
 * runs; otherwise they return the cached m_* fields, which DoStatusMonitoring and the monitoring
 * base keep current. Each On*Changed method compares the new value with the cached field before it
 * is overwritten, so callers must fire the event first and store afterwards. Scale tables and the
 * optional start speed and acceleration features are loaded by InitFromXML and decide which
 * conversions and range checks later work.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Threading;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Adds axis features (on/off, calibration, load/work, software limits, measurement origin and
    /// position, closed loop, handwheel, continual speed) on top of MTBCtrlMove; the hardware work
    /// is left to the virtual *Cmd and Read* methods.
    /// </summary>
    public class MTBCtrlAxis : MTBCtrlMove, IMTBAxis, IMTBContinualSpeed
    {
        /// <summary>
        /// Feature flag: when false, SetOnOff returns false and GetOnOff returns On without
        /// touching the hardware or checking access.
        /// </summary>
        protected bool m_HasOnOff;													
        protected MTBOnOff m_OnOff = MTBOnOff.On;										
        /// <summary>
        /// Bit set of calibration modes the axis supports; Calibrate ANDs the requested mode
        /// against it, so with the default None every Calibrate call returns false.
        /// </summary>
        protected MTBCalibrationModes m_CalibrationModes = MTBCalibrationModes.None;	
        /// <summary>
        /// Plain stored mode exposed through CalibrationMode; the calibration methods here never
        /// read it.
        /// </summary>
        protected MTBCalibrationModes m_CalibrationMode = MTBCalibrationModes.None;		
        protected bool m_HasLoadWork;												
        protected MTBLoadWorkPosition m_LoadWorkType = MTBLoadWorkPosition.None;		
        /// <summary>
        /// Which software limits exist; None makes SetSWLimit, EnableSWLimit and IsSWLimitEnabled
        /// return false at once.
        /// </summary>
        protected MTBLimits m_HasSWLimit = MTBLimits.None;								
        /// <summary>
        /// Cached raw A/D limit values; GetSWLimit refreshes them when no monitoring runs and
        /// scales them for the caller.
        /// </summary>
        protected int m_UpperSWLimit;													
        protected int m_LowerSWLimit;													
        /// <summary>
        /// Stored state exposed through IsOnSWLimit; nothing here writes it except that property
        /// setter.
        /// </summary>
        protected MTBLimits m_IsOnSWLimit = MTBLimits.None;								
        protected bool m_IsUpperSWLimitEnabled;											
        protected bool m_IsLowerSWLimitEnabled;											
        protected int m_MeasurementOrigin;												
        protected int m_MeasurementPosition;											
        /// <summary>
        /// Exposed read-only through CoordinateDirection; this class never assigns it, so it stays
        /// None unless a subclass does.
        /// </summary>
        protected MTBDirection m_CoordinateDirection = MTBDirection.None;				
        protected bool	m_MotorIsMoving;												
        protected bool	m_MotorWasMoving;												
        /// <summary>
        /// Upper bound on travel read from the MaxMoveRange XML element; int.MaxValue until
        /// configured, and compared in InitFromXML to detect configuration changes.
        /// </summary>
        protected int m_MaxMoveRange = int.MaxValue;									
        /// <summary>
        /// Read from the Joystick XML element; when true, Lock switches the handwheel off and
        /// Unlock switches it back on.
        /// </summary>
        protected bool m_HandwheelConfiguredForLocking;									
        /// <summary>
        /// Set by Lock and cleared by Unlock when the handwheel is switched for locking; records
        /// that the off state came from locking.
        /// </summary>
        protected bool m_HandwheelDisabledByLocking;									

        /// <summary>
        /// Scale tables keyed by unit string; each entry converts between raw A/D values and scaled
        /// values for that unit.
        /// </summary>
        protected MTBScales m_ContinualSpeedScales = new MTBScales();					
        protected MTBScales m_ContinualStartSpeedScales = new MTBScales();				
        protected MTBScales m_ContinualAccelerationScales = new MTBScales();			
        /// <summary>
        /// Name of the default unit, filled by reference in MTBScales.InitFromXML; it selects the
        /// scale whose MinADValue and MaxADValue become the range limits below.
        /// </summary>
        protected string m_ContinualSpeedDefaultUnit = ""; 							
        protected string m_ContinualStartSpeedDefaultUnit = "";						
        protected string m_ContinualAccelerationDefaultUnit = "";						
        /// <summary>
        /// Raw A/D range taken from the default-unit scale; the SetContinual* methods reject any
        /// converted value outside it and return false.
        /// </summary>
        protected int m_MinContinualSpeedADValue = 0;									
        protected int m_MaxContinualSpeedADValue = 0;									
        protected int m_MinContinualStartSpeedADValue = 0;							
        protected int m_MaxContinualStartSpeedADValue = 0;							
        protected int m_MinContinualAccelerationADValue = 0;							
        protected int m_MaxContinualAccelerationADValue = 0;							
        /// <summary>
        /// Last known raw continual values; they are compared in the On*Changed methods and
        /// overwritten after the event fires.
        /// </summary>
        protected int m_ContinualSpeed;												
        /// <summary>
        /// Off by default; a subclass must set these before InitFromXML runs, or the matching scale
        /// tables are never loaded and the start speed and acceleration get and set methods return
        /// 0 or false.
        /// </summary>
        protected bool m_HasContinualStartSpeed = false;								
        protected int m_ContinualStartSpeed;											
        protected bool m_HasContinualAcceleration = false;							
        protected int m_ContinualAcceleration;										

        /// <summary>
        /// Cached closed-loop state, refreshed by the ClosedLoop getter when no monitoring runs, or
        /// written directly by its setter.
        /// </summary>
        protected MTBOnOff m_ClosedLoopOnOff = MTBOnOff.Off;							
        protected bool m_HasHandwheelOnOff;											
        protected MTBOnOff m_HandwheelOnOff = MTBOnOff.Off;							

        /// <summary>
        /// Stays null unless a subclass override of CreateAnalogControl returns true;
        /// InitFromHardware and StartMonitoring then use it.
        /// </summary>
        protected MTBAxisAnalogControl m_AnalogControl = null;							
        protected bool m_UseCalibrationValue = true;                                    

        #region class methods
        /// <summary>
        /// Registers the CALIBRATE and SETLOADWORK commands with the Interrupt command-set mode in
        /// the base class's m_AvailableCmdSetModes table, alongside whatever the base already
        /// registered.
        /// </summary>
        public MTBCtrlAxis(MTBCtrlDevice device)
            : base(device)
        {
            m_AvailableCmdSetModes["CALIBRATE"]		= MTBCmdSetModes.Interrupt;
            m_AvailableCmdSetModes["SETLOADWORK"]	= MTBCmdSetModes.Interrupt;
        }

        /// <summary>
        /// Stage axis made by MTBCtrlStage: axisNum is 1 for x, 2 for y.
        /// </summary>
        public MTBCtrlAxis(MTBCtrlDevice device, int axisNum)
            : this(device)
        {
        }
        #region firing of events
        /// <summary>
        /// Raises MTBOnOffChangedEvent only when the value differs from m_OnOff, so it must be
        /// called before m_OnOff is updated; the equal case returns without notifying anyone.
        /// </summary>
        public void OnOnOffChanged(MTBOnOff onOff)
        {
            if (onOff == m_OnOff)
                return;

            if (MTBOnOffChangedEvent != null)
            {
                // Walks the invocation list one handler at a time, so one failing handler does not
                // keep the others from being handed the value.
                foreach (MTBAxisOnOffChangedHandler h in MTBOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, onOff);
                    }
                    catch (Exception e)
                    {
                        // A handler whose dispatch throws is unsubscribed and the exception is
                        // traced, so it is not tried again on later changes.
                        MTBOnOffChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBOnOffChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Virtual, so subclasses can replace the change detection; the base fires only when the
        /// type differs from the cached m_LoadWorkType.
        /// </summary>
        public virtual void OnLoadWorkChanged(MTBLoadWorkPosition type)
        {
            if (type == m_LoadWorkType)
                return;

            if (MTBLoadWorkChangedEvent != null)
            {
                foreach (MTBAxisLoadWorkChangedHandler h in MTBLoadWorkChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, type);
                    }
                    catch (Exception e)
                    {
                        MTBLoadWorkChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBLoadWorkChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Fires on every call with no comparison against a cached state, and passes the limit
        /// state straight to the handlers through FireAndForgetRaw without the unique name.
        /// </summary>
        public virtual void OnSWLimitReached(bool state, MTBLimits limit)
        {
            // invert limit if direction is invertes for simulation only
            if (m_InvertDirectionSimulated < 0)
            {
                // With simulated inversion, Upper and Lower swap while any other MTBLimits value
                // passes unchanged; for example a reported Upper reaches the handlers as Lower.
                if (limit == MTBLimits.Upper)
                    limit = MTBLimits.Lower;
                else if (limit == MTBLimits.Lower)
                    limit = MTBLimits.Upper;
            }

            if (MTBSWLimitReachedEvent != null)
            {
                foreach (MTBAxisSWLimitReachedHandler h in MTBSWLimitReachedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(h, state, limit);
                    }
                    catch (Exception e)
                    {
                        MTBSWLimitReachedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBSWLimitReachedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Fires the limit change without comparing it to the cache; OnSWLimitChanged is the
        /// filtered entry point that calls this one.
        /// </summary>
        public void OnSWLimitChangedForced(bool upper, int limit)
        {
            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            // Handlers receive a table of the raw limit converted into every configured position
            // unit instead of the raw A/D value.
            Hashtable scaledPositions = GetScaledPositions(limit);	// create hashtable with all axis scaled positions

            if (MTBSWLimitChangedEvent != null)
            {
                foreach (MTBAxisSWLimitChangedHandler h in MTBSWLimitChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(h, upper, scaledPositions);
                    }
                    catch (Exception e)
                    {
                        MTBSWLimitChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBSWLimitChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Compares against the cache for the side given before any inversion; for example upper
        /// true with limit equal to m_UpperSWLimit returns without an event, and otherwise the
        /// forced version fires.
        /// </summary>
        public void OnSWLimitChanged(bool upper, int limit)
        {
            if (upper && limit == m_UpperSWLimit)
                return;
            if (!upper && limit == m_LowerSWLimit)
                return;

            OnSWLimitChangedForced(upper, limit);
        }

        /// <summary>
        /// Filters unchanged enable states first, then applies simulated inversion, so the
        /// comparison uses the side as passed in.
        /// </summary>
        public void OnSWLimitEnabled(bool upper, bool enable)
        {
            if (upper && enable == m_IsUpperSWLimitEnabled)
                return;

            if (!upper && enable == m_IsLowerSWLimitEnabled)
                return;

            // The swap happens after the comparison, so a handler sees the mirrored side while the
            // cache lookup used the original one.
            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            if (MTBSWLimitEnabledEvent != null)
            {
                foreach (MTBAxisSWLimitEnabledHandler h in MTBSWLimitEnabledEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(h, upper, enable);
                    }
                    catch (Exception e)
                    {
                        MTBSWLimitEnabledEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBSWLimitEnabledEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Fires on every call with no comparison to m_CalibrationMode; callers decide when a
        /// calibration change has happened.
        /// </summary>
        public void OnCalibrationChanged(MTBCalibrationModes mode)
        {
            if (MTBCalibrationChangedEvent != null)
            {
                foreach (MTBAxisCalibrationChangedHandler h in MTBCalibrationChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, mode);
                    }
                    catch (Exception e)
                    {
                        MTBCalibrationChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBCalibrationChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Fires without comparing to m_MeasurementOrigin and passes the origin converted into
        /// every position unit.
        /// </summary>
        public void OnMeasurementOriginChangedForced(int origin)
        {
            Hashtable scaledPositions = GetScaledPositions(origin);				// create hashtable with all axis scaled positions
            if (MTBMeasurementOriginChangedEvent != null)
            {
                foreach (MTBAxisMeasurementOriginChangedHandler h in MTBMeasurementOriginChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, scaledPositions);
                    }
                    catch (Exception e)
                    {
                        MTBMeasurementOriginChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBMeasurementOriginChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Suppresses the event when the origin equals the cached value; the caller must store the
        /// new origin only after this call for the comparison to work.
        /// </summary>
        public void OnMeasurementOriginChanged(int origin)
        {
            if (origin == m_MeasurementOrigin)
                return;

            OnMeasurementOriginChangedForced(origin);
        }

        /// <summary>
        /// Same pattern as the origin event: unfiltered, with the position scaled into every unit
        /// before being handed to the handlers.
        /// </summary>
        public void OnMeasurementPositionChangedForced(int position)
        {
            Hashtable scaledPositions = GetScaledPositions(position);		// create hashtable with all axis scaled positions
            if (MTBMeasurementPositionChangedEvent != null)
            {
                foreach (MTBAxisMeasurementPositionChangedHandler h in MTBMeasurementPositionChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, scaledPositions);
                    }
                    catch (Exception e)
                    {
                        MTBMeasurementPositionChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBMeasurementPositionChangedEvent);
                    }
                }
            }
        }
        public void OnMeasurementPositionChanged(int position)
        {
            if (position == m_MeasurementPosition)
                return;

            OnMeasurementPositionChangedForced(position);
        }

        /// <summary>
        /// The speed event's values come from the continual speed scales rather than the position
        /// scales, one entry per configured unit.
        /// </summary>
        public void OnContinualSpeedChanged(int speed)
        {
            if (speed == m_ContinualSpeed)
                return;
            // create hashtable with all axis scaled speed
            Hashtable scaledSpeeds = GetScaledContinualSpeeds(speed);
            // trigger OnContinualSpeedChanged event handlers
            if (MTBContinualSpeedChangedEvent != null)
            {
                // Each handler gets the same Hashtable instance; the table is built once per
                // change before the loop.
                foreach (MTBContinualSpeedChangedHandler h in MTBContinualSpeedChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, scaledSpeeds);
                    }
                    catch (Exception e)
                    {
                        MTBContinualSpeedChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBContinualSpeedChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the speed and acceleration methods this raises MTBContinualStartSpeedChangedEvent
        /// with start-speed scaling; it fires only when the start speed differs from
        /// m_ContinualStartSpeed.
        /// </summary>
        public void OnContinualStartSpeedChanged(int speed)
        {
            if (speed == m_ContinualStartSpeed)
                return;
            // create hashtable with all axis scaled speed
            Hashtable scaledStartSpeeds = GetScaledContinualStartSpeeds(speed);
            // trigger OnContinualStartSpeedChanged event handlers
            if (MTBContinualStartSpeedChangedEvent != null)
            {
                foreach (MTBContinualSpeedStartSpeedChangedHandler h in MTBContinualStartSpeedChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, scaledStartSpeeds);
                    }
                    catch (Exception e)
                    {
                        MTBContinualStartSpeedChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBContinualStartSpeedChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Fires only when the raw acceleration differs from m_ContinualAcceleration; the handlers
        /// get the value scaled into every acceleration unit.
        /// </summary>
        public void OnContinualAccelerationChanged(int accel)
        {
            if (accel == m_ContinualAcceleration)
                return;
            // create hashtable with all axis scaled accelerations
            Hashtable scaledAccelerations = GetScaledContinualAccelerations(accel);
            // trigger OnContinualAccelerationChanged event handlers
            if (MTBContinualAccelerationChangedEvent != null)
            {
                foreach (MTBContinualSpeedAccelerationChangedHandler h in MTBContinualAccelerationChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, scaledAccelerations);
                    }
                    catch (Exception e)
                    {
                        MTBContinualAccelerationChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBContinualAccelerationChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Fires only on a real closed-loop change; both the ClosedLoop getter and its setter call
        /// it before storing.
        /// </summary>
        public void OnClosedLoopChanged(MTBOnOff onOff)
        {
            if (onOff == m_ClosedLoopOnOff)
                return;

            if (MTBClosedLoopChangedEvent != null)
            {
                foreach (MTBClosedLoopChangedHandler h in MTBClosedLoopChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, onOff);
                    }
                    catch (Exception e)
                    {
                        MTBClosedLoopChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBClosedLoopChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Change-filtered against m_HandwheelOnOff; GetHandwheelOnOff calls it before writing the
        /// new value into the cache.
        /// </summary>
        public void OnHandwheelOnOffChanged(MTBOnOff onOff)
        {
            if (onOff == m_HandwheelOnOff)
                return;

            if (MTBHandwheelOnOffChangedEvent != null)
            {
                foreach (MTBAxisHandwheelOnOffChangedHandler h in MTBHandwheelOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, h, onOff);
                    }
                    catch (Exception e)
                    {
                        MTBHandwheelOnOffChangedEvent -= h;
                        AsyncHelper.TraceEventException(e, MTBHandwheelOnOffChangedEvent);
                    }
                }
            }
        }
        #endregion

        #region command methods
        // send commands to the device
        protected virtual bool	SetOnOffCmd(MTBOnOff onOff) { return false; }									// set axis on or off rotation
        protected virtual MTBOnOff ReadOnOff() { return MTBOnOff.Off; }											// read axis on or off rotation
        /// <summary>
        /// Default hardware hooks do nothing and report failure or neutral values; subclasses
        /// override them to talk to the device.
        /// </summary>
        protected virtual bool	CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout) { return false; }		// start calibration
        protected virtual bool	SetLoadWorkCmd(MTBLoadWorkPosition type, MTBCmdSetModes mode, int timeout) { return false; }// change load work position
        protected virtual MTBLoadWorkPosition ReadLoadWork() { return MTBLoadWorkPosition.None; }				// read current load work position
        protected virtual bool	SetSWLimitCmd(bool upper, int limit) { return false; }							// change software limit
        protected virtual int	ReadSWLimit(bool upper) { return 0; }											// read software limits
        protected virtual bool	EnableSWLimitCmd(bool upper, bool enable) { return false; }						// enable or disable software limit
        /// <summary>
        /// Default read returns the cached enable flag for the side, so without an override
        /// IsSWLimitEnabled only confirms what is already cached.
        /// </summary>
        protected virtual bool ReadEnableSWLimit(bool upper) { return upper ? m_IsUpperSWLimitEnabled : m_IsLowerSWLimitEnabled; }	// read enabled state of software limit
        protected virtual bool SetMeasurementPositionCmd(int position) { return false; }										// change position for measurement
        protected virtual int ReadMeasurementPosition() { return 0; }											// read current measurment position
        protected virtual bool SetMeasurementOriginCmd(int origin) { return false; }							// change measurement origin
        protected virtual int ReadMeasurementOrigin() { return 0; }												// read current measurement origin
        #endregion
        #endregion
        #region IMTBAxis implementation
        #region internals
        /// <summary>
        /// Direct access to the cached load/work position with no access check and no event;
        /// GetLoadWork is the path that reads hardware and fires events.
        /// </summary>
        public MTBLoadWorkPosition LoadWorkType
        {
            get { return m_LoadWorkType; }
            set { m_LoadWorkType = value; }
        }
        public MTBScales ContinualSpeedScales
        {
            get { return m_ContinualSpeedScales; }
        }
        public MTBScales ContinualStartSpeedScales
        {
            get { return m_ContinualStartSpeedScales; }
        }
        public MTBScales ContinualAccelerationScales
        {
            get { return m_ContinualAccelerationScales; }
        }
        /// <summary>
        /// The default continual reads return -1, so GetContinualSpeed and the related getters
        /// scale and cache -1 unless a subclass overrides them.
        /// </summary>
        public virtual int ReadContinualSpeed()		// read current continual speed (read only for children)
        {
            return -1;
        }
        public virtual bool SetContinualSpeedCmd(int speed)	// set current continual speed (read only for children)
        {
            return false;
        }

        public virtual int ReadContinualStartSpeed()
        {
            return -1;
        }
        public virtual bool SetContinualStartSpeedCmd(int speed)
        {
            return false;
        }
        public virtual int ReadContinualAcceleration()
        {
            return -1;
        }
        public virtual bool SetContinualAccelerationCmd(int accel)
        {
            return false;
        }
        /// <summary>
        /// Builds a unit-to-scaled-value table from the raw speed; for example with two scales
        /// keyed by different units a raw value gives two entries, and an empty scale collection
        /// gives an empty table.
        /// </summary>
        public Hashtable GetScaledContinualSpeeds(int speed)	// build scaled continual speed list for display
        {
            Hashtable list = new Hashtable();

            for (int i = 0; i < m_ContinualSpeedScales.Count; i++)
            {
                // Index and key come from the same position i, so each scaled value is stored
                // under the unit of the scale that produced it.
                double scaledValue = m_ContinualSpeedScales.GetByIndex(i).GetScaledValue(speed);
                list.Add(m_ContinualSpeedScales.GetKey(i), scaledValue);
            }

            return list;
        }
        public Hashtable GetScaledContinualStartSpeeds(int speed)
        {
            Hashtable list = new Hashtable();

            for (int i = 0; i < m_ContinualStartSpeedScales.Count; i++)
            {
                double scaledValue = m_ContinualStartSpeedScales.GetByIndex(i).GetScaledValue(speed);
                list.Add(m_ContinualStartSpeedScales.GetKey(i), scaledValue);
            }

            return list;
        }
        public Hashtable GetScaledContinualAccelerations(int accel)
        {
            Hashtable list = new Hashtable();

            for (int i = 0; i < m_ContinualAccelerationScales.Count; i++)
            {
                double scaledValue = m_ContinualAccelerationScales.GetByIndex(i).GetScaledValue(accel);
                list.Add(m_ContinualAccelerationScales.GetKey(i), scaledValue);
            }

            return list;
        }
        /// <summary>
        /// These properties read and write the raw fields directly, bypassing the range checks,
        /// events and hardware commands of the SetContinual* methods.
        /// </summary>
        public int MaxContinualAcceleration
        {
            get { return m_MaxContinualAccelerationADValue; }
            set { m_MaxContinualAccelerationADValue = value; }
        }
        public int ContinualAcceleration
        {
            get { return m_ContinualAcceleration; }
            set { m_ContinualAcceleration = value; }
        }
        public int MaxContinualSpeed
        {
            get { return m_MaxContinualSpeedADValue; }
            set { m_MaxContinualSpeedADValue = value; }
        }
        public int ContinualSpeed
        {
            get { return m_ContinualSpeed; }
            set { m_ContinualSpeed = value; }
        }
        protected virtual MTBOnOff ReadClosedLoop() { return MTBOnOff.Off; }									// read closed loop (read only for children)
        /// <summary>
        /// Default returns the feature flag, so a class that only declares a handwheel switch
        /// reports success without any device command.
        /// </summary>
        protected virtual bool	SetHandwheelOnOffCmd(MTBOnOff onOff) { return m_HasHandwheelOnOff; }	// set joy stick switch on or off
        protected virtual MTBOnOff ReadHandwheelOnOff() { return MTBOnOff.Off; }								// read joy stick switch on or off
        #region axis analog control
        /// <summary>
        /// Overrides that return true must have assigned m_AnalogControl first, because
        /// InitFromHardware then calls it.
        /// </summary>
        protected virtual bool CreateAnalogControl() { return false; }											// create axis analog control  
        #endregion
        #endregion InternalMethods
        #region device overrides
        
        /// <summary>
        /// The base configuration is read first, then this axis's elements; a null node leaves
        /// every field at its default.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            // The base call runs before the local try block, so its exceptions pass through
            // unwrapped while local ones are wrapped below.
            base.InitFromXML(node, toCompare);	// ... read param from parent ...

            // ... read param from node ...
            try
            {
                // Both elements are optional; int.Parse and bool.Parse throw on malformed text,
                // and that exception is wrapped as a configuration error below.
                XmlNode p = node["MaxMoveRange"];
                if (p != null) m_MaxMoveRange = int.Parse(p.InnerXml);
                p = node["Joystick"];
                if (p != null) m_HandwheelConfiguredForLocking = bool.Parse(p.InnerXml);

                // Speed scales load only when the PositionSpeedScales element exists, but an
                // existing element that yields no scales is rejected.
                XmlNode subNode = node["PositionSpeedScales"];
                if (subNode != null)
                {
                    // measurement range & resolution
                    m_ContinualSpeedScales.InitFromXML(subNode, ref m_ContinualSpeedDefaultUnit);
                    // check default scale
                    if (m_ContinualSpeedScales.Count == 0)
                        throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.ErrConfigFile, m_ID);

                    // The range limits come from the default-unit scale only; the other units'
                    // ranges are not used for the range checks.
                    m_MinContinualSpeedADValue = m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit].MinADValue;
                    m_MaxContinualSpeedADValue = m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit].MaxADValue;
                }
                // With the flag set, the PositionStartSpeedScales node is passed on even if it is
                // missing; what that does depends on MTBScales.InitFromXML.
                if (m_HasContinualStartSpeed)
                {
                    subNode = node["PositionStartSpeedScales"];
                    m_ContinualStartSpeedScales.InitFromXML(subNode, ref m_ContinualStartSpeedDefaultUnit);
                    // check default scale
                    if (m_ContinualStartSpeedScales.Count == 0)
                        throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.ErrConfigFile, m_ID);

                    m_MinContinualStartSpeedADValue = m_ContinualStartSpeedScales[m_ContinualStartSpeedDefaultUnit].MinADValue;
                    m_MaxContinualStartSpeedADValue = m_ContinualStartSpeedScales[m_ContinualStartSpeedDefaultUnit].MaxADValue;
                }
                if (m_HasContinualAcceleration)
                {
                    subNode = node["PositionAccelerationScales"];
                    m_ContinualAccelerationScales.InitFromXML(subNode, ref m_ContinualAccelerationDefaultUnit);
                    // check default scale
                    if (m_ContinualAccelerationScales.Count == 0)
                        throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.ErrConfigFile, m_ID);

                    m_MinContinualAccelerationADValue = m_ContinualAccelerationScales[m_ContinualAccelerationDefaultUnit].MinADValue;
                    m_MaxContinualAccelerationADValue = m_ContinualAccelerationScales[m_ContinualAccelerationDefaultUnit].MaxADValue;
                }
            }
            catch (Exception e)
            {
                // Every exception in the block, including the errDefaultScale exceptions thrown
                // above, is wrapped again with InternalError and the axis name, the original kept
                // as inner exception.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.InternalError,
                                        e, "MTBCtrlAxis \"" + Name + "\"");
            }
            // ... compare node with property list to detect changes ...
            if (toCompare != null && !ConfigurationHasChanged)
            {
                // Cast throws InvalidCastException if the comparison object is not an axis; the
                // check runs only while no change has been found yet.
                MTBCtrlAxis other = (MTBCtrlAxis)toCompare;

                // Any difference in move range, handwheel locking, scale tables or default units
                // marks the configuration as changed; the scale tables are compared with the !=
                // operator as defined for MTBScales.
                if (m_MaxMoveRange != other.m_MaxMoveRange ||
                    other.m_HandwheelConfiguredForLocking != m_HandwheelConfiguredForLocking ||

                    m_ContinualSpeedScales != other.m_ContinualSpeedScales ||
                    m_ContinualSpeedDefaultUnit != other.m_ContinualSpeedDefaultUnit ||

                    m_ContinualStartSpeedScales != other.m_ContinualStartSpeedScales ||
                    m_ContinualStartSpeedDefaultUnit != other.m_ContinualStartSpeedDefaultUnit ||

                    m_ContinualAccelerationScales != other.m_ContinualAccelerationScales ||
                    m_ContinualAccelerationDefaultUnit != other.m_ContinualAccelerationDefaultUnit)
                    ConfigurationHasChanged = true;
            }
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// The analog control is created and initialised only after the base hardware init
        /// succeeded; its result then becomes the return value.
        /// </summary>
        public override bool InitFromHardware()
        {
            bool retVal = base.InitFromHardware();

            if (retVal)
            {
                // When no analog control is created the base result stands, so true from the base
                // stays true.
                if(CreateAnalogControl())
                    retVal = m_AnalogControl.InitFromHardware();
            }

            return retVal;
        }

        /// <summary>
        /// Analog monitoring starts only after the base monitoring started, and only when an analog
        /// control exists.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
                return false;

            // start analog control monitoring (will create monitoring thread for analog data)
            if (m_AnalogControl != null)		
                m_AnalogControl.StartMonitoring();

            return true;
        }
        
        /// <summary>
        /// Only axes with Write or Exclusive access touch the handwheel; the handwheel command's
        /// result is ignored and the base lock result is returned.
        /// </summary>
        public override bool Lock(string clientID)	
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) != MTBCtrlLocalAccess.None)
            {
                // The handwheel is switched off before the base lock is taken, so it is already
                // off by the time the lock is held.
                if (m_HandwheelConfiguredForLocking)									// check wether hand wheel is ok to be locked
                {
                    SetHandwheelOnOffCmd(MTBOnOff.Off);									// switch off hand wheel
                    m_HandwheelDisabledByLocking = true;								// set indicator that handwheel has been disabled by locking
                }
            }

            return base.Lock(clientID);
        }

        /// <summary>
        /// Also requires a connected device, so after a disconnect the handwheel is not switched
        /// back on and m_HandwheelDisabledByLocking stays set.
        /// </summary>
        public override bool Unlock(string clientID)	
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) != MTBCtrlLocalAccess.None &&
                m_Device.IsConnected)
            {
                if (m_HandwheelConfiguredForLocking)									// check wether hand wheel is ok to be locked
                {
                    SetHandwheelOnOffCmd(MTBOnOff.On);									// switch on hand wheel
                    m_HandwheelDisabledByLocking = false;								// set indicator that handwheel has been enabled by unlocking
                }
            }

            return base.Unlock(clientID);
        }
        #endregion     
        #region On or off  
        public bool HasOnOff
        {
            get { return m_HasOnOff; }
        }
        /// <summary>
        /// The lock check here blocks on any lock, including the caller's own; the clientID
        /// overload below only blocks locks held by other clients.
        /// </summary>
        public bool SetOnOff(MTBOnOff onOff)
        {
            if (!m_HasOnOff)
                return false;
            // Order of checks decides the error: missing feature returns false, then missing
            // Write/Exclusive access throws NotControllable, then a lock throws Locked.
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetOnOffCmd(onOff);
        }
        /// <summary>
        /// Client-aware overload: the same feature and access checks, but IsLockedForOtherClient
        /// lets the lock owner through and throws WrongLockingID for anyone else.
        /// </summary>
        public bool SetOnOff(string clientID, MTBOnOff onOff)
        {
            if (!m_HasOnOff)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetOnOffCmd(onOff);
        }
        /// <summary>
        /// Without the feature it reports On even on an axis that lacks Write/Exclusive access; the
        /// access check applies only to axes that have on/off.
        /// </summary>
        public MTBOnOff GetOnOff()
        {
            if (!m_HasOnOff)
                return MTBOnOff.On;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // While monitoring runs the cached m_OnOff is returned unread, relying on monitoring
            // to keep it current.
            if (!IsMonitoring)	// no monitoring running
            {
                MTBOnOff newOnOff = ReadOnOff();
                // The event fires before the store so OnOnOffChanged still compares against the
                // old state; swapping these lines would suppress every event.
                OnOnOffChanged(newOnOff);	// invoke events
                m_OnOff = newOnOff;		// update all axis members
            }

            return m_OnOff;
        }
        public event MTBAxisOnOffChangedHandler MTBOnOffChangedEvent;
        #endregion
        #region Calibration
        public MTBCalibrationModes CalibrationModes
        {
            get { return m_CalibrationModes; }
        }
        public MTBCalibrationModes CalibrationMode
        {
            get { return m_CalibrationMode; }
            set { m_CalibrationMode = value; }
        }
        /// <summary>
        /// Rejects modes not in the supported set; for example supported modes without the
        /// requested bit give (supported &amp; requested) == None and return false with no
        /// exception.
        /// </summary>
        public bool Calibrate(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            if ((m_CalibrationModes & calMode) == MTBCalibrationModes.None)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return CalibrateCmd(calMode, cmdMode, timeout);
        }
        /// <summary>
        /// The overloads without a timeout pass -1 to CalibrateCmd; how -1 is treated is left to
        /// the override.
        /// </summary>
        public bool Calibrate(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode)
        {
            if ((m_CalibrationModes & calMode) == MTBCalibrationModes.None)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return CalibrateCmd(calMode, cmdMode, -1);
        }
        public bool Calibrate(string clientID, MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            if ((m_CalibrationModes & calMode) == MTBCalibrationModes.None)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return CalibrateCmd(calMode, cmdMode, timeout);
        }
        public bool Calibrate(string clientID, MTBCalibrationModes calMode, MTBCmdSetModes cmdMode)
        {
            if ((m_CalibrationModes & calMode) == MTBCalibrationModes.None)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return CalibrateCmd(calMode, cmdMode, -1);
        }
        public event MTBAxisCalibrationChangedHandler MTBCalibrationChangedEvent;
        #endregion
        #region Load Work
        public bool HasLoadWork
        {
            get { return m_HasLoadWork; }
        }
        /// <summary>
        /// Same check order as the other setters; the overloads without a timeout forward -1 as the
        /// timeout.
        /// </summary>
        public bool SetLoadWork(MTBLoadWorkPosition lwType, MTBCmdSetModes mode, int timeout)
        {
            if (!m_HasLoadWork) 
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetLoadWorkCmd(lwType, mode, timeout);
        }
        public bool SetLoadWork(MTBLoadWorkPosition lwType, MTBCmdSetModes mode)
        {
            if (!m_HasLoadWork) 
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetLoadWorkCmd(lwType, mode, -1);
        }
        public bool SetLoadWork(string clientID, MTBLoadWorkPosition lwType, MTBCmdSetModes mode, int timeout)
        {
            if (!m_HasLoadWork) 
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetLoadWorkCmd(lwType, mode, timeout);
        }
        public bool SetLoadWork(string clientID, MTBLoadWorkPosition lwType, MTBCmdSetModes mode)
        {
            if (!m_HasLoadWork) 
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetLoadWorkCmd(lwType, mode, -1);
        }
        /// <summary>
        /// No HasLoadWork check: an axis without load/work still reads through ReadLoadWork, whose
        /// default returns None.
        /// </summary>
        public MTBLoadWorkPosition GetLoadWork()
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!IsMonitoring)	// no monitoring running
            {
                MTBLoadWorkPosition loadWork = ReadLoadWork();
                OnLoadWorkChanged(loadWork);	// invoke events
                m_LoadWorkType = loadWork;		// set the load work position of the axis
            }

            return m_LoadWorkType;
        }
        public event MTBAxisLoadWorkChangedHandler MTBLoadWorkChangedEvent;
        #endregion
        #region Software Limits
        public MTBLimits HasSWLimit
        {
            get { return m_HasSWLimit; }
        }
        /// <summary>
        /// The limit arrives in a unit and is converted with the position scale for that unit
        /// before any inversion is applied.
        /// </summary>
        public bool SetSWLimit(bool upper, double limit, string unit)
        {
            if (m_HasSWLimit == MTBLimits.None)
                return false;

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Conversion uses the unit as given; the unit must name a position scale known to
            // m_PositionScales.
            int adValue = m_PositionScales[unit].GetADValue(limit);			// convert scaled limit to a/d-limit
            // Only the side flips under simulated inversion; the A/D value is sent unchanged, for
            // example upper true becomes a lower-limit command with the same value.
            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            return SetSWLimitCmd(upper, adValue);
        }
        public bool SetSWLimit(string clientID, bool upper, double limit, string unit)
        {
            if (m_HasSWLimit == MTBLimits.None)
                return false;

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int adValue = m_PositionScales[unit].GetADValue(limit);			// convert scaled limit to a/d-limit
            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            return SetSWLimitCmd(upper, adValue);
        }
        /// <summary>
        /// Has no HasSWLimit check, so it reads and scales a limit even on an axis that reports
        /// MTBLimits.None.
        /// </summary>
        public double GetSWLimit(bool upper, string unit)		// read current value of upper or lower software limit
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// The flipped side is used for the hardware read, for the cache slot written and for
			// the value returned.
			if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
				upper = !upper;
			
			if(!IsMonitoring)	// no monitoring running
			{
				int limit = ReadSWLimit(upper);
				OnSWLimitChanged(upper, limit);	// invoke events
				if (upper)
					m_UpperSWLimit = limit;		// set the both limit properties of the axis
				else
					m_LowerSWLimit = limit;
			}

            // Converts the cached raw limit into the requested unit; when monitoring runs this is
            // the last value monitoring stored.
            return m_PositionScales[unit].GetScaledValue(upper ? m_UpperSWLimit : m_LowerSWLimit);
        }
        public MTBLimits IsOnSWLimit
        {
            get { return m_IsOnSWLimit; }
            set { m_IsOnSWLimit = value; }
        }

        /// <summary>
        /// Applies the same flag, access and lock checks as SetSWLimit, then flips the side under
        /// simulated inversion before the command.
        /// </summary>
        public bool EnableSWLimit(bool upper, bool enable)	// enable or disable axis upper or lower e travel limit 
        {
            if (m_HasSWLimit == MTBLimits.None)
                return false;

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            return EnableSWLimitCmd(upper, enable);
        }
        public bool EnableSWLimit(string clientID, bool upper, bool enable)
        {
            if (m_HasSWLimit == MTBLimits.None)
                return false;

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

            return EnableSWLimitCmd(upper, enable);
        }
        /// <summary>
        /// Reads hardware only when no monitoring runs; either way the answer comes from the cached
        /// flag for the side after inversion.
        /// </summary>
        public bool IsSWLimitEnabled(bool upper)		// check wether axis upper or lower e travel limit is enabled
        {
            if (m_HasSWLimit == MTBLimits.None)
                return false;

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_InvertDirectionSimulated < 0)	// reverse if direction is inverted
                upper = !upper;

			// The event fires before the cache is written so OnSWLimitEnabled can still see the
			// previous flag.
			if(!IsMonitoring)	// no monitoring running
			{
				bool enabled = ReadEnableSWLimit(upper);
				OnSWLimitEnabled(upper, enabled);	// invoke events
				if (upper)
					m_IsUpperSWLimitEnabled = enabled;	// set the both limit properties of the axis
				else
					m_IsLowerSWLimitEnabled = enabled;
			}

            return upper ? m_IsUpperSWLimitEnabled : m_IsLowerSWLimitEnabled;
        }
        public event MTBAxisSWLimitReachedHandler MTBSWLimitReachedEvent;
        public event MTBAxisSWLimitChangedHandler MTBSWLimitChangedEvent;
        public event MTBAxisSWLimitEnabledHandler MTBSWLimitEnabledEvent;
        #endregion
        #region Measurement Position
        /// <summary>
        /// Checks the lock before access, unlike most setters, so a locked axis without
        /// Write/Exclusive access throws Locked rather than NotControllable.
        /// </summary>
        public bool SetMeasurementPosition(double position, string unit)
        {
            // There is no feature flag for measurement position; every axis accepts the call once
            // it passes the lock and access checks.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            int adValue = m_PositionScales[unit].GetADValue(position);	// convert scaled position to resolution
            return SetMeasurementPositionCmd(adValue);
        }
        public bool SetMeasurementPosition(string clientID, double position, string unit)
        {
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            int adValue = m_PositionScales[unit].GetADValue(position);	// convert scaled position to resolution
            return SetMeasurementPositionCmd(adValue);
        }
        /// <summary>
        /// Refreshes from hardware only without monitoring; DoStatusMonitoring keeps
        /// m_MeasurementPosition current otherwise.
        /// </summary>
        public double GetMeasurementPosition(string unit) // get measurement position
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// Read, fire and store follow the same order as in the other getters so the change
			// filter compares against the old position.
			if(!IsMonitoring)	// no monitoring running
			{
				int position = ReadMeasurementPosition();
				OnMeasurementPositionChanged(position);	// invoke events
				m_MeasurementPosition = position;		// set the measurement position of the axis
			}

			return m_PositionScales[unit].GetScaledValue(m_MeasurementPosition);
		}
        public event MTBAxisMeasurementPositionChangedHandler MTBMeasurementPositionChangedEvent;
        #endregion
        #region Measurement Origin
        public bool SetMeasurementOrigin(double origin, string unit) // set measurement origin
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            int adValue = m_PositionScales[unit].GetADValue(origin);		// convert scaled origin to resolution
            return SetMeasurementOriginCmd(adValue);
        }
        public bool SetMeasurementOrigin(string clientID, double origin, string unit) // set measurement origin
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int adValue = m_PositionScales[unit].GetADValue(origin);		// convert scaled origin to resolution
            return SetMeasurementOriginCmd(adValue);
        }
        /// <summary>
        /// Mirrors GetMeasurementPosition for the origin, converting the cached raw origin with the
        /// position scale for the given unit.
        /// </summary>
        public double GetMeasurementOrigin(string unit)	// get measurement origin
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			if(!IsMonitoring)	// no monitoring running
			{
				int origin = ReadMeasurementOrigin();
				OnMeasurementOriginChanged(origin);	// invoke events
				m_MeasurementOrigin = origin;		// set the measurement origin of the axis
			}

			return m_PositionScales[unit].GetScaledValue(m_MeasurementOrigin);
		}
        public event MTBAxisMeasurementOriginChangedHandler MTBMeasurementOriginChangedEvent;
        #endregion
        #region Status data
        public MTBDirection	CoordinateDirection
        {
            get { return m_CoordinateDirection; }
        }
        /// <summary>
        /// Getter refreshes from ReadClosedLoop only when no monitoring runs and fires the change
        /// event before caching the value.
        /// </summary>
        public MTBOnOff ClosedLoop
        {
            get
            {
                if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                if (!IsMonitoring)	// no monitoring running
                {
                    MTBOnOff cl = ReadClosedLoop();
                    OnClosedLoopChanged(cl);	// invoke events
                    m_ClosedLoopOnOff = cl;	// set the closed losop if axis
                }

                return m_ClosedLoopOnOff;
            }	
            // The setter skips the access check and sends no device command; it only notifies
            // listeners and updates the cache.
            set
            {
                OnClosedLoopChanged(value);	// invoke events
                m_ClosedLoopOnOff = value;	// set the closed losop if axis
            }
        }
        public event MTBClosedLoopChangedHandler MTBClosedLoopChangedEvent;
        #endregion
        #region Joystick/Handwheel
        public bool HasHandwheelOnOff
        {
            get { return m_HasHandwheelOnOff; }
        }
        /// <summary>
        /// Same pattern as SetOnOff: feature flag, access check, lock check, then the hardware
        /// command, whose default returns the feature flag.
        /// </summary>
        public bool SetHandwheelOnOff(MTBOnOff onOff)
        {
            if (!m_HasHandwheelOnOff)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetHandwheelOnOffCmd(onOff);
        }
        public bool SetHandwheelOnOff(string clientID, MTBOnOff onOff)
        {
            if (!m_HasHandwheelOnOff)
                return false;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetHandwheelOnOffCmd(onOff);
        }
        /// <summary>
        /// Reports On when the axis has no handwheel switch, without checking access or reading
        /// hardware.
        /// </summary>
        public MTBOnOff GetHandwheelOnOff()
        {
            if (!m_HasHandwheelOnOff)
                return MTBOnOff.On;
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!IsMonitoring)	// no monitoring running
            {
                MTBOnOff handwheelOnOff = ReadHandwheelOnOff();
                OnHandwheelOnOffChanged(handwheelOnOff);	// invoke events
                m_HandwheelOnOff = handwheelOnOff;				// set the joy stick on off of the axis
            }
            return m_HandwheelOnOff;
        }
        public event MTBAxisHandwheelOnOffChangedHandler MTBHandwheelOnOffChangedEvent;
        #endregion

        #region Axis analog control
        public virtual IMTBAxisAnalogControl AnalogControl
        {
            get { return m_AnalogControl; }
        }
        #endregion
        #endregion
        #region IMTBContinualSpeed implementation

        /// <summary>
        /// These limits come straight from the scale for the unit; they are scaled counterparts of
        /// the raw ranges used by the setters.
        /// </summary>
        public double GetMinContinualSpeed(string unit)
        {
            return m_ContinualSpeedScales[unit].MinScaledValue;
        }

        public double GetMaxContinualSpeed(string unit)
        {
            return m_ContinualSpeedScales[unit].MaxScaledValue;
        }

        public double GetMinContinualStartSpeed(string unit)
        {
            return m_ContinualStartSpeedScales[unit].MinScaledValue;
        }

        public double GetMaxContinualStartSpeed(string unit)
        {
            return m_ContinualStartSpeedScales[unit].MaxScaledValue;
        }

        public double GetMinContinualAcceleration(string unit)	
        {
            return m_ContinualAccelerationScales[unit].MinScaledValue;
        }

        public double GetMaxContinualAcceleration(string unit)	
        {
            return m_ContinualAccelerationScales[unit].MaxScaledValue;
        }

        /// <summary>
        /// Reads the hardware on every call regardless of IsMonitoring, fires the change event,
        /// then caches and scales the value.
        /// </summary>
        public double GetContinualSpeed(string unit)
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // With the default ReadContinualSpeed this is -1, which is then stored and scaled like
            // any other value.
            int speed = ReadContinualSpeed();
            OnContinualSpeedChanged(speed);
            m_ContinualSpeed = speed;
            return m_ContinualSpeedScales[unit].GetScaledValue(m_ContinualSpeed);
        }

        /// <summary>
        /// Converts to raw A/D, range-checks against the default-unit limits, then notifies, caches
        /// and finally sends the command.
        /// </summary>
        public bool SetContinualSpeed(double continualSpeed, string unit)	// set continual speed
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Conversion uses the requested unit's scale but the range check below uses limits
            // taken from the default unit in InitFromXML.
            int speed = m_ContinualSpeedScales[unit].GetADValue(continualSpeed);
            // Out-of-range values return false with no event or command; for example with limits 0
            // to 1000 a value converting to 1200 is rejected.
            if (speed < m_MinContinualSpeedADValue || speed > m_MaxContinualSpeedADValue)
                return false;

            // Event and cache update happen before SetContinualSpeedCmd, so listeners and
            // m_ContinualSpeed already hold the new speed even when the command returns false.
            OnContinualSpeedChanged(speed);
            m_ContinualSpeed = speed;
            return SetContinualSpeedCmd(speed);
        }

        public bool SetContinualSpeed(string clientID, double continualSpeed, string unit)	// set continual speed
        {
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            int speed = m_ContinualSpeedScales[unit].GetADValue(continualSpeed);
            if (speed < m_MinContinualSpeedADValue || speed > m_MaxContinualSpeedADValue)
                return false;

            OnContinualSpeedChanged(speed);
            m_ContinualSpeed = speed;
            return SetContinualSpeedCmd(speed);
        }

        public bool HasContinualStartSpeed
        {
            get { return m_HasContinualStartSpeed; }
        }
        /// <summary>
        /// Without the start speed feature it returns 0 before the access check; otherwise it
        /// always reads hardware like GetContinualSpeed.
        /// </summary>
        public double GetContinualStartSpeed(string unit)
        {
            if (!m_HasContinualStartSpeed)
            {
                return 0;
            }

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            int startSpeed = ReadContinualStartSpeed();
            OnContinualStartSpeedChanged(startSpeed);
            m_ContinualStartSpeed = startSpeed;
            return m_ContinualStartSpeedScales[unit].GetScaledValue(m_ContinualStartSpeed);
        }

        /// <summary>
        /// Same flow as SetContinualSpeed using the start-speed scales, the start-speed range and
        /// SetContinualStartSpeedCmd, behind the m_HasContinualStartSpeed flag.
        /// </summary>
        public bool SetContinualStartSpeed(double continualSpeed, string unit)	// set continual start speed
        {
            if (!m_HasContinualStartSpeed)
            {
                return false;
            }

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            int startSpeed = m_ContinualStartSpeedScales[unit].GetADValue(continualSpeed);
            if (startSpeed < m_MinContinualStartSpeedADValue || startSpeed > m_MaxContinualStartSpeedADValue)
                return false;

            OnContinualStartSpeedChanged(startSpeed);
            m_ContinualStartSpeed = startSpeed;
            return SetContinualStartSpeedCmd(startSpeed);
        }

        public bool SetContinualStartSpeed(string clientID, double continualSpeed, string unit)	// set continual start speed
        {
            if (!m_HasContinualStartSpeed)
            {
                return false;
            }

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            int startSpeed = m_ContinualStartSpeedScales[unit].GetADValue(continualSpeed);
            if (startSpeed < m_MinContinualStartSpeedADValue || startSpeed > m_MaxContinualStartSpeedADValue)
                return false;
            OnContinualStartSpeedChanged(startSpeed);
            m_ContinualStartSpeed = startSpeed;
            return SetContinualStartSpeedCmd(startSpeed);
        }

        public bool HasContinualAcceleration
        {
            get { return m_HasContinualAcceleration; }
        }
        /// <summary>
        /// Returns 0 when acceleration is not supported; otherwise reads, fires, caches and scales
        /// into the requested unit.
        /// </summary>
        public double GetContinualAcceleration(string unit)
        {
            if (!m_HasContinualAcceleration)
            {
                return 0;
            }
            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            int ccel = ReadContinualAcceleration();
            OnContinualAccelerationChanged(ccel);
            m_ContinualAcceleration = ccel;
            return m_ContinualAccelerationScales[unit].GetScaledValue(m_ContinualAcceleration);
        }

        public bool SetContinualAcceleration(double continualAcceleration, string unit)	// set continual acceleration
        {
            if (!m_HasContinualAcceleration)
            {
                return false;
            }

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            int ccel = m_ContinualAccelerationScales[unit].GetADValue(continualAcceleration);
            if (ccel < m_MinContinualAccelerationADValue || ccel > m_MaxContinualAccelerationADValue)
                return false;
            OnContinualAccelerationChanged(ccel);
            m_ContinualAcceleration = ccel;
            return SetContinualAccelerationCmd(ccel);
        }

        public bool SetContinualAcceleration(string clientID, double continualAcceleration, string unit)	// set continual acceleration
        {
            if (!m_HasContinualAcceleration)
            {
                return false;
            }

            if ((m_Accessibility & (MTBCtrlLocalAccess.Write | MTBCtrlLocalAccess.Exclusive)) == MTBCtrlLocalAccess.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            int ccel = m_ContinualAccelerationScales[unit].GetADValue(continualAcceleration);
            if (ccel < m_MinContinualAccelerationADValue || ccel > m_MaxContinualAccelerationADValue)
                return false;
            OnContinualAccelerationChanged(ccel);
            m_ContinualAcceleration = ccel;
            return SetContinualAccelerationCmd(ccel);
        }

        /// <summary>
        /// Counts every configured continual speed scale, including the default one.
        /// </summary>
        public int GetContinualSpeedUnitCount()	// number of continual speed scales
        {
            return m_ContinualSpeedScales.Count;
        }
        /// <summary>
        /// Maps a display index to a unit so the default unit appears first: index 0 and the
        /// default's own index swap places.
        /// </summary>
        public string GetContinualSpeedUnit(int index)	// get a continual speed unit by scale index
        {
            // Index 0 always yields the default unit whatever its position in the table.
            if (index == 0)		// default scale is always at the first position
                return m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit].Unit;
            // If the default sits at index 2, index 2 returns the unit stored at index 0; every
            // other index returns its own unit, so each unit appears exactly once.
            if ((string)m_ContinualSpeedScales.GetKey(index) == m_ContinualSpeedDefaultUnit)
                return m_ContinualSpeedScales.GetByIndex(0).Unit;

            return m_ContinualSpeedScales.GetByIndex(index).Unit;
        }

        public int GetContinualStartSpeedUnitCount()	// number of continual start speed scales
        {
            return m_ContinualStartSpeedScales.Count;
        }
        public string GetContinualStartSpeedUnit(int index)	// get a continual start speed unit by scale index
        {
            if (index == 0)		// default scale is always at the first position
                return m_ContinualStartSpeedScales[m_ContinualStartSpeedDefaultUnit].Unit;
            if ((string)m_ContinualStartSpeedScales.GetKey(index) == m_ContinualStartSpeedDefaultUnit)
                return m_ContinualStartSpeedScales.GetByIndex(0).Unit;

            return m_ContinualStartSpeedScales.GetByIndex(index).Unit;
        }

        public int GetContinualAccelerationUnitCount()	// number of continual acceleration scales
        {
            return m_ContinualAccelerationScales.Count;
        }
        public string GetContinualAccelerationUnit(int index)	// get a continual acceleration unit by scale index
        {
            if (index == 0)		// default scale is always at the first position
                return m_ContinualAccelerationScales[m_ContinualAccelerationDefaultUnit].Unit;
            if ((string)m_ContinualAccelerationScales.GetKey(index) == m_ContinualAccelerationDefaultUnit)
                return m_ContinualAccelerationScales.GetByIndex(0).Unit;

            return m_ContinualAccelerationScales.GetByIndex(index).Unit;
        }

        public event MTBContinualSpeedChangedHandler MTBContinualSpeedChangedEvent;
        public event MTBContinualSpeedStartSpeedChangedHandler MTBContinualStartSpeedChangedEvent;
        public event MTBContinualSpeedAccelerationChangedHandler MTBContinualAccelerationChangedEvent;
        #endregion	
        #region monitoring
        /// <summary>
        /// Reads origin and position first, then fires both events, then stores both, and runs the
        /// base monitoring last.
        /// </summary>
        public override void DoStatusMonitoring()	// monitoring settings
        {
            // ... send commands to the device ...
            try
            {
                // Both reads happen before any event, so a read failure skips both events and
                // leaves both cached values unchanged.
                int origin = ReadMeasurementOrigin();
                int position = ReadMeasurementPosition();
            
                // ... invoke events ...
                OnMeasurementOriginChanged(origin);
                OnMeasurementPositionChanged(position);

                // ... set member states ...
                m_MeasurementOrigin = origin;
                m_MeasurementPosition = position;

                // The base monitoring runs inside the same try, so a failure in either read also
                // skips it, and its own exceptions are swallowed too.
                base.DoStatusMonitoring();	// finally inherited monitoring settings
            }
            catch {}		// catch errors in cleanup code to avoid effects on the main thread
        }
        #endregion

        /// <summary>
        /// Switches the axis and its handwheel back on before disposal; failures of either command
        /// are ignored and the base dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");
                // If SetOnOffCmd throws, the handwheel command is skipped because both share one
                // try block.
                SetOnOffCmd(MTBOnOff.On);
                SetHandwheelOnOffCmd(MTBOnOff.On);
            }
            catch {}
            finally
            {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// One static logger per class, named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
