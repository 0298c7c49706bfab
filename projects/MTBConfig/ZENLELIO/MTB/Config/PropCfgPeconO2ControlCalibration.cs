/*
 * Dialog that, on opening, saves two fan-speed values and a control value from the device,
 * switches both fans off and turns control on, then writes the saved values back when it closes.
 * The saved bytes are fields shared between the Load and FormClosing handlers, so closing relies
 * on Load having run first. The Calibrate button sends one more request and shows a wait cursor
 * until that call returns. All device access goes through the MTBConfigIOCAN29 passed to the
 * constructor.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.Config
{
    public class PropCfgPeconO2ControlCalibration : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays null after the parameterless constructor, and the handlers use it without a null
        /// check, so the form needs the constructor that takes an io.
        /// </summary>
        private MTBConfigIOCAN29 m_io = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonCalibrate;
        /// <summary>
        /// Saved in Load and written back in FormClosing; if the read in Load fails, the field
        /// keeps its default of 0 and 0 is written back on close.
        /// </summary>
        private byte m_orgFanSpeedCO2;
        private byte m_orgFanSpeedAirHeater;
        private byte m_orgControlOn;

        public PropCfgPeconO2ControlCalibration()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public PropCfgPeconO2ControlCalibration(MTBConfigIOCAN29 io)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_io = io;
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void PropCfgPeconO2ControlCalibration_Load(object sender, System.EventArgs e)
        {
            // get the original values of the fan speed and the control mode 
            try
            {
                // CO2 module fan speed
                byte[] data = new byte[1] { 0 };
                // Each fan has its own try block, so a failed read here also skips switching this
                // fan off, but the next fan and the control step still run.
                m_orgFanSpeedCO2 = m_io.ReadByte(74, 24, 176, 35, data, 0, 1, -1);
                // switch fan off
                byte[] data2 = new byte[2] { 0x00, 0x09 };
                m_io.ReadByte(74, 25, 176, 35, data2, 0, 1, -1);
            }
            catch (Exception)
            {

            }
            try
            {
                // Air Heater fan speed
                byte[] data = new byte[1] { 0 };
                m_orgFanSpeedAirHeater = m_io.ReadByte(76, 24, 176, 35, data, 0, 1, -1);
                // switch fan off
                byte[] data2 = new byte[2] { 0x00, 0x09 };
                m_io.ReadByte(76, 25, 176, 35, data2, 0, 1, -1);
            }
            catch (Exception)
            {

            }

            // CO2 control ON
            byte[] data3 = new byte[1] { 1};
            // Unlike the fan steps, this read and the call below are not wrapped, so an exception
            // here leaves the Load handler.
            m_orgControlOn = m_io.ReadByte(75, 24, 177, 3, data3, 0, 1, -1);
            byte[] data4 = new byte[2] { 0x01, 0x00 };
            m_io.ReadByte(75, 25, 177, 3, data4, 0, 1, -1);
        }

        private void PropCfgPeconO2ControlCalibration_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // reset fan speed
            try
            {
                // CO2 module fan speed
                byte[] data = new byte[2] { 0x00, m_orgFanSpeedCO2 };
                m_io.ReadByte(74, 25, 176, 35, data, 0, 1, -1);
            }
            catch (Exception)
            {

            }
            try
            {
                // Air Heater fan speed
                byte[] data = new byte[2] { 0x00, m_orgFanSpeedAirHeater };
                m_io.ReadByte(76, 25, 176, 35, data, 0, 1, -1);
            }
            catch (Exception)
            {

            }
            // CO2 contol ON
            byte[] data2 = new byte[2] { 0x01, m_orgControlOn };
            // Also unwrapped, so a failure while restoring the control value raises from
            // FormClosing after both fan values have already been tried.
            m_io.ReadByte(75, 25, 177, 3, data2, 0, 1, -1);
        }

        //-----------------------------------------------------------------------------------------------------------------
        private void buttonCalibrate_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers the blocking SendRead, and the finally block restores it
            // whether the call returns or throws.
            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                byte[] data2 = new byte[1] { 0x01};
                m_io.SendRead(75, 25,
                    177, 12, data2, 90000, -1);

            }
            catch (Exception ex)
            {
                ErrorMessageBox.Show(ex);
            }
            finally
            {
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgPeconO2ControlCalibration));
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonCalibrate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // buttonCalibrate
            // 
            resources.ApplyResources(this.buttonCalibrate, "buttonCalibrate");
            this.buttonCalibrate.Name = "buttonCalibrate";
            this.buttonCalibrate.UseVisualStyleBackColor = true;
            this.buttonCalibrate.Click += new System.EventHandler(this.buttonCalibrate_Click);
            // 
            // PropCfgPeconO2ControlCalibration
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.buttonCalibrate);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropCfgPeconO2ControlCalibration";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PropCfgPeconO2ControlCalibration_FormClosing);
            this.Load += new System.EventHandler(this.PropCfgPeconO2ControlCalibration_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
