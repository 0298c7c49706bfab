/*
 * Asks for a password and checks it against the Main node over an IPort. The three-argument
 * constructor creates the IO helper, checks the connection and adds a user label to the title. The
 * login button sends the user code and the password text and reads back one byte. A nonzero reply
 * ends the dialog with Yes; zero or any exception ends it with No.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Password login dialog for the main controller.
	/// </summary>
	public class IM2Login : Form
	{
		private Label label1;
		private TextBox textBoxPassword;
		private Button buttonLogin;
		protected IPort m_port = null;
        protected short m_procID = 0;
		/// <summary>
		/// Sent in the login request and used to choose the title text; it defaults to 0x02 in both
		/// constructors.
		/// </summary>
		private Int16 m_user = 0x02;
        private MTBConfigIOPhoenix m_io = null;
        private byte m_currentUser = 0;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// This constructor leaves m_io null, and buttonLogin_Click uses m_io.
		/// </summary>
		public IM2Login()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_port = null;
            m_procID = 0;
			m_user = 0x02;
		}

		public IM2Login(IPort port, short procID, Int16 user)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_port = port;
            m_procID = procID;
			m_user = user;
            m_io = new MTBConfigIOPhoenix(m_port, m_procID);

            m_io.CheckConnection(PhxNode.Main);

            // 0x02 adds "Administrator" to the title. 0x01 reads the current user's name from the
            // device, and any other value leaves the title unchanged.
            if (m_user == 0x02)
                this.Text += "Administrator";
            else
                if (m_user == 0x01)
            {
                try
                {
                    // The user index is read from entry 0x50 and the name from entry 0x60 plus
                    // that index; index 2, for example, reads entry 0x62. If either read throws,
                    // the title is left unchanged.
                    m_currentUser = m_io.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x50);
                    string username = m_io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)(0x60 + m_currentUser));
                    this.Text += username;
                }
                catch (Exception)
                {
                }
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
            // The request data is a zero byte, the user code and then the password text, in that
            // order.
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)0x00, (byte)m_user, textBoxPassword.Text });
            m_io.CheckConnection(PhxNode.Main);
            byte state = 0x00;
            try
            {
                state = m_io.ReadByte(PhxNode.Main, 0x19, 0xA0, 0x80, data, 500, 0x01, 0x02);
            }
            catch (Exception)
            {
            }
            // Any exception leaves state at 0, so a failed read ends the dialog with No, the same
            // as a rejected password.
            if (state > 0)
                this.DialogResult = DialogResult.Yes;
            else
                this.DialogResult = DialogResult.No;

            this.Close();		
		}
	}
}
