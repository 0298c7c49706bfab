/*
 * A small fixed tool-window form checks a typed password against a device. Clicking the login
 * button turns the text into a byte buffer and builds an MTBConfigIOPhoenix from the stored port
 * and process ID. It then checks the Main node connection and reads one byte using that buffer.
 * The form closes with DialogResult Yes if the byte is above zero and No otherwise.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Zusammenfassung für PhxAdminLogin.
	/// </summary>
    public class PhxAdminLogin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Button buttonLogin;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        protected BelbeNia.IPort m_port;
        protected Int16 m_procID;

        /// <summary>
        /// Leaves the port null and the process ID zero; the click handler passes both on
        /// unchanged.
        /// </summary>
        public PhxAdminLogin()
        {
            InitializeComponent();
            m_port = null;
            m_procID = 0;
        }

        public PhxAdminLogin(BelbeNia.IPort port, Int16 procID)
        {
            InitializeComponent();
            m_port = port;
            m_procID = procID;
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Windows Form-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhxAdminLogin));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.AccessibleDescription = null;
            this.textBoxPassword.AccessibleName = null;
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.BackgroundImage = null;
            this.textBoxPassword.Font = null;
            this.textBoxPassword.Name = "textBoxPassword";
            // 
            // buttonLogin
            // 
            this.buttonLogin.AccessibleDescription = null;
            this.buttonLogin.AccessibleName = null;
            resources.ApplyResources(this.buttonLogin, "buttonLogin");
            this.buttonLogin.BackgroundImage = null;
            this.buttonLogin.Font = null;
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            // 
            // PhxAdminLogin
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = null;
            this.Name = "PhxAdminLogin";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            // The password text is converted together with the bytes 0 and 1 into the buffer sent
            // with the read below.
            byte[] b = MTBTool.ConvertCan29Data((byte)0, (byte)1, textBoxPassword.Text);
            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            // This check sits outside the try block, so an exception from it leaves the handler
            // before any dialog result is set.
            io.CheckConnection(PhxNode.Main);
            byte result = 0;
            try
            {
                // Any exception here is swallowed and result stays 0, so a failed read ends with
                // No, the same as a rejected password.
                result = io.ReadByte(PhxNode.Main, 25, 160, 128, b, 500, 1, PhxCanPriority.NextCard);
            }
            catch (Exception) { }
            if (result > 0)
                DialogResult = System.Windows.Forms.DialogResult.Yes;
            else
                DialogResult = DialogResult.No;
            Close();
        }

	}
}
