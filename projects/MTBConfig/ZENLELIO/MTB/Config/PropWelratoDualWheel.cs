using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public partial class PropWelratoDualWheel : PropBase
    {

        #region ControlData
        /// <summary>
        /// Names of the components Shutter and Filterweel1 and Filterwheel 2 in the configuration file
        /// </summary>
        private string[] componentNames;
        #endregion ControlData

        public PropWelratoDualWheel()
        {
            InitializeComponent();
        }

        public PropWelratoDualWheel(System.Windows.Forms.TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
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

            // Slot 0 holds the shutter, slot 1 Filterwheel1 and slot 2 Filterwheel2. A slot stays
            // null when no Slave entry matches.
            componentNames = new string[3];

            // find names of the components Shutter, Filterwheel1 and Filterwheel2 (entries in configurationXmlNode/Slaves)
            foreach (XmlNode slaveNode in configurationXmlNode.SelectNodes("Slave"))
            {
                string deviceName = slaveNode.InnerText;

                // A slave matches when any dot-separated part equals the token, e.g.
                // "A.B.Filterwheel2".
                foreach (string componentName in deviceName.Split('.'))
                {
                    if (componentName == "Shutter1") { componentNames[0] = deviceName; break; }
                    if (componentName == "Filterwheel1") { componentNames[1] = deviceName; break; }
                    if (componentName == "Filterwheel2") { componentNames[2] = deviceName; break; }
                }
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
            string location1;
            string location2;
            // "_TL" maps to "_TL_Lamp" and "_TL_Mic", and "_UNKNOWN" to "_UNKNOWN" and
            // "_UNKNOWN2". Any other location "_X" maps to "_X_1" and "_X_2". The shutter uses the
            // location unchanged.
            if (location == "_TL" || location == "_RL") 
            {
                location1 = location + "_Lamp";
                location2 = location + "_Mic";
            }
            else if (location == "_UNKNOWN") 
            {
                location1 = location;
                location2 = location + "2";
            }
            else 
            {
                location1 = location + "_1";
                location2 = location + "_2";
            }

            // The comparison is by the full component name collected in init.
            if (componentName == componentNames[0])
                MTBId = "MTBExtShutter" + location; // for right shutter
            else if (componentName == componentNames[1])
                MTBId = "MTBExtFilterwheel" + location1; // for left filterwheel
            else if (componentName == componentNames[2])
                MTBId = "MTBExtFilterwheel" + location2; // for right filterwheel
            else // should not happen, "none" should be passed form lightPath location component in that case
                MTBId = "MTBNone";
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
                // get selected index
                XmlNode selectedComponentNode = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='" + componentNames[i] + "']");
                // componentNames is filled in init, so init must have run before this method. A
                // component missing from the given config is skipped.
                if (selectedComponentNode != null)
                {
                    string selectedMTBId = MTBConfigUtil.GetInnerText(selectedComponentNode.Attributes["MTBId"]);

                    // write selected name to config data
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
