/*
 * Exposes a focus stabilizer through two layers: a base class with the period, periodic on/off and
 * one-shot stabilize commands, and a derived class adding exclusive mode, deviation,
 * initialization and stabilizer data. Every public member first tests the configured accessibility
 * bits. Members that set the period, exclusive mode or stabilizer position also test the lock. The
 * work then goes to a protected virtual hook whose base body returns a neutral value for a
 * device-specific subclass to override. Getters read the device only when monitoring is off, raise
 * the matching change event and cache the result, and the focus axis found in FinishInitialization
 * supplies unit scaling for the deviation.
 */
namespace ZENLELIO.MTB.MicControl
{
   using System;
   using System.Collections;

   using log4net;

   using ZENLELIO.MTB.Api;

   /// <summary>
   /// Holds the period and the periodic and one-shot stabilization commands that
   /// MTBCtrlFocusStabilizer builds on.
   /// </summary>
   public class MTBCtrlFocusStabilizerBase : MTBCtrlComponent
   {
      /// <summary>
      /// Cached periodic on/off state, written by the derived GetStabilizePeriodicallyOnOff.
      /// </summary>
      protected MTBOnOff m_OnOff;
      /// <summary>
      /// Cached period, compared in OnMTBPeriodChanged and used by StabilizePeriodically(onOff); it
      /// stays 0 until Period is read with monitoring off or a subclass sets it.
      /// </summary>
      protected UInt32 m_Period;
      /// <summary>
      /// Focus axis looked up in FinishInitialization; null before that, or when the configuration
      /// has no MTBFocus component.
      /// </summary>
      protected MTBCtrlAxis m_Focus;

      public MTBCtrlFocusStabilizerBase(MTBCtrlDevice device)
         : base(device)
      {
         // Registers STABILIZENOW with the standard location mode in the inherited mode table; the
         // derived constructor adds its own entries.
         m_AvailableCmdSetModes["STABILIZENOW"] = MTBCmdSetModes.LOCATION_STANDARD;
      }

      # region MTBCtrlFocusStabilizerBase member functions

      #region Events

      public event MTBFocusStabilizerPeriodChangedHandler MTBPeriodChangedEvent;

      #endregion

      public void OnMTBPeriodChanged( UInt32 period )
      {
         // Returns without notifying when the period equals the cached one, so only real changes
         // reach subscribers.
         if ( period == m_Period )
            return;
         if ( this.MTBPeriodChangedEvent != null )
         {
            foreach ( MTBFocusStabilizerPeriodChangedHandler eventDelegate in this.MTBPeriodChangedEvent.GetInvocationList() )
            {
               try
               {
                  AsyncHelper.FireAndForget( m_UniqueName, eventDelegate, period );
               }
               catch ( Exception ex )
               {
                  // A subscriber whose dispatch throws is removed for good, so later period
                  // changes skip it.
                  this.MTBPeriodChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException( ex, this.MTBPeriodChangedEvent );
               }
            }
         }
      }

      # endregion

      #region Internals

      /// <summary>
      /// Base hooks return neutral values (period 0, false for every command) until a subclass
      /// overrides them to talk to the device.
      /// </summary>
      protected virtual UInt32 ReadPeriod()
      {
         return 0;
      }

      protected virtual bool SetPeriodCmd( UInt32 period )
      {
         return false;
      }

      protected virtual bool StabilizePeriodicallyCmd( MTBOnOff onOff, UInt32 period )
      {
         return false;
      }

      protected virtual bool StabilizeNowCmd( MTBCmdSetModes mode, int timeout )
      {
         return false;
      }

      #endregion

      public override bool FinishInitialization()
      {
         // The base class must finish first; a false result stops initialization here.
         if ( !base.FinishInitialization() )
            return false;
         // get Focus from configuration
         this.m_Focus = (MTBCtrlAxis)this.m_Device.GetRootCtrl().GetComponentFullConfig( "MTBFocus" );
         // Without an MTBFocus component initialization fails, because deviation scaling needs the
         // axis; the direct cast throws if that component is not an MTBCtrlAxis.
         if ( this.m_Focus == null )
            return false;
         return true;
      }

      #region IMTBFocusStabilizerBase member functions

      #region Properties

