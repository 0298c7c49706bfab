/*
 * Controls an on/off switch through one real-time IO switch object, identified by an RtId and a
 * bit. The configuration comes from InitFromXML and is compared with a previous instance to detect
 * changes. InitFromHardware resolves the switch from the wrapper manager, and FinishInitialization
 * turns the switch off. After each write, a dirty flag makes reads report the requested value
 * until the response duration has passed; after that, the hardware is read and the flag is
 * cleared. IsBusy clears the inherited busy state once the settling time has passed since the last
 * write.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlRTOnOffSwitch : MTBRTCtrlOnOffSwitch
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key used to find the IO switch in the wrapper manager, and compared against the previous
        /// configuration.
        /// </summary>
        protected String m_IoSwitchRtId;
        /// <summary>
        /// Initially taken from the optional Bit attribute, then overwritten by the resolved
        /// switch's own bit in InitFromHardware.
        /// </summary>
        protected UInt16 m_OnOffSwitchBit;
        /// <summary>
        /// Null until InitFromHardware succeeds. While null, writes only log an error.
        /// </summary>
        protected MTBRTCtrlRTWrapperManager.RtIoSwitch m_IoSwitch;
        /// <summary>
        /// Last value read from the hardware.
        /// </summary>
        protected bool m_IoSwitchValue;
        /// <summary>
        /// Last requested value, reported while the flag is dirty and the response duration has not
        /// yet passed.
        /// </summary>
        protected bool m_TargetValue;
        /// <summary>
        /// True at start and after every write; cleared only by a read taken once the response
        /// duration has passed since a write.
        /// </summary>
        protected bool m_ValueIsDirty;
        /// <summary>
        /// DateTime.MinValue until the first write that reaches a resolved switch.
        /// </summary>
        protected DateTime m_LastSetTime;
        /// <summary>
        /// Milliseconds; the default is 0.5.
        /// </summary>
        protected double m_SettlingTime;
        /// <summary>
        /// Milliseconds after a write before reads go back to the hardware.
        /// </summary>
        protected double m_ResponseDuration;

        public MTBRTCtrlRTOnOffSwitch()
            : base()
        {
            m_OnOffSwitchBit = 0;
            m_LastSetTime = DateTime.MinValue;
            m_ResponseDuration = 0.0;
            m_SettlingTime = 0.5;
            m_ValueIsDirty = true;
            m_TargetValue = false;
        }

        new public String RtId
        {
            get
            {
                return m_IoSwitchRtId;
            }
        }

        public UInt16 OnOffSwitchBit
        {
            get
            {
                return m_OnOffSwitchBit;
            }
        }

        #region IMTBMicObject Members
        public override void Uninitialize()
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Uninitialize - MTBRTCtrlRTAttenuator");
                }
            }
            catch
            {
                /*MTBRTMicObject may already have been disposed*/
            }
            finally
            {
                // Done in finally, so the switch reference is dropped even if logging throws.
                m_IoSwitch = null;
            }
        }
        #endregion

        #region IMTBAssemblyPart

        /// <summary>
        /// Initializes the object values from specified XML data.
        /// </summary>
        /// <param name="node">XmlNode of an XmlDevice</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlRTOnOffSwitch");
            }

            base.InitFromXML(node, toCompare);

            try
            {
                // A missing RtId, or a Bit value that is not a valid UInt16, ends up wrapped in an
                // MTBException carrying the config-file error code.
                m_IoSwitchRtId = node.Attributes["RtId"].InnerXml;

                XmlNode attribNode = node.Attributes["Bit"];
                if (attribNode != null)
                {
                    m_OnOffSwitchBit = UInt16.Parse(attribNode.InnerXml);
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "LaserOnOffSwitch \"" + Name + "\"");
            }

            // Compares against the previous instance when one is given. A different RtId or bit
            // marks the configuration as changed, and InitFromHardware and FinishInitialization
            // then return false. A toCompare of another type makes the cast throw.
            if ((toCompare != null) && !ConfigurationHasChanged)
            {
                MTBRTCtrlRTOnOffSwitch toCompareSwitch = (MTBRTCtrlRTOnOffSwitch)toCompare;
                if ((m_IoSwitchRtId != toCompareSwitch.m_IoSwitchRtId) ||
                    (m_OnOffSwitchBit != toCompareSwitch.m_OnOffSwitchBit))
                {
                    ConfigurationHasChanged = true;
                }
            }
        }

        /// <summary>
        /// Real initialization of the MTB-Application.
        /// The execution final decides which kind of initialization will be done
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Real initialization of the MTB-Application from hardware.
        /// The execution final decides which kind of initialization will be done
        /// </summary>
        public override bool InitFromHardware()
        {
            if (ConfigurationHasChanged)
            {
                return false;
            }

            if (!base.InitFromHardware())
            {
                return false;
            }

            // A null result marks the configuration as changed and fails the initialization.
            m_IoSwitch = (MTBRTCtrlRTWrapperManager.RtIoSwitch) MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoSwitchRtId);
            if (m_IoSwitch == null)
            {
                ConfigurationHasChanged = true;
                return false;
            }
            // The switch's own bit replaces the value from the configuration.
            m_OnOffSwitchBit = (UInt16)m_IoSwitch.Bit;
            return true;
        }
        #endregion

        #region IMTBRTCtrlComponent Members

        /// <summary>
        /// Finishes the on/off switch by setting the IOSwitch to false and calling base.FinishInitialization().
        /// </summary>
        public override Boolean FinishInitialization()
        {
            if (ConfigurationHasChanged)
            {
                return false;
            }

            // Because no write has happened yet, this write is always carried out, so the switch
            // starts off.
            SetIoSwitchValue(false);    // shouldn´t be necessary... but do it anyway
            return base.FinishInitialization();
        }
        #endregion

        #region IO-Switch related stuff

        public virtual bool IoSwitchValue
        {
            get
            {
                // When not dirty, the last hardware reading is returned. When dirty, the hardware
                // is read if nothing has been written yet or the response duration has passed;
                // otherwise the target is returned. Example: with a 20 ms response, 5 ms after
                // writing true this returns true without reading the hardware.
                if (m_ValueIsDirty)
                {
                    if ((m_LastSetTime == DateTime.MinValue) || (DateTime.UtcNow.Subtract(m_LastSetTime).TotalMilliseconds >= m_ResponseDuration))
                    {
                        return ReadIoSwitchValue();
                    }
                    return m_TargetValue;
                }
                return m_IoSwitchValue;
            }
        }

        public virtual bool ReadIoSwitchValue()
        {
            DateTime curTime = DateTime.UtcNow;

            if (m_IoSwitch != null)
            {
                bool curValue = m_IoSwitchValue;
                m_IoSwitchValue = m_IoSwitch.Value;
                if (log.IsDebugEnabled)
                {
                    // While dirty, every read is logged; otherwise a read is logged only when the
                    // value changed.
                    if ((m_ValueIsDirty) || (curValue != m_IoSwitchValue))
                    {
                        log.Debug("ReadIoSwitchValue( " + m_IoSwitch.RtId + ") read value:" + m_IoSwitchValue + ", tDiff(ms): " + curTime.Subtract(m_LastSetTime).TotalMilliseconds);
                    }
                }
            }

            // The flag clears only after a write whose response duration has passed. Before any
            // write it stays set, so IoSwitchValue keeps reading the hardware.
            if (m_LastSetTime != DateTime.MinValue)
            {
                if (curTime.Subtract(m_LastSetTime).TotalMilliseconds >= m_ResponseDuration)
                {
                    m_ValueIsDirty = false;
                }
            }

            return m_IoSwitchValue;
        }

        public virtual bool SetIoSwitchValue(bool ioSwitchValue)
        {
            // Writes when nothing has been written yet, when the value differs from the current
            // one, or while an earlier write is still unconfirmed. Evaluating IoSwitchValue here
            // may read the hardware.
            if ((m_LastSetTime == DateTime.MinValue) || (ioSwitchValue != IoSwitchValue) || (m_ValueIsDirty))
            {
                m_TargetValue = ioSwitchValue;
                m_ValueIsDirty = true;

                if (m_IoSwitch != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("SetIoSwitchValue( " + m_IoSwitch.RtId + ") set value: " + ioSwitchValue);
                    }
                    m_IoSwitch.Value = ioSwitchValue;
                    // The timestamp changes only on a real write. With no switch it stays
                    // MinValue, so every later call tries again.
                    m_LastSetTime = DateTime.UtcNow;
                }
                else
                {
                    log.Error("MTBRTCtrlRTOnOffSwitch( " + UniqueName + ").SetIoSwitchValue: m_IoSwitch is null!");
                }
            }

            // Always returns true, including when the switch is null.
            return true;
        }
        #endregion
        #region IMTBRTCtrlAttenuator Members

        public override Boolean IsBusy
        {
            get
            {
                // Only clears the inherited busy state once the settling time has passed; it is
                // never set here.
                if ((m_LastSetTime == DateTime.MinValue) || (DateTime.UtcNow.Subtract(m_LastSetTime).TotalMilliseconds >= m_SettlingTime))
                {
                    m_IsBusy = BusyState.NotBusy;
                }
                return m_IsBusy != BusyState.NotBusy;
            }
        }

        public override Boolean WaitReady(Int32 timeout)
        {
            if (!IsBusy)
            {
                return true;
            }

            DateTime startTime = DateTime.UtcNow;
            // Polls about once a millisecond until the switch is ready or timeout milliseconds
            // have passed; returns false if it is still busy.
            while ((IsBusy) && (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds < timeout))
            {
                System.Threading.Thread.Sleep(1);
            }

            if (IsBusy)
            { // timeout
                return false;
            }
            return true;
        }

        #endregion
        #region IMTBRTCtrlOnOffSwitch Members

        public override MTBOnOff OnOff
        {
            get
            {
                // May read the hardware through IoSwitchValue, or return the pending target while
                // a write is still settling.
                if (IoSwitchValue)
                {
                    return MTBOnOff.On;
                }
                return MTBOnOff.Off;
            }
        }

        public override MTBOnOff ReadOnOff()
        {
            // Always reads from the hardware, and may clear the dirty flag.
            if (ReadIoSwitchValue())
            {
                return MTBOnOff.On;
            }
            return MTBOnOff.Off;
        }

        public override Boolean SetOnOff(MTBOnOff onOff)
        {
            return SetIoSwitchValue(onOff == MTBOnOff.On);
        }
        #endregion
        #region IMTBRTCtrlLLProtocolController Members

        /// <summary>
        /// Uses the switch's own serialisation when it is resolved; otherwise builds a placeholder
        /// command node carrying the boolean value.
        /// </summary>
        public virtual XElement CreateLLPNodeForSetOnOffCmd(MTBOnOff onOff, string description)
        {
            if (m_IoSwitch != null)
            {
                return m_IoSwitch.LLPSaveSetValueCmdToXML(description, onOff == MTBOnOff.On);
            }

            XElement node = new XElement("LowLevelProtocolRtIoSetValueCommand");
            node.SetAttributeValue("Type", "LowLevelProtocolDummySetValueCommand");
            node.SetAttributeValue("Name", description);
            XElement subCmdNode = new XElement("DummySetSwitchesSubCmd");
            subCmdNode.SetAttributeValue("Name", description);
            subCmdNode.SetAttributeValue("Value", onOff == MTBOnOff.On);
            node.Add(subCmdNode);

            return node;
        }
        #endregion
    }
}
