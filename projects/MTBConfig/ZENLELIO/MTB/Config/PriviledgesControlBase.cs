using System;
using System.Drawing;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Base of the privilege controls: a state label and a Login button for the device at a port;
	/// Login asks the device, which checks the password.
	/// </summary>
	public abstract class PriviledgesControlBase : UserControl
	{
		protected Label labelState;
		protected Button buttonLogin;
		protected IPort m_port;
		protected short m_procID;
		/// <summary>Whether the device granted the rights.</summary>
		protected bool m_granted;

		protected PriviledgesControlBase()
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
			m_granted = false;
			UpdateState();
		}

		public abstract void UpdateState();

		/// <summary>Shows the device's login dialog; true when the device granted the rights.</summary>
		protected abstract bool Login();

		private void buttonLogin_Click(object sender, EventArgs e)
		{
			m_granted = Login();
			UpdateState();
		}
	}
}
