using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public partial class PropWelratoSingleWheel : PropBase
    {
        #region ControlData
        /// <summary>
        /// Names of the components Filterweel1 and Shutter1/2 in the configuration file
        /// </summary>
        private string[] componentNames;
        #endregion ControlData

        public PropWelratoSingleWheel()
        {
            InitializeComponent();
        }

        public PropWelratoSingleWheel(System.Windows.Forms.TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            // register handler that sets Ids in user components file when gui is closed
            ucLightPathLocationEx1.GetMTBIdForLocation += new UCLightPathLocationEx.GetMTBIdForLocationHandler(ucLightPathLocationEx1_GetMTBIdForLocation);
        }

        /// <summary>
        /// Called to initialize all controls to the values found in config; called when GUI is opened.
        /// </summary>
        public override void init()
        {
            base.init();

            // Slot 0 holds this filterwheel and slot 1 its shutter.
            componentNames = new string[2];

            // find name of the components Filterwheel (from attribute Name, this node is already WelraTo's Filterwheel or extra Filterwheel)
            string filterwheelName = configurationXmlNode.Attributes["Name"].InnerText;
            componentNames[0] = filterwheelName;

            // find name of the components Shutter1/2 (Shutters are listed as slaves to Filterwheel via Slave nodes)
            foreach (XmlNode slaveNode in configurationXmlNode.SelectNodes("Slave"))
            {
                string deviceName = slaveNode.InnerText;

                foreach (string componentName in deviceName.Split('.'))
                {
                    // Shutter1 and Shutter2 share slot 1, so the last matching Slave entry wins.
                    if (componentName == "Shutter1") { componentNames[1] = deviceName; break; }
                    if (componentName == "Shutter2") { componentNames[1] = deviceName; break; }
                }
            }

            // on Axiovert 200M there may be no slave component, in that case, take the shutter from the CAN Id defined in config file
            if (componentNames[1] == null)
            {
                // The fallback name is built from the first two dot parts plus "Shutter" and the
                // CANId, e.g. "A.B.Filterwheel" with CANId 2 gives "A.B.Shutter2". This needs at
                // least two name parts and a numeric CANId attribute, or it throws.
                string[] nameParts = filterwheelName.Split('.');
                string componentNameSuffix = nameParts[0] + "." + nameParts[1] + ".";

                int CANId = Int32.Parse(configurationXmlNode.Attributes["CANId"].InnerText);

                componentNames[1] = componentNameSuffix + "Shutter" + CANId.ToString();
            }

            // init GUI controls
            ucLightPathLocationEx1.Init(componentsXmlNode, configurationXmlNode, componentNames);
        }

        /// <summary>
        /// Called to let the driver prepare for its usage
        /// </summary>
        public override void activate()
        {
            base.activate();
            ucLightPathLocationEx1.activate();
        }

        #region EventHandlers

        /// <summary>
        /// Rewrite MTBIds in user components file when light path location of a device changes.
        /// </summary>
        private void ucLightPathLocationEx1_GetMTBIdForLocation(string componentName, string location, out string MTBId)
        {
            // The RL location gets "_Lamp" appended, e.g. "MTBExtFilterwheel_RL_Lamp". Every other
            // location is appended unchanged.
            if (componentName == componentNames[0])
            {
                // for welrato wheel
                if (location == "_RL") // SBx00 expects a dedicated position for RL
                {
                    MTBId = "MTBExtFilterwheel" + location + "_Lamp";
                }
                else
                {
                    MTBId = "MTBExtFilterwheel" + location;
                }
            }
            else if (componentName == componentNames[1])
            {
                // for shutter
                MTBId = "MTBExtShutter" + location;
            }
            else // should not happen, "none" should be passed form lightPath location component in that case
            {
                MTBId = "MTBNone";
            }
        }
        #endregion EventHandlers

        /// <summary>
        /// Writes IDs of selected light path locations to config file for selected locations.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            // write names of selected light path locations to config file
            // this is necessary because the selected ids of all controls are read at the end of the WizardForm OK-procedure 
            // only after closing the GUI
            for (int i = 0; i < componentNames.Length; i++)
            {
                // get selected MTBId
                XmlNode selectedComponentNode = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='" + componentNames[i] + "']");
                // componentNames is filled in init, so init must have run first. A component
                // missing from the given config is skipped.
                if (selectedComponentNode != null)
                {
                    string selectedMTBId = MTBConfigUtil.GetInnerText(selectedComponentNode.Attributes["MTBId"]);

                    // write selected MTBId to config data
                    XmlNode dataComponentNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='" + componentNames[i] + "']");
                    // Only components present in both documents are updated. The target must
                    // already carry an MTBId attribute.
                    if (dataComponentNode != null)
                        dataComponentNode.Attributes["MTBId"].InnerText = selectedMTBId;

                }
            }
        }
    }
}
