/*
 * Controls the spinning disc of a CSU device, where the continual "position" is the disc speed
 * sent as "MS <n>" and read with "MS ?". A reading of zero means the disc is stopped.
 * SetPositionCmd and AdjustSpeedToExposureTime send MS_RUN when the disc is off and then the speed
 * command. Sometimes this runs on a thread-pool thread. The monitoring thread calls
 * DoPositionChangedMonitoring. That method keeps a 10-entry mean of the readings and takes a zero
 * mean as rotation off, raising an event when this changes. It treats a reading that equals the
 * rounded mean as settled, either at once or after m_SettleWaitTime.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading;
using System.Timers;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlSpinningDiscCSU : MTBCtrlContinual, IMTBCSUSpinningDisk
    {
        #region Private fields

        /// <summary>
        /// Last known rotation state. The monitoring pass updates it only after the change event
        /// has been raised, so OnDiskRotationOnOffChanged compares against the previous state.
        /// </summary>
        private               MTBOnOff    m_DiskRotationOnOff;
        private               IntegerMean m_PositionMean = new IntegerMean(10);
        /// <summary>
        /// Exists only while a settle wait is in progress. Setting it to null is the signal that
        /// cancels a pending settle.
        /// </summary>
        private               System.Timers.Timer m_SettledTimer;
        private static readonly ILog      log              = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private fields

        #region Constructors

        public MTBCtrlSpinningDiscCSU( MTBCtrlDevice device ) : base( device )
        {
            m_IsCan29                                  = false;

            // Lets these two commands be used with completion notification, in the same way as the
            // position command.
            m_AvailableCmdSetModes["ADJUSTSPEEDTOEXPOSURETIME"] = MTBCmdSetModes.NotifyOnCompletion;
            m_AvailableCmdSetModes["SETDISKROTATIONOFF"       ] = MTBCmdSetModes.NotifyOnCompletion;
        }        

        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Returns false when the disc is not DC-motor driven or is already known to be off. It
        /// sets the target speed to 0 before sending MS_STOP, and DoSynchronous then waits
        /// according to mode and timeout.
        /// </summary>
        private bool SetDiskRotationOffCmd( MTBCmdSetModes mode, int timeout )
        {
            if( m_Motorization != MTBMotorization.DCMotor )
                return false;

            if( m_DiskRotationOnOff == MTBOnOff.Off )
                return false;

            m_TargetPosition = 0;
            OnTargetPositionChanged( m_TargetPosition );

            m_PositionMean.AddValue( Int32.MinValue );

            if( ! ( ( MTBCtrlDeviceCSU ) m_Device ).SendCSU( "MS_STOP" ) )
                return false;

            if( ! DoSynchronous( mode, timeout ) )
                return false;
            
            return true;
        }

        /// <summary>
        /// Sends MS_RUN only when the cached state is not On. The false it returns for "already
        /// running" is ignored by StartAndSendCommand.
        /// </summary>
        private bool SetDiscRotationOnCmd()
        {
            if( m_Motorization != MTBMotorization.DCMotor )
                return false;

            if( m_DiskRotationOnOff == MTBOnOff.On )
                return false;

            if( ! ( ( MTBCtrlDeviceCSU ) m_Device ).SendCSU( "MS_RUN" ) )
                return false;
            
            return true;
        }

        private MTBOnOff ReadDiskRotationOnOff()
        {
            // A virtual disc always reports On, which matches the fixed nonzero speed that
            // ReadPosition returns for it.
            if( m_Motorization == MTBMotorization.Virtual )
				return MTBOnOff.On;

            int  pos;

            if( IsMonitoring )
				pos = m_Position;
            else
                pos = ReadPosition();

            // A failed read returns -1 and so counts as On. Only an exact 0 means Off.
            if( pos != 0 )
                return MTBOnOff.On;
            else
                return MTBOnOff.Off;
        }

        private bool AdjustSpeedToExposureTimeCmd( double exposureTime, MTBCmdSetModes mode, int timeout )
        {
            if( m_Motorization != MTBMotorization.DCMotor )
                return false;

            // Exposure times outside 0.5 to 1000 are rejected without any command being sent.
            if( exposureTime < 0.5 || exposureTime > 1000 )
                return false;

            int v = GetSpeedToExposureTime( exposureTime );

            return SetPositionCmd( v, mode, timeout );
        }

        /// <summary>
        /// Walks the integer i down from maxAD to minAD. For each i it computes speedY =
        /// i*60000/(12*exposureTime) and ignores values at or above the maximum. It takes the first
        /// whole-numbered speed it finds. Otherwise it keeps the rounded speed that lies nearest to
        /// a whole number and stops once the speed falls to the minimum or i reaches minAD. Example
        /// with min 1500, max 5000 and exposure 100: minAD 30 and maxAD 100. At i=100 the speed is
        /// 5000, which is not below the maximum and is skipped. At i=99 the speed is 4950, which is
        /// whole, so 4950 is returned.
        /// </summary>
        private int GetSpeedToExposureTime( double exposureTime )
        {
            double  speedY  = 0;
            double  min     = Double.MaxValue;
            double  resultY = 0;

            int     minAD = ( int ) Math.Floor( m_MinPositionADValue * 0.0002*exposureTime );

            // Keeps i at least 1 for very short exposures, so the loop never reaches i = 0.
            if( minAD == 0 )
                minAD = 1;

            int maxAD = ( int ) Math.Ceiling( m_MaxPositionADValue * 0.0002 * exposureTime  );

            for( int i = maxAD; i >= minAD; i-- )
            {
                speedY = (i * 60000) / (12.0 * exposureTime);
                if( speedY < m_MaxPositionADValue )
                {
                    // A diff of zero at 4 decimals means speedY is whole, and the loop exits
                    // with speedY rounded to that whole value.
                    double diff = Math.Abs( Math.Round( speedY ) - Math.Round( speedY, 4 ) );
                    if( Math.Round( diff, 4 ) == 0 )
                    {
                        speedY = Math.Round( speedY );
                        break;
                    }

                    if( speedY <= m_MinPositionADValue )
                    {
                        // If no candidate was recorded yet, resultY is still 0, and the clamp
                        // below raises it to the minimum speed.
                        speedY = resultY;
                        break;
                    }

                    if( diff < min )
                    {
                        min = diff;
                        resultY = Math.Round( speedY );
                    }

                    if( i == minAD )
                    {
                        speedY = resultY;
                        break;
                    }
                }
            }

            // Final clamp into the valid speed range. It also catches the case where no i produced
            // a speed below the maximum and speedY was left at the maximum or above.
            if( speedY > m_MaxPositionADValue )
                speedY = m_MaxPositionADValue;

			if( speedY < m_MinPositionADValue )
				speedY = m_MinPositionADValue;

            return ( int ) Math.Truncate( speedY );
        }

        private bool StartAndSendCommand( string command, MTBCmdSetModes mode, int timeout )
        {
            SetDiscRotationOnCmd();

            if( ! ( ( MTBCtrlDeviceCSU ) m_Device ).SendCSU( command ) )
                return false;

            if( ! DoSynchronous( mode, timeout ) )
                return false;

            return true;
        }

        /// <summary>
        /// Thread-pool entry point. state is the three-element array built in SetPositionCmd, in
        /// the order command, mode, timeout. The result is discarded.
        /// </summary>
        private void StartAndSendCommandAsync( object state )
        {
            string              command = ( string              ) ( ( object[] ) state )[0];
            MTBCmdSetModes      mode    = ( MTBCmdSetModes      ) ( ( object[] ) state )[1];
            int                 timeout = ( int                 ) ( ( object[] ) state )[2];

            StartAndSendCommand( command, mode, timeout );
        }

        private void OnDiskRotationOnOffChanged( MTBOnOff onOff )
        {
            if( onOff == m_DiskRotationOnOff )
                return;

            if( MTBDiskRotationOnOffChangedEvent != null )
            {
                // Each handler is dispatched on its own. A handler whose dispatch throws is
                // unsubscribed, so a failing subscriber does not stop the others.
                foreach( MTBCSUDiskRotationOnOffChangedHandler del in MTBDiskRotationOnOffChangedEvent.GetInvocationList() )
                {
                    try
                    {
                        AsyncHelper.FireAndForget( m_UniqueName, del, new object[] { onOff } );
                    }
                    catch( Exception ex )
                    {
                        MTBDiskRotationOnOffChangedEvent -= del;
                        AsyncHelper.TraceEventException( ex, MTBDiskRotationOnOffChangedEvent );
                    }
                }
            }
        }

        #endregion Private methods

        #region MTBCtrlComponent override

        public override void Init()
        {
            if( log.IsDebugEnabled ) log.Debug( "Init" );

            base.Init();

            // Enables monitoring threads, which drive DoPositionChangedMonitoring and keep
            // m_Position and the rotation state current.
            m_UseMonitoringThreads = true;
        }

        public override bool InitFromHardware()
        {
            if( ! base.InitFromHardware() )
                return false;

            string target;
            bool ok = false;
            try
            {
                // Reads the maximum speed from the device. If it differs from the configured
                // maximum, the "rpm" scale is rebuilt over the new range. A reply that cannot be
                // parsed keeps the configured maximum, and ok still reflects only whether the read
                // command succeeded.
                ok = ( ( MTBCtrlDeviceCSU ) m_Device ).SendReadCSU( "MS_MAX ?", out target );

                int dimMotorSpeed = Int32.Parse( target );
                if( dimMotorSpeed != m_MaxPositionADValue )
                {
                    m_MaxPositionADValue = dimMotorSpeed;
                    m_PositionScales["rpm"].SetScale( m_MinPositionADValue, m_MaxPositionADValue, m_MinPositionADValue, m_MaxPositionADValue, false );
                }
            }
            catch( Exception )
            {
                // swallow, has been set before
            }
            // A failed read marks the configuration as changed and fails the hardware init.
            if( ! ok )
            {
                ConfigurationHasChanged = true;

                TraceConfigChanged( "Communication error", "", "" );
                return false;
            }
            
            return true;
        }

        public override bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout )
        {
            if( !base.SetPositionCmd( position, mode, timeout ) )
                return false;

            // Requests outside the speed range, or equal to the current speed, return false with
            // nothing sent. The current speed comes from the monitored value when monitoring is
            // active, and is read from the device otherwise.
            if( position < m_MinPositionADValue || position > m_MaxPositionADValue )
                return false;

            if( IsMonitoring )
            {
                if( position == m_Position )
                    return false;
            }
            else
            {
                if( position == ReadPosition() )
                    return false;
            }
            
            // Adds Int32.MinValue to the averaging window before the new target is published and
            // sent.
            m_PositionMean.AddValue( Int32.MinValue );

            m_TargetPosition = position;
            OnTargetPositionChanged( position );

            string command = "MS " + position.ToString();
            // When the disc is off and no completion notification was asked for, starting and
            // sending run on a thread-pool thread. The method then returns true at once, without
            // knowing whether the command succeeded.
            if( ( m_DiskRotationOnOff == MTBOnOff.Off ) && ( ( mode & MTBCmdSetModes.NotifyOnCompletion ) == 0 ) )
            {
                object[] data = new object[ 3 ];
                data[ 0 ] = command;
                data[ 1 ] = mode;
                data[ 2 ] = timeout;
                ThreadPool.QueueUserWorkItem( new WaitCallback( StartAndSendCommandAsync ), data );
            }
            else
            {
                if( ! StartAndSendCommand( command, mode, timeout ) )
                    return false;
            }
            return true;
        }

        public override int ReadPosition()
        {
            // A virtual disc reports a fixed speed. A failed read returns -1, and a reply that is
            // not a number makes Int32.Parse throw.
            if( m_Motorization == MTBMotorization.Virtual )
                return 1800;

            string retString;
            
            if( ! ( ( MTBCtrlDeviceCSU ) m_Device ).SendReadCSU( "MS ?", out retString ) )
               return -1;

            return Int32.Parse( retString );
        }

        public override void OnPositionChanged( int position )
        {
            // Speeds below the minimum, including 0 for a stopped disc, are not passed on as
            // position changes.
            if( position < m_MinPositionADValue )
                return;

            base.OnPositionChanged( position );
        }

        public override void UpdatePosition( int position )
        {
            base.UpdatePosition( position );

            // Checks the upper limit first, then the lower one, each within m_MaxADDeviation.
            // OnHWLimitReached fires only when the limit state changes. Leaving a limit reports
            // false for the limit that was left.
            if( MTBTool.IsInRange( position, m_MaxPositionADValue, m_MaxADDeviation ) )
            {
                if( m_IsOnLimit != MTBLimits.Upper )
                    OnHWLimitReached( true, MTBLimits.Upper );
                m_IsOnLimit = MTBLimits.Upper;
            }
            else
                if( MTBTool.IsInRange( position, m_MinPositionADValue, m_MaxADDeviation ) )
                {
                    if( m_IsOnLimit != MTBLimits.Lower )
                        OnHWLimitReached( true, MTBLimits.Lower );
                    m_IsOnLimit = MTBLimits.Lower;
                }
                else
                {
                    if( m_IsOnLimit != MTBLimits.None )
                        OnHWLimitReached( false, m_IsOnLimit );
                    m_IsOnLimit = MTBLimits.None;
                }
        }

        public override void DoPositionChangedMonitoring()
        {
            try
            {
                int newPos = ReadPosition();
                // A failed read skips the whole pass, leaving the mean, the rotation state and any
                // settle timer unchanged.
                if( newPos == -1 )
                    return;
                int oldPos = m_Position;

                UpdatePosition( newPos );

                m_PositionMean.AddValue( newPos );
                int center = ( int )Math.Round( m_PositionMean.GetMean( 10 ) );

                // calculate RotationOnOff from averages
                MTBOnOff newDiskRotationOnOff = center == 0 ? MTBOnOff.Off : MTBOnOff.On;

                OnDiskRotationOnOffChanged( newDiskRotationOnOff );

                // Settling is tracked only while a target is pending, that is, while
                // m_TargetPosition is not Int32.MinValue.
                if( m_TargetPosition != Int32.MinValue )
                {
                    // A reading equal to the rounded mean counts as steady. The settle timer is
                    // started once, and its interval is restarted whenever the reading has moved
                    // since the previous pass.
                    if( newPos == center )
                    {
                        if( m_SettleWaitTime > 0 )
                        {
                            if( m_SettledTimer == null )
                            {
                                m_SettledTimer = new System.Timers.Timer( m_SettleWaitTime );
                                m_SettledTimer.AutoReset = false;
                                m_SettledTimer.Enabled = true;
                                m_SettledTimer.Elapsed += new ElapsedEventHandler( OnSettledTimer );
                            }
                            else
                                if( oldPos != newPos )
                                    m_SettledTimer.Interval = m_SettleWaitTime;
                        }
                        else
                            DoSettled();
                    }
                    else
                        if( m_SettledTimer != null )
                        {
                            // The reading has left the mean, so any pending settle is cancelled.
                            m_SettledTimer.Enabled = false;
                            m_SettledTimer = null;
                        }

                }

                m_DiskRotationOnOff = newDiskRotationOnOff;
            }
            catch( Exception )
            {
                return;
            }
        }

        private void OnSettledTimer( object source, ElapsedEventArgs e )
        {
            // The timer may fire after monitoring has cleared the field, and in that case the
            // settle is dropped.
            if( m_SettledTimer == null )
                return;

            DoSettled();
        }

        private void DoSettled()
        {
            // Drops monitoring back to normal priority, records the settled speed, clears the
            // timer and signals m_SettledEvent to waiters.
            ChangePositionMonitoring( MTBMonitoringPriorities.Normal );

            UpdateSettled( m_Position );

            if( m_SettledTimer != null )
            {
                m_SettledTimer.Enabled = false;
                m_SettledTimer = null;
            }
            
            m_SettledEvent.Set();
        }

        #endregion MTBCtrlComponent override

        #region IMTBCSUSpinningDisc implementation

        public bool SetDiskRotationOff( MTBCmdSetModes mode, int timeout )
        {
            // Fails when none of the ReadWrite, Available or Simulated flags is set. It also fails
            // when the disc is locked. The overloads that take no timeout pass -1 to the command.
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLocked )
                throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), MTBExceptionCode.Locked );

            return SetDiskRotationOffCmd( mode, timeout );
        }

        public bool SetDiskRotationOff( MTBCmdSetModes mode )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLocked )
                throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), MTBExceptionCode.Locked );

            return SetDiskRotationOffCmd( mode, -1 );
        }

        public bool SetDiskRotationOff( string clientID, MTBCmdSetModes mode, int timeout )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            // The client-ID overloads reject the call only when another client holds the lock.
            if( IsLockedForOtherClient( clientID ) )
                throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), MTBExceptionCode.WrongLockingID );

            return SetDiskRotationOffCmd( mode, timeout );
        }

        public bool SetDiskRotationOff( string clientID, MTBCmdSetModes mode )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLockedForOtherClient( clientID ) )
                throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), MTBExceptionCode.WrongLockingID );

            return SetDiskRotationOffCmd( mode, -1 );
        }
        
        public MTBOnOff GetDiskRotationOnOff()
        {
            // While monitoring runs, the cached state is returned. Otherwise the state is read
            // from the device, the change event is raised if it differs, and the cache is updated.
            if( ! IsMonitoring )
            {
                if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                    throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

                MTBOnOff onOff = ReadDiskRotationOnOff();
                OnDiskRotationOnOffChanged( onOff );
                m_DiskRotationOnOff = onOff;
            }
            return m_DiskRotationOnOff;
        }

        /// <summary>
        /// Accepts the same access and lock checks as SetDiskRotationOff. The resulting speed goes
        /// through SetPositionCmd, so a computed speed equal to the current one returns false.
        /// </summary>
        public bool AdjustSpeedToExposureTime( double exposureTime, MTBCmdSetModes mode, int timeout )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLocked )
                throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), MTBExceptionCode.Locked );

            return AdjustSpeedToExposureTimeCmd( exposureTime, mode, timeout );
        }

        public bool AdjustSpeedToExposureTime( double exposureTime, MTBCmdSetModes mode )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLocked )
                throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), MTBExceptionCode.Locked );

            return AdjustSpeedToExposureTimeCmd( exposureTime, mode, -1 );
        }

        public bool AdjustSpeedToExposureTime( string clientID, double exposureTime, MTBCmdSetModes mode, int timeout )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLockedForOtherClient( clientID ) )
                throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), MTBExceptionCode.WrongLockingID );

            return AdjustSpeedToExposureTimeCmd( exposureTime, mode, timeout );
        }

        public bool AdjustSpeedToExposureTime( string clientID, double exposureTime, MTBCmdSetModes mode )
        {
            if( ( m_Accessibility & ( MTBAccessibility.ReadWrite | (MTBAccessibility.Available|MTBAccessibility.Simulated) ) ) == 0 )
                throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), MTBExceptionCode.NotControllable );

            if( IsLockedForOtherClient( clientID ) )
                throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), MTBExceptionCode.WrongLockingID );

            return AdjustSpeedToExposureTimeCmd( exposureTime, mode, -1 );
        }

        /// <summary>
        /// Raised with the new state whenever a monitoring pass or GetDiskRotationOnOff finds that
        /// the rotation state has changed.
        /// </summary>
        public event MTBCSUDiskRotationOnOffChangedHandler MTBDiskRotationOnOffChangedEvent;

        #endregion IMTBCSUSpinningDisc implementation

    }
}
