/*
 * Implements the immersion part of a microscope control element that remote clients reach through
 * a proxy. Each public interface member first checks the owning manager's accessibility and, for
 * commands, its lock, then calls a protected virtual hook; in this class the hooks do nothing and
 * return false, Off or the enum default, so a subclass supplies hardware access and sets the m_Has
 * capability flags. Hardware state is cached in fields. Getters re-read the hardware only while
 * the owner is not monitoring. The Update methods raise a change event before storing the new
 * value, and InitFromHardware seeds the cache without raising any event.
 */
using System;
using System.Security.Permissions;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Deriving from MarshalByRefObject makes remote callers work on a proxy to this single
    /// instance rather than on a copy.
    /// </summary>
    public class MTBImmersionHandling : MarshalByRefObject, IMTBImmersionHandling
    {
        /// <summary>
        /// Supplies Accessibility, IsLocked, IsLockedForOtherClient and IsMonitoring, which gate
        /// every public command and state getter below; it is only assigned in the constructor.
        /// </summary>
        protected MTBCtrlMicroscopeManager m_OwnerMicroscopeManager;

        /// <summary>
        /// None of the capability flags is set in this class, so each stays false unless a subclass
        /// assigns it; the Has properties only report them.
        /// </summary>
        protected bool m_HasImmersionCreation;
        protected bool m_HasImmersionRemoval;
        /// <summary>
        /// Cached availability; it stays false until InitFromHardware or UpdateImmersionAvailable
        /// changes it.
        /// </summary>
        protected bool m_ImmersionAvailable = false;

        /// <summary>
        /// Decides whether InitFromHardware and both accessors of AutoImmersionOnOff touch the
        /// hardware at all.
        /// </summary>
        protected bool m_HasAutoImmersion;
        /// <summary>
        /// Holds the enum default until it is read from hardware or updated.
        /// </summary>
        protected MTBOnOff m_AutoImmersionOnOff;

        /// <summary>
        /// Decides whether InitFromHardware reads the primed state.
        /// </summary>
        protected bool m_HasImmersionPriming;
        protected bool m_ImmersionPrimed = false;
        
        protected bool m_HasImmersionRenewal;
        
        /// <summary>
        /// Holds default(MTBImmersionWorkingState) until it is read or updated.
        /// </summary>
        protected MTBImmersionWorkingState m_ImmersionWorkingState;

        protected bool m_HasBubbleEliminationMove;
		
        public MTBImmersionHandling(MTBCtrlMicroscopeManager microscopeManager)
        {
            m_OwnerMicroscopeManager = microscopeManager;
        }

        /// <summary>
        /// Fields are assigned directly here, not through the Update methods, so start-up values
        /// raise no change events. The capability flags must already be set, because they decide
        /// which reads happen; a skipped read keeps the field's current value. The base version
        /// always returns true.
        /// </summary>
        public virtual bool InitFromHardware()
        {
            m_ImmersionWorkingState = ReadImmersionWorkingState();
            m_ImmersionAvailable = ReadImmersionAvailable();
            if (m_HasAutoImmersion)
                m_AutoImmersionOnOff = ReadAutoImmersionOnOff();
            if (m_HasImmersionPriming)
                m_ImmersionPrimed = ReadImmersionPrimed();
            return true;
        }

        /// <summary>
        /// Compares with the cached field, so the caller must invoke this before storing the new
        /// value, as UpdateImmersionAvailable does. Each subscriber is handed to FireAndForgetRaw
        /// on its own. If that call throws, the subscriber is removed and the exception is traced.
        /// GetInvocationList returns a snapshot array, so removing a subscriber does not disturb
        /// the loop.
        /// </summary>
        protected void OnImmersionAvailableChanged(bool available)
        {
            if (m_ImmersionAvailable == available)
                return;

            if (MTBImmersionAvailableChangedEvent != null)
                foreach (MTBImmersionAvailableChangedHandler del in MTBImmersionAvailableChangedEvent.GetInvocationList())
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(del, available);
                    }
                    catch (Exception e)
                    {
                        MTBImmersionAvailableChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBImmersionAvailableChangedEvent);
                    }
        }

        /// <summary>
        /// Same pattern as the availability notification: fires only on a real change and drops a
        /// subscriber whose dispatch throws.
        /// </summary>
        protected void OnAutoImmersionOnOffChanged(MTBOnOff onOff)
        {
            if (m_AutoImmersionOnOff == onOff)
                return;

            if (MTBAutoImmersionOnOffChangedEvent != null)
                foreach (MTBAutoImmersionOnOffChangedHandler del in MTBAutoImmersionOnOffChangedEvent.GetInvocationList())
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(del, onOff);
                    }
                    catch (Exception e)
                    {
                        MTBAutoImmersionOnOffChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBAutoImmersionOnOffChangedEvent);
                    }
        }

        /// <summary>
        /// Same snapshot-and-remove pattern, keyed on the cached primed flag.
        /// </summary>
        protected void OnImmersionPrimingChanged(bool primed)
        {
            if (m_ImmersionPrimed == primed)
                return;

            if (MTBImmersionPrimingChangedEvent != null)
                foreach (MTBImmersionPrimingChangedHandler del in MTBImmersionPrimingChangedEvent.GetInvocationList())
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(del, primed);
                    }
                    catch (Exception e)
                    {
                        MTBImmersionPrimingChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBImmersionPrimingChangedEvent);
                    }
        }

        /// <summary>
        /// Same pattern for the working state; it depends on being called before
        /// m_ImmersionWorkingState is overwritten.
        /// </summary>
        protected void OnImmersionWorkingStateChanged(MTBImmersionWorkingState workingState)
        {
            if (m_ImmersionWorkingState == workingState)
                return;

            if (MTBImmersionWorkingStateChangedEvent != null)
                foreach (MTBImmersionWorkingStateChangedHandler del in MTBImmersionWorkingStateChangedEvent.GetInvocationList())
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(del, workingState);
                    }
                    catch (Exception e)
                    {
                        MTBImmersionWorkingStateChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBImmersionWorkingStateChangedEvent);
                    }
        }

        /// <summary>
        /// Hook behind both CreateImmersion overloads, reached only after the access checks pass;
        /// mode is passed through unchanged and false is returned here.
        /// </summary>
        protected virtual bool CreateImmersionCmd(MTBCmdSetModes mode)
        {
            return false;
        }

        protected virtual bool RemoveImmersionCmd(MTBCmdSetModes mode)
        {
            return false;
        }

        /// <summary>
        /// Used both by InitFromHardware and by the availability getter when not monitoring.
        /// </summary>
        protected virtual bool ReadImmersionAvailable()
        {
            return false;
        }

        /// <summary>
        /// Notifies, then stores. For example, cached false and new true fires the event with true
        /// and stores it, and a repeat call with true fires nothing. Reversing the two lines would
        /// suppress every event.
        /// </summary>
        protected void UpdateImmersionAvailable(bool immersionAvailable)
        {
            OnImmersionAvailableChanged(immersionAvailable);
            m_ImmersionAvailable = immersionAvailable;
        }

        /// <summary>
        /// Also used as the getter's answer when auto-immersion is absent.
        /// </summary>
        protected virtual MTBOnOff ReadAutoImmersionOnOff()
        {
            return MTBOnOff.Off;
        }

        /// <summary>
        /// Empty here. The setter does not update the cache itself, so a new value only becomes
        /// visible when an override calls UpdateAutoImmersion or a later unmonitored read picks it
        /// up.
        /// </summary>
        protected virtual void SetAutoImmersionOnOffCmd(MTBOnOff onOff)
        {
        }

        /// <summary>
        /// Same notify-then-store order as the other Update methods.
        /// </summary>
        protected void UpdateAutoImmersion(MTBOnOff onOff)
        {
            OnAutoImmersionOnOffChanged(onOff);
            m_AutoImmersionOnOff = onOff;
        }

        protected virtual bool ReadImmersionPrimed()
        {
            return false;
        }

        /// <summary>
        /// Notify-then-store, so the priming event sees the old cached value.
        /// </summary>
        protected void UpdateImmersionPrimed(bool primed)
        {
            OnImmersionPrimingChanged(primed);
            m_ImmersionPrimed = primed;
        }

        /// <summary>
        /// Hook behind both PrimeImmersion overloads.
        /// </summary>
        protected virtual bool PrimeImmersionCmd(MTBCmdSetModes mode)
        {
            return false;
        }

        /// <summary>
        /// Hook behind both StopPrimeImmersion overloads; it takes no mode.
        /// </summary>
        protected virtual bool StopPrimeImmersionCmd()
        {
            return false;
        }

        /// <summary>
        /// Hook behind both RenewImmersion overloads.
        /// </summary>
        protected virtual bool RenewImmersionCmd(MTBCmdSetModes mode)
        {
            return false;
        }

        /// <summary>
        /// Notify-then-store, so the working-state event fires only when the value really changes.
        /// </summary>
        protected void UpdateImmersionWorkingState(MTBImmersionWorkingState workingState)
        {
            OnImmersionWorkingStateChanged(workingState);
            m_ImmersionWorkingState = workingState;
        }

        protected virtual MTBImmersionWorkingState ReadImmersionWorkingState()
        {
            return default(MTBImmersionWorkingState);
        }
		
        /// <summary>
        /// Returning null gives the remoted object an unlimited lease, so it is not released after
        /// idle time. The LinkDemand for Infrastructure permission applies to immediate callers of
        /// this method.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService() { return null;}
		
        #region IMTBImmersionHandling

        public bool HasImmersionCreation { get { return m_HasImmersionCreation; } }

        /// <summary>
        /// Accessibility is a flag set, and the command needs at least one of Owned or
        /// Controllable. For example, a value with neither bit gives 0 after the AND and throws
        /// NotControllable. In this overload any lock refuses the command.
        /// </summary>
        public bool CreateImmersion(MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return CreateImmersionCmd(mode);
        }

        /// <summary>
        /// Here only a lock held by a different client refuses the command, so the lock holder can
        /// still act by passing its own ID.
        /// </summary>
        public bool CreateImmersion(string clientID, MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return CreateImmersionCmd(mode);
        }

        public bool HasImmersionRemoval { get { return m_HasImmersionRemoval; } }

        /// <summary>
        /// Same checks in the same order as CreateImmersion: access first, then any lock.
        /// </summary>
        public bool RemoveImmersion(MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return RemoveImmersionCmd(mode);
        }

        /// <summary>
        /// Lock-holder variant; a lock owned by another client throws WrongLockingID.
        /// </summary>
        public bool RemoveImmersion(string clientID, MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return RemoveImmersionCmd(mode);
        }
        
        /// <summary>
        /// While the owner is monitoring, the cached value is returned as is. Otherwise the
        /// hardware is read and passed through UpdateImmersionAvailable, so a plain read can raise
        /// the availability event. Reads check access but not the lock.
        /// </summary>
        public bool ImmersionAvailable
        {
            get
            {
                if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                if (!m_OwnerMicroscopeManager.IsMonitoring)
                    UpdateImmersionAvailable(ReadImmersionAvailable());
                return m_ImmersionAvailable;
            }
        }

        public event MTBImmersionAvailableChangedHandler MTBImmersionAvailableChangedEvent;

        public bool HasAutoImmersion { get { return m_HasAutoImmersion; } }

        /// <summary>
        /// Without the capability it returns Off without touching hardware, but only after the
        /// access check, so an inaccessible element still throws.
        /// </summary>
        public MTBOnOff AutoImmersionOnOff
        {
            get
            {
                if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                if (!m_HasAutoImmersion)
                    return MTBOnOff.Off;
                if (!m_OwnerMicroscopeManager.IsMonitoring)
                    UpdateAutoImmersion(ReadAutoImmersionOnOff());
                return m_AutoImmersionOnOff;
            }
            // Order is access, then capability, then lock. A missing capability silently ignores
            // the value instead of throwing, and there is no client-ID variant for this setter.
            set
            {
                if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                if (!m_HasAutoImmersion)
                    return;
                if (m_OwnerMicroscopeManager.IsLocked)
                    throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
                SetAutoImmersionOnOffCmd(value);
            }
        }
        
        public event MTBAutoImmersionOnOffChangedHandler MTBAutoImmersionOnOffChangedEvent;

        public bool HasImmersionPriming { get { return m_HasImmersionPriming; } }

        /// <summary>
        /// Same refresh rule as ImmersionAvailable; a read while not monitoring can raise the
        /// priming event.
        /// </summary>
        public bool ImmersionPrimed
        {
            get
            {
                if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                if (!m_OwnerMicroscopeManager.IsMonitoring)
                    UpdateImmersionPrimed(ReadImmersionPrimed());
                return m_ImmersionPrimed;
            }
        }

        /// <summary>
        /// Access and any lock are checked before the priming hook is called.
        /// </summary>
        public bool PrimeImmersion(MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return PrimeImmersionCmd(mode);
        }

        /// <summary>
        /// Lock-holder variant of PrimeImmersion.
        /// </summary>
        public bool PrimeImmersion(string clientID, MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return PrimeImmersionCmd(mode);
        }

        /// <summary>
        /// Uses the same access and any-lock checks as starting priming.
        /// </summary>
        public bool StopPrimeImmersion()
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return StopPrimeImmersionCmd();
        }

        /// <summary>
        /// Lock-holder variant of StopPrimeImmersion.
        /// </summary>
        public bool StopPrimeImmersion(string clientID)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return StopPrimeImmersionCmd();
        }

        public event MTBImmersionPrimingChangedHandler MTBImmersionPrimingChangedEvent;
        
        public bool HasImmersionRenewal { get { return m_HasImmersionRenewal; } }

        /// <summary>
        /// Access and any lock are checked before the renewal hook is called.
        /// </summary>
        public bool RenewImmersion(MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return RenewImmersionCmd(mode);
        }

        /// <summary>
        /// Lock-holder variant of RenewImmersion.
        /// </summary>
        public bool RenewImmersion(string clientID, MTBCmdSetModes mode)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return RenewImmersionCmd(mode);
        }

        /// <summary>
        /// Refreshes through UpdateImmersionWorkingState only when not monitoring, so the state
        /// event can fire from this read.
        /// </summary>
        public MTBImmersionWorkingState ImmersionWorkingState
        {
            get
            {
                if ((m_OwnerMicroscopeManager.Accessibility & (MTBElementAccessibility.Owned | MTBElementAccessibility.Controllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                if (!m_OwnerMicroscopeManager.IsMonitoring)
                    UpdateImmersionWorkingState(ReadImmersionWorkingState());
                return m_ImmersionWorkingState;
            }
        }

        /// <summary>
        /// Raised through OnImmersionWorkingStateChanged; a subscriber whose dispatch throws is
        /// unsubscribed there.
        /// </summary>
        public event MTBImmersionWorkingStateChangedHandler MTBImmersionWorkingStateChangedEvent;

        /// <summary>
        /// Reports the flag only; no command in this class uses it.
        /// </summary>
        public bool HasBubbleEliminationMove { get { return m_HasBubbleEliminationMove; } }

        #endregion
    }
}