      /// <summary>
      /// Both accessors throw the not-controllable error when neither accessibility bit with value
      /// 2 or 4 is set: an m_Accessibility of 1 fails, while 2, 4 or 6 pass.
      /// </summary>
      public UInt32 Period
      {
         get
         {
            // check configured accessibility
            if ( ( (int)m_Accessibility & 6 ) == 0 )
               throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

            // With monitoring off each read queries the device; while monitoring, the cached value
            // is returned without a device call.
            if ( !this.IsMonitoring )
            {
               UInt32 period = ReadPeriod();
               // Must run before m_Period is assigned. With 100 cached, reading 200 notifies and
               // reading 100 again is silent; assigning first would make every comparison equal
               // and silence the event.
               OnMTBPeriodChanged( period );
               m_Period = period;
            }
            return m_Period;
         }
         // The setter does not update m_Period; the cached value changes only on the next read.
         set
         {
            // check configured accessibility
            if ( ( (int)m_Accessibility & 6 ) == 0 )
               throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

            // Any lock blocks the period setter, whoever holds it; there is no clientID variant.
            if ( IsLocked )
               throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED );
            SetPeriodCmd( value );
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Uses the cached m_Period, so a period written through the setter is only used after Period
      /// has been read again with monitoring off.
      /// </summary>
      public bool StabilizePeriodically( MTBOnOff onOff )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         return StabilizePeriodicallyCmd( onOff, m_Period );
      }

      public bool StabilizePeriodically( MTBOnOff onOff, UInt32 period )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         return StabilizePeriodicallyCmd( onOff, period );
      }

