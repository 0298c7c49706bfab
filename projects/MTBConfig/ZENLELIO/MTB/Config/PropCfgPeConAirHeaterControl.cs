/*
 * Configuration page for the PeCon air heater on CAN node 76. Init checks the firmware type and
 * binds the shared parameter-set control to the node. ReadSettings and SaveSettings pass an I/O
 * object to that control and also move the fan speed between the device and the track bar.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgPeConAirHeaterControl : PropCfg
    {
        public PropCfgPeConAirHeaterControl()
        {
            InitializeComponent();
        }

        public PropCfgPeConAirHeaterControl(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        protected override void Init()
        {
            base.Init();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);

            string type;
            io.GetFirmwareVersion((short)76, out type);
            if (type != "PeCon_AirHeater")
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "PeCon_AirHeater"));
            ucPeconParameterSet1.Init(io, 76, 1);

        }

        /// <summary>
        /// Copies connection settings from another configuration node. SimulationMode is copied
        /// only if both nodes have it, and CANConnection only if the source has it. PortType,
        /// PortNo, PortBaudAddr and RTSCTS must exist on both nodes, or a NullReferenceException
        /// results.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            if (configurationXmlNode["SimulationMode"] != null && config["SimulationMode"] != null)
            {
                configurationXmlNode["SimulationMode"].InnerText = config["SimulationMode"].InnerText;
            }
            configurationXmlNode.Attributes["PortType"].InnerText = config.Attributes["PortType"].InnerText;
            configurationXmlNode.Attributes["PortNo"].InnerText = config.Attributes["PortNo"].InnerText;
            configurationXmlNode.Attributes["PortBaudAddr"].InnerText = config.Attributes["PortBaudAddr"].InnerText;
            configurationXmlNode.Attributes["RTSCTS"].InnerText = config.Attributes["RTSCTS"].InnerText;
            if (config.Attributes["CANConnection"] != null)
            {
                MTBConfigUtil.SetAttribute(configurationXmlNode, "CANConnection", config.Attributes["CANConnection"].InnerText);
            }
        }

        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            ucPeconParameterSet1.Save(io);

            byte[] data = { 0, (byte)trackBarFanSpeed.Value };
            // The fan speed goes in the second data byte, with 25 as the second argument where
            // ReadSettings uses 24. The returned byte is not used.
            io.ReadByte(76, 25, 176, 35, data, 0, 1, -1);

        }

        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            ucPeconParameterSet1.Read(io);

            byte[] data = new byte[1];
            byte n = io.ReadByte(76, 24, 176, 35, data, 0, 1, -1);
            // The track bar allows 0 to 9, so a byte outside that range makes the Value setter
            // throw ArgumentOutOfRangeException.
            trackBarFanSpeed.Value = n;
        }

    }
}
