/*
 * Configuration page for the PeCon O2 controller on CAN node 75. Init checks the firmware type and
 * binds the shared parameter-set control to the node. ReadSettings and SaveSettings delegate to
 * that control, and the calibrate button opens a separate calibration dialog.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgPeConO2Control : PropCfg
    {
        public PropCfgPeConO2Control()
        {
            InitializeComponent();
        }

        public PropCfgPeConO2Control(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        protected override void Init()
        {
            base.Init();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);

            string type;
            io.GetFirmwareVersion((short)75, out type);
            // Two firmware type strings are accepted. Any other throws WrongDevice with "PeCon_O2"
            // as the device name shown.
            if (type != "PeCon_O2" && type != "Pecon O2Control")
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "PeCon_O2"));
            ucPeconParameterSet1.Init(io, 75, 1);
        }

        /// <summary>
        /// SimulationMode is copied only when both nodes have it, and CANConnection only when the
        /// source has it. The four port attributes must exist on both nodes, or a
        /// NullReferenceException results.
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

        /// <summary>
        /// Each method creates its own I/O object on m_port and m_procID rather than keeping one.
        /// </summary>
        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            ucPeconParameterSet1.Save(io);
        }

        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            ucPeconParameterSet1.Read(io);
        }

        private void buttonCalibrate_Click(object sender, EventArgs e)
        {
            // The dialog gets a new I/O object and is shown modally, so the page waits until it
            // closes. Its result is not checked.
            PropCfgPeconO2ControlCalibration dlg = new PropCfgPeconO2ControlCalibration(new MTBConfigIOCAN29(m_port, m_procID));
            dlg.ShowDialog();
        }
    }
}
