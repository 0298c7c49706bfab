/*
 * Models a laser component built from configuration. It reads the warm-up time, feature IDs and a
 * set of beam sub-components from XML, and checks them against a previously loaded instance to
 * flag configuration changes. It then runs its beams through the same Init, InitFromHardware and
 * FinishInitialization stages after its own. On/off state comes from an optional on/off switch and
 * is cached in m_OnOff; turning on starts a timed warm-up whose end is reported from a thread-pool
 * worker, and both changes are announced through events dispatched per handler. Outside on/off
 * requests go through the owning LaserModule, and Uninitialize and Dispose release the beams,
 * shutter monitoring and module link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;

using log4net;

using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlLaser : MTBCtrlComponent, IMTBRTLaser, IMTBRTLaserModuleComponent
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Optional hardware switch; FinishInitialization sets HasOnOff from whether it is present,
        /// and without it GetOnOff returns only the cached m_OnOff.
        /// </summary>
        protected MTBRTCtrlOnOffSwitch m_OnOffSwitch;
        protected bool m_HasOnOff;
        /// <summary>
        /// True between the start of a warm-up and the worker's end-of-warm-up call; it changes
        /// only through UpdateWarmingUp.
        /// </summary>
        protected bool m_IsWarmingUp;
        protected MTBOnOff m_OnOff;
        /// <summary>
        /// Kept in step with the m_LaserBeams array: FinishInitialization may shrink both, and
        /// Uninitialize clears the array.
        /// </summary>
        private int m_NumberOfLaserBeams;
        private IMTBRTLaserBeam[] m_LaserBeams;
        protected IMTBRTLaserModuleShutter m_Shutter;
        protected short m_Power;

        /// <summary>
        /// Configured warm-up duration; zero makes UpdateWarmingUp return at once, so no warm-up is
        /// ever tracked.
        /// </summary>
        protected TimeSpan m_WarmingUpTime;
        /// <summary>
        /// UTC time when the current warm-up ends, or DateTime.MaxValue while the laser is off or
        /// was never turned on; RemainingWarmUpTime treats MaxValue as no time left.
        /// </summary>
        protected DateTime m_WarmUpFinishTime;

        /// <summary>
        /// Holds the raw IDs from XML after InitFromXML, then in Init is replaced by the suffixed
        /// IDs of components that exist and are laser features.
        /// </summary>
        protected List<string> m_FeatureIDs;

        public MTBRTCtrlLaser(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_HasOnOff = false;
            m_IsWarmingUp = false;

            m_NumberOfLaserBeams = 0;
            m_LaserBeams = null;
            m_Power = 0;
            m_OnOffSwitch = null;
            m_OnOff = MTBOnOff.Off;

            m_Shutter = null;

            m_WarmingUpTime = TimeSpan.FromMilliseconds(0.0);
            m_WarmUpFinishTime = DateTime.MaxValue;

            m_FeatureIDs = new List<string>();
        }

        public IMTBRTLaserModuleShutter LaserShutter
        {
            get { return m_Shutter; }
            set { m_Shutter = value; }
        }
        /// <summary>
        /// True only when a shutter is attached and its Accessibility has both the Available and
        /// the Simulated bits set.
        /// </summary>
        public bool HasShutter
        {
            get
            {
                return ((null != m_Shutter) &&
                        (((MTBAccessibility.Available|MTBAccessibility.Simulated) == (m_Shutter.Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated))) ||
                         ((MTBAccessibility.Available|MTBAccessibility.Simulated) == (m_Shutter.Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)))));
            }
        }

        public MTBRTCtrlOnOffSwitch OnOffSwitch
        {
            get { return m_OnOffSwitch; }
            set { m_OnOffSwitch = value; }
        }

        // overwrite this function
        public virtual void UpdateOnOff(MTBOnOff onOff)
        {
            // onOff has changed
            if (onOff != m_OnOff)
            {
                // Only real changes get past the check, so repeated reads of the same switch state
                // raise no events. On switching on, the finish time is set and the warm-up started
                // before listeners hear On, so they can already query RemainingWarmUpTime; on
                // switching off, Off is announced first and the warm-up is ended afterwards.
                m_OnOff = onOff;

                if (MTBOnOff.On == m_OnOff)
                {
                    // Example: with WarmingUpTime 5000 ms and the switch turning on at time T, the
                    // finish time becomes T + 5 s, and RemainingWarmUpTime read at T + 2 s gives 3
                    // s.
                    m_WarmUpFinishTime = DateTime.UtcNow.Add(m_WarmingUpTime);
                    UpdateWarmingUp(true);
                }
                OnLaserOnOffChangedForced(m_OnOff);

                if (MTBOnOff.Off == m_OnOff)
                {
                    // Resetting to MaxValue makes RemainingWarmUpTime return zero, so a queued
                    // FinishWarmingUp worker that starts later has nothing to wait for.
                    m_WarmUpFinishTime = DateTime.MaxValue;
                    UpdateWarmingUp(false);
                }
            }
        }

        /// <summary>
        /// Raises the on/off event without checking for a change. Each handler from the
        /// GetInvocationList snapshot is dispatched separately through AsyncHelper.FireAndForget
        /// under this component's unique name. A handler whose dispatch throws is unsubscribed and
        /// the exception traced, and the loop goes on with the remaining handlers.
        /// </summary>
        public virtual void OnLaserOnOffChangedForced(MTBOnOff onOff)
        {
            if (null != MTBLaserOnOffChangedEvent)
            {
                foreach (MTBRTLaserOnOffChangedHandler handler in MTBLaserOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { onOff });
                    }
                    catch (Exception ex)
                    {
                        MTBLaserOnOffChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBLaserOnOffChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no warm-up time is configured, so with WarmingUpTime 0 IsWarmingUp
        /// stays false and no warm-up events are raised. Otherwise only a real state change raises
        /// the event, and a change to true also queues FinishWarmingUp on the thread pool to end
        /// the warm-up later.
        /// </summary>
        public virtual void UpdateWarmingUp(bool isWarmingUp)
        {
            if (m_WarmingUpTime.TotalMilliseconds <= 0)
            {
                return;
            }

            //same state
            if (isWarmingUp == m_IsWarmingUp)
            {
                return;
            }

            m_IsWarmingUp = isWarmingUp;
            OnWarmingUpChangedForced(isWarmingUp);

            // warm up started
            if (isWarmingUp)
            {
                ThreadPool.QueueUserWorkItem(FinishWarmingUp, null);
            }
        }

        /// <summary>
        /// Same per-handler asynchronous dispatch and unsubscribe-on-failure rule as the on/off
        /// event.
        /// </summary>
        public virtual void OnWarmingUpChangedForced(bool isWarmingUp)
        {
            if (null != MTBLaserWarmingUpChangedEvent)
            {
                foreach (MTBRTLaserWarmingUpChangedHandler handler in MTBLaserWarmingUpChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { isWarmingUp });
                    }
                    catch (Exception ex)
                    {
                        MTBLaserWarmingUpChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBLaserWarmingUpChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread: blocks for whatever warm-up time remains when it starts,
        /// then clears the warming-up state. If the laser was switched off meanwhile,
        /// UpdateWarmingUp(false) finds the state already false and does nothing.
        /// </summary>
        public void FinishWarmingUp(object param)
        {
            TimeSpan sleepTime = RemainingWarmUpTime;

            if (sleepTime.TotalMilliseconds > 0)
            {
                Thread.Sleep(sleepTime);
            }

            UpdateWarmingUp(false);
        }

        public virtual DateTime WarmUpFinishTime
        {
            get { return m_WarmUpFinishTime; }
        }

        /// <summary>
        /// Requires a non-null on/off switch. On success the cached state is taken from what the
        /// switch reports afterwards, not from the requested value, so events follow the switch's
        /// own state.
        /// </summary>
        public virtual bool InternalSetOnOff(MTBOnOff onOff)
        {
            bool result = m_OnOffSwitch.SetOnOff(onOff);

            if (result)
            {
                UpdateOnOff(m_OnOffSwitch.OnOff);
            }

            return result;
        }

        /// <summary>
        /// Marks this component not busy on the device, then signals m_SettledEvent to release
        /// callers waiting for the status to settle.
        /// </summary>
        public virtual void OnStatusSettled()
        {
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Uses Off as the default on/off state when switching is supported, and the shutter's own
        /// default setting when a usable shutter is present.
        /// </summary>
        public virtual MTBRTLaserSetting CreateDefaultSetting()
        {
            MTBRTLaserSetting setting = new MTBRTLaserSetting(ID);

            setting.HasOnOff = HasOnOff;
            if (HasOnOff)
            {
                setting.OnOff = MTBOnOff.Off;
            }

            if (HasShutter)
            {
                setting.Shutter = LaserShutter.CreateDefaultSetting();
            }

            return setting;
        }
        /// <summary>
        /// Starts from the default setting and overwrites on/off with the live state, since
        /// GetOnOff re-reads the switch when one is present; the shutter part is rebuilt from the
        /// shutter's current state with forceRead passed through.
        /// </summary>
        public virtual MTBRTLaserSetting CreateCurrentSetting(bool forceRead)
        {
            MTBRTLaserSetting setting = CreateDefaultSetting();

            setting.HasOnOff = HasOnOff;
            setting.OnOff = GetOnOff();

            if (HasShutter)
            {
                setting.Shutter = LaserShutter.CreateCurrentSetting(forceRead);
            }

            return setting;
        }
        /// <summary>
        /// Updates an existing setting in place: the shutter sub-setting is resynced if the setting
        /// already has one, and created from the current state otherwise.
        /// </summary>
        public virtual void ResyncSetting(MTBRTLaserSetting setting, bool forceRead)
        {
            setting.HasOnOff = HasOnOff;
            setting.OnOff = GetOnOff();

            if (HasShutter)
            {
                if (setting.HasShutter)
                {
                    LaserShutter.ResyncSetting(setting.Shutter, forceRead);
                }
                else
                {
                    setting.Shutter = LaserShutter.CreateCurrentSetting(forceRead);
                }
            }
        }

        #region MTBCtrlComponent

        /// <summary>
        /// Reads this laser's configuration. When toCompare holds the previously loaded laser, any
        /// difference sets ConfigurationHasChanged. Beams are read only while no change has been
        /// found, so after a change m_LaserBeams is not filled and FinishInitialization turns
        /// switching off.
        /// </summary>
        public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
        {
            if (null == node)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlLaser");
            }

            // init all common values
            base.InitFromXML(node, toCompare);

            // cast the type
            MTBRTCtrlLaser previousVersion = null;
            if (null != toCompare)
            {
                previousVersion = (MTBRTCtrlLaser)toCompare;
            }

            // init all user values
            try
            {
                System.Xml.XmlNode n = null;

                // Warming up time
                n = node["WarmingUpTime"];
                if (null != n)
                {
                    // The value is whole milliseconds; a non-numeric or negative value makes
                    // uint.Parse throw, which is rethrown below as a configuration error for this
                    // laser.
                    UInt32 warmingUpTimeMs = uint.Parse(n.InnerXml);
                    m_WarmingUpTime = TimeSpan.FromMilliseconds((double)warmingUpTimeMs);
                }

                // laser feature IDs
                m_FeatureIDs.Clear();

                n = node["Features"];
                if (n != null)
                {
                    XmlNode f = n.FirstChild;
                    while (f != null)
                    {
                        if (!string.IsNullOrWhiteSpace(f.InnerText))
                        {
                            m_FeatureIDs.Add(f.InnerText);
                        }

                        f = f.NextSibling;
                    }
                }


            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "Laser \"" + Name + "\"");
            }

            if (null != previousVersion)
            {
                // check for changed configuration 
                if (!ConfigurationHasChanged)
                {
                    // A different warm-up time or feature count marks a change.
                    if (m_WarmingUpTime != previousVersion.m_WarmingUpTime
                        || m_FeatureIDs.Count != previousVersion.m_FeatureIDs.Count)
                    {
                        ConfigurationHasChanged = true;
                    }

                    // Membership is checked in both directions because equal counts with
                    // duplicates can hide a difference: previous {A, B} against new {A, A} passes
                    // the first loop but fails the second on B.
                    if (!ConfigurationHasChanged)
                    {
                        foreach (string id in m_FeatureIDs)
                        {
                            if (previousVersion.m_FeatureIDs.IndexOf(id) < 0)
                            {
                                ConfigurationHasChanged = true;
                                break;
                            }
                        }
                    }

                    if (!ConfigurationHasChanged)
                    {
                        foreach (string id in previousVersion.m_FeatureIDs)
                        {
                            if (m_FeatureIDs.IndexOf(id) < 0)
                            {
                                ConfigurationHasChanged = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (!ConfigurationHasChanged)
            {
                // Keyed by beam ID, so the final array is ordered by ID rather than by document
                // order. A repeated ID makes Add throw, which ends as a configuration error.
                SortedList laserBeams = new SortedList();

                // read all laser beam sections
                try
                {
                    // laser beams
                    foreach (System.Xml.XmlNode childNode in node.SelectNodes("Beam"))
                    {
                        try
                        {
                            // get the type attribute
                            string typeString = childNode.Attributes["Class"].InnerXml;

                            // create an instance of the type
                            Type type = System.Type.GetType(String.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", typeString, Assembly.GetEntryAssembly().GetName().Version), true);
                            // Each beam type must have a constructor that takes the device.
                            object[] param = new object[1] { Device };
                            MTBRTCtrlLaserBeam l = (MTBRTCtrlLaserBeam)System.Activator.CreateInstance(type, param);

                            // try to get the same laser beam of the previous version 
                            MTBRTCtrlLaserBeam pl = null;
                            if (null != previousVersion)
                            {
                                // A beam whose MTBId has no counterpart among the previous laser's
                                // beams counts as a change, and the break stops reading further
                                // beams.
                                string id = childNode.Attributes["MTBId"].InnerXml;
                                for (int i = 0; i < previousVersion.NumberOfLaserBeams; i++)
                                {
                                    if (id == previousVersion.LaserBeams[i].ID)
                                    {
                                        pl = (MTBRTCtrlLaserBeam)previousVersion.LaserBeams[i];
                                        break;
                                    }
                                }

                                if (null == pl)
                                {
                                    this.ConfigurationHasChanged = true;
                                    break;
                                }
                            }

                            // The beam compares itself with its previous counterpart, or with
                            // nothing on a first load, and any change it finds is passed on to
                            // this laser.
                            l.InitFromXML(childNode, pl);
                            if (l.ConfigurationHasChanged)
                            {
                                this.ConfigurationHasChanged = true;
                                break;
                            }

                            laserBeams.Add(l.ID, l);
                        }
                        catch (Exception ex)
                        {
                            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "Components \"" + Name + "\"");
                        }
                    }

                    if (!ConfigurationHasChanged)
                    {
                        m_NumberOfLaserBeams = laserBeams.Count;
                        if (m_NumberOfLaserBeams > 0)
                        {
                            m_LaserBeams = new IMTBRTLaserBeam[m_NumberOfLaserBeams];
                            for (int i = 0; i < m_NumberOfLaserBeams; i++)
                            {
                                m_LaserBeams[i] = (IMTBRTLaserBeam)laserBeams.GetByIndex(i);
                            }
                        }
                        else
                        {
                            // A laser with no beams is also treated as changed.
                            this.ConfigurationHasChanged = true;
                        }
                    }

                    if (null != previousVersion)
                    {
                        // check for changes in number of laser beams
                        if (!ConfigurationHasChanged)
                        {
                            // Catches beams removed from the configuration, because every beam
                            // still present matched a previous one.
                            if (m_NumberOfLaserBeams != previousVersion.m_NumberOfLaserBeams)
                            {
                                this.ConfigurationHasChanged = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "Laser \"" + Name + "\"");
                }

            }
        }


        /// <summary>
        /// Initializes the base component and then every beam, and resolves feature IDs: each
        /// configured ID gets this laser's MtbId suffix appended. Only IDs naming an existing
        /// component that implements IMTBRTLaserFeature are kept, with a warning for each dropped
        /// one, and the list is replaced so GetFeature looks up the suffixed IDs.
        /// </summary>
        public override void Init()
        {

            if (log.IsDebugEnabled)
            {
                log.Debug("Init - MTBRTCtrlLaser");
            }

            base.Init();

            for (int i = 0; i < m_NumberOfLaserBeams; i++)
            {
                ((MTBRTCtrlLaserBeam)m_LaserBeams[i]).Init();
            }

            List<string> d = new List<string>();
            foreach (string id in m_FeatureIDs)
            {
                string compId = MtbLsmTool.AppendMtbIdSuffix(id, MtbLsmTool.GetMtbIdSuffix(ID));

                IMTBComponent comp = m_Device.GetComponentFullConfig(compId);
                if (comp == null)
                {
                    log.WarnFormat("{0}: Component \"{1}\" for laser feature not found, check configuration.", ID, compId);
                    continue;
                }

                if (!(comp is IMTBRTLaserFeature))
                {
                    log.WarnFormat("{0}: Component \"{1}\" for laser feature is no laser feature, check configuration.", ID, compId);
                    continue;
                }
                d.Add(compId);
            }
            m_FeatureIDs = d;

        }

        /// <summary>
        /// Beam results are ignored; only the base result decides the return value.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }

            for (int i = 0; i < m_NumberOfLaserBeams; i++)
            {
                ((MTBRTCtrlLaserBeam)m_LaserBeams[i]).InitFromHardware();
            }

            return true;
        }

        /// <summary>
        /// With an unchanged configuration, beams are finished one by one and any beam that then
        /// reports a changed configuration is dropped; if none remain, the laser itself counts as
        /// changed. A changed laser has switching disabled, and the base class finishes last either
        /// way.
        /// </summary>
        public override bool FinishInitialization()
        {
            if (!ConfigurationHasChanged)
            {
                m_HasOnOff = (null != m_OnOffSwitch);

                // Loops over the array's full length, so every slot is visited while
                // m_NumberOfLaserBeams is being decremented.
                for (int i = 0; i < m_LaserBeams.Count(); i++)
                {
                    ((MTBRTCtrlLaserBeam)m_LaserBeams[i]).FinishInitialization();
                    if (((MTBRTCtrlLaserBeam)m_LaserBeams[i]).ConfigurationHasChanged)
                    {
                        m_LaserBeams[i] = null;
                        m_NumberOfLaserBeams--;
                    }
                }

                // NumberOfLaserBeams reads the count left after the removals.
                if (0 == NumberOfLaserBeams)
                {
                    ConfigurationHasChanged = true;
                }
                else if (m_NumberOfLaserBeams < m_LaserBeams.Count())
                {
                    // repack the array of laser beams to remove the null entries

                    // save the beams
                    var temp = m_LaserBeams;

                    // create a new array 
                    m_LaserBeams = new IMTBRTLaserBeam[m_NumberOfLaserBeams];

                    // Example: with [b0, null, b2] and two beams left, aw 0 copies b0 (ar goes
                    // from 0 to 1), then aw 1 skips the null at ar 1 and copies b2, giving [b0,
                    // b2] in the original order.
                    int ar = 0;
                    for (int aw = 0; aw < m_NumberOfLaserBeams; aw++)
                    {
                        // skip all empty entries
                        while (null == temp[ar])
                            ar++;

                        // copy the beam plus one
                        m_LaserBeams[aw] = temp[ar];
                        ar++;
                    }
                }
            }
            else
            {
                // laser has changed - turn lsm off
                m_HasOnOff = false;
            }

            if (!base.FinishInitialization())
            {
                return false;
            };

            return true;
        }

        #endregion


        /// <summary>
        /// The base implementation reports -1 for the laser enable time.
        /// </summary>
        public virtual int GetLaserEnableTime()
        {
            return -1;
        }


        #region IMTBRTLaser

        public int NumberOfLaserBeams
        {
            get { return m_NumberOfLaserBeams; }
        }

        public IMTBRTLaserBeam[] LaserBeams
        {
            get { return m_LaserBeams; }
        }

        public short Power
        {
            get { return m_Power; }
        }


        public bool HasOnOff
        {
            get { return m_HasOnOff; }
        }

        /// <summary>
        /// Every SetOnOff overload forwards to the owning LaserModule, which must be set. Forms
        /// without a client pass an empty client ID, and forms without a timeout pass -1.
        /// </summary>
        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            return LaserModule.SetLaserOnOff(this, String.Empty, onOff, mode, timeout);
        }

        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode)
        {
            return LaserModule.SetLaserOnOff(this, String.Empty, onOff, mode, -1);
        }

        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            return LaserModule.SetLaserOnOff(this, clientID, onOff, mode, timeout);
        }

        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
        {
            return LaserModule.SetLaserOnOff(this, clientID, onOff, mode, -1);
        }

        /// <summary>
        /// When a switch exists, the cache is refreshed from it first, so reading can raise on/off
        /// and warm-up events as a side effect.
        /// </summary>
        public virtual MTBOnOff GetOnOff()
        {
            if (m_HasOnOff)
            {
                UpdateOnOff(m_OnOffSwitch.OnOff);
            }

            return m_OnOff;
        }

        public event MTBRTLaserOnOffChangedHandler MTBLaserOnOffChangedEvent;


        public bool IsWarmingUp
        {
            get { return m_IsWarmingUp; }
        }

        /// <summary>
        /// Zero while the laser is off (finish time MaxValue) or once the finish time has passed;
        /// otherwise the time left until it, measured against the current UTC time.
        /// </summary>
        public virtual TimeSpan RemainingWarmUpTime
        {
            get
            {
                // get the warm up finish time
                DateTime warmUpFinishTime = WarmUpFinishTime;

                // get the current time
                DateTime currentTime = DateTime.UtcNow;

                // if the warm up time is maximum or in the past, there is no remaining time
                if ((warmUpFinishTime == DateTime.MaxValue)
                    || (warmUpFinishTime.CompareTo(currentTime) <= 0))
                {
                    return TimeSpan.FromMilliseconds(0);
                }

                return warmUpFinishTime.Subtract(currentTime);
            }
        }

        public event MTBRTLaserWarmingUpChangedHandler MTBLaserWarmingUpChangedEvent;

        public IMTBShutter Shutter
        {
            get { return m_Shutter; }
        }

        #endregion

        #region MTBRTCtrlLaser

        /// <summary>
        /// Returns the first feature, in configured order, whose component exists on the device and
        /// is of type T, or default(T) (null for interface types) when none matches. Before Init
        /// the IDs are still the raw ones from XML.
        /// </summary>
        public virtual T GetFeature<T>()
            where T : IMTBRTLaserFeature
        {

            foreach (string id in m_FeatureIDs)
            {
                // get the feature component
                IMTBComponent c = m_Device.GetComponent(id);
                if (c == null)
                {
                    continue;
                }

                // cast to requested type
                if ((null != c) && (c is T))
                {
                    return (T)c;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Tears down in a fixed order: beams first, then shutter monitoring under the LaserModule
        /// client name. Any exception is swallowed, and the finally block still drops the module,
        /// beam array and shutter references, so a second call finds nothing to release.
        /// </summary>
        public virtual void Uninitialize()
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Uninitialize - MTBRTCtrlLaser");
                }

                if (m_LaserBeams != null)
                {
                    // The bound is m_NumberOfLaserBeams, which after FinishInitialization matches
                    // the repacked array length.
                    for (int i = 0; i < m_NumberOfLaserBeams; i++)
                    {
                        (m_LaserBeams[i] as MTBRTCtrlLaserBeam).Uninitialize();
                        m_LaserBeams[i] = null;
                    }
                }

                if (HasShutter)
                {
                    m_Shutter.StopMonitoring("LaserModule");
                }

            }
            catch
            {
            }
            finally
            {
                LaserModule = null;
                m_LaserBeams = null;
                m_Shutter = null;
            }

        }

        #endregion


        public MTBRTCtrlLaserModule LaserModule { get; set; }



        #region IDisposable

        /// <summary>
        /// Uninitialize runs first, and any exception from it is swallowed so that base.Dispose
        /// still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose - MTBRTCtrlLaser");
                }

                Uninitialize();
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
