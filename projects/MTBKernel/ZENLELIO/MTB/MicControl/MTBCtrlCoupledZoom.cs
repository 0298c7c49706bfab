using System;
using System.Xml;
using System.Runtime.Remoting;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Implements the IMTBCoupledZoom interface for a coupled observation and illumination zoom.
    /// </summary>
    public class MTBCtrlCoupledZoom : MTBCtrlComponent, IMTBCoupledZoom
    {
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both drives are created from the configuration in InitFromXML and are null until then,
        /// so the monitoring, locking and busy members assume that it has run.
        /// </summary>
        protected MTBCtrlServo m_ObservationZoom;
        protected MTBCtrlServo m_IlluminationZoom;
        /// <summary>
        /// Cached coupling state; it starts as Off and is replaced whenever OnZoomCouplingChanged
        /// reports a new state.
        /// </summary>
        protected MTBOnOff m_Coupled;

        public MTBCtrlCoupledZoom(MTBCtrlDevice device)
            : base(device)
        {
            m_Coupled = MTBOnOff.Off;
        }

        /// <summary>
        /// Called on change of the zoom coupling state.
        /// This calls in turn the concerned clients.
        /// </summary>
        /// <param name="onOff">new coupling state</param>
        public void OnZoomCouplingChanged(MTBOnOff onOff)
        {
            // Listeners are notified only on a real change; repeating the cached state fires
            // nothing.
            if (onOff == m_Coupled) return;
            m_Coupled = onOff;

            if (MTBZoomCouplingChangedEvent != null)
            {
                foreach (MTBCoupledZoomCouplingChangedHandler dlg in MTBZoomCouplingChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Each listener is called separately, so a failing remote client does not
                        // stop the others from being notified.
                        AsyncHelper.FireAndForget(m_UniqueName, dlg, onOff);
                    }
                    catch (Exception ex)
                    {
                        // A listener whose call throws is removed, so it is not called again on
                        // later changes.
                        MTBZoomCouplingChangedEvent -= dlg;
                        AsyncHelper.TraceEventException(ex, MTBZoomCouplingChangedEvent);
                    }
                }
            }
        }
        
        /// <summary>
        /// The base class does nothing and reports failure; a subclass that talks to the hardware
        /// must override this.
        /// </summary>
        protected virtual bool SetZoomCouplingCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            return false;
        }
        /// <summary>
        /// The base class always reports Off, so without an override GetZoomCoupling returns Off.
        /// </summary>
        protected virtual MTBOnOff ReadZoomCoupling()
        {
            return MTBOnOff.Off;
        }
        
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A missing node leaves the component unconfigured and raises no error.
            if (node == null) return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            MTBCtrlCoupledZoom compZoom = null;
            if (toCompare != null)
            {
                // A toCompare of any other type throws an InvalidCastException here, before the
                // try block, so it is not wrapped as a configuration error.
                compZoom = (MTBCtrlCoupledZoom)toCompare;
            }

            try
            {
                //---- <ObservationZoom>
                XmlNode childNode = node["ObservationZoom"];
                // A missing child element or Class attribute throws a NullReferenceException,
                // which the catch below turns into a configuration error.
                string _cls = childNode.Attributes["Class"].InnerXml;
                // The class name is resolved in this namespace, with the entry assembly's version
                // and a fixed public key token; the true argument makes an unknown class throw
                // instead of returning null.
                Type _compType = Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
                    _cls, System.Reflection.Assembly.GetEntryAssembly().GetName().Version), true);
                m_ObservationZoom = (MTBCtrlServo)Activator.CreateInstance(_compType, m_Device);

                MTBCtrlComponent compToUse = null;
                if (toCompare != null)
                {
                    compToUse = compZoom.m_ObservationZoom;
                }
                // The drive is given its counterpart from the compared configuration so that it
                // can flag its own changes.
                m_ObservationZoom.InitFromXML(childNode, compToUse);
                // The drive is registered with the device as a component of its own, next to this
                // one.
                m_Device.AddComponent(m_ObservationZoom);

                //---- <IlluminationZoom>
                childNode = node["IlluminationZoom"];
                _cls = childNode.Attributes["Class"].InnerXml;
                _compType = Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", 
                    _cls, System.Reflection.Assembly.GetEntryAssembly().GetName().Version), true);
                m_IlluminationZoom = (MTBCtrlServo)Activator.CreateInstance(_compType, m_Device);
                if (toCompare != null)
                {
                    compToUse = compZoom.m_IlluminationZoom;
                }
                m_IlluminationZoom.InitFromXML(childNode, compToUse);
                m_Device.AddComponent(m_IlluminationZoom);

                // The drive takes over this component's predecessor ID, and this component then
                // gets a fixed ID, so the order of these two lines matters; the same applies to
                // the observation pair below.
                m_IlluminationZoom.TransmLightPredID = TransmLightPredID;
                TransmLightPredID = "MTBLightZoom";

                m_ObservationZoom.ObservationPredID = ObservationPredID;
                ObservationPredID = "MTBZoom";

                // The simulation is set up with the observation drive's AD range, so that drive
                // must already be configured by this point.
                InitSimulationComponent(node, new object[]{
                    m_Device.SimulationDevice,
                    (UInt16)m_ObservationZoom.MinPositionADValue,
                    (UInt16)m_ObservationZoom.MaxPositionADValue
                    });
            }
            catch (Exception ex)
            {
                // Every failure above is reported as one configuration-file error that names this
                // component, with the original exception as the inner exception.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, ex, "CoupledZoom \"" + this.Name + "\"");
            }

            if (toCompare != null)
            {
                // A change in either drive marks the whole coupled zoom as changed.
                if (m_ObservationZoom.ConfigurationHasChanged || m_IlluminationZoom.ConfigurationHasChanged)
                {
                    ConfigurationHasChanged = true;
                }
            }
        }

        #region Abstract methods
        public override bool FinishInitialization()
        {
            if (m_ObservationZoom.ConfigurationHasChanged || m_IlluminationZoom.ConfigurationHasChanged)
            {
                ConfigurationHasChanged = true;
            }
            return base.FinishInitialization();
        }

        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }
            // The drives are only started when the base call succeeds, and their own results are
            // ignored.
            m_ObservationZoom.StartMonitoring(clientID);
            m_IlluminationZoom.StartMonitoring(clientID);

            return true;
        }
        public override bool StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }
            m_ObservationZoom.StopMonitoring(clientID);
            m_IlluminationZoom.StopMonitoring(clientID);

            return true;
        }
        public override bool Lock(string clientID)
        {
            if (!base.Lock(clientID))
            {
                return false;
            }
            // If a drive cannot be locked, the locks already taken are released, so a failed call
            // leaves nothing locked.
            if (!m_ObservationZoom.Lock(clientID))
            {
                base.Unlock(clientID);
                return false;
            }
            if (!m_IlluminationZoom.Lock(clientID))
            {
                base.Unlock(clientID);
                m_ObservationZoom.Unlock(clientID);
                return false;
            }
            return true;
        }
        public override bool Unlock(string clientID)
        {
            // The non-short-circuit operator makes all three unlock calls run, and the result is
            // true if any of them succeeded.
            return base.Unlock(clientID) |
                m_ObservationZoom.Unlock(clientID) |
                m_IlluminationZoom.Unlock(clientID);
        }

        public override BusyState IsBusyState
        {
            get
            {
                // The flags are combined, so the component counts as Busy or BusyForced if either
                // drive is.
                return m_ObservationZoom.IsBusyState | m_IlluminationZoom.IsBusyState;
            }
        }
        #endregion

        #region Interface IMTBComponent
        /// <summary>
        /// The observation zoom object under the controller's control.
        /// </summary>
        public IMTBCoupledZoomZoom ObservationZoom
        {
            get { return (IMTBCoupledZoomZoom)m_ObservationZoom; }
        }
        /// <summary>
        /// The illumination zoom object under the controller's control.
        /// </summary>
        public IMTBCoupledZoomZoom IlluminationZoom
        {
            get { return (IMTBCoupledZoomZoom)m_IlluminationZoom; }
        }
        #endregion

        #region Interface IMTBCoupledZoom
        /// <summary>
        /// Sets the coupling state of the zoom systems.
        /// The systems are set to the identical absolute setpoint if they are coupled.
        /// The systems remain at the current setpoint when the coupling is deactivated.
        /// </summary>
        /// <param name="onOff">new coupling state</param>
        /// <param name="mode">If the mode parameter is set to
        /// {@link MTBCmdSetModes#SYNCHRONOUS synchronous} the method will only return after
        /// the zoom focal length has been set or an error has occurred.
        /// If the mode parameter is set to
        /// {@link MTBCmdSetModes#ASYNCHRONOUS asynchronous} the method returns immediately
        /// without waiting for the CAN response.</param>
        /// <param name="timeout">If the call is synchronous the timeout (in ms) parameter indicates how
        /// long the method waits for the CAN response. If the response does not arrive in this
        /// time span the method terminates with error {@link MTBExceptionCode#TimeOut}.</param>
        /// <returns>{@code true} on success, otherwise {@code false}</returns>
        public bool SetZoomCoupling(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // Only the access check and the lock check are done here; the actual switching is left
            // to SetZoomCouplingCmd.
            if ((m_Accessibility & MTBComponentAccess.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    MTBExceptionCode.Locked);
            }
            return SetZoomCouplingCmd(onOff, mode, timeout);
        }
        /// <summary>
        /// Sets the coupling state of the zoom systems.
        /// The systems are set to the identical absolute setpoint if they are coupled.
        /// The systems remain at the current setpoint when the coupling is deactivated.
        /// </summary>
        /// <param name="onOff">coupling state</param>
        /// <param name="mode">If the mode parameter is set to
        /// {@link MTBCmdSetModes#SYNCHRONOUS synchronous} the method will only return after
        /// the zoom focal length has been set or an error has occurred.
        /// If the mode parameter is set to
        /// {@link MTBCmdSetModes#ASYNCHRONOUS asynchronous} the method returns immediately
        /// without waiting for the CAN response.</param>
        /// <returns>{@code true} on success, otherwise {@code false}</returns>
        /// <see cref="SetZoomCoupling(MTBOnOff,MTBCmdSetModes,Int32)"/>
        public bool SetZoomCoupling(MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBComponentAccess.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    MTBExceptionCode.Locked);
            }
            // A timeout of -1 is passed to mean that no timeout was given.
            return SetZoomCouplingCmd(onOff, mode, -1);
        }
        /// <summary>
        /// Sets the coupling state of the zoom systems.
        /// The systems are set to the identical absolute setpoint if they are coupled.
        /// The systems remain at the current setpoint when the coupling is deactivated.
        /// </summary>
        /// <param name="clientID">Client's identifier</param>
        /// <param name="onOff">new coupling state</param>
        /// <param name="mode">If the mode parameter is set to
        /// {@link MTBCmdSetModes#SYNCHRONOUS synchronous} the method will only return after
        /// the zoom focal length has been set or an error has occurred.
        /// If the mode parameter is set to
        /// {@link MTBCmdSetModes#ASYNCHRONOUS asynchronous} the method returns immediately
        /// without waiting for the CAN response.</param>
        /// <param name="timeout">If the call is synchronous the timeout (in ms) parameter indicates how
        /// long the method waits for the CAN response. If the response does not arrive in this
        /// time span the method terminates with error {@link MTBExceptionCode#TimeOut}.</param>
        /// <returns>{@code true} on success, otherwise {@code false}</returns>
        public bool SetZoomCoupling(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & MTBComponentAccess.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }
            // Unlike the overloads without a client ID, this one allows the call while the
            // component is locked by the same client.
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                    MTBExceptionCode.WrongLockingID);
            }
            return SetZoomCouplingCmd(onOff, mode, timeout);
        }
        /// <summary>
        /// Sets the coupling state of the zoom systems.
        /// The systems are set to the identical absolute setpoint if they are coupled.
        /// The systems remain at the current setpoint when the coupling is deactivated.
        /// </summary>
        /// <param name="clientID">Client's identifier</param>
        /// <param name="onOff">new coupling state</param>
        /// <param name="mode">If the mode parameter is set to
        /// {@link MTBCmdSetModes#SYNCHRONOUS synchronous} the method will only return after
        /// the zoom focal length has been set or an error has occurred.
        /// If the mode parameter is set to
        /// {@link MTBCmdSetModes#ASYNCHRONOUS asynchronous} the method returns immediately
        /// without waiting for the CAN response.</param>
        /// <returns>{@code true} on success, otherwise {@code false}</returns>
        public bool SetZoomCoupling(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBComponentAccess.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                    MTBExceptionCode.WrongLockingID);
            }
            return SetZoomCouplingCmd(onOff, mode, -1);
        }
        /// <summary>
        /// Gets the current coupling state.
        /// </summary>
        /// <returns>On or Off</returns>
        public MTBOnOff GetZoomCoupling()
        {
            if ((m_Accessibility & MTBComponentAccess.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }
            // While monitoring, the cached value is returned without a hardware read, because
            // monitoring is expected to keep it up to date.
            if (!IsMonitoring)
            {
                MTBOnOff coupled = ReadZoomCoupling();
                // Listeners are told about the change before the cache is updated, because
                // OnZoomCouplingChanged compares against the old value.
                OnZoomCouplingChanged(coupled);
                m_Coupled = coupled;
            }
            return m_Coupled;
        }

        /// <summary>
        /// Event handler for MTB zoom coupling changes.
        /// </summary>
        public event MTBCoupledZoomCouplingChangedHandler MTBZoomCouplingChangedEvent;

        #endregion

    }
}
