/*
 * Property page that keeps the slider's interface in a single ComPort element: -1 means manual, 0
 * means analog, and 1 to 15 mean serial port COMn. The constructor fills the port list, and
 * initFromConfig copies ComPort from the loaded configuration or sets it to 0. activate turns the
 * stored number back into a radio button and list selection. The change handlers write the number
 * back as the user makes choices.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class PropTirfSlider : PropBase
    {
        public PropTirfSlider(TreeNode configTreeNode,
                              XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                              IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode,
                   componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            comboBoxInterface.Items.Clear();
            // Port n sits at index n - 1, so COM1 is at index 0 and COM15 at index 14.
            for (int i = 1; i < 16; i++)
            {
                comboBoxInterface.Items.Add(new InterfaceEntry("COM" + i.ToString(), i));
            }

            // Raises SelectedIndexChanged, which writes ComPort "1" during construction;
            // initFromConfig later overwrites it.
            comboBoxInterface.SelectedIndex = 0;
        }

        /// <summary>
        /// A list item: ToString gives the text the combo box shows, and Tag holds the number
        /// written to ComPort.
        /// </summary>
        private class InterfaceEntry
        {
            public string Name { get; set; }
            public int Tag { get; set; }
            public InterfaceEntry(string name, int tag)
            {
                this.Name = name;
                this.Tag = tag;
            }

            public override string ToString()
            {
                return this.Name;
            }
        }


        /// <summary>
        /// Call back function when property page is certainly displayed for the first time.
        /// </summary>
        public override void activate()
        {
            // int.Parse throws if the stored text is not an integer.
            int iComPort = int.Parse(MTBConfigUtil.GetInnerText(configurationXmlNode["ComPort"]));

            if (iComPort < 0)
                radioButtonMan.Checked = true;
            else if (iComPort == 0)
                radioButtonAnalog.Checked = true;
            else
            {
                // Example: ComPort 3 selects index 2, "COM3". The selection is set before the
                // radio button, so the RS232 handler writes that port.
                comboBoxInterface.SelectedIndex = iComPort - 1;
                radioButtonRS232.Checked = true;
            }

            base.activate();
        }

        /// <summary>
        /// Initialize the control with configuration.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            if (config["ComPort"] != null)
            {
                // Requires configurationXmlNode to already have a ComPort child, because the
                // indexer gives null otherwise.
                configurationXmlNode["ComPort"].InnerXml = config["ComPort"].InnerXml;
            }
            else
            {
                configurationXmlNode["ComPort"].InnerXml = "0";
            }

            base.initFromConfig(config);
        }

        private void comboBoxInterface_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on every selection change, including ones made in code.
            MTBConfigUtil.SetElement(configurationXmlNode, "ComPort", ((InterfaceEntry)comboBoxInterface.SelectedItem).Tag.ToString());
        }

        private void radioButtonRS232_CheckedChanged(object sender, EventArgs e)
        {
            // The button that becomes unchecked also raises CheckedChanged; only the newly checked
            // one writes.
            if(radioButtonRS232.Checked)
            { 
                MTBConfigUtil.SetElement(configurationXmlNode, "ComPort", ((InterfaceEntry)comboBoxInterface.SelectedItem).Tag.ToString());
                comboBoxInterface.Enabled = true;
            }
        }

        private void radioButtonAnalog_CheckedChanged(object sender, EventArgs e)
        {
            if(radioButtonAnalog.Checked)
            {
                // Analog writes 0 and locks the port list.
                MTBConfigUtil.SetElement(configurationXmlNode, "ComPort", "0");
                comboBoxInterface.Enabled = false;
            }
        }

        private void radioButtonMan_CheckedChanged(object sender, EventArgs e)
        {
            if(radioButtonMan.Checked)
            {
                // Manual writes -1 and locks the port list.
                MTBConfigUtil.SetElement(configurationXmlNode, "ComPort", "-1");
                comboBoxInterface.Enabled = false;
            }
        }
    }
}
