using System;
using System.Drawing;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Shows whether the device granted admin (AsAdmin) or user rights and logs in with IM2Login;
	/// the device checks the password.
	/// </summary>
	public class IM2Priviledges : UserControl
	{
		private Label labelState;
		private Button buttonLogin;
		private IPort m_port;
		private short m_procID;
		private bool m_granted;

		public event PriviledgesChangedHandler PriviledgesChangedEvent;

		public IM2Priviledges()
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

		public bool AsAdmin { get; set; }

		public void Init(IPort port, short procID)
		{
			m_port = port;
			m_procID = procID;
			m_granted = false;
		}

		public bool HasPriviledges()
		{
			return m_granted;
		}

		public void UpdateState()
		{
			this.labelState.Text = m_granted ? MTBConfigResource.GetResString(AsAdmin ? "AdminPriviledges" : "UserPriviledges") : "-";
			this.buttonLogin.Enabled = !m_granted && m_port != null;
			if (PriviledgesChangedEvent != null)
			{
				PriviledgesChangedEvent(m_granted);
			}
		}

		private void buttonLogin_Click(object sender, EventArgs e)
		{
			using (IM2Login login = new IM2Login(m_port, m_procID, (short)(AsAdmin ? 0x02 : 0x01)))
			{
				m_granted = login.ShowDialog() == DialogResult.Yes;
			}
			UpdateState();
		}
	}
}
