/*
 * Shows whether admin rights are granted and offers a login while they are not. Login opens a
 * PhxAdminLogin dialog on m_port and m_procID, which come from the base class. UpdateState redraws
 * the controls from m_granted and raises AdminPriviledgesChangedEvent.
 */
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Shows whether the device granted admin rights and logs in with PhxAdminLogin.
	/// </summary>
	public class PhxAdminPriviledges : PriviledgesControlBase
	{
		public event AdminPriviledgesChangedHandler AdminPriviledgesChangedEvent;

		public bool HasAdminPriviledges()
		{
			return m_granted;
		}

		public override void UpdateState()
		{
			this.labelState.Text = MTBConfigResource.GetResString(m_granted ? "AdminPriviledges" : "UserPriviledges");
			// Login stays disabled once rights are granted, or when there is no port to log in
			// through.
			this.buttonLogin.Enabled = !m_granted && m_port != null;
			if (AdminPriviledgesChangedEvent != null)
			{
				AdminPriviledgesChangedEvent(m_granted);
			}
		}

		protected override bool Login()
		{
			using (PhxAdminLogin login = new PhxAdminLogin(m_port, m_procID))
			{
				return login.ShowDialog() == DialogResult.Yes;
			}
		}
	}
}
