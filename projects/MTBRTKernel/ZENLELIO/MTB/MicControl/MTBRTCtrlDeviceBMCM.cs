using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

// Import the rtserver.tlb file in the Solution Explorer and use the namespace defined there
using Interop.RTServerLib;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Implements the class beeing responsible of unique device identification & connection-
    /// establishment
    /// </summary>
    internal class MTBRTCtrlDeviceBMCM : MTBRTCtrlRTServerDevice, IMTBRTPortDevice
    {
        /// <summary>
        /// The logger of this class
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The mapping of pollfrequency (enum) to the real rtserver pollfrequency (enum)
        /// </summary>
        private static Dictionary<ZiIOChannelPollingFrequency, MTBRTPortPollingFrequency> m_PollingFrequencys =
            new Dictionary<ZiIOChannelPollingFrequency, MTBRTPortPollingFrequency>();

        private ZiIOChannelsManager m_IOChannelsManager;
        private MTBRTCtrlPortsController m_Controller;

        /// <summary>
        /// Returned as a constant because, as the remark says, it is needed before the realtime
        /// server is initialised, so it must not depend on anything set up in the constructor or in
        /// Init.
        /// </summary>
        public override long NeededRTServerInitFlags
        {
            get
            {
                // Remark: This flags need to be set before RTSERVER.Init()!
                return 13L;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MTBRTCtrlDeviceBMCM( MTBCtrlRoot root )
            : base( root )
        {
            m_IsCan29 = false;
            m_ApplicationNameDefine = "BMCM";

            // The table is static and shared by every instance, so only the first instance fills
            // it. Without the Count check, a second instance would call Add with existing keys and
            // Dictionary would throw ArgumentException.
            if (m_PollingFrequencys.Count < 1)
            {
                // Each server value maps to exactly one port value, so the reverse search in
                // ConvertMTBRTPollingFrequencyToRTServerPollingFrequency finds at most one match.
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyOff, MTBRTPortPollingFrequency.Off);
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencySlow, MTBRTPortPollingFrequency.Low);
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyNormal, MTBRTPortPollingFrequency.Normal);
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyFast, MTBRTPortPollingFrequency.High);
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyRealtime, MTBRTPortPollingFrequency.High);
                m_PollingFrequencys.Add(ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyUnknown, MTBRTPortPollingFrequency.Unknown);
            }
        }

        public ZiIOChannelsManager IOChannelManager
        {
            get
            {
                return m_IOChannelsManager;
            }
        }

        #region Polling frequencys
        /// <summary>
        /// This translates the MTB polling frequency to the rtserver polling frequency
        /// </summary>
        /// <returns></returns>
        private static ZiIOChannelPollingFrequency ConvertMTBRTPollingFrequencyToRTServerPollingFrequency( MTBRTPortPollingFrequency frequency)
        {
            // This is a reverse lookup by value over six entries. A frequency not present in the
            // table falls through to Unknown, which SetPollingFrequency treats as a failure.
            foreach(KeyValuePair<ZiIOChannelPollingFrequency,MTBRTPortPollingFrequency> kvp in m_PollingFrequencys)
            {
                if ( kvp.Value == frequency )
                    return kvp.Key;
            }

            return ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyUnknown;
        }

        /// <summary>
        /// This translates the rtserver polling frequency to the mtb polling frequency
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        private static MTBRTPortPollingFrequency ConvertRTServerPollingFrequencyToMTBRTPollingFrequency(ZiIOChannelPollingFrequency frequency)
        {
            // TryGetValue sets resultValue to default(MTBRTPortPollingFrequency) when the key is
            // missing. On a miss the result is therefore that default, not the Unknown assigned
            // here. A miss only happens for numeric values outside the six mapped members.
            MTBRTPortPollingFrequency resultValue = MTBRTPortPollingFrequency.Unknown;
            m_PollingFrequencys.TryGetValue(frequency, out resultValue);
            return resultValue;
        }
        #endregion

        #region IMTBRTPortDevice Members

        /// <summary>
        /// False means only that no channel manager is set. True does not show that the channel
        /// accepted the value.
        /// </summary>
        bool IMTBRTPortDevice.SetPortValue( string portKey, object newValue )
        {
            if ( null != m_IOChannelsManager )
            {
                m_IOChannelsManager.SetChannelValue( portKey, newValue );
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns the value of the passed port key and device.
        /// </summary>
        /// <param name="portKey"></param>
        /// <returns></returns>
        object IMTBRTPortDevice.GetPortValue( string portKey )
        {
            // Null is returned both when no channel manager is set and when the manager itself
            // yields null, so callers cannot tell the two cases apart.
            object resValue = null;

            // if we are not online, we won't update the port
            if (null != m_IOChannelsManager)
            {
                resValue = m_IOChannelsManager.GetChannelValue(portKey);
            }

            return resValue;
        }

        /// <summary>
        /// Returns the minimal and the maximal value of the passed port key range
        /// </summary>
        /// <param name="portKey">the port key</param>
        /// <param name="minValue">returns the minimum value</param>
        /// <param name="maxValue">returns the maximum value</param>
        /// <returns></returns>
        public bool GetValueRange( string portKey, out object minValue, out object maxValue)
        {
            // Both out parameters must be assigned on every return path, including the two early
            // false returns.
            minValue = maxValue = null;

            if (null == m_IOChannelsManager)
                return false;

            IZiIOChannel toCheck = m_IOChannelsManager.GetChannelFromKey(portKey);

            if (toCheck == null)
                return false;

            minValue = toCheck.MinValue;
            maxValue = toCheck.MaxValue;

            return true;
        }

        /// <summary>
        /// Sets the polling frequency of the passed port key and device.
        /// The polling frequency will be ignored by some devices.
        /// </summary>
        /// <param name="portKey"></param>
        /// <param name="newValue">The frequency as a value of the MTBRTPortPollingFrequency enumeration</param>
        /// <returns></returns>
        public bool SetPollingFrequency( string portKey, MTBRTPortPollingFrequency newValue)
        {
            // Unlike GetValueRange, a missing manager or an unknown key throws here instead of
            // returning false. Only a frequency that cannot be converted gives false.
            if (null == m_IOChannelsManager)
            {
                log.Error("SetPollingFrequency(\"" + portKey + "\") failed because port manager == null!");
                throw (new MTBException("Device \"" + Name + "\" : port manager is not set yet!", MTBExceptionCode.InternalError));
            }

            IZiIOChannel toCheck = m_IOChannelsManager.GetChannelFromKey(portKey);

            if (null == toCheck)
            {
                log.Error("SetPollingFrequency(\"" + portKey + "\") failed because port key is unknown!");
                throw (new MTBException("Device \"" + Name + "\" : port key \"" + portKey + "\" is not known!", MTBExceptionCode.InternalError));
            }

            ZiIOChannelPollingFrequency pollingFrequency = ConvertMTBRTPollingFrequencyToRTServerPollingFrequency(newValue);
            
            // Unknown is refused, so a channel can never be set to Unknown through this method.
            // Values absent from the table are refused too.
            if (ZiIOChannelPollingFrequency.ziIOChannelPollingFrequencyUnknown == pollingFrequency)
            {
                log.Error("SetPollingFrequency(\"" + portKey + "\", \"" + newValue + "\") failed to convert frequency!");
                return false;
            }

            toCheck.PollingFrequency = (ZiIOChannelPollingFrequency)pollingFrequency;


            return true;
        }

        /// <summary>
        /// Gets the polling frequency of the passed port key and device.
        /// </summary>
        /// <param name="portKey"></param>
        /// <returns>The frequency as a value of the MTBRTPortPollingFrequency enumeration</returns>
        public MTBRTPortPollingFrequency GetPollingFrequency( string portKey)
        {
            // This method throws, while GetValueRange returns false, so callers must be prepared
            // for an MTBException when the manager is missing or the key is unknown.
            if (null == m_IOChannelsManager)
            {
                log.Error("GetPollingFrequency(\"" + portKey + "\") failed because port manager == null!");
                throw (new MTBException("Device \"" + Name + "\" : port manager is not set yet!", MTBExceptionCode.InternalError));
            }

            IZiIOChannel toCheck = m_IOChannelsManager.GetChannelFromKey(portKey);

            if (null == toCheck)
            {
                log.Error("GetPollingFrequency(\"" + portKey + "\") failed because port key is unknown!");
                throw (new MTBException("Device \"" + Name + "\" : port key \"" + portKey + "\" is not known!", MTBExceptionCode.InternalError));
            }
    
            MTBRTPortPollingFrequency pollingFrequency = ConvertRTServerPollingFrequencyToMTBRTPollingFrequency(toCheck.PollingFrequency);

            return pollingFrequency;
        }

        /// <summary>
        /// Sets the ThrowEventsDuringTriggeredExperiments property of the passed port key and device.
        /// </summary>
        /// <param name="portKey"></param>
        /// <returns></returns>
        public bool SetThrowEventsDuringTriggeredExperiments( string portKey, bool newValue )
        {
            if (null == m_IOChannelsManager)
            {
                log.Error("SetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") failed because port manager == null!");
                throw (new MTBException("Device \"" + Name + "\" : port manager is not set yet!", MTBExceptionCode.InternalError));
            }

            IZiIOChannel toCheck =  m_IOChannelsManager.GetChannelFromKey(portKey);

            if (null == toCheck)
            {
                log.Error("SetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") failed because port key is unknown!");
                throw (new MTBException("Device \"" + Name + "\" : port key \"" + portKey + "\" is not known!", MTBExceptionCode.InternalError));
            }


            // The exception is logged with the port key and then rethrown unchanged, so the caller
            // still sees the original COM failure.
            try
            {
                toCheck.ThrowEventsDuringProtocol = newValue;
                return true;
            }
            catch ( Exception e )
            {
                log.Error("SetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") caused exception: \"" + e.Message + "\"!",e);
                throw;
            }
        }

        /// <summary>
        /// Gets the ThrowEventsDuringTriggeredExperiments property of the passed port key and device.
        /// </summary>
        /// <param name="portKey"></param>
        /// <returns></returns>
        public bool GetThrowEventsDuringTriggeredExperiments( string portKey)
        {
            if ( null == m_IOChannelsManager )
            {
                log.Error("GetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") failed because port manager == null!");
                throw (new MTBException("Device \"" + Name + "\" : port manager is not set yet!", MTBExceptionCode.InternalError));
            }

            IZiIOChannel toCheck = m_IOChannelsManager.GetChannelFromKey(portKey);

            if (null == toCheck)
            {
                log.Error("GetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") failed because port key is unknown!");
                throw (new MTBException("Device \"" + Name + "\" : port key \"" + portKey + "\" is not known!", MTBExceptionCode.InternalError));
            }

            try
            {
                return toCheck.ThrowEventsDuringProtocol;
            }
            catch (Exception e)
            {
                log.Error("GetThrowEventsDuringTriggeredExperiments(\"" + portKey + "\") caused exception: \"" + e.Message + "\"!", e);
                throw;
            }
        }

        /// <summary>
        /// Will be called if one of the watched values has been changed.
        /// </summary>
        private void OnValuesChanged( object data )
        {
            if (log.IsDebugEnabled == true)
            {
                log.Debug("OnValuesChanged - MTBRTCtrlDeviceBMCM");
            }

            try
            {
                // check data
                IZiIOChannelsUpdateInfo newUpdates = (IZiIOChannelsUpdateInfo)data;
                // A null argument stays null through the cast and is ignored. An object of another
                // type throws InvalidCastException, which is caught and logged below.
                if (null != newUpdates)
                {
                    // retrieve all updated values
                    int toUpdateCount = newUpdates.Count;
                    // One timestamp in UTC ticks, boxed as a long, is shared by every entry in the
                    // batch, so all changes from a single event carry the same time.
                    object newTimestamp = DateTime.UtcNow.Ticks;
                    for (int indexToUpdate = 0; indexToUpdate < toUpdateCount; indexToUpdate++)
                    {
                        string portKey = null;
                        object newValue = null;

                        newUpdates.GetInfo(indexToUpdate, ref portKey, ref newValue);
                        // Entries with a null key or a null value are skipped silently. Only the
                        // remaining entries reach the controller.
                        if ((portKey != null) && (newValue != null))
                        {
                            if (log.IsDebugEnabled == true)
                            {
                                log.Debug("MTBRTCtrlDeviceBMCM::OnValueChanged(): port '" + portKey + "' has changed to '" + newValue + "'.");
                            }

                            // m_Controller is assigned in Init, so any changes that arrive before
                            // Init are logged but not forwarded.
                            if (null != m_Controller)
                            {
                                ((IMTBRTPortControllerManagement)m_Controller).OnValueChanged(portKey, newValue, newTimestamp);
                            }
                        }
                    }
                }
            }
            catch (Exception overallEx)
            {
                // Every exception is caught here, not only COMException, so nothing propagates
                // back into the event source. One failing entry drops the rest of its batch.
                log.Error("OnValuesChanged(): COMException caused: " + overallEx.Message, overallEx);
            }
        }
        #endregion

        /// <summary>
        /// Initializes the device from the passed definition xml node
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(XmlNode node,MTBCtrlIdent toCompare)
        {
            // With a null node the base initialisation is skipped entirely, not just the logging.
            if (null == node) // Check values
                return;

            if (log.IsDebugEnabled == true)
            {
                log.Debug("InitFromXML - MTBRTCtrlDeviceBMCM");
            }

            // Call default method
            base.InitFromXML(node, toCompare);
        }

        /// <summary>
        /// Initializes the device (components run into <see cref="MTBCtrlBase.Init()"/>
        /// </summary>
        public override void Init()
        {
            if (log.IsDebugEnabled == true)
            {
                log.Debug("Init - MTBRTCtrlDeviceBMCM");
            }

            // Set association with assigned component
            m_Controller = (MTBRTCtrlPortsController)GetComponentFullConfig("MTBRTPortsController");

            // The controller is checked before base.Init runs, so a configuration without a ports
            // controller stops initialisation before the parent does any work.
            if (null == m_Controller)
            {
                // Caution: do not localize config strings
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, "Device \"" + Name + "\" : Component \"MTBRTPortsController\" missing");
            }

            // Call parent initialization
            base.Init();

            // the RT server is connected by base.Init(): take its io channels and follow their values
            m_IOChannelsManager = RTServer != null ? RTServer.IOChannelsManager : null;
            if (null != m_IOChannelsManager)
            {
                m_IOChannelsManager.ValuesChanged += OnValuesChanged;
            }

        }

        /// <summary>
        /// Initializes the device from the hardware (connection to RTServer)
        /// </summary>
        /// <returns></returns>
        // Remark: should throw MTBExceptions only
        // This is called after init: EventInit
        public override bool InitFromHardware()
        {
            // This stays false on every path that does not reach base.InitFromHardware, and false
            // marks the configuration as changed below.
            bool bRes = false;

            if (log.IsDebugEnabled == true)
            {
                log.Debug("InitFromHardware - MTBRTCtrlDeviceBMCM");
            }

            // 1. check if we allready configured the io-channels-manager
            if (null != m_IOChannelsManager)
            {
                // Connect requested
                if (m_IOChannelsManager.HasIoCardWithKey("PCIBase1000"))
                {
                    //... calc the IO-Card version overwrite the Rtserver data
                    // Hide RtserverData
                    m_ApplicationName = "BMCM IO Card" ;
                    // These fixed identification values replace whatever the realtime server
                    // reported, and they are set before any port is registered.
                    m_ApplicationVersionString = "1.0";
                    m_ApplicationVersion = (float)1.0;
                    m_ApplicationNameDefine = "BMCM";
                    m_ApplicationDateString = "01.01.1980";
                    m_BiosName = "No bios name";
                    m_BiosVersionString = "1.0";
                    m_BiosVersion = (float)1.0;
                    m_BiosDateString = "01.01.1980";

                    // 3. Add relevant ports
                    // 3a. digital out
                    string[] inKeys = m_IOChannelsManager.GetAllChannelKeysOfType(ZiIOChannelType.ziIOChannelTypeDigitalOut);
                    // Empty keys are skipped. For every channel type, the last AddPort argument is
                    // false for output channels and true for input channels.
                    foreach (string key in inKeys)
                    {
                        if (key != string.Empty)
                            ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, key, false);
                    }
                    // 3b. digital in
                    string[] outKeys = m_IOChannelsManager.GetAllChannelKeysOfType(ZiIOChannelType.ziIOChannelTypeDigitalIn);
                    foreach (string key in outKeys)
                    {
                        if (key != string.Empty)
                            ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, key, true);
                    }
                    // 3c. analog out
                    string[] analogOutKeys = m_IOChannelsManager.GetAllChannelKeysOfType(ZiIOChannelType.ziIOChannelTypeAnalogOut);
                    foreach (string key in analogOutKeys)
                    {
                        if (key != string.Empty)
                            ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Analog, key, false);
                    }
                    // 3d. analog in
                    string[] analogInKeys = m_IOChannelsManager.GetAllChannelKeysOfType(ZiIOChannelType.ziIOChannelTypeAnalogIn);
                    // The multi-channel digital types are never queried, so they are never
                    // registered as ports.
                    foreach (string key in analogInKeys)
                    {
                        if (key != string.Empty)
                            ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Analog, key, true);
                    }

                    // initialization path over this call
                    bRes = base.InitFromHardware();

                    // Every port is added before base.InitFromHardware runs, so the base
                    // initialisation always sees the full port list.
                    if (!bRes)
                    {
                        log.Error("base.Connect() failed!");
                    }
                }
                else
                {
                    log.Error("this.RTServer does not provide a i/o card named \"PCIBase1000\"!");
                }
            }
            else
            {
                log.Error("m_IOChannelsManager == null!");
            }

            // Any failure sets ConfigurationHasChanged, whether the manager is missing, the card
            // key is absent or the base initialisation fails.
            if (false == bRes)
            {
                ConfigurationHasChanged = true;
            }

            return bRes;
        }

        /// <summary>
        /// Called upon dispose per MTBCtrlBase-derived object
        /// </summary>
        /// <param name="disposing">Specifies whether called from Dispose or Finalize</param>
        /// <remarks>FOR MORE DETAILED INFORMATION PLEASE SEE <seealso cref="MTBCtrlBase.Dispose( bool )"/></remarks>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose is called in the finally block, so a failure while logging can never
            // skip releasing the base resources.
            try
            {
                if (log.IsDebugEnabled == true)
                {
                    log.Debug("Dispose - MTBRTCtrlDeviceBMCM");
                }
            }
            catch ( Exception ex )
            {
                log.Error("MTBRTCtrlDeviceBMCM::Dispose() caused exception: '" + ex.Message + "'!", ex);
            }
            finally
            {
                // release unmanaged resources
                base.Dispose(disposing);
            }
        }

    } // class
} // namespace
