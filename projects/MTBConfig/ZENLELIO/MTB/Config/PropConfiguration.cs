/*
 * Property page for one configuration node in a tree. It lets the user rename the configuration,
 * push settings to real devices, build a plain-text technical report and switch simulation on or
 * off for all devices at once. The device actions read or edit the Devices/Device children of the
 * configuration's XML node kept by the base class. activate rebuilds the write button, its tooltip
 * and the simulate-all checkbox from that XML. Report and write steps each create a helper per
 * device from the class name stored in its TechReport or WriteConfig element, then pass it the
 * device node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.Config
{
    public class PropConfiguration : PropBase
    {
        /// <summary>
        /// Kept only so the report can query MTBConnection for version, service pack and assembly
        /// lists.
        /// </summary>
        private MainForm m_MainForm;

        public PropConfiguration(TreeNode configTreeNode, XmlNode configurationXmlNode,
                                 XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                                 IMTBConfiguration MTBConfiguration, MainForm mainForm)
            : base (configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            m_MainForm = mainForm;
            // Must run before the next line because it creates the TextBox and wires TextChanged.
            // Setting Text then fires ConfigurationName_TextChanged, which writes the name back
            // into the tree node and XML through the fields the base constructor stored.
            InitializeComponent();
            ConfigurationName.Text = configTreeNode.Text;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The components container owns toolTip1, so disposing it releases the tooltip too.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropConfiguration));
            this.ConfigurationName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCreateReport = new System.Windows.Forms.Button();
            this.buttonWriteConfig = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxSimulateAll = new System.Windows.Forms.CheckBox();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.checkBoxSimulateAll);
            this.groupBoxBase.Controls.Add(this.buttonWriteConfig);
            this.groupBoxBase.Controls.Add(this.buttonCreateReport);
            // 
            // ConfigurationName
            // 
            resources.ApplyResources(this.ConfigurationName, "ConfigurationName");
            this.ConfigurationName.Name = "ConfigurationName";
            this.ConfigurationName.TextChanged += new System.EventHandler(this.ConfigurationName_TextChanged);
            this.ConfigurationName.Validating += new System.ComponentModel.CancelEventHandler(this.ConfigurationName_Validating);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonCreateReport
            // 
            resources.ApplyResources(this.buttonCreateReport, "buttonCreateReport");
            this.buttonCreateReport.Name = "buttonCreateReport";
            this.buttonCreateReport.Click += new System.EventHandler(this.buttonCreateReport_Click);
            // 
            // buttonWriteConfig
            // 
            resources.ApplyResources(this.buttonWriteConfig, "buttonWriteConfig");
            this.buttonWriteConfig.Name = "buttonWriteConfig";
            this.buttonWriteConfig.Click += new System.EventHandler(this.buttonWriteConfig_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 15000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // checkBoxSimulateAll
            // 
            resources.ApplyResources(this.checkBoxSimulateAll, "checkBoxSimulateAll");
            this.checkBoxSimulateAll.Name = "checkBoxSimulateAll";
            this.checkBoxSimulateAll.ThreeState = true;
            this.checkBoxSimulateAll.UseVisualStyleBackColor = true;
            this.checkBoxSimulateAll.CheckStateChanged += new System.EventHandler(this.checkBoxSimulateAll_CheckedChanged);
            // 
            // PropConfiguration
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ConfigurationName);
            this.Name = "PropConfiguration";
            this.Controls.SetChildIndex(this.groupBoxBase, 0);
            this.Controls.SetChildIndex(this.ConfigurationName, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextBox ConfigurationName;
        private System.Windows.Forms.Label label1;
        private Button buttonCreateReport;
        private System.ComponentModel.IContainer components;
        private Button buttonWriteConfig;
        private ToolTip toolTip1;
        private CheckBox checkBoxSimulateAll;

        // **** activateEvent ******************************************************************************
        public override void activate()
        {
            bool hasNonSimulatedDevice = false;
            bool hasSimulatedDevice = false;
            bool hasWriteConfigDevice = false;

            // A device counts as active unless its Active attribute is exactly "false", so a
            // missing attribute means active.
            XmlNodeList nodeList = configurationXmlNode.SelectNodes("Devices/Device");
            foreach (XmlNode deviceNode in nodeList)
            {
                if (MTBConfigUtil.GetInnerText(deviceNode.Attributes["Active"]) != "false")
                {
                    // Only the exact text "false" counts as a real device; any other value,
                    // including a missing element, lands in the simulated branch.
                    if (MTBConfigUtil.GetInnerText(deviceNode["SimulationMode"]) == "false")
                    {
                        hasNonSimulatedDevice = true;
                    }
                    else
                    {
                        hasSimulatedDevice = true;
                    }
                    if (MTBConfigUtil.GetInnerText(deviceNode["WriteConfig"]) == "WriteConfigAxiovert200")
                    {
                        hasWriteConfigDevice = true;
                    }
                }
            }
            // The button is enabled only if at least one active device is not simulated, because
            // buttonWriteConfig_Click skips simulated devices.
            buttonWriteConfig.Enabled = hasNonSimulatedDevice;
            if (hasSimulatedDevice)
            {
                toolTip1.SetToolTip(buttonWriteConfig,
                    MTBConfigResource.GetResString("TTWriteConfig.SimulatedDevices"));
            }
            else
            {
                toolTip1.SetToolTip(buttonWriteConfig, String.Empty);
            }
            // This check comes after the simulated-devices tooltip, so when both apply this text
            // replaces it.
            if (hasWriteConfigDevice)
            {
                toolTip1.SetToolTip(buttonWriteConfig, MTBConfigResource.GetResString("TTWriteConfig.Axiovert200"));
            }

            // SimulateAll
            bool anySimulated = configurationXmlNode.SelectNodes("Devices/Device[not(@Active='false') and SimulationMode = 'true']").Count > 0;
            // These queries match only this configuration's own Devices/Device children. A device
            // without SimulationMode matches
            // neither query, although the loop above counts it as simulated.
            bool anyNonSimulated = configurationXmlNode.SelectNodes("Devices/Device[not(@Active='false') and SimulationMode = 'false']").Count > 0;
            // The three-state box shows mixed for a mix, Checked when all are simulated, and
            // Unchecked when none are, including when there are no active devices. Setting
            // CheckState here fires CheckStateChanged, and the handler then writes the shown state
            // back to the devices.
            if (anySimulated && anyNonSimulated)
            {
                checkBoxSimulateAll.CheckState = CheckState.Indeterminate;
            }
            else if (anySimulated)
            {
                checkBoxSimulateAll.CheckState = CheckState.Checked;
            }
            else
            {
                checkBoxSimulateAll.CheckState = CheckState.Unchecked;
            }

            // Called last so the base class sees the page after its controls reflect the current
            // XML.
            base.activate();
        }

        private void ConfigurationName_TextChanged(object sender, EventArgs e)
        {
            // Only the first forbidden character is found and removed. Assigning Text fires this
            // handler again, so the rest go one by one, each with its own message box. For
            // example, "a<b>" becomes "ab>" and then "ab". These characters are rejected because
            // the name is stored in XML.
            int nValidNameLength = ConfigurationName.Text.IndexOfAny(new char[] { '<', '>', '&', '"', '\'' });
            if (nValidNameLength >= 0)
            {
                ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.InvalidCharacters")));
                ConfigurationName.Text = ConfigurationName.Text.Remove(nValidNameLength, 1);
            }
            if (configurationXmlNode.ParentNode["ActiveConfiguration"].InnerXml == configTreeNode.Text)
            {
                configurationXmlNode.ParentNode["ActiveConfiguration"].InnerXml = ConfigurationName.Text;
            }
            configTreeNode.Text = ConfigurationName.Text;
            // Assumes the configuration node already has a Name attribute; the value is updated in
            // place.
            configurationXmlNode.Attributes["Name"].InnerText = ConfigurationName.Text;
            groupBoxBase.Text = ConfigurationName.Text;
        }

        private void ConfigurationName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int nameCount = 0;
            // The leading // searches the whole document, not just this node, so every
            // configuration's Name is compared. The count includes this configuration itself.
            foreach (XmlAttribute configurationName in configurationXmlNode.SelectNodes("//MTBConfiguration/@Name"))
            {
                if (MTBConfigUtil.GetInnerText(configurationName) == ConfigurationName.Text)
                {
                    nameCount++;
                }
            }
            // A count of 1 is just this configuration, so more than one means the name is taken.
            // Cancelling keeps focus in the text box until the name is unique.
            if (nameCount > 1)
            {
                ErrorMessageBox.Show(
                    new Exception(
                        string.Format(CultureInfo.InvariantCulture,
                                      MTBConfigResource.GetResString("Exception.RenameConfigFailed"),
                                      ConfigurationName.Text))
                    );
                e.Cancel = true;
            }
        }

        #region report

        private void buttonCreateReport_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // A fixed file name in the temp folder, so each report overwrites the previous one.
            string configReport = Path.GetTempPath() + "MTB2011TechReport.txt";
            using (StreamWriter sw = new StreamWriter(configReport))
            {
                sw.WriteLine("                  MTB2011 Technical Report created on " + DateTime.Now.ToString());
                sw.WriteLine("\r\n");
                sw.WriteLine("------------------------------- C o m p u t e r --------------------------------");
                sw.WriteLine("Operating System: " + Environment.OSVersion.ToString());
                sw.WriteLine("\r\n");
                sw.WriteLine("-------------------------------- M T B 2 0 0 4 ---------------------------------");
                sw.WriteLine("Version: " + m_MainForm.MTBConnection.MTBVersion);
                sw.WriteLine("ServicePacks/Hotfixes:");
                sw.WriteLine("         " + m_MainForm.MTBConnection.InstalledServicePacks.Replace("\r\n", "\r\n         "));
                sw.WriteLine("\r\n");

                sw.WriteLine("Loaded Assemblies                    | AssemblyVersion|  Culture  |    PublicKeyToken  ");
                sw.WriteLine("---------------------------------------------------------------------------------------");
                // Each line is expected as "Name, Version=v, Culture=c, PublicKeyToken=t".
                // Removing the key prefixes leaves "Name,v,c,t", which is split into the four
                // padded columns below.
                foreach (string line in m_MainForm.MTBConnection.LoadedAssemblies
                    .Replace(" Version=", "")
                    .Replace(" Culture=", "")
                    .Replace(" PublicKeyToken=", "")
                    .Replace("\r", "")
                    .Split(new char[] { '\n' }))
                {
                    string[] split = line.Split(new char[] { ',' });
                    sw.WriteLine("{0,-37}| {1,-15}| {2,-10}| {3}", split[0], split[1], split[2], split[3]);
                }
                sw.WriteLine("");
                sw.WriteLine("");

                sw.WriteLine("Available DLLs                       |    Version     | AssemblyVersion");
                sw.WriteLine("------------------------------------------------------------------------");
                // Lines are expected as "Name, Version=v, AssemblyVersion=a". " Version=" does not
                // match inside " AssemblyVersion=" because of the missing space, so the result is
                // "Name,v,a" and fills three columns.
                foreach (string line in m_MainForm.MTBConnection.AvailableAssemblies
                    .Replace(" Version=", "")
                    .Replace(" AssemblyVersion=", "")
                    .Replace("\r", "")
                    .Split(new char[] { '\n' }))
                {
                    string[] split = line.Split(new char[] { ',' });
                    sw.WriteLine("{0,-37}| {1,-15}| {2,-14}", split[0], split[1], split[2]);
                }

                XmlNodeList nodeList = configurationXmlNode.SelectNodes("Devices/Device");
                foreach (XmlNode deviceNode in nodeList)
                {
                    // Inactive devices stay in the report if they name a TechReport class; only
                    // inactive devices without one are left out entirely.
                    bool isActive = !(MTBConfigUtil.GetInnerText(deviceNode.Attributes["Active"]) == "false");
                    string classReport = MTBConfigUtil.GetInnerText(deviceNode["TechReport"]);
                    // The heading is written for a device that is either active or has a report
                    // class, which are the two cases that write a body below.
                    if (isActive || !String.IsNullOrEmpty(classReport))
                    {
                        string deviceName = MTBConfigResource.GetComponentName(deviceNode);
                        sw.WriteLine("\r\n");
                        sw.WriteLine("---------------------- D e v i c e: {0} -----------------------------", deviceName);
                    }
                    if (!String.IsNullOrEmpty(classReport))
                    {
                        IReport report = null;
                        try
                        {
                            // The class is looked up by name in the ZENLELIO.MTB.Config namespace.
                            // throwOnError is true, so an unknown name throws and reaches the
                            // catch, and the report says "No report function available" for that
                            // device.
                            report = (IReport)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + classReport,
                                                                                   true));
                        }
                        catch (Exception ex)
                        {
                            ErrorMessageBox.Show(
                                new Exception(
                                    String.Format(CultureInfo.InvariantCulture,
                                                  MTBConfigResource.GetResString(
                                                      "Exception.ReportClassNotFound"),
                                                  classReport),
                                    ex));
                        }

                        // report stays null when creation failed, so the device still gets a
                        // placeholder line and the loop goes on to the next device.
                        if (report != null)
                        {
                            sw.WriteLine(report.GetReport(deviceNode));
                        }
                        else
                        {
                            sw.WriteLine("No report function available...");
                        }
                    }
                    else if (isActive)
                    {
                        sw.WriteLine("No report function available...");
                    }
                }
            }
            // Opens the file with the shell's default handler for .txt. This runs only after the
            // using block has closed the writer, so the file is complete.
            // Without a handler for .txt (Mono on Linux) the file stays in the temp folder.
            try
            {
                Process.Start(configReport);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region WriteConfig
        /// <summary>
        /// Each active, non-simulated device with a WriteConfig class gets that class's Write call,
        /// in document order. A failure to create one class is shown, and the loop goes on to the
        /// remaining devices.
        /// </summary>
        public void buttonWriteConfig_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            XmlNodeList nodeList = configurationXmlNode.SelectNodes("Devices/Device");
            foreach (XmlNode deviceNode in nodeList)
            {
                if (MTBConfigUtil.GetInnerText(deviceNode.Attributes["Active"]) == "false") continue;
                // Only the exact value "true" is skipped here, so a device without a
                // SimulationMode element is still written to.
                if (MTBConfigUtil.GetInnerText(deviceNode["SimulationMode"]) == "true") continue;
                string deviceName = MTBConfigResource.GetComponentName(deviceNode);
                // The status bar names the device being written and is reset to Ready after the
                // loop.
                MTBConfigStatusBar.ShowAction("statusBarAction.WriteConfig", deviceName);
                string classWriteConfig = MTBConfigUtil.GetInnerText(deviceNode["WriteConfig"]);
                if (!String.IsNullOrEmpty(classWriteConfig))
                {
                    IWriteConfig writeConfig = null;
                    try
                    {
                        writeConfig =
                            (IWriteConfig)
                            Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + classWriteConfig, true));
                    }
                    catch (Exception ex)
                    {
                        ErrorMessageBox.Show(
                            new Exception(
                                String.Format(CultureInfo.InvariantCulture,
                                              MTBConfigResource.GetResString(
                                                  "Exception.WriteConfigClassNotFound"),
                                              classWriteConfig),
                                ex));
                    }

                    if (writeConfig != null)
                    {
                        // Gets the components description as well, so the helper can look up data
                        // beyond the device node.
                        writeConfig.Write(deviceNode, componentsXmlNode);
                    }
                }
            }
            MTBConfigStatusBar.ShowAction("statusBarAction.Ready");
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region SimulationMode
        private void checkBoxSimulateAll_CheckedChanged(object sender, EventArgs e)
        {
            // Mixed means leave each device as it is. activate sets Indeterminate for a mix, and
            // this return stops that from overwriting the per-device settings.
            if (checkBoxSimulateAll.CheckState == CheckState.Indeterminate)
            {
                return;
            }
            string simulationModeForAll = "false";
            if (checkBoxSimulateAll.CheckState == CheckState.Checked)
            {
                simulationModeForAll = "true";
            }
            
            // SimulationMode setzen
            XmlNodeList nodeList = configurationXmlNode.SelectNodes("Devices/Device");
            foreach (XmlNode node in nodeList)
            {
                // Inactive devices keep their own SimulationMode; only active ones are switched to
                // the chosen value.
                if (MTBConfigUtil.GetInnerText(node.Attributes["Active"]) != "false")
                {
                    MTBConfigUtil.SetElement(node, "SimulationMode", simulationModeForAll);
                }
            }
        }
        #endregion
    }
}
