/*
 * A settings page keeps a SpeedMode number in the configuration XML in step with a four-entry
 * drop-down list. init loads the number from configurationXmlNode, and initFromConfig loads it
 * from a given node. Setting the selection fires the change handler, which is wired in
 * InitializeComponent, and that handler writes the index back as text. Any selection made in code,
 * not only one made by the user, is therefore also saved to the XML.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Settings page for the filter wheel speed. The speed is stored as the combo box index in the
    /// SpeedMode element.
    /// </summary>
    public class PropWelbetorFilterWheel : PropBase
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private ComboBox comboBoxSpeed;

        public PropWelbetorFilterWheel()
        {
            InitializeComponent();
            
        }

        public PropWelbetorFilterWheel(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }
        
        public override void init()
        {
            base.init();
            int speedMode;
            // A missing or non-numeric SpeedMode falls back to index 2, the third of the four
            // entries. A stored number must be 0 to 3, or setting SelectedIndex throws.
            if (!int.TryParse(MTBConfigUtil.GetInnerText(configurationXmlNode["SpeedMode"]), out speedMode))
            {
                speedMode = 2;
            }
            // SelectedIndexChanged fires only when the index differs from the current one. The
            // first call moves the list from -1 to, say, 2, so a missing SpeedMode element is
            // created here with text "2".
            comboBoxSpeed.SelectedIndex = speedMode;
        }

        public override void initFromConfig(XmlNode config)
        {
            int speedMode;
            if (!int.TryParse(MTBConfigUtil.GetInnerText(config["SpeedMode"]), out speedMode))
            {
                speedMode = 2;
            }
            // Changing SelectedIndex fires comboBoxSpeed_SelectedIndexChanged, so the default is
            // also written back to configurationXmlNode.
            comboBoxSpeed.SelectedIndex = speedMode;
            base.initFromConfig(config);
        }

        private void comboBoxSpeed_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Adds a SpeedMode element to configurationXmlNode when it has none.
            XmlNode speedModeNode = configurationXmlNode["SpeedMode"];
            if (speedModeNode == null)
            {
                speedModeNode = configurationXmlNode.AppendChild(configurationXmlNode.OwnerDocument.CreateElement("SpeedMode"));
            }
            // The index is stored as decimal text, such as 3 giving "3", which is the form init
            // parses back.
            speedModeNode.InnerText = comboBoxSpeed.SelectedIndex.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The four items are added in resource order, Items to Items3, so positions 0 to 3 are the
        /// numbers stored in SpeedMode.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropWelbetorFilterWheel));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxSpeed = new System.Windows.Forms.ComboBox();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.AccessibleDescription = null;
            this.groupBoxBase.AccessibleName = null;
            resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
            this.groupBoxBase.BackgroundImage = null;
            this.groupBoxBase.Controls.Add(this.comboBoxSpeed);
            this.groupBoxBase.Controls.Add(this.label1);
            this.groupBoxBase.Font = null;
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // comboBoxSpeed
            // 
            this.comboBoxSpeed.AccessibleDescription = null;
            this.comboBoxSpeed.AccessibleName = null;
            resources.ApplyResources(this.comboBoxSpeed, "comboBoxSpeed");
            this.comboBoxSpeed.BackgroundImage = null;
            this.comboBoxSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSpeed.Font = null;
            this.comboBoxSpeed.FormattingEnabled = true;
            this.comboBoxSpeed.Items.AddRange(new object[] {
            resources.GetString("comboBoxSpeed.Items"),
            resources.GetString("comboBoxSpeed.Items1"),
            resources.GetString("comboBoxSpeed.Items2"),
            resources.GetString("comboBoxSpeed.Items3")});
            this.comboBoxSpeed.Name = "comboBoxSpeed";
            this.comboBoxSpeed.SelectedIndexChanged += new System.EventHandler(this.comboBoxSpeed_SelectedIndexChanged);
            // 
            // PropWelbetorFilterWheel
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Font = null;
            this.Name = "PropWelbetorFilterWheel";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
