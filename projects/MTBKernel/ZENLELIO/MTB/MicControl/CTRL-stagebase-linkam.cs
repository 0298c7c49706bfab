/*
 * Drives one motorized axis of a Linkam stage through the device's LinkamComms value interface,
 * and adds a stage container for such axes. Positions and speeds are kept as integers scaled by
 * 1000 from the floats the device uses, so 12.3456 becomes 12346. A positioning command writes the
 * speed, then the axis limit value, starts the motor and raises position monitoring to high
 * priority. DoPositionChangedMonitoring then averages the polled readings and calls FinishMovement
 * once the mean is near the target; FinishMovement lowers monitoring again and sets the settled
 * event. The same averaged position drives the hardware-limit events.
 */
using System;
using System.Linq;
using System.Threading;
using ZENLELIO.MTB.Api;
using System.Runtime.CompilerServices;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlStageAxisLinkam : MTBCtrlStageAxis
    {
        #region Construction / Destruction / Initialization

        /// <summary>
        /// Running mean of polled positions. UpdateTargetPosition adds int.MinValue to it at each
        /// new target, and DoPositionChangedMonitoring adds every reading and takes the mean over
        /// CTRL_STAGE_NEEDED_MEAN_VALUES values.
        /// </summary>
        IntegerMean m_PositionMean;
        const int CTRL_STAGE_NEEDED_MEAN_VALUES = 10;

        public MTBCtrlStageAxisLinkam( MTBCtrlDevice device, int axisNum )
            : base( device )
        {
            m_PositionMean = new IntegerMean( 10 );

            m_IsCan29 = false;

            // m_CanID holds the axis number. A value of 1 selects the X value ids and log names,
            // and any other value selects the Y ones. m_CanID - 1 is the motor index passed to
            // StartMotors.
            m_CanID = axisNum;

            m_CalibrationModes = MTBCalibrationModes.None;
            m_CalibrationMode = MTBCalibrationModes.USER_REQUESTED;
            m_HasSWLimit = MTBLimits.None;
            m_IsOnSWLimit = MTBLimits.None;
            m_IsUpperSWLimitEnabled = false;
            m_IsLowerSWLimitEnabled = false;
        }

        /// <summary>
        /// Ends a movement, called from the monitoring handler and at the start of MoveCmd. It
        /// clears the pending flag, returns position monitoring to normal priority, records the
        /// current position as settled and sets m_SettledEvent. It always returns true.
        /// </summary>
        public bool FinishMovement()
        {
            m_LoadWorkMovePending = false;

            ChangePositionMonitoring( MTBMonitoringPriorities.Normal );
            UpdateSettled( m_Position );

            m_SettledEvent.Set();

            return true;
        }

        internal const bool STARTMOTOR = true;
        internal const bool STOPMOTOR = !STARTMOTOR;

        public override bool InitFromHardware()
        {
            if ( !base.InitFromHardware() )
                return false;

            // Starts at the maximum continual speed, which SetPositionCmd writes before every
            // positioned move.
            m_ContinualSpeed = m_MaxContinualSpeedADValue;

            return true;
        }

        public override bool StopMonitoring( string clientID )
        {
            if ( !base.StopMonitoring( clientID ) )
                return false;

            // Also stops the internal position monitoring and clears its id, so a repeated call
            // does not stop it twice.
            if ( !string.IsNullOrEmpty( m_PositionChangedMonitoringID ) )
            {
                m_Device.StopMonitoringInternal( m_PositionChangedMonitoringID );
                m_PositionChangedMonitoringID = string.Empty;
            }
            return true;
        }
        #endregion

        #region IMTBAxis functions
        public override void UpdateTargetPosition( int targetPosition )
        {
            m_PositionMean.AddValue( int.MinValue );
            //When moving start to calculate the settled position from scratch

            m_SettledPosition = int.MinValue;
            //Value will be calculated on the fly.

            base.UpdateTargetPosition( targetPosition );
        }
        #endregion


        #region IMTBAxis commands
        public override int ReadPosition()
        {
            // Reads the axis position value as a float and scales it by 1000 with rounding, so
            // 12.3456 gives 12346.
            uint id1 = m_CanID == 1 ? 16u : 19u;
            float newPosition = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.GetValue( id1 );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: <-- GetValue({0})={1}", m_CanID == 1 ? "u32XMotorPosnR" : "u32YMotorPosnR", newPosition ) );

            return (int)Math.Round( newPosition * 1000d );
        }

        public override bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout )
        {
            if ( !base.SetPositionCmd( position, mode, timeout ) )
                return false;

            // Sollte position ausserhalb der Soft-/HW-Grenzen liegen 
            // dann brechen wir an dieser Stelle ab
            if ( position < m_MinPositionADValue ||
                      position > m_MaxPositionADValue )
                return false;

            // Asking for the current position counts as failure, so nothing is written and
            // monitoring is not raised.
            if ( position == m_Position )
                return false;

            // set speed
            if ( !SetContinualSpeedCmd( m_ContinualSpeed ) )
                return false;

            // remember target position
            m_TargetPosition = position;

            OnTargetPositionChanged( position );
            bool ok;

            // Write the target position first
            uint id2 = m_CanID == 1 ? 18u : 21u;
            // Converts back to device units, so 12346 becomes 12.346f.
            float pos = (float)( position / 1000.0d );
            // The target goes into the axis limit value before the motor starts, so the motor runs
            // toward it. MoveCmd uses the same value with a range end instead.
            ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.SetValue( id2, pos );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> SetValue({0}, {1})={2}", m_CanID == 1 ? "u32XMotorLimitRW" : "u32YMotorLimitRW", pos, ok ) );
            if ( !ok )     // Send failed
                return false;

            // The motor index is the axis number minus one, so axis 1 uses 0 and axis 2 uses 1.
            ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.StartMotors( STARTMOTOR, (uint)( m_CanID - 1 ) ); 
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> StartMotors({0}, {1})={2}", STARTMOTOR, (int)( m_CanID - 1 ), ok ) );
            // Monitoring is raised to high priority only after a successful start. This lets
            // DoPositionChangedMonitoring detect arrival and call FinishMovement.
            if ( !ok )     // Send failed
                return false;

            // Install PositionChanged monitoring.
            // Compare position and target positon constantly 
            ChangePositionMonitoring( MTBMonitoringPriorities.High );

            // Wait if synchronous
            ok = DoSynchronous( mode, timeout );
            if ( !ok )     // Synchronous movement failed
                return false;

            return true;
        }

        public override int ReadContinualSpeed()
        {
            uint id1 = m_CanID == 1 ? 17u : 20u;
            float newTargetSpeed = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.GetValue( id1 );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: <-- GetValue({0})={1}", m_CanID == 1 ? "u32XMotorVelRW" : "u32YMotorVelRW", newTargetSpeed ) );
            return (int)Math.Round( newTargetSpeed * 1000d );
        }

        public override bool SetContinualSpeedCmd( int speed )
        {
            uint id1 = m_CanID == 1 ? 17u : 20u;
            // Speed uses the same scale as position, so 500 is written as 0.5f.
            float newTargetSpeed = (float)( speed / 1000.0d );
            bool ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.SetValue( id1, newTargetSpeed );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> SetValue({0}, {1})={2}", m_CanID == 1 ? "u32XMotorVelRW" : "u32YMotorVelRW", newTargetSpeed, ok ) );
            return ok;
        }

        /// <summary>
        /// Continuous move toward a range end. It ends any previous movement and writes the speed
        /// magnitude. It then sets the axis limit to the maximum position for a positive speed, or
        /// to the minimum for zero or a negative speed, and starts the motor. For example, speed
        /// -500 writes speed 0.5f and the limit m_MinPositionADValue / 1000.
        /// </summary>
        public override bool MoveCmd( int speed )
        {
            FinishMovement();

            if ( !SetContinualSpeedCmd( Math.Abs( speed ) ) )
                return false;

            uint id1 = m_CanID == 1 ? 18u : 21u;
            float outValue1 = (float)( m_MinPositionADValue / 1000.0d );
            float outValue2 = (float)( m_MaxPositionADValue / 1000.0d );
            bool ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.SetValue( id1, speed > 0 ? outValue2 : outValue1 );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> SetValue({0}, {1})={2}", m_CanID == 1 ? "u32XMotorLimitRW" : "u32YMotorLimitRW", speed > 0 ? outValue2 : outValue1, ok ) );
            if ( !ok )
                return false;

            ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.StartMotors( STARTMOTOR, (uint)( m_CanID - 1 ) );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> StartMotors({0}, {1})={2}", STARTMOTOR, (int)( m_CanID - 1 ), ok ) );

            return ok;
        }

        public override bool StopCmd()
        {
            // Stops the axis by calling StartMotors with STOPMOTOR (false) on the same motor index
            // used to start it.
            bool ok = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.StartMotors( STOPMOTOR, (uint)( m_CanID - 1 ) );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(CMS196) Axis: --> StartMotors({0}, {1})={2}", STOPMOTOR, (int)( m_CanID - 1 ), ok ) );
            return ok;
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Handler for polled positions. Each reading updates the position and the running mean.
        /// The target and limit checks use the rounded mean of the last values rather than the raw
        /// reading.
        /// </summary>
        public override void DoPositionChangedMonitoring()
        {
            int newPosition = ReadPosition();
            UpdatePosition( newPosition );

            m_PositionMean.AddValue( newPosition );
            // A target counts as reached only while the axis is busy, a real target is set (not
            // int.MinValue) and the mean lies within m_TypADDeviation of it.
            int actPositionMean = (int)Math.Round( m_PositionMean.GetMean( CTRL_STAGE_NEEDED_MEAN_VALUES ) );

            // Check if Target reached
            if ( m_IsBusy == BusyState.Busy &&
                      m_TargetPosition != int.MinValue &&
                      MTBTool.IsInRange( actPositionMean, m_TargetPosition, m_TypADDeviation ) )
                FinishMovement();

            // Nearness to a limit is judged against the ends of the position range using
            // m_MaxADDeviation.
            bool isOnMaxLimit = MTBTool.IsInRange( actPositionMean, m_MaxPositionADValue, m_MaxADDeviation );
            bool isOnMinLimit = MTBTool.IsInRange( actPositionMean, m_MinPositionADValue, m_MaxADDeviation );

            // Limit events fire only on transitions: a limit is reported once, when first entered
            // while none is stored. If both ranges match, the upper check runs first, and the
            // lower one is skipped because m_IsOnLimit is no longer None.
            if ( isOnMaxLimit && m_IsOnLimit == MTBLimits.None )
            {
                OnHWLimitReached( true, MTBLimits.Upper );
                m_IsOnLimit = MTBLimits.Upper;
            }
            if ( isOnMinLimit && m_IsOnLimit == MTBLimits.None )
            {
                OnHWLimitReached( true, MTBLimits.Lower );
                m_IsOnLimit = MTBLimits.Lower;
            }

            // Leaving both ranges reports the stored limit as released, then clears it.
            if ( ( !isOnMinLimit ) && ( !isOnMaxLimit ) && m_IsOnLimit != MTBLimits.None )
            {
                OnHWLimitReached( false, m_IsOnLimit );
                m_IsOnLimit = MTBLimits.None;
            }
        }
        #endregion
    }

    internal class MTBCtrlStageLinkam : MTBCtrlStage
    {
        /// <summary>
        /// Sets m_IsCan29 and m_UseMonitoringThreads to false for the Linkam stage.
        /// </summary>
        public MTBCtrlStageLinkam( MTBCtrlDevice device )
            : base( device )
        {
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
        }
    }
}