      /// <summary>
      /// Both StabilizeNow overloads, like StabilizePeriodically, check accessibility but not the
      /// lock; this one waits with MTB_TIMEOUT_INFINITE.
      /// </summary>
      public bool StabilizeNow( MTBCmdSetModes mode )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );
         return this.StabilizeNowCmd( mode, ZEISSDEF.MTB_TIMEOUT_INFINITE );
      }

      public bool StabilizeNow( MTBCmdSetModes mode, int timeout )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );
         return this.StabilizeNowCmd( mode, timeout );
      }

      #endregion

      #endregion
   }

   /// <summary>
   /// Adds exclusive mode, deviation reporting, stabilizer initialization and stabilizer data
   /// access to the base stabilizer, following the same accessibility check, lock check and virtual
   /// hook pattern.
   /// </summary>
   public class MTBCtrlFocusStabilizer : MTBCtrlFocusStabilizerBase, IMTBFocusStabilizer
   {
      /// <summary>
      /// Reason reported with the last periodic on/off read; GetStabilizePeriodicallyOnOff returns
      /// it while monitoring.
      /// </summary>
      protected MTBFocusStabilizerPeriodicallyOnOffChangedReason m_Reason;
      /// <summary>
      /// Cached exclusive mode returned by GetExclusiveModeOnOff.
      /// </summary>
      protected MTBOnOff m_ExclusiveMode;
      /// <summary>
      /// Raw, unscaled deviation as read from the device; GetDeviation converts it into the
      /// requested unit on each call.
      /// </summary>
      protected int m_Deviation;

      public MTBCtrlFocusStabilizer(MTBCtrlDevice device)
         : base(device)
      {
         // set available modes
         m_AvailableCmdSetModes["INITONCURRENTFOCUSPOSITION"] = MTBCmdSetModes.LOCATION_STANDARD;
         // Registers the two initialization commands alongside STABILIZENOW from the base
         // constructor.
         m_AvailableCmdSetModes["INITWITHSTABILIZINGDATA"] = MTBCmdSetModes.LOCATION_STANDARD;
      }

      # region MTBCtrlFocusStabilizer member functions

      #region Events

      public event MTBFocusStabilizerPeriodicallyOnOffChangedHandler MTBPeriodicallyOnOffChangedEvent;

      public event MTBFocusStabilizerExclusiveModeChangedHandler MTBExclusiveModeChangedEvent;

      public event MTBFocusStabilizerDeviationChangedHandler MTBDeviationChangedEvent;

      public event MTBFocusStabilizerDataChangedHandler MTBDataChangedEvent;
      #endregion

      /// <summary>
      /// Raises the event without comparing to the cached state, unlike OnMTBPeriodChanged, so
      /// every unmonitored read of the on/off state notifies subscribers.
      /// </summary>
      public void OnMTBPeriodicallyOnOffChanged(MTBOnOff onOff, MTBFocusStabilizerPeriodicallyOnOffChangedReason reason)
      {
         if (this.MTBPeriodicallyOnOffChangedEvent != null)
         {
            foreach (MTBFocusStabilizerPeriodicallyOnOffChangedHandler eventDelegate in this.MTBPeriodicallyOnOffChangedEvent.GetInvocationList())
            {
               try
               {
                  AsyncHelper.FireAndForget(m_UniqueName, eventDelegate, onOff, reason);
               }
               catch (Exception ex)
               {
                  this.MTBPeriodicallyOnOffChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException(ex, this.MTBPeriodicallyOnOffChangedEvent);
               }
            }
         }
      }

      public void OnMTBDataChanged(byte[] data, MTBFocusStabilizerDataType type)
      {
         if (this.MTBDataChangedEvent != null)
         {
            foreach (MTBFocusStabilizerDataChangedHandler eventDelegate in this.MTBDataChangedEvent.GetInvocationList())
            {
               try
               {
                  // Dispatches through FireAndForgetRaw without the component's unique name,
                  // unlike the other raisers here; the same data array goes to every subscriber.
                  AsyncHelper.FireAndForgetRaw(eventDelegate, data, type);
               }
               catch (Exception ex)
               {
                  this.MTBDataChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException(ex, this.MTBDataChangedEvent);
               }
            }
         }
      }

      protected void OnMTBExclusiveModeChanged(MTBOnOff mode)
      {
         if (this.MTBExclusiveModeChangedEvent != null)
         {
            foreach (MTBFocusStabilizerExclusiveModeChangedHandler eventDelegate in this.MTBExclusiveModeChangedEvent.GetInvocationList())
            {
               try
               {
                  AsyncHelper.FireAndForget(m_UniqueName, eventDelegate, mode);
               }
               catch (Exception ex)
               {
                  this.MTBExclusiveModeChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException(ex, this.MTBExclusiveModeChangedEvent);
               }
            }
         }
      }

      protected void OnMTBDeviationChangedEvent(int deviation)
      {
         // Without a focus axis no event is raised, since the raw deviation cannot be scaled.
         if (this.m_Focus == null)
            return;
         // The scaled table is built once per call, before the subscriber check, and the same
         // instance is passed to every subscriber.
         Hashtable deviationMetric = this.m_Focus.GetScaledPositions(deviation);
         if (this.MTBDeviationChangedEvent != null)
         {
            foreach (MTBFocusStabilizerDeviationChangedHandler eventDelegate in this.MTBDeviationChangedEvent.GetInvocationList())
            {
               try
               {
                  AsyncHelper.FireAndForget(m_UniqueName, eventDelegate, deviationMetric);
               }
               catch (Exception ex)
               {
                  this.MTBDeviationChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException(ex, this.MTBDeviationChangedEvent);
               }
            }
         }
      }

      # endregion

      #region Internals
      
      /// <summary>
      /// With no override, reads return 0 or int.MinValue and commands return false.
      /// InitStabilizerPositionCmd returns an empty array, so every Init method reports false, and
      /// ReadStabilizerData returns null.
      /// </summary>
      protected virtual MTBOnOff ReadStabilizePeriodically(out MTBFocusStabilizerPeriodicallyOnOffChangedReason reason)
      {
         reason = 0;
         return 0;
      }

      protected virtual int ReadDeviation()
      {
         return int.MinValue;
      }

      protected virtual bool SetExclusiveModeCmd(MTBOnOff onOff)
      {
         return false;
      }

      protected virtual MTBOnOff ReadExclusiveMode()
      {
         return 0;
      }

      protected virtual byte[] InitStabilizerPositionCmd(byte[] data, MTBCmdSetModes mode, int timeout)
      {
         return new byte[0];
      }

      protected virtual byte[] ReadStabilizerData(MTBFocusStabilizerDataType type)
      {
         return null;
      }

      #endregion

      #region IMTBFocusStabilizer member functions

      #region Methods

      public MTBOnOff GetStabilizePeriodicallyOnOff(out MTBFocusStabilizerPeriodicallyOnOffChangedReason reason)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (!this.IsMonitoring)
         {
            MTBFocusStabilizerPeriodicallyOnOffChangedReason cReason;
            // The device read comes first, the event is raised with the new values, and only then
            // are both cache fields updated.
            MTBOnOff onOff = ReadStabilizePeriodically(out cReason);
            OnMTBPeriodicallyOnOffChanged(onOff, cReason);
            this.m_Reason = cReason;
            this.m_OnOff = onOff;
         }
         // The out reason is always assigned, from the cache when monitoring is on.
         reason = m_Reason;
         return m_OnOff;
      }

      public double GetDeviation(string unit)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (!this.IsMonitoring)
         {
            // Every unmonitored read raises the deviation event, even when the value has not
            // changed.
            int deviation = ReadDeviation();
            this.OnMTBDeviationChangedEvent(deviation);
            this.m_Deviation = deviation;
         }

         // Converts the stored raw deviation with the focus axis scale registered under unit; this
         // needs FinishInitialization to have found the axis.
         return this.m_Focus.PositionScales[unit].GetScaledValue(this.m_Deviation);
      }

      public bool SetExclusiveMode(MTBOnOff onOff)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         // Any lock blocks this overload; the clientID overload lets the lock holder through.
         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);
         return this.SetExclusiveModeCmd(onOff);
      }

      public bool SetExclusiveMode(string clientID, MTBOnOff onOff)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         // Passes when no other client holds the lock, so the holder can still switch the mode.
         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);

         return this.SetExclusiveModeCmd(onOff);
      }

      public MTBOnOff GetExclusiveModeOnOff()
      {
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (!this.IsMonitoring)
         {
            MTBOnOff exclusiveMode = ReadExclusiveMode();
            // Raised on each unmonitored read without comparing to m_ExclusiveMode.
            OnMTBExclusiveModeChanged(exclusiveMode);
            m_ExclusiveMode = exclusiveMode;
         }
         return m_ExclusiveMode;
      }

      public bool InitOnCurrentFocusPosition(MTBCmdSetModes mode)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);
         // Null data distinguishes this from InitWithStabilizingData, which passes the caller's
         // bytes. Success means the hook returned a non-empty array, so null and an empty array
         // both give false.
         byte[] data = InitStabilizerPositionCmd(null, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
         return (data != null && data.Length > 0);
      }

      public bool InitOnCurrentFocusPosition(MTBCmdSetModes mode, int timeout)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);
         byte[] data = InitStabilizerPositionCmd(null, mode, timeout);
         return (data != null && data.Length > 0);
      }

      public bool InitOnCurrentFocusPosition(string clientID, MTBCmdSetModes mode)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);
         byte[] data = InitStabilizerPositionCmd(null, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
         return (data != null && data.Length > 0);
      }

      public bool InitOnCurrentFocusPosition(string clientID, MTBCmdSetModes mode, int timeout)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);
         byte[] data = InitStabilizerPositionCmd(null, mode, timeout);
         return (data != null && data.Length > 0);
      }

      /// <summary>
      /// The out overloads always use LOCATION_STANDARD and hand the hook's array back to the
      /// caller, which may be null or empty when the result is false.
      /// </summary>
      public bool InitOnCurrentFocusPosition(out byte[] data )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         if ( IsLocked )
            throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED );
         // data is assigned even on failure, so the caller sees exactly what the hook returned.
         data = InitStabilizerPositionCmd( null, MTBCmdSetModes.LOCATION_STANDARD, ZEISSDEF.MTB_TIMEOUT_INFINITE );
         return ( data != null && data.Length > 0 );
      }

      public bool InitOnCurrentFocusPosition( out byte[] data, int timeout )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         if ( IsLocked )
            throw new MTBException( MTBResource.Instance.GetResString( "errLocked" ), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED );
         data = InitStabilizerPositionCmd( null, MTBCmdSetModes.LOCATION_STANDARD, timeout );
         return ( data != null && data.Length > 0 );
      }

      public bool InitOnCurrentFocusPosition( string clientID, out byte[] data )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         if ( this.IsLockedForOtherClient( clientID ) )
            throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID );
         data = InitStabilizerPositionCmd( null, MTBCmdSetModes.LOCATION_STANDARD, ZEISSDEF.MTB_TIMEOUT_INFINITE );
         return ( data != null && data.Length > 0 );
      }

      public bool InitOnCurrentFocusPosition( string clientID, out byte[] data, int timeout )
      {
         // check configured accessibility
         if ( ( (int)m_Accessibility & 6 ) == 0 )
            throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable" ), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE );

         if ( this.IsLockedForOtherClient( clientID ) )
            throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID );
         data = InitStabilizerPositionCmd( null, MTBCmdSetModes.LOCATION_STANDARD, timeout );
         return ( data != null && data.Length > 0 );
      }

      /// <summary>
      /// The caller's bytes go to the hook; the array it returns is used only for the success test
      /// and is not passed back.
      /// </summary>
      public bool InitWithStabilizingData(byte[] data, MTBCmdSetModes mode)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);
         byte[] newData = InitStabilizerPositionCmd(data, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
         return (newData != null && newData.Length > 0);
      }

      public bool InitWithStabilizingData(byte[] data, MTBCmdSetModes mode, int timeout)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);
         byte[] newData = InitStabilizerPositionCmd(data, mode, timeout);
         return (newData != null && newData.Length > 0);
      }

      public bool InitWithStabilizingData(string clientID, byte[] data, MTBCmdSetModes mode)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);
         byte[] newData = InitStabilizerPositionCmd(data, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
         return (newData != null && newData.Length > 0);
      }

      public bool InitWithStabilizingData(string clientID, byte[] data, MTBCmdSetModes mode, int timeout)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);
         byte[] newData = InitStabilizerPositionCmd(data, mode, timeout);
         return (newData != null && newData.Length > 0);
      }

      /// <summary>
      /// Reads straight from the device on every call, with no caching or event, whether or not
      /// monitoring is on; a null result passes through to the caller.
      /// </summary>
      public byte[] GetStabilizerData(MTBFocusStabilizerDataType type)
      {
         // check configured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         return ReadStabilizerData(type);
      }

      #endregion

      #endregion
   }
}
