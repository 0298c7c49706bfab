using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Config;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Form to initialize the thermostat switch of a temperature measuring channel of the PeconY control.
    /// </summary>
    public class PropCfgPeconThermostatSwitchInit : System.Windows.Forms.Form
    {
        /// <summary>
        /// The data port for the Pecon.
        /// </summary>
        private MTBConfigIOCAN29 m_io = null;

        /// <summary>
        /// The temperature measuring channel.
        /// </summary>
        private byte m_channel;

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonInit;
        private System.Windows.Forms.TextBox textBox2;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgPeconThermostatSwitchInit"/> class.
        /// </summary>
        public PropCfgPeconThermostatSwitchInit()
        {
            // This constructor leaves m_io null, so running the initialization needs the
            // two-argument constructor.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgPeconThermostatSwitchInit"/> class.
        /// </summary>
        /// <param name="io">The parameters of the connection to the PeconY.</param>
        /// <param name="channel">The temperature measuring channel.</param>
        public PropCfgPeconThermostatSwitchInit(MTBConfigIOCAN29 io, byte channel)
        {
            InitializeComponent();
            m_io = io;
            m_channel = channel;
            // Appends the channel to the caption, e.g. channel 2 adds " 2".
            this.Text = this.Text + string.Format(CultureInfo.InvariantCulture, " {0}", channel);
        }

        /// <summary>
        /// Handles the Click event of the button1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the buttonInit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonInit_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // start thermostat switch init
                byte[] param = new byte[] { m_channel, 1 };
                // Starts the initialization for the channel. The second parameter byte is 1.
                m_io.ReadByte(78, 25, 177, 13, param, 1000, 1, -1);

                // wait for the result of the initialization
                byte[] parameter = new byte[] { m_channel };
                // Waits for the result with a timeout of 60000, against 1000 for the start
                // request.
                byte[] data = m_io.SendRead(78, 25, 177, 15, parameter, 60000, -1);
                // A reply shorter than three bytes, or a third byte other than 0x31, 0x32 or 0x33,
                // ends the initialization with no message at all.
                if (data.Length > 2)
                {
                    switch (data[2])
                    {
                        case 0x31:
                            throw new Exception(MTBConfigResource.GetResString("Exception.PeconY_ManualStartMode"));
                        case 0x32:
                            throw new Exception(MTBConfigResource.GetResString("Exception.PeconY_NoJulabo"));
                        case 0x33:
                            throw new Exception(MTBConfigResource.GetResString("Exception.PeconY_NoAnswer"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the three result codes, is shown here instead of
                // propagating. The finally block then restores the cursor.
                ErrorMessageBox.Show(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

        }

        #region Windows Form generated code

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgPeconThermostatSwitchInit));
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonInit = new System.Windows.Forms.Button();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.Font = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.AccessibleDescription = null;
            this.textBox1.AccessibleName = null;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackgroundImage = null;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = null;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // buttonInit
            // 
            this.buttonInit.AccessibleDescription = null;
            this.buttonInit.AccessibleName = null;
            resources.ApplyResources(this.buttonInit, "buttonInit");
            this.buttonInit.BackgroundImage = null;
            this.buttonInit.Font = null;
            this.buttonInit.Name = "buttonInit";
            this.buttonInit.UseVisualStyleBackColor = true;
            this.buttonInit.Click += new System.EventHandler(this.buttonInit_Click);
            // 
            // textBox2
            // 
            this.textBox2.AccessibleDescription = null;
            this.textBox2.AccessibleName = null;
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.BackgroundImage = null;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Cursor = Cursors.No;
            this.textBox2.Font = null;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            // 
            // PropCfgPeconThermostatSwitchInit
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.buttonInit);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropCfgPeconThermostatSwitchInit";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
