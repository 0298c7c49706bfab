/*
 * Tracks an AOTF control mode (Auto or Manual) and a set of filter channel lines for one MDS
 * device. InitChannelsFromXML builds the lines and compares each with the line at the same index
 * in a previous controller to flag configuration changes. InitFromHardware does its work once: it
 * forces Auto mode, initializes every line and then switches the available ones off. Mode commands
 * go through the device synchronously. When the reply lacks the mode, the sender waits on
 * m_SyncObject until an asynchronous mode report is parsed and pulses the monitor. Asynchronous
 * responses are tried as mode reports first and otherwise routed to the line whose id they carry.
 */
#region usings
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Xml;


using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
#endregion usings

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlMDSController : MTBCtrlIdent
    {
        #region Static members
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Static members

        #region Private variables
        protected MTBRTCtrlDeviceMDS m_DeviceMDS;
        MTBRTCtrlMDSLine[] m_Channels;
        MTBAOTFControlMode m_ControlMode;
        /// <summary>
        /// Guards m_ControlMode. It is also the monitor that SetControlModeCmd waits on and that
        /// asynchronous mode reports pulse.
        /// </summary>
        object m_SyncObject;
        /// <summary>
        /// Set after the first hardware initialization, so that later calls return true without
        /// resending commands.
        /// </summary>
        bool m_InitFromHardwareDone;

        #endregion Private variables

        #region constructors
        /// <summary>
        /// The device is cast to MTBRTCtrlDeviceMDS, so other device types throw
        /// InvalidCastException. The cached mode starts as Manual, and the channels stay null until
        /// InitChannelsFromXML runs.
        /// </summary>
        public MTBRTCtrlMDSController(MTBCtrlDevice device)
        {
            m_DeviceMDS = (MTBRTCtrlDeviceMDS)device;
            m_SyncObject = new object();
            m_ControlMode = MTBAOTFControlMode.Manual;
            m_Channels = null;
            m_InitFromHardwareDone = false;
        }
        #endregion constructors

        #region public methods
        public object SyncObject
        {
            get { return m_SyncObject; }
        }

        public MTBRTCtrlMDSLine[] Channels
        {
            get { return m_Channels; }
        }

        public bool IsControllable
        {
            get { return m_DeviceMDS.IsConnected; }
        }

        public virtual void InitChannelsFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null) return;

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlMDSController");
            }

            MTBRTCtrlMDSController toCompareElem = (MTBRTCtrlMDSController)toCompare;

            // The array is sized from the FilterChannel count and filled in document order. Index
            // i therefore pairs each new line with the line at the same index in the comparison
            // controller.
            int cnt = node.SelectNodes("FilterChannel").Count;
            m_Channels = new MTBRTCtrlMDSLine[cnt];

            int i = 0;
            foreach (XmlNode chNode in node.SelectNodes("FilterChannel"))
            {
                try
                {
                    MTBRTCtrlMDSLine ch = new MTBRTCtrlMDSLine(this.m_DeviceMDS);
                    MTBRTCtrlMDSLine toCompareCh = null;
                    if (toCompareElem != null)
                    {
                        // If the comparison controller has fewer lines, this indexing throws, and
                        // the catch below turns that into a configuration-file exception.
                        toCompareCh = toCompareElem.m_Channels[i];
                        if (toCompareCh == null)
                        {
                            this.ConfigurationHasChanged = true;
                        }
                    }
                    ch.InitFromXML(chNode, toCompareCh);
                    if (ch.ConfigurationHasChanged)
                        this.ConfigurationHasChanged = true;
                    m_Channels[i] = ch;
                    i++;
                }
                catch (Exception ex)
                {
                    // Any failure while building a line surfaces as one configuration-file
                    // exception tagged MDSController, with the original exception passed along.
                    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "MDSController");
                }


            }
        }

        public override bool InitFromHardware()
        {

            // Returns false without touching hardware when the device is disconnected or the
            // configuration has changed.
            if (!m_DeviceMDS.IsConnected || ConfigurationHasChanged)
                return false;

            if (m_InitFromHardwareDone)
                return true;

            // Auto is sent even if the cached mode already matches. A failed switch marks the
            // configuration changed, yet the lines are still initialized and the method returns
            // false.
            bool ret = SetControlModeCmd(MTBAOTFControlMode.Auto, true);
            if (!ret)
            {
                this.ConfigurationHasChanged = true;
            }

            for (int i = 0; i < m_Channels.Length; i++)
            {
                m_Channels[i].InitFromHardware();
            }

            // All lines are initialized before any is switched off, and only lines that report
            // themselves available are switched off.
            for (int i = 0; i < m_Channels.Length; i++)
            {
                if (m_Channels[i].IsAvailable)
                    m_Channels[i].SetOnOff(MTBOnOff.Off);
            }

            // The flag is set even after a failed mode switch. In that case
            // ConfigurationHasChanged is now true, so the next call still returns false at the
            // first check.
            m_InitFromHardwareDone = true;

            return ret;
        }

        private bool SetControlModeCmd(MTBAOTFControlMode controlMode, bool forced)
        {
            // Auto is sent as i0, and any other mode as i1.
            string cmd = "";
            if (controlMode == MTBAOTFControlMode.Auto)
            {
                cmd = "i0";
            }
            else
            {
                cmd = "i1";
            }

            string response;

            bool ret = false;

            lock (m_SyncObject)
            {
                // Unless forced, a request for the mode already cached returns false without
                // sending anything.
                if (!forced)
                {
                    if (controlMode == m_ControlMode)
                    {
                        return false;
                    }
                }

                // Monitor.Wait releases m_SyncObject while waiting, which lets the asynchronous
                // path in ScanControlModeResponse update m_ControlMode and pulse.
                ret = m_DeviceMDS.SendReadNoEvents(cmd, out response);
                if (ret)
                {
                    // If the reply carries a mode, ret stays true whatever mode it reported.
                    // Otherwise the method waits up to 20 ms, then up to 20 ms more if the cached
                    // mode still differs, and the result is whether the cached mode then matches.
                    if (!ScanControlModeResponse(response, false))
                    {
                        System.Threading.Monitor.Wait(m_SyncObject, 20);
                        if (m_ControlMode != controlMode)
                        {
                            System.Threading.Monitor.Wait(m_SyncObject, 20);
                            ret = m_ControlMode == controlMode;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds IMode, then the next '&gt;', and reads the first non-blank character after it: 0
        /// means Auto, 1 means Manual, and anything else is rejected. For example, a response
        /// containing IMode&gt; 1 trims to 1 and yields Manual.
        /// </summary>
        private bool ScanControlModeResponse(string response, bool bAsync)
        {

            if (response == null)
                return false;

            int idx = response.IndexOf("IMode");
            if (idx < 0)
                return false;

            idx = response.IndexOf('>',idx);
            if (idx < 0)
                return false;


            // At least one character must follow the '>'.
            if (response.Length < idx + 2)
                return false;

            string numStr = response.Substring(idx + 1).Trim();

            // A remainder made only of whitespace trims to empty and is rejected here.
            if (numStr == null || numStr.Length < 1)
                return false;

            numStr = numStr.Substring(0, 1);
            int value;

            if (int.TryParse(numStr, out value) && (value == 0 || value == 1))
            {
                // The cached mode is updated and listeners are notified only on a real change, and
                // the handlers run while m_SyncObject is held. The method returns true for any
                // valid digit, changed or not.
                lock (m_SyncObject)
                {
                    MTBAOTFControlMode controlMode = value == 0 ? MTBAOTFControlMode.Auto : MTBAOTFControlMode.Manual;
                    if (controlMode != m_ControlMode)
                    {
                        m_ControlMode = controlMode;
                        OnControlModeChanged(controlMode);
                    }
                    // Only asynchronous reports pulse the monitor, waking a SetControlModeCmd call
                    // that is waiting for the mode.
                    if (bAsync)
                        System.Threading.Monitor.PulseAll(m_SyncObject);

                    return true;
                }
            }
            else
                return false;

        }

        /// <summary>
        /// Takes the single character after the first 'l' as a line id. It hands the response to
        /// the first available line whose MDSLineId matches and returns that line's result. For
        /// example, with a 2 after the l, the line with MDSLineId 2 parses it. A non-digit, no
        /// match or no lines gives false.
        /// </summary>
        public bool ScanChannelStatusResponse(string response)
        {
            int idx = response.IndexOf('l');
            if (idx < 0)
                return false;

            string statusStr = response.Substring(idx + 1, 1);

            int status = 0;
            if (!int.TryParse(statusStr, out status))
                return false;

            if (m_Channels != null)
            {
                for (int i = 0; i < m_Channels.Length; i++)
                {
                    if (status == m_Channels[i].MDSLineId && m_Channels[i].IsAvailable)
                    {
                        return m_Channels[i].ScanResponse(response, true);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Empty responses are dropped. A response that parses as a control mode is not also
        /// offered to the lines.
        /// </summary>
        public void OnAsyncResponse(string response)
        {
            if (response == "")
                return;

            // check if asynchronous Control Mode response
            if (ScanControlModeResponse(response, true))
                return;

            ScanChannelStatusResponse(response);

        }


        private void OnControlModeChanged(MTBAOTFControlMode controlMode)
        {
            // Informiere alle Listener über das Ereignis 
            if (MTBControlModeChangedEvent != null)
            {
                MTBControlModeChangedEvent(controlMode);
            }
        }

        /// <summary>
        /// Throws NotControllable when the device is disconnected. Otherwise it returns false for
        /// the mode already cached, or else the outcome of SetControlModeCmd.
        /// </summary>
        public bool SetControlMode(MTBAOTFControlMode controlMode)
        {
            if (!m_DeviceMDS.IsConnected)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            bool ret = SetControlModeCmd(controlMode, false);


            return ret;
        }

        /// <summary>
        /// Returns the last mode parsed from a device response, or Manual before any was parsed,
        /// without querying the hardware.
        /// </summary>
        public MTBAOTFControlMode ControlMode
        {
            get
            {
                if (!m_DeviceMDS.IsConnected)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                return m_ControlMode;
            }
        }

        /// <summary>
        /// Raised from ScanControlModeResponse, with m_SyncObject held, each time a parsed mode
        /// differs from the cached one.
        /// </summary>
        public event MTBAOTFControlModeChangedHandler MTBControlModeChangedEvent;


        #endregion public methods

        /// <summary>
        /// Each line is disposed and its slot cleared. The array reference is dropped and the base
        /// disposed in finally, even if a line's Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {

                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose - MTBCtrlControllerMDS");
                }
                if (m_Channels != null)
                {
                    for (int i = 0; i < m_Channels.Length; i++)
                    {
                        m_Channels[i].Dispose();
                        m_Channels[i] = null;
                    }
                }

            }
            finally
            {
                m_Channels = null;
                base.Dispose(disposing);
            }
        }

    }
}
