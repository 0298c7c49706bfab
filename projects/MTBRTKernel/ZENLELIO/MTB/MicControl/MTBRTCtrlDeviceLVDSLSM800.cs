/*
 * Exposes the real-time I/O objects held by RTWrapperManager as ports through IMTBRTPortDevice.
 * InitFromXML reads an SVB_Mapping section into a port-key-to-RtId table and files a config
 * request for each RtId. Once device detection is done and the configuration is unchanged, the
 * objects are added to the config XML and registered with RTWrapperManager. Each port operation
 * first looks the port key up directly in RTWrapperManager and, except in GetValueRange, falls
 * back to the RtId mapped to that key. Values are read or written according to the object's
 * concrete type, while the polling frequency is one setting shared by all ports.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBRTCtrlDeviceLVDSLSM800 : MTBRTCtrlLVDSDevice, IMTBRTPortDevice
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled by InitFromXML with PortKey text as key and RtId text as value. The indexer
        /// throws KeyNotFoundException for an unmapped key, so the fallback lookups throw for a
        /// port key that is neither an object id nor mapped.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> SvbKeyToRtIdMapping = new System.Collections.Generic.Dictionary<string, string>();

        public MTBRTCtrlDeviceLVDSLSM800(MTBCtrlRoot root) : base(root)
        {
            // Constructor values; InitDeviceFromHardware switches the name to "LSM800 Module" once
            // hardware initialisation succeeds.
            m_ApplicationVersion = 1f;
            m_ApplicationName = "LSM800";
            m_ApplicationNameDefine = "LSM800 Module";
        }

        public override void OnDeviceDetectionDoneEvent(object sender, EventArgs e)
        {
            // The RT objects are added and registered only for an unchanged configuration; with a
            // changed one this handler does nothing.
            if (!ConfigurationHasChanged)
            {
                AddRtIoObjectsConfigXML(RtObjectsNode);
                AddRtObjectsToRtWrapperManager();
            }
        }

        /// <summary>
        /// Does nothing for this device.
        /// </summary>
        public override void OnHardwareTreePrepareEvent(object sender, EventArgs e)
        {
        }

        protected override bool InitDeviceFromHardware()
        {
            // The base result decides. Version and name are overwritten only on success, otherwise
            // the constructor values remain.
            bool result = base.InitDeviceFromHardware();
            if (result)
            {
                m_ApplicationVersion = 1f;
                m_ApplicationName = "LSM800 Module";
            }
            return result;
        }

        public override void Init()
        {
            if (log.IsDebugEnabled) log.Debug("Init - MTBRTCtrlDeviceLVDSLSM800");

            base.Init();
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A null node returns before base initialisation, so neither base state nor the
            // mapping table is touched.
            if (node == null)
                return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML - MTBRTCtrlDeviceLVDSLSM800");

            base.InitFromXML(node, toCompare);

            // add configRequests for RtObjets defined in the SVBConfig
            SvbKeyToRtIdMapping.Clear();

            // The table is cleared first, so a repeated call rebuilds it instead of failing in
            // Dictionary.Add on old keys. Each child of SVB_Mapping needs RtId and PortKey
            // elements, whose InnerXml becomes the entry. A PortKey repeated within one call makes
            // Add throw ArgumentException.
            foreach (XmlNode mappingNode in node["SVB_Mapping"].ChildNodes)
            {
                if (mappingNode != null)
                {
                    string rtId = mappingNode["RtId"].InnerXml;
                    SvbKeyToRtIdMapping.Add(mappingNode["PortKey"].InnerXml, rtId);
                    // Every mapped RtId gets a config request, whether or not an object for it is
                    // found later.
                    AddRtIoObjectConfigRequest(rtId);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Exceptions from logging are swallowed so base disposal in finally always runs.
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlDeviceLSM800");
            }
            catch
            { }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public MTBRTPortPollingFrequency GetPollingFrequency(string portKey /*not used*/)
        {
            // The portKey parameter is ignored; every port reports the manager's single polling
            // frequency.
            return RTWrapperManager.PollingFrequency;
        }

        /// <summary>
        /// Lookup order is the port key as object id, then its mapped RtId. Example: key "P1"
        /// unknown to the manager but mapped to "R5" reads object R5. Returns null when no object
        /// is found or its type is none of trigger, DAC, switch or ADC.
        /// </summary>
        public object GetPortValue(string portKey)
        {
            object retVal = null;

            MTBRTCtrlRTWrapperManager.RtIoObject svbRtIoObject = RTWrapperManager.GetRtIoObject(portKey);
            if (svbRtIoObject == null)
            {
                string rtId = SvbKeyToRtIdMapping[portKey];
                svbRtIoObject = RTWrapperManager.GetRtIoObject(rtId);
            }

            if (svbRtIoObject != null)
            {
                if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
                    retVal = (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value;
                else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoDac)
                    retVal = (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoDac).Value;
                else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
                    retVal = (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value;
                else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoAdc)
                    retVal = (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoAdc).Value;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up portKey only directly, with no mapping fallback. Both out values start null.
        /// Only DAC and ADC objects fill them and return true; any other or missing object returns
        /// false.
        /// </summary>
        public bool GetValueRange(string portKey, out object minValue, out object maxValue)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject svbRtIoObject = RTWrapperManager.GetRtIoObject(portKey);
            object retVal1 = null;
            maxValue = null;
            minValue = retVal1;

            retVal1 = null;
            maxValue = null;
            minValue = retVal1;

            if (svbRtIoObject == null)
                return false;

            if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoDac)
            {
                MTBRTCtrlRTWrapperManager.RtIoDac retVal = svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoDac;
                minValue = retVal.MinValue;
                maxValue = retVal.MaxValue;
            }
            else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoAdc)
            {
                MTBRTCtrlRTWrapperManager.RtIoAdc retVal = svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoAdc;
                minValue = retVal.MinValue;
                maxValue = retVal.MaxValue;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Uses the same two-step lookup as GetPortValue and returns false when no object is found.
        /// </summary>
        public bool GetThrowEventsDuringTriggeredExperiments(string portKey)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject svbRtIoObject = RTWrapperManager.GetRtIoObject(portKey);
            if (svbRtIoObject == null)
            {
                string rtId = SvbKeyToRtIdMapping[portKey];
                svbRtIoObject = RTWrapperManager.GetRtIoObject(rtId);
            }

            if (svbRtIoObject == null)
                return false;

            return svbRtIoObject.ThrowEventsDuringTriggeredExperiments;
        }

        /// <summary>
        /// Changes the frequency for every port of this device and always reports success.
        /// </summary>
        public bool SetPollingFrequency(string portKey /*not used*/, MTBRTPortPollingFrequency newValue)
        {
            RTWrapperManager.PollingFrequency = newValue;
            return true;
        }

        public bool SetPortValue(string portKey, object newValue)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject svbRtIoObject = RTWrapperManager.GetRtIoObject(portKey);
            if (svbRtIoObject == null)
            {
                string rtId = SvbKeyToRtIdMapping[portKey];
                svbRtIoObject = RTWrapperManager.GetRtIoObject(rtId);
            }

            if (svbRtIoObject != null)
            {
                if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
                {
                    (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value = Convert.ToBoolean(newValue);
                    return true;
                }
                else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
                {
                    (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value = Convert.ToBoolean(newValue);
                    return true;
                }
                else if (svbRtIoObject is MTBRTCtrlRTWrapperManager.RtIoDac)
                {
                    (svbRtIoObject as MTBRTCtrlRTWrapperManager.RtIoDac).Value = Convert.ToDouble(newValue);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// portKey drives the same two-step lookup as the other port methods. The flag is set on
        /// the found object, and false is returned when there is none.
        /// </summary>
        public bool SetThrowEventsDuringTriggeredExperiments(string portKey /*not used*/, bool newValue)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject svbRtIoObject = RTWrapperManager.GetRtIoObject(portKey);
            if (svbRtIoObject == null)
            {
                string rtId = SvbKeyToRtIdMapping[portKey];
                svbRtIoObject = RTWrapperManager.GetRtIoObject(rtId);
            }

            if (svbRtIoObject == null)
                return false;

            svbRtIoObject.ThrowEventsDuringTriggeredExperiments = newValue;

            return true;
        }
    }
}
