/*
 * Models a Linkam incubation channel on top of the Linkam sensor class, adding an on/off state, a
 * stage name read from the device, and detection of when the reading has settled on the target.
 * The cached on/off state and name are refreshed through update methods that fire change events
 * asynchronously before storing the new value, so each change is judged against the old cache.
 * StartMonitoring resynchronizes all cached values. Each monitoring tick adds the position to a
 * running mean and, while the channel is on and not yet settled, starts the settled thread once
 * that mean lies inside the resolution band around the target.
 */
using System;
using System.Xml;
using System.Globalization;

using ZENLELIO.MTB.Api;
using System.Reflection;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlIncubationChannelLinkam : MTBCtrlIncubationSensorLinkam, IMTBIncubationChannel
    {
        protected MTBOnOff m_OnOff;

        /// <summary>
        /// Recent position readings; UpdateTargetPosition also pushes int.MinValue into it when the
        /// target changes.
        /// </summary>
        private IntegerMean m_PositionMean = new IntegerMean(10);
        /// <summary>
        /// Sample depth passed to GetMean when testing for settling, set from the
        /// SettlingParameters MeanDepth attribute.
        /// </summary>
        private int m_SettlingMeanDepth = 8;
        /// <summary>
        /// Half-width of the settling band; InitFromXML reads the Resolution attribute in degrees
        /// and multiplies it by 1000, so 0.01 becomes 10.
        /// </summary>
        private int m_SettlingResolution = 10; // in mdeg
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MTBCtrlIncubationChannelLinkam(MTBCtrlDevice device)
            : base(device)
        {
            m_OnOff = MTBOnOff.Off;
            // Registers SETONOFF as a command that runs synchronously.
            m_AvailableCmdSetModes["SETONOFF"] = MTBCmdSetModes.Synchronous;
        }
        private void OnNameChanged(string name)
        {
            // UpdateName calls this before it assigns m_sName, so the comparison is against the
            // previous name and an unchanged name fires nothing.
            if (name == m_sName) return;

            if (MTBNameChangedEvent != null)
            {
                #region fire event asynchronously
                // Subscribers are dispatched one by one; a subscriber whose dispatch throws is
                // removed and the exception traced, so later changes skip it.
                foreach (MTBIncubationChannelNameChangedHandler deleg in MTBNameChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, deleg, new object[] { name });
                    }
                    catch (Exception ex)
                    {
                        MTBNameChangedEvent -= deleg;
                        AsyncHelper.TraceEventException(ex, MTBNameChangedEvent);
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Unlike OnOnOffChanged, this fires without comparing against the cached state.
        /// </summary>
        public void OnOnOffChangedForced(MTBOnOff onOff)
        {
            if (MTBOnOffChangedEvent != null)
            {
                #region fire event asynchronously
                foreach (MTBIncubationChannelOnOffChangedHandler deleg in MTBOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, deleg, new object[] { onOff });
                    }
                    catch (Exception ex)
                    {
                        MTBOnOffChangedEvent -= deleg;
                        AsyncHelper.TraceEventException(ex, MTBOnOffChangedEvent);
                    }
                }
                #endregion
            }
        }
        public void OnOnOffChanged(MTBOnOff onOff)
        {
            // The comparison only works because UpdateOnOff calls this before it assigns m_OnOff.
            if (onOff == m_OnOff) return; // may be this does not make sense in all cases

            this.OnOnOffChangedForced(onOff);
        }

        /// <summary>
        /// Default does nothing and reports success; every SetOnOff overload ends here after its
        /// access and lock checks.
        /// </summary>
        protected virtual bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            return true;
        }
        /// <summary>
        /// Default reports Off, so StartMonitoring and GetOnOff cache Off unless this is
        /// overridden.
        /// </summary>
        protected virtual MTBOnOff ReadOnOff()
        {
            return MTBOnOff.Off;
        }

        public MTBOnOff OnOff
        {
            // Writes the cache directly, with no event and no reset of the settled marker.
            set
            {
                m_OnOff = value;
            }
            get
            {
                return m_OnOff;
            }
        }
        protected void UpdateOnOff(MTBOnOff onOff)
        {
            // Clearing the settled marker makes DoPositionChangedMonitoring test for settling
            // again after any on/off update.
            m_SettledPosition = int.MinValue;
            OnOnOffChanged(onOff);
            m_OnOff = onOff;
        }

        protected virtual string ReadName()
        {
            // The cast throws InvalidCastException if the owning device is not an
            // MTBCtrlDeviceLinkam.
            string str_stageName = ((MTBCtrlDeviceLinkam)this.m_Device).LinkamComms.GetStageName();
            if (MTBMonitor.Instance.IsEnabled)
            {
                MTBMonitor.Instance.SendMessage(String.Format("(T95) <-- GetStageName={0}", str_stageName));
            }
            return str_stageName;

        }
        public string Name
        {
            get
            {
                // Each read of the property queries the device and may raise the name-changed
                // event.
                UpdateName(ReadName());
                return m_sName;
            }
        }
        private void UpdateName(string name)
        {
            OnNameChanged(name);
            m_sName = name;
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null) return;
            if (log.IsDebugEnabled) { log.Debug("InitFromXML"); }

            // The base settings are read first, so a failure here leaves them already applied.
            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode settlingParams = node["SettlingParameters"];
                if (settlingParams != null)
                {
                    m_SettlingMeanDepth = int.Parse(settlingParams.Attributes["MeanDepth"].InnerXml);
                    // Parsed with the invariant culture, so the decimal separator is always a dot.
                    m_SettlingResolution = (int) Math.Round(float.Parse(settlingParams.Attributes["Resolution"].InnerXml, CultureInfo.InvariantCulture) * 1000);
                }
            }
            catch (Exception ex)
            {
                // Any missing attribute or parse error is rethrown as a config error. Building the
                // message reads Name, which queries the device.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, new object[] { "IncubationChannelLinkam \"" + this.Name + "\"" });
            }
        }


        public override bool StartMonitoring(string clientID)
        {
            bool success = base.StartMonitoring(clientID);
            // The cached values are left untouched if the base fails to start.
            if (!success) return false;

            // synchronize cached values
            UpdateName(ReadName());
            // The target is read before the position, so the settling state is reset before the
            // first position sample arrives.
            UpdateOnOff(ReadOnOff());
            UpdateTargetPosition(ReadTargetPosition());
            UpdatePosition(ReadPosition());

            return true;
        }
        public override void UpdateTargetPosition(int targetPosition)
        {
            // Clears the settled marker and pushes a marker value into the mean, so settling is
            // judged afresh against the new target.
            m_PositionMean.AddValue(int.MinValue);
            m_SettledPosition = int.MinValue;
            base.UpdateTargetPosition(targetPosition);
        }
        public override void DoPositionChangedMonitoring()
        {
            int position = ReadPosition();
            UpdatePosition(position);
            m_PositionMean.AddValue(position);
            // Settling is tested only while the channel is on, not yet settled, and given a
            // target.
            if (m_OnOff == MTBOnOff.On && m_SettledPosition == int.MinValue && m_TargetPosition != int.MinValue)
            {
                int meanPosition = (int)Math.Round(m_PositionMean.GetMean(m_SettlingMeanDepth));
                // The band is strict: with target 37000 and resolution 10, means from 36991 to
                // 37009 count as settled, and 36990 does not.
                if (m_TargetPosition - m_SettlingResolution < meanPosition && meanPosition < m_TargetPosition + m_SettlingResolution)
                    MTBThreadPool.StartThread(m_SettledThreadID, null);
            }
        }

        public event MTBIncubationChannelOnOffChangedHandler MTBOnOffChangedEvent;
        public event MTBIncubationChannelNameChangedHandler MTBNameChangedEvent;

        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // Any access level without the ReadWrite bits is refused before locking is checked.
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetOnOffCmd(onOff, mode, timeout);
        }
        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Passes -1 as the timeout.
            return SetOnOffCmd(onOff, mode, -1);
        }
        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // These overloads let the lock holder identified by clientID through, where the others
            // reject any lock.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetOnOffCmd(onOff, mode, timeout);
        }
        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetOnOffCmd(onOff, mode, -1);
        }
        public MTBOnOff GetOnOff()
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // While monitoring runs, the cache is kept current by monitoring; otherwise the device
            // is read and any change is raised as an event.
            if (!this.IsMonitoring)
                UpdateOnOff(ReadOnOff());

            return m_OnOff;
        }
    }
}
