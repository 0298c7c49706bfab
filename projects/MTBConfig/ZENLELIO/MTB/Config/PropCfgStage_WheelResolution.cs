/*
 * A property page that sets the stage's handwheel resolution and its speed and acceleration. The
 * constructor reads the component's PropertyClass data to decide which of the two groups applies
 * and shows only those groups. ReadSettings takes the current values from node 38 alone and
 * converts them to UI values. SaveSettings writes the same values to nodes 38 and 39, locking each
 * node's descriptor, writing entries and updating it, then sending live values. Handwheel
 * resolution is a trackbar level from 1 to 10 that maps to a step count in each direction. Speed
 * and acceleration are shown in units of one million device units.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Properties page for the handwheerl resolution.
    /// </summary>
    public class PropCfgStage_WheelResolution : PropCfg
    {
        /// <summary>
        /// A value indicating whether the current stage has handwheel control.
        /// </summary>
        private bool m_HasHandwheelControl = false;

        /// <summary>
        /// A value indicating whether the current stage has speed control.
        /// </summary>
        private bool m_HasSpeedControl = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgStage_WheelResolution"/> class.
        /// </summary>
        public PropCfgStage_WheelResolution()
        {
            // This constructor sets neither flag, so ReadSettings and SaveSettings do nothing
            // beyond the base calls.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgStage_WheelResolution"/> class.
        /// </summary>
        /// <param name="configTreeNode">The <see cref="T:System.Windows.Forms.TreeNode"/>.</param>
        /// <param name="configurationXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the configuration to be displayed.</param>
        /// <param name="componentsXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the components.</param>
        /// <param name="userComponentsXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the components changed by the user.</param>
        /// <param name="MTBConfiguration">The <see cref="IMTBConfiguration"/> the current instance belongs to.</param>
        public PropCfgStage_WheelResolution(TreeNode configTreeNode,
                                            XmlNode configurationXmlNode, 
                                            XPathNavigator componentsXmlNode, 
                                            XmlNode userComponentsXmlNode, 
                                            IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            // is handwheel control activated?
            string bc = componentsXmlNode.SelectSingleNode("PropertyClass/@Data").InnerXml;
            // Both checks are plain substring tests on the same attribute text. Data containing
            // both words enables both groups.
            m_HasHandwheelControl = bc.Contains("Handwheel");
            m_HasSpeedControl = bc.Contains("Speed");

            // Each group box is visible only when its feature was found, which matches the
            // branches taken in ReadSettings and SaveSettings.
            groupBoxStageSpeed.Visible = m_HasHandwheelControl;
            groupBoxSpeddAccel.Visible = m_HasSpeedControl;
        }

        /// <summary>
        /// Read the settings from the microscope.
        /// </summary>
        protected override void ReadSettings()
        {
            base.ReadSettings();

            // Only node 38 is checked and read. SaveSettings writes identical values to 38 and 39,
            // so one node stands for both.
            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            io.CheckConnection(38);

            // handwheel control?
            if (m_HasHandwheelControl)
            {
                // speed objects for x and y
                byte[] para1 = MTBTool.ConvertCan29Data((byte)0);
                // This raw step value is the input to the level mapping below.
                ushort stepX = io.ReadUShort(38, 24, 95, 80, para1, 0, 1, 3);

                // 1 - fine
                // 2
                // 3
                // 4
                // 5
                // 6 
                // 7
                // 8
                // 9
                // 10 - coarse
                int value = 10; // default
                // A larger step gives a finer (lower) level. The thresholds invert SaveSettings
                // exactly: for example, 250 is below 375 and gives 7, 63 is below 95 and gives 9,
                // 62 gives 10, and 16000 is at least 12000 and gives 1.
                if (stepX <= 62)
                    value = 10;
                else if (stepX < 95)
                    value = 9;
                else if (stepX < 187)
                    value = 8;
                else if (stepX < 375)
                    value = 7;
                else if (stepX < 750)
                    value = 6;
                else if (stepX < 1500)
                    value = 5;
                else if (stepX < 3000)
                    value = 4;
                else if (stepX < 6000)
                    value = 3;
                else if (stepX < 12000)
                    value = 2;
                else
                    value = 1;

                // The handler is called directly because ValueChanged is not raised when Value
                // already equals the level, and labelSpeed must still be refreshed.
                trackBarSpeed.Value = value;
                trackBarSpeed_ValueChanged(null, null);
            }
            // speed control?
            if (m_HasSpeedControl)
            {
                // select nodes for max 
                int maxSpeed = int.Parse(m_configurationXmlNode.SelectNodes("ancestor::MTBConfiguration//Slave[@ChildId='" + m_myChildId.ToString() + "']/..//PositionSpeedScales/ADRange/@Max")[0].InnerText);
                // The XPath finds the Slave whose ChildId matches this page, goes up to its parent
                // and takes the first ADRange Max below it. Integer division truncates, so a Max
                // of 250,500,000 becomes 250. Maximum is set before Value so that the values read
                // below can exceed the designer's default maximum.
                numericUpDownSpeed.Maximum = maxSpeed / 1000000;

                int maxAcceleration = int.Parse(m_configurationXmlNode.SelectNodes("ancestor::MTBConfiguration//Slave[@ChildId='" + m_myChildId.ToString() + "']/..//PositionAccelerationScales/ADRange/@Max")[0].InnerText);
                numericUpDownAcceleration.Maximum = maxAcceleration / 1000000;

                int curSpeed = io.ReadLongDescriptorEntry(38, 48, 0x10);
                // The device value is truncated to millions and must lie between Minimum (10 for
                // speed, 20 for acceleration) and the maximum set above, or NumericUpDown rejects
                // it.
                numericUpDownSpeed.Value = curSpeed / 1000000;
                int curAcceleration = io.ReadLongDescriptorEntry(38, 48, 0x11);
                numericUpDownAcceleration.Value = curAcceleration / 1000000;
            }
        }

        /// <summary>
        /// Writes the settings to the micorscope.
        /// </summary>
        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
            // Both nodes are checked before anything is written, so a missing node fails before
            // either descriptor changes.
            io.CheckConnection(38);
            io.CheckConnection(39);

            // handwheel control?
            if (m_HasHandwheelControl)
            {
                // speed objects for x and y
                ushort stepX = 62; // default speed

                // This is the inverse of the read mapping. A level outside 1 to 10 keeps the
                // default of 62.
                switch (trackBarSpeed.Value)
                {
                    case 1:
                        stepX = 16000;  // fine microsteps
                        break;
                    case 2:
                        stepX = 8000;  
                        break;
                    case 3:
                        stepX = 4000;  
                        break;
                    case 4:
                        stepX = 2000;  
                        break;
                    case 5:
                        stepX = 1000;  
                        break;
                    case 6:
                        stepX = 500;   
                        break;
                    case 7:
                        stepX = 250;   
                        break;
                    case 8:
                        stepX = 125;  
                        break;
                    case 9:
                        stepX = 63;
                        break;
                    case 10: 
                        stepX = 62;    // default/coarse microsteps
                        break;
                }

                // Node 38 is locked, written and committed before node 39 is touched, so a failure
                // on 38 unlocks it, rethrows and leaves 39 unchanged.
                io.LockDescriptor(38);
                try
                {
                    // The ushort step is stored as a Long descriptor entry on each node.
                    io.WriteDescriptorEntry(38, 37, 16, Can29DescriptorEntryDataFormat.Long, (int)stepX);
                    io.UpdateDescriptor(38);
                }
                catch (Exception) { io.UnlockDescriptor(38); throw; }

                io.LockDescriptor(39);
                try
                {
                    io.WriteDescriptorEntry(39, 37, 16, Can29DescriptorEntryDataFormat.Long, (int)stepX);
                    io.UpdateDescriptor(39);
                }
                catch (Exception) { io.UnlockDescriptor(39); throw; }

                // write values
                byte[] para1 = MTBTool.ConvertCan29Data((byte)0, stepX);
                // The result is discarded. This call differs from the read in ReadSettings only in
                // its second argument, 25 instead of 24, and in carrying stepX after the leading 0
                // in para1. It is sent to both nodes.
                io.ReadUShort(38, 25, 95, 80, para1, 0, 1, 3);
                io.ReadUShort(39, 25, 95, 80, para1, 0, 1, 3);
            }
            if (m_HasSpeedControl)
            {
                // convert to device units
                int curSpeed = (int)numericUpDownSpeed.Value * 1000000;
                int curAcceleration = (int)numericUpDownAcceleration.Value * 1000000;
                io.LockDescriptor(38);
                try
                {
                    // Entries 48 and 50 get the full value and entry 49 gets half. Speed 30 writes
                    // 30,000,000, 15,000,000 and 30,000,000 at 0x10, and acceleration follows the
                    // same pattern at 0x11. ReadSettings reads back only entry 48.
                    io.WriteDescriptorEntry(38, 48, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed);
                    io.WriteDescriptorEntry(38, 49, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed / 2);
                    io.WriteDescriptorEntry(38, 50, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed);
                    io.WriteDescriptorEntry(38, 48, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration);
                    io.WriteDescriptorEntry(38, 49, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration / 2);
                    io.WriteDescriptorEntry(38, 50, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration);
                    io.UpdateDescriptor(38);
                    // After the descriptor is committed, the same speed and acceleration are also
                    // sent as current values. Both sends are inside the try, so a failure here
                    // still unlocks node 38.
                    io.Send(38, 27, 0x5f, 0x21, MTBTool.ConvertCan29Data((byte)0, curSpeed));
                    io.Send(38, 27, 0x5f, 0x22, MTBTool.ConvertCan29Data((byte)0, curAcceleration));
                }
                catch (Exception) { io.UnlockDescriptor(38); throw; }

                // This repeats node 38's writes for node 39 with the same values.
                io.LockDescriptor(39);
                try
                {
                    io.WriteDescriptorEntry(39, 48, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed);
                    io.WriteDescriptorEntry(39, 49, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed / 2);
                    io.WriteDescriptorEntry(39, 50, 0x10, Can29DescriptorEntryDataFormat.Long, curSpeed);
                    io.WriteDescriptorEntry(39, 48, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration);
                    io.WriteDescriptorEntry(39, 49, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration / 2);
                    io.WriteDescriptorEntry(39, 50, 0x11, Can29DescriptorEntryDataFormat.Long, curAcceleration);
                    io.UpdateDescriptor(39);
                    io.Send(39, 27, 0x5f, 0x21, MTBTool.ConvertCan29Data((byte)0, curSpeed));
                    io.Send(39, 27, 0x5f, 0x22, MTBTool.ConvertCan29Data((byte)0, curAcceleration));
                }
                catch (Exception) { io.UnlockDescriptor(39); throw; }
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the trackBarSpeed control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void trackBarSpeed_ValueChanged(object sender, EventArgs e)
        {
            // The label shows the level number, 1 to 10, that SaveSettings maps to a step count.
            labelSpeed.Text = trackBarSpeed.Value.ToString();
        }
        
        #region Designer generated code

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgStage_WheelResolution));
            this.groupBoxStageSpeed = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelSpeed = new System.Windows.Forms.Label();
            this.trackBarSpeed = new System.Windows.Forms.TrackBar();
            this.groupBoxSpeddAccel = new System.Windows.Forms.GroupBox();
            this.numericUpDownAcceleration = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.numericUpDownSpeed = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.groupBoxStageSpeed.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).BeginInit();
            this.groupBoxSpeddAccel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAcceleration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).BeginInit();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.groupBoxSpeddAccel);
            this.panelCfgControls.Controls.Add(this.groupBoxStageSpeed);
            // 
            // groupBoxStageSpeed
            // 
            this.groupBoxStageSpeed.Controls.Add(this.label2);
            this.groupBoxStageSpeed.Controls.Add(this.label1);
            this.groupBoxStageSpeed.Controls.Add(this.labelSpeed);
            this.groupBoxStageSpeed.Controls.Add(this.trackBarSpeed);
            resources.ApplyResources(this.groupBoxStageSpeed, "groupBoxStageSpeed");
            this.groupBoxStageSpeed.Name = "groupBoxStageSpeed";
            this.groupBoxStageSpeed.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelSpeed
            // 
            resources.ApplyResources(this.labelSpeed, "labelSpeed");
            this.labelSpeed.Name = "labelSpeed";
            // 
            // trackBarSpeed
            // 
            resources.ApplyResources(this.trackBarSpeed, "trackBarSpeed");
            this.trackBarSpeed.Minimum = 1;
            this.trackBarSpeed.Name = "trackBarSpeed";
            this.trackBarSpeed.Value = 1;
            this.trackBarSpeed.ValueChanged += new System.EventHandler(this.trackBarSpeed_ValueChanged);
            // 
            // groupBoxSpeddAccel
            // 
            this.groupBoxSpeddAccel.Controls.Add(this.numericUpDownAcceleration);
            this.groupBoxSpeddAccel.Controls.Add(this.label4);
            this.groupBoxSpeddAccel.Controls.Add(this.numericUpDownSpeed);
            this.groupBoxSpeddAccel.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBoxSpeddAccel, "groupBoxSpeddAccel");
            this.groupBoxSpeddAccel.Name = "groupBoxSpeddAccel";
            this.groupBoxSpeddAccel.TabStop = false;
            // 
            // numericUpDownAcceleration
            // 
            resources.ApplyResources(this.numericUpDownAcceleration, "numericUpDownAcceleration");
            this.numericUpDownAcceleration.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownAcceleration.Name = "numericUpDownAcceleration";
            this.numericUpDownAcceleration.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // numericUpDownSpeed
            // 
            resources.ApplyResources(this.numericUpDownSpeed, "numericUpDownSpeed");
            this.numericUpDownSpeed.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownSpeed.Name = "numericUpDownSpeed";
            this.numericUpDownSpeed.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // PropCfgStage_WheelResolution
            // 
            this.Name = "PropCfgStage_WheelResolution";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxStageSpeed.ResumeLayout(false);
            this.groupBoxStageSpeed.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).EndInit();
            this.groupBoxSpeddAccel.ResumeLayout(false);
            this.groupBoxSpeddAccel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAcceleration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// groupBoxStageSpeed holds the handwheel level controls and groupBoxSpeddAccel holds speed
        /// and acceleration. The constructor shows each one only when its feature is present.
        /// </summary>
        private GroupBox groupBoxStageSpeed;
        private Label label2;
        private Label label1;
        private Label labelSpeed;
        private TrackBar trackBarSpeed;
        private GroupBox groupBoxSpeddAccel;
        private NumericUpDown numericUpDownAcceleration;
        private Label label4;
        private NumericUpDown numericUpDownSpeed;
        private Label label3;


        #endregion
    }
}
