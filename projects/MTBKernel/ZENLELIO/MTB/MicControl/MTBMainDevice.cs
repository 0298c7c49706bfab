using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the main device of the microscpes based on the DistanceScanner base.
    /// </summary>
    public class MTBCtrlMainDeviceScanner : MTBCtrlCan29Device {

        /// <summary>
        /// Number of Scanned Slides
        /// </summary>
        protected uint m_NumOfScannedSlides;

        /// <summary>
        /// Componentnames with Statistics log used for XML-file.
        /// </summary>
        protected Dictionary<ushort, string> m_StatisticsDeviceNames = new Dictionary<ushort, string>();

        /// <summary>
        /// Defines a statistic parameter.
        /// </summary>
        protected struct StatisticsParameter
        {
            /// <summary>
            /// These fields are filled from fixed byte offsets in one statistics record: address 0,
            /// ID 1, serial 2-9, current flag 10, parameter ID 11, value 12, limit 16, description
            /// from 20.
            /// </summary>
            public byte DeviceCanAddress;
            public byte DeviceID;
            public ulong DeviceSerial;
            public bool IsCurrentParameter;
            public byte ParameterID;
            public uint ParameterValue;
            public uint ParameterLimit;
            public string ParameterDescription;
        }

        /// <summary>
        /// Defines a spare part exchange situation.
        /// </summary>
        protected struct SparePartExchange
        {
            public string Date;
            public string OrderNumber;
        }

        /// <summary>
        /// Defines a firmware update situation.
        /// </summary>
        protected struct FirmwareUpdate {
            public string Date;
            public byte CanAddress;
            public string FWVersion;
        }

        /// <summary>
        /// Constructs the scanner main device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlMainDeviceScanner(MTBCtrlRoot root) : base(root) {
        }

        /// <summary>
        /// Read all needed information from the XML-Node.
        /// </summary>
        /// <param name="node">XML-node which contains all hardware information for this component.</param>
        /// <param name="toCompare">Component with which this component shall be compared.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare) {
            base.InitFromXML(node, toCompare);

            // The CAN BIOS node address is set after the base has read the XML, so this value
            // overrides any configured one.
            m_CanBIOSNodeAddress = 21;          //0x15 (main device/nosepieceis controller) 
        }

        /// <summary>
        /// Try to read as much as possible from hardware and go on with initialization.
        /// </summary>
        public override bool InitFromHardware() {
            if (!base.InitFromHardware()) {
                return false;
            }

            //Current date and time need to be set to the DSC (= Main Device) for a potential statistics log data evaluation
            DateTime now = System.DateTime.Now;
            // The date goes in one message (sub number 2) and the time in another (sub number 3).
            // Together they set the main controller's clock, which the statistics log relies on.
            byte[] bdata = MTBTool.ConvertCan29Data((byte)now.Month, (byte)now.Day, (ushort)now.Year);            
            // Sent to node 21 without checking for errors; an initialization that has already
            // succeeded still returns true.
            m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 21, 16, 25, 2, 2, CanProcID, bdata);

            bdata = new byte[] { (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 21, 16, 25, 2, 3, CanProcID, bdata);

            return true;
        }

        /// <summary>
        /// Get the device serial number.
        /// </summary>
        /// <returns>Device serial number.</returns>
        public override string GetSerialNumber() {
            string res = string.Empty;
            try {
                // Any read error gives an empty serial number instead of an exception.
                res = (string)ReadDescriptor(true, 0x1000, 0x30, typeof(string));
            } catch {}
            return res;
        }

        /// <summary>
        /// Reads an application info string (e.g. 7 = version) of another node; empty if it does not answer.
        /// </summary>
        protected string ReadApplicationInfoString(short canAddress, short infoNr) {
            object data;
            if (!m_CanPort.SendReadCan29Msg(canAddress, 16, 0x18, 2, infoNr, "", out data, CanProcID, 0)) {
                return string.Empty;
            }
            return MTBTool.ByteArrayToString((byte[])data);
        }

        /// <summary>
        /// Read out the statistics log data out of the DSC Main Device. 
        /// </summary>
        /// <returns>List with all read strings.</returns>
        protected List<StatisticsParameter> ReadStatisticsParameters() {
            List<StatisticsParameter> res = new List<StatisticsParameter>();
            object obj;
            // Reads the list 96 from node 25. If the read fails the result is empty, and the
            // scanned-slide count keeps its previous value.
            if (!SendReadMultipleCan29Msg(25, 16, 21, 0xa0, 96, null, out obj, m_CanProcID, 0)) {
                return res;
            }
            object[] params_ = (object[])obj;
            // The last element of the reply is never parsed as a record.
            for(int i=0;i<params_.Length-1;i++) {
                StatisticsParameter descr = new StatisticsParameter();
                descr.DeviceCanAddress = ((byte[])params_[i])[0];
                descr.DeviceID = ((byte[])params_[i])[1];
                descr.DeviceSerial = (ulong)MTBTool.ConvertCan29Data((byte[])params_[i], 2, typeof(ulong));
                descr.IsCurrentParameter = ((byte[])params_[i])[10] == 1;
                descr.ParameterID = ((byte[])params_[i])[11];
                descr.ParameterValue = (uint)MTBTool.ConvertCan29ULong((byte[])params_[i], 12);
                descr.ParameterLimit = MTBTool.ConvertCan29ULong((byte[])params_[i], 16);
                descr.ParameterDescription = MTBTool.ConvertCan29String((byte[])params_[i], 20);
                res.Add(descr);

                // Record 25/16 with parameter 4 from the current set is the one that updates the
                // scanned-slide count.
                if((descr.DeviceCanAddress == 25) && (descr.DeviceID == 16) && (descr.IsCurrentParameter) && (descr.ParameterID == 4)) {
                  m_NumOfScannedSlides = descr.ParameterValue;
                }
            }
            return res;
        }

        /// <summary>
        /// Read out the spare part exhange log data out of the DSC Main Device. 
        /// </summary>
        /// <returns>List with all read strings.</returns>
        protected List<SparePartExchange> ReadSparePartExchangeHistory() {
            List<SparePartExchange> res = new List<SparePartExchange>();
            object obj;
            // List 100 holds the spare-part history. If the read fails the result is an empty
            // list, which produces empty XML.
            if(!SendReadMultipleCan29Msg(25, 16, 21, 0xa0, 100, null, out obj, m_CanProcID, 0)) {
                return res;
            }
            object[] params_ = (object[])obj;
            for(int i = 0; i < params_.Length - 1; i++) {
                SparePartExchange sparePartExchange = new SparePartExchange();
                // Each record is a 10-character date followed by the order number.
                sparePartExchange.Date = MTBTool.ConvertCan29String((byte[])params_[i], 0, 10);
                sparePartExchange.OrderNumber = MTBTool.ConvertCan29String((byte[])params_[i], 10);
                res.Add(sparePartExchange);
            }
            return res;
        }

        /// <summary>
        /// Read out the firmware update log data out of the DSC Main Device. 
        /// </summary>
        /// <returns>List with all read strings.</returns>
        protected List<FirmwareUpdate> ReadFirmwareUpdateHistory() {
            List<FirmwareUpdate> res = new List<FirmwareUpdate>();
            object obj;
            // List 102 holds the firmware history, with the same layout as the spare-part history
            // apart from the CAN address byte at offset 10.
            if(!SendReadMultipleCan29Msg(25, 16, 21, 0xa0, 102, null, out obj, m_CanProcID, 0)) {
                return res;
            }
            object[] params_ = (object[])obj;
            for(int i = 0; i < params_.Length - 1; i++) {
                FirmwareUpdate firmwareUpdate = new FirmwareUpdate();
                firmwareUpdate.Date = MTBTool.ConvertCan29String((byte[])params_[i], 0, 10);
                firmwareUpdate.CanAddress = ((byte[])params_[i])[10];
                firmwareUpdate.FWVersion = MTBTool.ConvertCan29String((byte[])params_[i], 11);
                res.Add(firmwareUpdate);
            }
            return res;
        }

        /// <summary>
        /// Get ComponenList xml string.
        /// </summary>
        /// <returns>Component list as xml string.</returns>
        public override string GetGeneralInfoXML() {
            StringBuilder xml = new StringBuilder();

            xml.AppendFormat("<GeneralInfo InstrumentSerialNumber='{0}' InstrumentName='{1}'>",
                GetSerialNumber(), Name);
            // Zero until ReadStatisticsParameters has run at least once.
            xml.AppendFormat("<ScannedSlides>{0}</ScannedSlides>", m_NumOfScannedSlides);
            xml.Append("</GeneralInfo>");

            // A second, empty GeneralInfo block is always appended after the real one.
            xml.Append("<GeneralInfo InstrumentSerialNumber='' InstrumentName=''>");
            xml.Append("<ScannedSlides/>");
            xml.Append("</GeneralInfo>");

            return xml.ToString();
        }

        /// <summary>
        /// Get ComponenList xml string.
        /// </summary>
        /// <returns>Component list as xml string.</returns>
        public override string GetComponentInfoXML() {
            List<StatisticsParameter> statisticsParams = ReadStatisticsParameters();
            if (statisticsParams == null || statisticsParams.Count == 0) {
                // When there are no statistics, the component XML is an empty string rather than
                // an empty element.
                return string.Empty;
            }

            XmlDocument doc = new XmlDocument();
            // The document element is needed only to build and look up the Component nodes; only
            // its inner XML is returned.
            doc.LoadXml("<Components" + "></Components" + ">");

            Dictionary<byte, string> versions = new Dictionary<byte, string>();

            XmlNode compform = null;
            XmlElement elemSt = null;

            foreach(StatisticsParameter statisticsParam in statisticsParams) {
                //Find component name for CAN-Node and DeviceID.
                string componentName = string.Empty;
                // The key packs the CAN address into the high byte and the device ID into the low
                // byte; for example, address 0x26 with ID 0x00 gives 0x2600, which maps to "X Scan
                // Table".
                if (m_StatisticsDeviceNames.ContainsKey((ushort)(statisticsParam.DeviceCanAddress * 256 + statisticsParam.DeviceID))) {
                    componentName = m_StatisticsDeviceNames[(ushort)(statisticsParam.DeviceCanAddress * 256 + statisticsParam.DeviceID)];
                } else {
                    // An unknown pair gets a synthetic name, for example "(CAN addr.: 0x19/DevId:
                    // 0x30)".
                    componentName = "(CAN addr.: 0x" + statisticsParam.DeviceCanAddress.ToString("X2") + "/DevId: 0x" + statisticsParam.DeviceID.ToString("X2") + ")";
                }

                // Records with the same name and device ID are grouped under one Component
                // element, so each component is written only once.
                compform = doc.SelectSingleNode(string.Format("/Components/Component[@ComponentName='{0}'" + " and " +
                    "DeviceID='0x{1:X2}']", componentName, statisticsParam.DeviceID));
                if (compform == null) {
                    //Component tag
                    elemSt = doc.CreateElement("Component");
                    elemSt.SetAttribute("ComponentName", componentName);
                    doc["Components"].AppendChild(elemSt);
                    compform = elemSt;
                   
                    //Address
                    elemSt = doc.CreateElement("CANAddress");
                    elemSt.InnerXml = string.Format("0x{0:X2}", statisticsParam.DeviceCanAddress);
                    compform.AppendChild(elemSt);

                    //DeviceID
                    elemSt = doc.CreateElement("DeviceID");
                    elemSt.InnerXml = string.Format("0x{0:X2}", statisticsParam.DeviceID);
                    compform.AppendChild(elemSt);

                    //Firmware
                    string version;
                    // The firmware version is read at most once per CAN address, even when several
                    // device IDs share that node.
                    if (versions.ContainsKey(statisticsParam.DeviceCanAddress)) {
                        version = versions[statisticsParam.DeviceCanAddress];
                    } else {
                        version = ReadApplicationInfoString((short)statisticsParam.DeviceCanAddress, 7);
                        versions.Add(statisticsParam.DeviceCanAddress, version);
                    }
                    elemSt = doc.CreateElement("FirmwareVersion");
                    elemSt.InnerXml = version;
                    compform.AppendChild(elemSt);
                }

                //current parameters need to be differentiated from exchanged component parameters (parameters exist 
                //beside the current once due another component has been used for a while between) 
                if (statisticsParam.IsCurrentParameter) {
                    XmlElement elemCurrent = doc.CreateElement("StatisticsInfoCurrent");
                    elemCurrent.SetAttribute("Description", statisticsParam.ParameterDescription);
                    compform.AppendChild(elemCurrent);

                    elemSt = doc.CreateElement("StatisticsInfoCurrentSerial");
                    elemSt.InnerXml = statisticsParam.DeviceSerial.ToString();
                    elemCurrent.AppendChild(elemSt);

                    elemSt = doc.CreateElement("StatisticsInfoCurrentValue");
                    elemSt.InnerXml = statisticsParam.ParameterValue.ToString();
                    elemCurrent.AppendChild(elemSt);

                    elemSt = doc.CreateElement("StatisticsInfoCurrentMaxValue");
                    // A limit of 0xFFFFFFFF means there is no limit, so the element is written
                    // empty.
                    if (statisticsParam.ParameterLimit != 0xFFFFFFFF) {
                        elemSt.InnerXml = statisticsParam.ParameterLimit.ToString();    //-1 if invalid
                    }
                    elemCurrent.AppendChild(elemSt);
                } else {
                    XmlElement elemEx = doc.CreateElement("StatisticsInfoExchanged");
                    elemEx.SetAttribute("Description", statisticsParam.ParameterDescription);
                    compform.AppendChild(elemEx);

                    elemSt = doc.CreateElement("StatisticsInfoExchangedSerial");
                    elemSt.InnerXml = statisticsParam.DeviceSerial.ToString();
                    elemEx.AppendChild(elemSt);

                    elemSt = doc.CreateElement("StatisticsInfoExchangedValue");
                    elemSt.InnerXml = statisticsParam.ParameterValue.ToString();
                    elemEx.AppendChild(elemSt);

                    elemSt = doc.CreateElement("StatisticsInfoExchangedMaxValue");
                    if (statisticsParam.ParameterLimit != 0xFFFFFFFF) {
                        elemSt.InnerXml = statisticsParam.ParameterLimit.ToString();    //-1 if invalid
                    }
                    elemEx.AppendChild(elemSt);
                }
            }

            // Returns only the Component elements, without the Components wrapper.
            return doc["Components"].InnerXml;
        }

        /// <summary>
        /// Get spare part exchange history xml string.
        /// </summary>
        /// <returns>Spare part exchange history as xml string.</returns>
        public override string GetSparePartExchangeHistoryXML() {
            List<SparePartExchange> readHistory = ReadSparePartExchangeHistory();

            StringBuilder xml = new StringBuilder();

            foreach(SparePartExchange history in readHistory) {
                xml.Append("<SparePartExchange>");
                xml.AppendFormat("<SparePartExchangeDate>{0}</SparePartExchangeDate>", history.Date);
                xml.AppendFormat("<ID>{0}</ID>", history.OrderNumber);
                xml.Append("</SparePartExchange>");
            }
                   
            return xml.ToString();
        }

        /// <summary>
        /// Get firmware update history xml string.
        /// </summary>
        /// <returns>Firmware update history as xml string.</returns>
        public override string GetFirmwareUpdateHistoryXML() {
            List<FirmwareUpdate> readHistory = ReadFirmwareUpdateHistory();

            StringBuilder xml = new StringBuilder();

            foreach(FirmwareUpdate history in readHistory) {
                xml.Append("<FirmwareUpdate>");
                xml.AppendFormat("<FirmwareUpdateDate>{0}</FirmwareUpdateDate>", history.Date);
                xml.AppendFormat("<CANAddress>0x{0:X2}</CANAddress>", history.CanAddress);
                xml.AppendFormat("<Version>{0}</Version>", history.FWVersion);
                xml.Append("</FirmwareUpdate>");
            }

            return xml.ToString();
        }
    }

    public class MTBCtrlMainDevicePollux : MTBCtrlMainDeviceScanner {
        /// <summary>
        /// Constructs the main device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlMainDevicePollux(MTBCtrlRoot root) : base(root) {
            // Device name tag used to identify this device type.
            m_ApplicationNameDefine = "AMP";

            //For XML-output identical to XE
            m_StatisticsDeviceNames.Add(0x0100, "Reflector Changer");
            m_StatisticsDeviceNames.Add(0x0101, "Reflector Excitation");
            m_StatisticsDeviceNames.Add(0x0102, "Reflector Beamsplitter");
            m_StatisticsDeviceNames.Add(0x0103, "Reflector Emission");
            m_StatisticsDeviceNames.Add(0x0200, "Nosepiece");
            m_StatisticsDeviceNames.Add(0x5000, "Colibri");
            m_StatisticsDeviceNames.Add(0x5201, "Prescan TL");
            m_StatisticsDeviceNames.Add(0x5202, "Prescan RL");
            m_StatisticsDeviceNames.Add(0x5300, "VIS LED");
            m_StatisticsDeviceNames.Add(0x5400, "CamSelect Virtual Changer");
            m_StatisticsDeviceNames.Add(0x5401, "CamSelect Diaphragm Y");
            m_StatisticsDeviceNames.Add(0x5402, "CamSelect Diaphragm X");
            m_StatisticsDeviceNames.Add(0x5403, "CamSelect Changer");
            m_StatisticsDeviceNames.Add(0x5500, "Trigger");
            m_StatisticsDeviceNames.Add(0x2201, "Condenser Changer");
            m_StatisticsDeviceNames.Add(0x2202, "Condenser Shutter");
            m_StatisticsDeviceNames.Add(0x0F00, "Focus");
            m_StatisticsDeviceNames.Add(0x2600, "X Scan Table");
            m_StatisticsDeviceNames.Add(0x2700, "Y Scan Table");
            m_StatisticsDeviceNames.Add(0x1900, "Main Control");
            m_StatisticsDeviceNames.Add(0x1910, "Main Control");
            m_StatisticsDeviceNames.Add(0x1920, "Main Control");
            m_StatisticsDeviceNames.Add(0x5600, "Loader");
            m_StatisticsDeviceNames.Add(0x5610, "Loader Magazine");
            m_StatisticsDeviceNames.Add(0x5630, "Loader Door");
            m_StatisticsDeviceNames.Add(0x5640, "Loader Transfer Unit X");
            m_StatisticsDeviceNames.Add(0x5650, "Loader Transfer Unit Z");
        }

        /// <summary>
        /// Get the device serial number.
        /// </summary>
        /// <returns>Device serial number.</returns>
        public override string GetSerialNumber() {
          string res = string.Empty;
          try {
            // Older applications, version 1.009 and earlier, return an empty serial number instead
            // of reading the descriptor.
            if (ApplicationVersion > 1.009)
              res = (string)ReadDescriptor(true, 0x1000, 0x30, typeof(string));
          }
          catch { 
          }
          return res;
        }
    }

}
