using System;
using System.Drawing;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Shows whether the device granted admin rights and logs in with PhxAdminLogin; the device
	/// checks the password.
	/// </summary>
	public class PhxAdminPriviledges : UserControl
	{
		private Label labelState;
		private Button buttonLogin;
		private IPort m_port;
		private short m_procID;
		private bool m_admin;

		public event AdminPriviledgesChangedHandler AdminPriviledgesChangedEvent;

		public PhxAdminPriviledges()
		{
			this.labelState = new Label();
			this.buttonLogin = new Button();
			this.labelState.Location = new Point(0, 4);
			this.labelState.Size = new Size(110, 20);
			this.buttonLogin.Location = new Point(112, 0);
			this.buttonLogin.Size = new Size(64, 24);
			this.buttonLogin.Text = "Login";
			this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
			this.Controls.Add(this.labelState);
			this.Controls.Add(this.buttonLogin);
			this.Size = new Size(180, 28);
		}

		public void Init(IPort port, short procID)
		{
			m_port = port;
			m_procID = procID;
			m_admin = false;
		}

		public bool HasAdminPriviledges()
		{
			return m_admin;
		}

		public void UpdateState()
		{
			this.labelState.Text = MTBConfigResource.GetResString(m_admin ? "AdminPriviledges" : "UserPriviledges");
			this.buttonLogin.Enabled = !m_admin && m_port != null;
			if (AdminPriviledgesChangedEvent != null)
			{
				AdminPriviledgesChangedEvent(m_admin);
			}
		}

		private void buttonLogin_Click(object sender, EventArgs e)
		{
			using (PhxAdminLogin login = new PhxAdminLogin(m_port, m_procID))
			{
				m_admin = login.ShowDialog() == DialogResult.Yes;
			}
			UpdateState();
		}
	}
}
