using System;
using ZENLELIO.MTB.Api;
using log4net;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// The abstract base class of the component trigger mechanisms.
    /// </summary>
    /// <remarks>The complete implementation of a component trigger mechanism  
    /// contains the corresponding implementation of the additional interfaces and base 
    /// classes together with the CZCAN implementation of an activate mechanism.  </remarks>
    public abstract class MTBBaseTrigger : MarshalByRefObject, IMTBTrigger
    {
        #region Variables

        /// <summary>
        /// The component which uses this trigger.
        /// </summary>
        private MTBCtrlComponent m_OwnerComponent;

        /// <summary>
        /// A flag that indicates the component trigger mode.
        /// </summary>
        protected MTBTriggerMode m_AvailableTriggerModes;

        /// <summary>
        /// The component trigger mode. This value is the current status of the trigger 
        /// mechanism in the hardware component.
        /// </summary>
        protected MTBTriggerMode m_TriggerMode;

        /// <summary>
        /// The maximum length of the trigger position list.
        /// </summary>
        protected int m_MaxTriggerPositionListLength;

        #endregion

        #region Construction and Initialization
        /// <summary>
        /// Constructor of the class MTBBaseTrigger.
        /// </summary>
        /// <param name="component">The component which the component trigger mechanism belongs to. </param>
        public MTBBaseTrigger(MTBCtrlComponent component)
        {
            // Both modes start as Error until the hardware has been read through GetTriggerMode or
            // StartMonitoring.
            m_OwnerComponent = component;
            m_AvailableTriggerModes = MTBTriggerMode.Error;
            m_TriggerMode = MTBTriggerMode.Error;
        }

        #endregion

        #region Properties
        #region Read/Write Properties

        /// <summary>
        /// Gets or sets the value that indicates the component trigger mode.
        /// </summary>
        public MTBTriggerMode AvailableTriggerModes
        {
            get
            {
                return m_AvailableTriggerModes;
            }
            set
            {
                m_AvailableTriggerModes = value;
            }
        }

        #endregion
        #endregion

        #region Methods
        #region public methods
        /// <summary>
        /// Gets the component trigger mode.
        /// </summary>
        /// <remarks>If a monitor with intercval of 0 is active, the implementing 
        /// hardware access is avoided.</remarks>
        /// <returns>The current component trigger mode.</returns>
        public MTBTriggerMode GetTriggerMode()
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // While the component is monitoring, the cached mode is returned with no hardware
            // access. Otherwise the hardware is read, listeners are notified of any change, and
            // the cache is updated.
            if (!m_OwnerComponent.IsMonitoring)
            {
                // Read the trigger mode
                MTBTriggerMode mode = ReadTriggerMode();

                // post event for notification
                OnTriggerModeChanged(mode);

                // store the values
                m_TriggerMode = mode;
            }

            // Before any read, this is Error.
            return m_TriggerMode;
        }

        /// <summary>
        /// Sets the component trigger mode.
        /// </summary>
        /// <param name="triggerMode">The component trigger mode which should be set.</param>
        /// <param name="cmdSetMode">The set command mode. The value of this parameter determines whether 
        /// the function is synchronously blocked until the command has been completed.</param>
        /// <param name="timeout">The maximum time duration in milliseconds to wait. The COM component thread 
        /// will be blocked until the time is over or the command has been completed. If a 
        /// value of -1 is specified, the function will wait infinitely until the command is 
        /// completed.</param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false.</returns>
        /// <remarks>The value of triggerMode is determined by the set of flags nominated by AvailableTriggerModes.</remarks>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        /// <seealso cref="AvailableTriggerModes"/>
        public bool SetTriggerMode(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The timeout is in milliseconds and is passed on unchanged. -1 means wait until the
            // command completes.
            return SetTriggerModeCmd(triggerMode, cmdSetMode, timeout);
        }

        /// <summary>
        /// Sets the component trigger mode. 
        /// </summary>
        /// <param name="triggerMode">The component trigger mode which should be set. </param>
        /// <param name="cmdSetMode">The set command mode. The value of this parameter determines whether 
        /// the function is synchronously blocked until the command has been completed.</param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false. </returns>
        /// <remarks>The value of triggerMode is determined by the set of flags nominated by AvailableTriggerModes.</remarks>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        /// <seealso cref="AvailableTriggerModes"/>
        public bool SetTriggerMode(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Without a timeout argument, the command waits without limit (-1).
            return SetTriggerModeCmd(triggerMode, cmdSetMode, -1);
        }

        /// <summary>
        /// Sets the component trigger mode.
        /// </summary>
        /// <param name="clientID">The unique id of the client who requires the locking.</param>
        /// <param name="triggerMode">The component trigger mode which should be set.</param>
        /// <param name="cmdSetMode">The set command mode. The value of this parameter determines whether 
        /// the function is synchronously blocked until the command has been completed.</param>
        /// <param name="timeout">The maximum time duration in milliseconds to wait. The COM component thread 
        /// will be blocked until the time is over or the command has been completed. If a 
        /// value of -1 is specified, the function will wait infinitely until the command is 
        /// completed.</param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false. </returns>
        /// <remarks>The value of triggerMode is determined by the set of flags nominated by AvailableTriggerModes.</remarks>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        /// <seealso cref="AvailableTriggerModes"/>
        public bool SetTriggerMode(string clientID, MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Unlike the overloads without a client ID, this one only rejects a lock held by
            // another client, so the lock owner can still set the mode.
            return SetTriggerModeCmd(triggerMode, cmdSetMode, timeout);
        }

        /// <summary>
        /// Sets the component trigger mode. 
        /// </summary>
        /// <param name="clientID">The unique id of the client who requires the locking. </param>
        /// <param name="triggerMode">The component trigger mode which should be set. </param>
        /// <param name="cmdSetMode">The set command mode. The value of this parameter determines whether 
        /// the function is synchronously blocked until the command has been completed.</param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false. </returns>
        /// <remarks>The value of triggerMode is determined by the set of flags nominated by AvailableTriggerModes.</remarks>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        /// <seealso cref="AvailableTriggerModes"/>
        public bool SetTriggerMode(string clientID, MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Same as the timed client overload, but with an unlimited wait (-1).
            return SetTriggerModeCmd(triggerMode, cmdSetMode, -1);
        }

        /// <summary>
        /// After initializing the mechanismn with the hardware, the derived classes 
        /// should call this base method to complete the initialization.
        /// </summary>
        /// <returns>Returns the successfully initialized.</returns>
        public virtual bool InitFromHardware()
        {
            // read max. length
            m_MaxTriggerPositionListLength = ReadMaxTriggerPositionListLength();

            // The maximum list length is read only here and cached. MaxTriggerPositionListLength
            // stays 0 until this has run.
            return true;
        }
        #endregion
        #region protected methods

        /// <summary>
        /// Informs the client by throwing a trigger mode changed event to 
        /// indicate that the component class has changed the component trigger mode or 
        /// to get the current status of the component trigger mode from the hardware.
        /// </summary>
        /// <param name="mode">The component trigger mode.</param>
        protected void OnTriggerModeChanged(MTBTriggerMode mode)
        {
            // Nothing is raised when the mode is unchanged. Callers must therefore store the new
            // mode in m_TriggerMode only after calling this; storing it first would suppress every
            // notification.
            if (mode == m_TriggerMode)
                return;

            if (MTBTriggerModeChangedEvent != null)
            {
                // Each subscriber is dispatched separately, keyed by the owner's unique name, so
                // events for one component are delivered in order.
                foreach (MTBTriggerModeChangedHandler handler in MTBTriggerModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // async event, but sorted
                        AsyncHelper.FireAndForget(m_OwnerComponent.UniqueName, handler, new object[] { mode });
                    }
                    catch (Exception e)
                    {
                        // A handler whose dispatch throws is unsubscribed for good and gets no
                        // later mode changes.
                        MTBTriggerModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(e, MTBTriggerModeChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the monitoring.
        /// </summary>
        /// <remarks>The derived class can use this method to start the monitoring. 
        /// In this method the component trigger mode will be checked 
        /// and the trigger mode change event will be forwarded.</remarks>
        public virtual void StartMonitoring()
        {
            // Read the trigger mode
            MTBTriggerMode mode = ReadTriggerMode();

            // notification
            OnTriggerModeChanged(mode);

            // store the values
            m_TriggerMode = mode;
        }

        /// <summary>
        /// Reads the current trigger mechanismn from the hardware.
        /// </summary>
        /// <returns>Returns the value of the trigger mechanismn.</returns>
        protected virtual MTBTriggerMode ReadTriggerMode()
        {
            // The base class always reports Error. Derived triggers override this to query the
            // hardware.
            MTBTriggerMode triggerMode = MTBTriggerMode.Error;

            return triggerMode;
        }

        /// <summary>
        /// Sets the trigger mechanismn.
        /// </summary>
        /// <param name="triggerMode">The member value of MTBTriggerMode which will be set.</param>
        /// <param name="cmdSetMode">The MTBCmdSetModes value which determines the behavior of the command.</param>
        /// <param name="timeout">The max. timeout value of the command.</param>
        /// <returns>Returns whether the command was completed successfully or not.</returns>
        protected virtual bool SetTriggerModeCmd(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // The base class rejects every mode change. Derived classes send the actual command.
            return false;
        }

        /// <summary>
        /// Reads the maximum number of trigger values.
        /// </summary>
        /// <returns>returns the numer of trigger values.</returns>
        protected virtual int ReadMaxTriggerPositionListLength()
        {
            // The base class reports a list capacity of 0.
            return 0;
        }

        /// <summary>
        /// Reads the number of trigger values.
        /// </summary>
        /// <returns>returns the numer of trigger values.</returns>
        protected virtual int ReadTriggerPositionListLength()
        {
            // The base class reports an empty list.
            return 0;
        }

        /// <summary>
        /// Clears the trigger position list.
        /// </summary>
        /// <returns>Returns whether the command was completed successfully or not.</returns>
        protected virtual bool ClearTriggerPositionListCmd()
        {
            // The base class reports failure for the clear command.
            return false;
        }

        /// <summary>
        /// Gets the current trigger position list pointer.
        /// </summary>
        /// <returns>returns the numer of trigger values.</returns>
        protected virtual int ReadTriggerPositionListPointer()
        {
            // The base class reports pointer 0.
            return 0;
        }

        /// <summary>
        /// Sets the the trigger position list pointer.
        /// </summary>
        /// <param name="pointer">The pointer value which will be set.</param>
        /// <returns>Returns whether the command was completed successfully or not.</returns>
        protected virtual bool SetTriggerPositionListPointerCmd(int pointer)
        {
            // The base class rejects every pointer change.
            return false;
        }

        /// <summary>
        /// Gets the current trigger step number.
        /// </summary>
        /// <returns>Returns the current trigger step number.</returns>
        protected virtual int ReadTriggerStepNumber()
        {
            // The base class reports step number 0.
            return 0;
        }

        /// <summary>
        /// Sets the trigger step number.
        /// </summary>
        /// <param name="stepNumber">The trigger step number to set.</param>
        /// <returns>Returns whether the command was completed successfully or not.</returns>
        protected virtual bool SetTriggerStepNumberCmd(int stepNumber)
        {
            // The base class rejects every step number change.
            return false;
        }
        #endregion
        #endregion

        #region IMTBTrigger Members
        /// <exclude />
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        { // ensures, that this object lives forever (!!!)
            // A null lease keeps this remoted trigger alive for the life of the process.
            return (null);
        }

        #region Methods
        /// <summary>
        /// Gets the value of the maximum length of the trigger position list.
        /// </summary>
        public int MaxTriggerPositionListLength
        {
            get
            {
                // This is the value cached by InitFromHardware, so it needs no accessibility check
                // or hardware access.
                return m_MaxTriggerPositionListLength;
            }
        }

        /// <summary>
        /// Gets the length of the trigger position list.
        /// </summary>
        /// <returns>The current TriggerPositionListLength.</returns>
        public int TriggerPositionListLength
        {
            get
            {
                // in case the component is not controllable
                if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                // Unlike the maximum length, the current length is read from the hardware on every
                // access and is never cached.
                return ReadTriggerPositionListLength();
            }
        }

        /// <summary>
        /// Clears the trigger position list.
        /// </summary>
        /// <returns>Returns whether the command was completed successfully or not.</returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool ClearTriggerPositionList()
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The clear is refused when the component is locked by anyone, including the caller.
            // The clientID overload lets the lock owner clear it.
            return ClearTriggerPositionListCmd();
        }

        /// <summary>
        /// Clears the trigger position list. 
        /// </summary>
        /// <param name="clientID">The unique ID of client node. </param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false.</returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool ClearTriggerPositionList(string clientID)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Only a lock held by a different client blocks this call.
            return ClearTriggerPositionListCmd();
        }

        /// <summary>
        /// Gets the value of the component TriggerPositionListPointer.
        /// </summary>
        /// <returns>The current TriggerPositionListPointer.</returns>
        public int GetTriggerPositionListPointer()
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Reading needs only a controllable component. Locks are not checked for reads.
            return ReadTriggerPositionListPointer();
        }

        /// <summary>
        /// Sets the TriggerPositionListPointer.
        /// </summary>
        /// <param name="pointer">The pointer value which will be set.</param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false.</returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool SetTriggerPositionListPointer(int pointer)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The pointer value goes to the hardware command unvalidated. The shown code makes no
            // range check against the list length.
            return SetTriggerPositionListPointerCmd(pointer);
        }

        /// <summary>
        /// Sets the TriggerPositionListPointer.
        /// </summary>
        /// <param name="clientID">The unique id of the client who requires the locking.</param>
        /// <param name="pointer">The pointer which gets the value that should be set. </param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false.</returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool SetTriggerPositionListPointer(string clientID, int pointer)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // The lock owner identified by clientID may move the pointer. Any other client gets
            // WRONG_LOCKING_ID.
            return SetTriggerPositionListPointerCmd(pointer);
        }

        /// <summary>
        /// Gets the value of the component TriggerStepNumber.
        /// </summary>
        /// <returns>The current TriggerStepNumber.</returns>
        public int GetTriggerStepNumber()
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Like the other getters, this reads the hardware every time and ignores locks.
            return ReadTriggerStepNumber();
        }

        /// <summary>
        /// Sets the TriggerStepNumber.
        /// </summary>
        /// <param name="stepNumber">The trigger step number which should be set.</param>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool SetTriggerStepNumber(int stepNumber)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The step number goes to the hardware command unchecked. Any lock blocks this
            // overload.
            return SetTriggerStepNumberCmd(stepNumber);
        }

        /// <summary>
        /// Sets the TriggerStepNumber.
        /// </summary>
        /// <param name="clientID">The unique id of the client who requires the locking. </param>
        /// <param name="stepNumber">The trigger step number which should be set. </param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false. </returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool SetTriggerStepNumber(string clientID, int stepNumber)
        {
            // in case the component is not controllable
            if ((m_OwnerComponent.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // in case the component is locked
            if (m_OwnerComponent.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Only a lock held by a different client blocks this call.
            return SetTriggerStepNumberCmd(stepNumber);
        }
        #endregion

        #region Events

        /// <summary>
        /// This event informs the client about a trigger mode change.
        /// </summary>
        /// <remarks>The client can use this event to update the value of 
        /// component trigger mode and to inform the user about the status.</remarks>
        public event MTBTriggerModeChangedHandler MTBTriggerModeChangedEvent;
        #endregion
        #endregion
    }
}
