using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Shows whether the device granted admin (AsAdmin) or user rights and logs in with IM2Login.
	/// </summary>
	public class IM2Priviledges : PriviledgesControlBase
	{
		public event PriviledgesChangedHandler PriviledgesChangedEvent;

		public bool AsAdmin { get; set; }

		public bool HasPriviledges()
		{
			return m_granted;
		}

		public override void UpdateState()
		{
			this.labelState.Text = m_granted ? MTBConfigResource.GetResString(AsAdmin ? "AdminPriviledges" : "UserPriviledges") : "-";
			this.buttonLogin.Enabled = !m_granted && m_port != null;
			if (PriviledgesChangedEvent != null)
			{
				PriviledgesChangedEvent(m_granted);
			}
		}

		protected override bool Login()
		{
			using (IM2Login login = new IM2Login(m_port, m_procID, (short)(AsAdmin ? 0x02 : 0x01)))
			{
				return login.ShowDialog() == DialogResult.Yes;
			}
		}
	}
}
