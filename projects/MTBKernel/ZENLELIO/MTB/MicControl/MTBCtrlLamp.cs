/*
 * Wraps a lamp component for clients: it caches the last known on/off, 3200K and remote states,
 * checks each client request, and passes the actual device work to the virtual Cmd and Read
 * methods that a derived class overrides. Set requests go through accessibility, active,
 * capability and lock checks; Get requests go through the same checks except the lock check. When
 * monitoring is off, a Get request also refreshes its cached value from the device, and raises a
 * change event only if the value read differs from the cache. Each subscriber is called
 * separately, so one that fails is removed without stopping delivery to the others. The active
 * flag gates both commands and event delivery, and SetActive can copy another lamp's cached state
 * and announce it.
 */
using System;
using System.Linq;

using System.Xml;
using ZENLELIO.MTB.Api;
using log4net;
using System.Reflection;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    #region Class MTBCtrlLamp

    //---------------------------------- Begin of class MTBCtrlLamp ------------------------------------------
    /// <summary>
    /// control class of a lamp component
    /// </summary>

    public class MTBCtrlLamp : MTBCtrlContinual, IMTBLamp
    {

        #region constructors and destructors

        // ************************************************************************ constructors and destructors

        /// <summary>
        /// Initializes a new instance of the MTBLamp class.
        /// </summary>
        /// <param name="device">the control instance of the MTBLamp device</param>
        public MTBCtrlLamp(MTBCtrlDevice device) 
            : base(device)
        {
            // All three capabilities start enabled. Clearing one of these protected flags makes
            // the matching Set calls return false and the matching Get calls return off_Impossible
            // without touching the device.
            m_Has3200K = true;
            m_HasOnOff = true;
            m_HasRemote = true;
            // The cached states start as the "impossible" variants and stay that way until a read,
            // a property write or SetActive replaces them. Remote starts as on_Impossible; the
            // other two start as off_Impossible.
            m_3200K = MTBOnOff.off_Impossible;
            m_OnOff = MTBOnOff.off_Impossible;
            m_Remote = MTBOnOff.on_Impossible;
            // InitFromXML overwrites this value only when the configuration contains a
            // LightPathLocation node, so NotInUse remains if that node is absent.
            m_LightPathLocation = MTBLightPathLocations.NotInUse;
            // A new lamp is active, so commands and event delivery work before any SetActive call.
            m_IsActive = true;
            m_LampType = MTBLampType.Unknown;

            // Registers fast as the available set mode for the 3200K and on/off commands. The
            // dictionary is inherited from the base class, which may hold other entries.
            m_AvailableCmdSetModes["SET3200K"] = MTBCmdSetModes.fast;
            m_AvailableCmdSetModes["SETONOFF"] = MTBCmdSetModes.fast;

        }

        #endregion constructors and destructors


        #region firing public events

        // ************************************************************************ firing public events

        public void On3200KChangedForced(MTBOnOff onOff)
        {
            // The Forced variant skips the comparison with the cached value. SetActive relies on
            // this to announce copied states even when they equal the current ones. An inactive
            // lamp raises nothing.
            if (!m_IsActive)
                return;

            if (MTB3200KChangedEvent != null)
            {
                // GetInvocationList returns a snapshot array. Removing a failing handler inside
                // the loop therefore does not disturb the iteration, and the remaining subscribers
                // are still called.
                foreach (MTBLamp3200KChangedHandler cVHdl in MTB3200KChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cVHdl, onOff);
                    }
                    catch (Exception exc)
                    {
                        // an exception was occured during the client call, so we remove the register
                        MTB3200KChangedEvent -= cVHdl;
                        // The event passed here is the one after removal, so the trace sees the
                        // remaining subscriber list.
                        AsyncHelper.TraceEventException(exc, MTB3200KChangedEvent);
                    }
                }
            }
        }
        //----------------------------------- End On3200KChangedForced -------------------------

        public void On3200KChanged(MTBOnOff onOff)
        {
            if (!m_IsActive)
                return;

            // The comparison uses the cache before the caller updates it. For example, with a
            // cached on, a device read of on raises nothing, while a read of off raises the event
            // with off; Get3200K then stores off.
            if (onOff == m_3200K)
                return;

            // Only a real change gets this far, and the Forced variant repeats the active check.
            On3200KChangedForced(onOff);
        }
        //----------------------------------- End On3200KChanged -------------------------

        public void OnOnOffChangedForced(MTBOnOff onOff)
        {
            // Works the same way as On3200KChangedForced but for the on/off event. Inactive lamps
            // raise nothing, and a subscriber that throws is unsubscribed.
            if (!m_IsActive)
                return;

            if (MTBOnOffChangedEvent != null)
            {
                foreach (MTBLampOnOffChangedHandler cVHdl in MTBOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cVHdl, onOff);
                    }
                    catch (Exception exc)
                    {
                        // an exception was occured during the client call, so we remove the register
                        MTBOnOffChangedEvent -= cVHdl;
                        AsyncHelper.TraceEventException(exc, MTBOnOffChangedEvent);
                    }
                }
            }
        }
        //----------------------------------- End OnOnOffChangedForced -------------------------

        public void OnOnOffChanged(MTBOnOff onOff)
        {
            if (!m_IsActive)
                return;

            // As with 3200K, equality with the cached on/off state suppresses the event, so
            // repeated GetOnOff calls with an unchanged device stay silent.
            if (onOff == m_OnOff)
                return;

            OnOnOffChangedForced(onOff);
        }
        //----------------------------------- End OnOnOffChanged -------------------------

        public void OnRemoteChangedForced(MTBOnOff onOff)
        {
            // Works the same way as the other Forced raisers, for the remote-mode event.
            if (!m_IsActive)
                return;

            if (MTBRemoteChangedEvent != null)
            {
                foreach (MTBLampRemoteChangedHandler cVHdl in MTBRemoteChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cVHdl, onOff);
                    }
                    catch (Exception exc)
                    {
                        // an exception was occured during the client call, so we remove the register
                        MTBRemoteChangedEvent -= cVHdl;
                        AsyncHelper.TraceEventException(exc, MTBRemoteChangedEvent);
                    }
                }
            }
        }
        //----------------------------------- End OnRemoteChangedForced -------------------------

        public void OnRemoteChanged(MTBOnOff onOff)
        {
            if (!m_IsActive)
                return;

            // Remote events fire only when the mode read differs from the cached mode.
            if (onOff == m_Remote)
                return;

            OnRemoteChangedForced(onOff);
        }
        //----------------------------------- End OnRemoteChanged -------------------------

        public void OnActiveChanged(bool active)
        {
            // This method has no active gate and compares the requested flag with the current one.
            // A deactivation is therefore announced while the lamp is still active, and an
            // activation while it is still inactive. It does not change m_IsActive; SetActive does
            // that right afterwards.
            if (active == m_IsActive)
                return;

            if (MTBActiveChangedEvent != null)
            {
                foreach (MTBLampActiveChangedHandler cVHdl in MTBActiveChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Subscribers receive the new bool flag rather than an MTBOnOff value.
                        AsyncHelper.FireAndForget(m_UniqueName, cVHdl, active);
                    }
                    catch (Exception exc)
                    {
                        // an exception was occured during the client call, so we remove the register
                        MTBActiveChangedEvent -= cVHdl;
                        AsyncHelper.TraceEventException(exc, MTBActiveChangedEvent);
                    }
                }
            }
        }
        //----------------------------------- End OnActiveChanged -------------------------

        #endregion firing public events


        #region Cmd-functions

        // ************************************************************************ Cmd-functions
        protected virtual bool Set3200KCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // pure virtual function
            return (false);
        }
        //----------------------------------- End Set3200KCmd -------------------------

        protected virtual bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // pure virtual function
            return (false);
        }
        //----------------------------------- End SetOnOffCmd -------------------------

        protected virtual bool SetRemoteCmd(MTBOnOff onOff)
        {
            // pure virtual function
            return (false);
        }
        //----------------------------------- End SetRemoteCmd -------------------------

        #endregion Cmd-functions

        #region read-functions

        // ************************************************************************ read-functions

        protected virtual MTBOnOff Read3200K()
        {
            // pure virtual function
            return MTBOnOff.off_Impossible;
        }

        /// <summary>
        /// The default returns off_Impossible. GetOnOff stores whatever this returns in the cache
        /// and compares it for events, so a derived class must override it to report the real
        /// device state.
        /// </summary>
        protected virtual MTBOnOff ReadOnOff()
        {
            // pure virtual function
            return MTBOnOff.off_Impossible;
        }

        /// <summary>
        /// The default returns off_Impossible. GetRemote caches the result and raises the remote
        /// event from it in the same way.
        /// </summary>
        protected virtual MTBOnOff ReadRemote()
        {
            // pure virtual function
            return MTBOnOff.off_Impossible;
        }

        #endregion read-functions

        #region public properties

        // ************************************************************************ public properties


        public MTBOnOff OnOff
        {
            get
            {
                // Returns the cache only. Unlike GetOnOff, it never reads the device and performs
                // no accessibility or active check.
                return m_OnOff;
            }
            set
            {
                // Writes the cache directly, with no device command, no event and no check. When
                // monitoring is off, a later GetOnOff overwrites it with the device value.
                m_OnOff = value;
            }
        }

        /// <summary>
        /// Exposes the 3200K cache with the same direct read and write and no device access.
        /// </summary>
        public MTBOnOff _3200K
        {
            get
            {
                return m_3200K;
            }
            set
            {
                m_3200K = value;
            }
        }

        /// <summary>
        /// Exposes the remote-mode cache with the same direct read and write, bypassing events and
        /// checks.
        /// </summary>
        public MTBOnOff Remote
        {
            get
            {
                return m_Remote;
            }
            set
            {
                m_Remote = value;
            }
        }

        //----------------------------------- End properties -------------------------

        #endregion public properties


        #region public methods

        // ************************************************************************ public methods

        public void SetActive(bool active, MTBCtrlLamp lastValidLamp)
        {
            // The client is informed before the flag changes, because OnActiveChanged compares
            // against the old value of m_IsActive.
            OnActiveChanged(active);            // inform client
            // Setting the flag before the Forced calls decides their outcome. On deactivation they
            // return at once and raise nothing, but the copied states below are still stored. On
            // activation all four events go out.
            m_IsActive = active;
            if (lastValidLamp != null)
            {
                // The source lamp's position and three states are copied into locals first, so
                // they are read together before any event or assignment runs.
                int _Position = lastValidLamp.m_Position;
                MTBOnOff _3200K = lastValidLamp.m_3200K;
                MTBOnOff _OnOff = lastValidLamp.m_OnOff;
                MTBOnOff _Remote = lastValidLamp.m_Remote;

                // Events go out before the cache is assigned. Handlers that run synchronously
                // during these calls would still see the old cached values through the properties.
                OnPositionChangedForced(_Position);
                On3200KChangedForced(_3200K);
                OnOnOffChangedForced(_OnOff);
                OnRemoteChangedForced(_Remote);

                // The copied values overwrite the cache whether or not events were raised, so an
                // inactive lamp can still carry forward another lamp's last state.
                m_Position = _Position;
                m_3200K = _3200K;
                m_OnOff = _OnOff;
                m_Remote = _Remote;
            }
        }
        //----------------------------------- End SetActive -------------------------



        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A null node returns before base.InitFromXML runs, so neither the base class nor this
            // class reads any configuration.
            if (node == null)
                return;
            // The guard avoids the logging call when debug output is switched off.
            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            // The base class reads its part of the configuration first. It may set
            // ConfigurationHasChanged, which the comparison below checks.
            base.InitFromXML(node, toCompare);
            try
            {
                // attribute LightPathLocation
                XmlNode nodeLightPathLocation = node["LightPathLocation"];

                // A missing node leaves m_LightPathLocation unchanged, which is NotInUse for a
                // freshly constructed lamp.
                if (nodeLightPathLocation != null)
                {
                    MTBLightPathLocations lightPathLocation;
                    // Trailing spaces and commas are removed and the match ignores case. For
                    // example, "notinuse, " becomes "notinuse" and parses to NotInUse. Any text
                    // that does not parse sets None rather than keeping the previous value.
                    if (Enum.TryParse<MTBLightPathLocations>(nodeLightPathLocation.InnerXml.TrimEnd(' ', ','), true, out lightPathLocation))
                        m_LightPathLocation = lightPathLocation;                    
                    else
                        m_LightPathLocation = MTBLightPathLocations.None;   // used if cast is not possible
                }
            }
            catch (Exception exc)
            {
                // Any exception while reading the node is rethrown as a configuration error
                // carrying the lamp name, with the original exception kept as the inner exception.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, exc, "Lamp \"" + Name + "\"");
            }

            // The comparison runs only against a previous configuration and only while no change
            // has been detected, so a change found by the base class is never reset here.
            if ((toCompare != null) && (!ConfigurationHasChanged))
            {
                // The cast assumes the compared object is a lamp. Any other type throws
                // InvalidCastException, and that exception is not wrapped by the catch above.
                MTBCtrlLamp other = (MTBCtrlLamp)toCompare;

                // Only the light path location is compared here; every other setting is left to
                // the base class comparison.
                if (m_LightPathLocation != other.m_LightPathLocation)
                    ConfigurationHasChanged = true;
            }
        }

        //----------------------------------- End InitFromXML -------------------------

        #endregion public methods


        #region overidden control handling

        // ************************************************************************ overidden control handling

        public override void OnPositionChanged(int position)
        {
            // Position notifications from the base logic are dropped while the lamp is inactive.
            // Position queries and commands below throw instead.
            if (!m_IsActive)
                return;

            // The base class decides whether the position really changed and raises the event.
            base.OnPositionChanged(position);
        }
        //----------------------------------- End OnPositionChanged -------------------------

        public override void OnTargetPositionChanged(int targetPosition)
        {
            // Target position notifications are suppressed by the same active gate.
            if (!m_IsActive)
                return;

            base.OnTargetPositionChanged(targetPosition);
        }
        //----------------------------------- End OnTargetPositionChanged -------------------------

        public override void OnPositionSettled(int position)
        {
            // A settled notification is also dropped while the lamp is inactive.
            if (!m_IsActive)
                return;

            base.OnPositionSettled(position);
        }
        //----------------------------------- End OnPositionSettled -------------------------

        public override void OnHWLimitReached(bool state, MTBLimits limit)
        {
            // Hardware limit notifications are gated too, so clients of an inactive lamp hear
            // nothing of its limits.
            if (!m_IsActive)
                return;

            base.OnHWLimitReached(state, limit);
        }
        //----------------------------------- End OnHWLimitReached -------------------------

        #endregion overidden control handling

        #region IMTBContinual

        // ************************************************************************ IMTBContinual

        public override double GetPosition(string unit)
        {
            // Reading the position of an inactive lamp is an error rather than a stale value,
            // unlike the OnOff property, which returns the cache unconditionally.
            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            return base.GetPosition(unit);
        }
        //----------------------------------- End GetPosition -------------------------

        public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode)
        {
            // Each SetPosition overload applies the same active check before delegating to the
            // matching base overload, so both the client-ID and the plain variants are covered.
            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            return base.SetPosition(clientID, position, unit, mode);
        }
        //----------------------------------- End SetPosition -------------------------

        public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode, int timeout)
        {
            // This overload keeps the caller's timeout and client ID and passes them to the base
            // class unchanged.
            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            return base.SetPosition(clientID, position, unit, mode, timeout);
        }
        //----------------------------------- End SetPosition -------------------------

        public override bool SetPosition(double position, string unit, MTBCmdSetModes mode)
        {
            // This overload has no client ID, so the base class applies its own lock handling for
            // anonymous callers.
            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            return base.SetPosition(position, unit, mode);
        }

        /// <summary>
        /// This is the anonymous overload with a timeout; it adds only the active check.
        /// </summary>
        public override bool SetPosition(double position, string unit, MTBCmdSetModes mode, int timeout)
        {
            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            return base.SetPosition(position, unit, mode, timeout);
        }

        #endregion IMTBContinual

        #region IMTBLamp

        // ************************************************************************ IMTBLamp

        public bool Has3200K
        {
            // Reports the capability flag as it stands, without touching the device.
            get
            {
                return m_Has3200K;
            }
        }

        public bool HasOnOff
        {
            get
            {
                return m_HasOnOff;
            }
        }

        public bool HasRemote
        {
            get
            {
                return m_HasRemote;
            }
        }


        /// <summary>
        /// Checks run in a fixed order: accessibility, active, capability, lock. An unsupported
        /// feature therefore returns false even on a locked lamp, and an inaccessible lamp throws
        /// before anything else.
        /// </summary>
        public bool Set3200K(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // The request passes if either the Available or the Simulated flag is set. For
            // example, an accessibility with only Available set gives a non-zero result and
            // passes, while one with neither flag set gives zero and throws.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            // A missing 3200K capability is reported through the return value, not through an
            // exception.
            if (!m_Has3200K)
                return false;

            // The overloads without a client ID refuse whenever IsLocked is true. The client-ID
            // overloads check IsLockedForOtherClient instead.
            if (IsLocked)                                       // exception, if device is locked
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The result of the command comes entirely from the derived class. The default
            // implementation returns false.
            return Set3200KCmd(onOff, mode, timeout);
        }
        //----------------------------------- End Set3200K -------------------------

        public bool Set3200K(MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_Has3200K)
                return false;

            if (IsLocked)                                       // exception, if device is locked
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Overloads without a timeout pass -1 to the command method.
            return Set3200KCmd(onOff, mode, -1);
        }
        //----------------------------------- End Set3200K -------------------------

        public bool Set3200K(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_Has3200K)
                return false;

            // With a client ID, a lock held by that same client does not block the command; only a
            // lock belonging to another client raises WrongLockingID.
            if (IsLockedForOtherClient(clientID))               // exception, if the component is locked for a different client
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return Set3200KCmd(onOff, mode, timeout);
        }
        //----------------------------------- End Set3200K -------------------------

        public bool Set3200K(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_Has3200K)
                return false;

            if (IsLockedForOtherClient(clientID))               // exception, if the component is locked for a different client
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // This is the client-ID overload without a timeout; it also passes -1.
            return Set3200KCmd(onOff, mode, -1);
        }
        //----------------------------------- End Set3200K -------------------------

        public MTBOnOff Get3200K()
        {
            // Reading is not blocked by locks, only by accessibility, the active flag and the
            // capability.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)                // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            // Without the capability the device is never read, and off_Impossible is returned
            // regardless of the cache.
            if (!m_Has3200K)
                return MTBOnOff.off_Impossible;

            //  Read actual state from device
            if (!IsMonitoring)
            {
                // When monitoring is on, the cache is returned as is, on the assumption that
                // monitoring keeps it current.
                MTBOnOff actual3200K = Read3200K();
                // The event must be raised before the cache is written. Writing first would make
                // On3200KChanged see equal values and never fire.
                On3200KChanged(actual3200K);
                m_3200K = actual3200K;
            }

            return m_3200K;          // return state
        }
        //----------------------------------- End Get3200K -------------------------

        public virtual bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // The SetOnOff overloads are virtual, unlike Set3200K, so a derived class can replace
            // the whole check sequence and not only the command.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasOnOff)
                return false;

            if (IsLocked)                                       // exception, if device is locked
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetOnOffCmd(onOff, mode, timeout);
        }
        //----------------------------------- End SetOnOff -------------------------

        public virtual bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasOnOff)
                return false;

            if (IsLocked)                                       // exception, if device is locked
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // As with Set3200K, -1 is passed as the timeout for the overload that lacks one.
            return SetOnOffCmd(onOff, mode, -1);
        }
        //----------------------------------- End SetOnOff -------------------------

        public virtual bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasOnOff)
                return false;

            // A different client holding the lock gets WrongLockingID; the owning client passes.
            if (IsLockedForOtherClient(clientID))               // exception, if the component is locked for a different client
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetOnOffCmd(onOff, mode, timeout);
        }
        //----------------------------------- End SetOnOff -------------------------

        public virtual bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasOnOff)
                return false;

            if (IsLockedForOtherClient(clientID))               // exception, if the component is locked for a different client
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetOnOffCmd(onOff, mode, -1);
        }
        //----------------------------------- End SetOnOff -------------------------

        public MTBOnOff GetOnOff()
        {
            // Follows the same path as Get3200K: the checks, then a device read only when
            // monitoring is off.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)                // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasOnOff)
                return MTBOnOff.off_Impossible;

            //  Read actual state from device
            if (!IsMonitoring)
            {
                MTBOnOff onOff = ReadOnOff();
                // Raised before the cache is updated so the change comparison sees the old value.
                OnOnOffChanged(onOff);
                m_OnOff = onOff;
            }

            return m_OnOff;          // return state
        }
        //----------------------------------- End GetOnOff -------------------------

        public bool SetRemote(MTBOnOff onOff)
        {
            // Remote switching has no mode or timeout, and the command receives only the requested
            // state.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasRemote)
                return false;

            if (IsLocked)                                       // exception, if device is locked
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The default SetRemoteCmd returns false, so without an override the request reports
            // failure.
            return SetRemoteCmd(onOff);
        }
        //----------------------------------- End SetRemote -------------------------

        public bool SetRemote(string clientID, MTBOnOff onOff)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)              // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasRemote)
                return false;

            // With a client ID, only a lock held by another client is refused.
            if (IsLockedForOtherClient(clientID))               // exception, if the component is locked for a different client
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetRemoteCmd(onOff);
        }
        //----------------------------------- End SetRemote -------------------------

        public MTBOnOff GetRemote()
        {
            // Unlike SetRemote, the read path has no lock check.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)                // exception, if not controllable
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (!m_IsActive)                // exception, if device is not "Active"
                throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

            if (!m_HasRemote)
                return MTBOnOff.off_Impossible;

            //  Read actual mode from device
            if (!IsMonitoring)
            {
                MTBOnOff remote = ReadRemote();
                // The event check uses the old cached mode, and the cache is updated only
                // afterwards.
                OnRemoteChanged(remote);
                m_Remote = remote;
            }

            return m_Remote;          // return mode
        }
        //----------------------------------- End GetRemote -------------------------

        public MTBLightPathLocations LightPathLocation
        {
            // Read-only for clients. Its value comes from the constructor default or from
            // InitFromXML.
            get
            {
                return m_LightPathLocation;
            }
        }

        //----------------------------------- End LightPathLocation -------------------------

        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            // The setter changes the flag silently. SetActive, in contrast, informs clients and
            // can copy state from another lamp.
            set
            {
                m_IsActive = value;
            }
        }
        //----------------------------------- End IsActive -------------------------

        public MTBLampType LampType
        {
            get
            {
                // Within this class the value is only the constructor's Unknown; any other value
                // must be set by a derived class through the protected field.
                return m_LampType;
            }
        }
        //----------------------------------- End LampType -------------------------

        #endregion IMTBLamp


        #region IMTBLamp-Events

        // ************************************************************************ IMTBLamp-Events

        //----------------------------------- begin event MTB3200KChanged ------------------------------------------
        public event MTBLamp3200KChangedHandler MTB3200KChangedEvent;

        //----------------------------------- begin event MTBOnOffChanged ------------------------------------------
        public event MTBLampOnOffChangedHandler MTBOnOffChangedEvent;

        //----------------------------------- begin event MTBRemoteChanged ------------------------------------------
        public event MTBLampRemoteChangedHandler MTBRemoteChangedEvent;

        //----------------------------------- begin event MTBActiveChanged ------------------------------------------
        public event MTBLampActiveChangedHandler MTBActiveChangedEvent;

        #endregion IMTBLamp-Events


        #region private/protected consts/fields/properties

        // ************************************************************************ private/protected consts/fields/properties


        // Trace-Instanz
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// contains true, if this lamp has a 3200K-LED
        /// </summary>
        protected bool m_Has3200K;

        /// <summary>
        /// contains true, if the lamp can be switched on and off
        /// </summary>
        protected bool m_HasOnOff;

        /// <summary>
        /// contains true, if lamp can be switched to remote mode
        /// </summary>
        protected bool m_HasRemote;

        /// <summary>
        /// last known state of 3200K-LED
        /// </summary>
        protected MTBOnOff m_3200K;

        /// <summary>
        /// last known state of the lamp
        /// </summary>
        protected MTBOnOff m_OnOff;

        /// <summary>
        /// last known mode of the lamp (remote or local)
        /// </summary>
        protected MTBOnOff m_Remote;

        /// <summary>
        /// Light path locations per lamp
        /// </summary>
        protected MTBLightPathLocations m_LightPathLocation;

        /// <summary>
        /// contains the state of the active subcomponent
        /// If a subcomponent is not active all physical action on that subcomponent is blocked;
        /// but changed states in the Logic are reported to the client when the subcomponent is active!
        /// </summary>
        protected bool m_IsActive;

        /// <summary>
        /// Backs LampType and is assigned only in the constructor within this class.
        /// </summary>
        protected MTBLampType m_LampType;

        #endregion private/protected consts/fields/properties

    }
    //---------------------------------- End of class MTBCtrlLamp -----------------------------------------
    #endregion Class MTBCtrlLamp
}
